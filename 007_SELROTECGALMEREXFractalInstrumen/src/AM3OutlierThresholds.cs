/*
 * Holds fixed per-geometry colour-difference limits that decide when an AM3 reading is an outlier.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
   public class AM3OutlierThresholds
   {
      public static AM3OutlierThresholds Default
      {
         get { return _default; }
      }

      private static readonly AM3OutlierThresholds _default = new AM3OutlierThresholds();

      /// <summary>
      /// The three limits follow the factory's geometry order, and the indexer reads the same
      /// values.
      /// </summary>
      private readonly AM3<double> _color = AM3Factory.Create<double>(1.2, 0.8, 0.4);
      public AM3<double> Color
      {
         get { return this._color; }
      }

      public double this[Geometry geometry]
      {
         get { return this._color[geometry]; }
      }
   }
}
