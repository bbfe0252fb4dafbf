using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments {

   /// <summary>
   /// Generic class for Minolta CM3600D mainly used with <see cref="R"/> as the data type.
   /// </summary>
   [Serializable]
   public class CM3600DIn<T> : GeometriesTyped<T> {

      /// <summary>
      /// Construct from a collection of geometries and values.
      /// </summary>
      /// <param name="geometries"></param>
      public CM3600DIn(GeometriesBase<T> geometries)
         : base(geometries) {
         // Layouts from other instruments, including the Ex variant, are rejected here.
         if (!Is(CM3600DInFactory.Geometries)) {
            throw new System.ArgumentException("Supplied geometries don't match Minolta CM3600D In geometries.", nameof(geometries));
         }
      }

      #region Binary Serialization

      /// <summary>
      /// IStreamable protected decoding constructor.
      /// </summary>
      /// <param name="context"></param>
      protected CM3600DIn(DecodeContext context)
         : base(context) {
      }

      /// <summary>
      /// Decoding
      /// </summary>
      /// <param name="context">The serialization stream</param>
      /// <returns></returns>
      public static CM3600DIn<T> Decode(DecodeContext context) {
         // Negative id means an inline object follows; any other id picks an instance already
         // decoded from the context.
         try {
            int id = context.ReadInt32();
            return id < 0 ? new CM3600DIn<T>(context) : (CM3600DIn<T>)context[id];
         }
         catch (Exception x) {
            // Turns an error from a null context into ArgumentNullException keeping the original
            // as inner exception.
            if (context == null) {
               throw new ArgumentNullException(nameof(context), x);
            }
            throw;
         }
      }

      #endregion Binary Serialization

      /// <summary>
      /// Returns a string that represents the current instrument.
      /// </summary>
      /// <returns>A string that represents the current instrument.</returns>
      public override string ToString() => CM3600DInFactory.LongName;

   } //CM3600DIn

} //SELROTEC.GALMEREX.Fractal.Instruments
