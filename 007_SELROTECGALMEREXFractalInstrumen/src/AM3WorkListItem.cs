namespace SELROTEC.GALMEREX.Fractal.Instruments
{
   /// <summary>
   /// AM3 worklist item.
   /// </summary>
   /// <seealso cref="IWorkListItem" />
   public class AM3WorkListItem : IWorkListItem, INamed
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="AM3WorkListItem" /> class.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="measurement">The measurement.</param>
      /// <param name="identifier">The identifier.</param>
      public AM3WorkListItem(string name, AM3Measurement measurement, int? identifier)
      {
         // Carmake and VisualCoarseness stay null with this constructor.
         this.Name = name;
         this.Measurement = measurement;
         this.Identifier = identifier;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="AM3WorkListItem" /> class.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="carmake"></param>
      /// <param name="visualCoarseness"></param>
      public AM3WorkListItem(string name, string carmake = null, double? visualCoarseness = null)
      {
         // Measurement and Identifier stay null; used for samples that are still to be measured.
         this.Name = name;
         this.VisualCoarseness = visualCoarseness;
         this.Carmake = carmake;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="AM3WorkListItem" /> class.
      /// </summary>
      /// <param name="measurement">The measurement.</param>
      /// <param name="identifier">The identifier.</param>
      /// <param name="carmake"></param>
      /// <param name="visualCoarseness"></param>
      public AM3WorkListItem(AM3Measurement measurement, int? identifier, string carmake = null, double? visualCoarseness = null)
      {
         if (measurement is null)
         {
            throw new System.ArgumentNullException(nameof(measurement));
         }
         // The name always comes from the measurement, so the item and its measurement cannot
         // disagree.
         this.Name = measurement.Name;
         this.Measurement = measurement;
         this.Identifier = identifier;
         this.VisualCoarseness = visualCoarseness;
         this.Carmake = carmake;
      }
      #region IWorkListItem Members

      /// <summary>
      /// Gets the measurement.
      /// </summary>
      /// <value>
      /// The measurement.
      /// </value>
      public IMeasurement Measurement { get; }

      /// <summary>
      /// Gets the name.
      /// </summary>
      /// <value>
      /// The name.
      /// </value>
      public string Name { get; }

      /// <summary>
      /// Optional; null unless given to a constructor.
      /// </summary>
      public string Carmake { get; }

      public double? VisualCoarseness { get; }

      /// <summary>
      /// Nullable, so an item may exist without an identifier.
      /// </summary>
      public int? Identifier { get; }

      #endregion
   }
}
