/*
 * Defines the Capsure's single geometry and range, and builds Capsure<Lab> values from L, a and b.
 * The two creators differ only in the CMF attached to the Lab: D65_10 or A_10, each narrowed with
 * GetRanged to a range built from the same arguments as Range. Each call builds a fresh
 * one-geometry collection.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments {
   public static class CapsureFactory {
      public const string LongName = "Capsure";

      public static readonly Geometry Geo = new Geometry(45, 0, 0, 8);
      public static readonly System.Collections.ObjectModel.ReadOnlyCollection<Geometry> Geometries = new System.Collections.ObjectModel.ReadOnlyCollection<Geometry>(
         new[] {
            Geo
         }
      );

      public static readonly Range Range = new Range(400, 31, 10);
      public static readonly CMF DefaultCmfD65 = CMF.D65_10.GetRanged(new Range(400, 31, 10));
      public static readonly CMF DefaultCmfA = CMF.A_10.GetRanged(new Range(400, 31, 10));

      public static Capsure<Lab> CreateLabD65(double l, double a, double b) => new Capsure<Lab>(new Geometries<Lab> {
         { Geo, new Lab(l, a, b, DefaultCmfD65) }
      });
      public static Capsure<Lab> CreateLabA(double l, double a, double b) => new Capsure<Lab>(new Geometries<Lab> {
         { Geo, new Lab(l, a, b, DefaultCmfA) }
      });
   }
}
