using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Instruments {

   /// <summary>
   /// Extensions for Minolta CM3600D measurements.
   /// </summary>
   public static class CM3600DInExtensions {
      /// <summary>
      /// Linear rescale of Y under the old C 2 degree observer; Y = 50 gives 50 * 1.031981737 -
      /// 4.555098054, about 47.04.
      /// </summary>
      public static double RalsaroY(this CM3600DInMeasurement measurement) => measurement.Geometries.XYZ(CMF.C_2_old)[CM3600DInFactory.Geo].Y * 1.031981737 - 4.555098054;
      public static double RenteroY(this CM3600DInMeasurement measurement) => measurement.Geometries.XYZ(CMF.D65_10)[CM3600DInFactory.Geo].Y;
      /// <summary>
      /// Same D65 10 degree Y as RenteroY, rescaled linearly; Y = 50 gives about 52.10.
      /// </summary>
      public static double ObsavoY(this CM3600DInMeasurement measurement) => measurement.Geometries.XYZ(CMF.D65_10)[CM3600DInFactory.Geo].Y * 1.047317238 - 0.262802617;
   }
} //SELROTEC.GALMEREX.Fractal.Instruments
