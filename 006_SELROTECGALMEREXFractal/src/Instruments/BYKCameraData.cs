/*
 * Holds one camera reading (a dark value, exposure, histogram bounds, a histogram and two value
 * arrays) and moves it through the stream contexts. Encode checks the array lengths, then writes a
 * leading zero followed by every field in a fixed order, and the decoding constructor reads the
 * same sequence back. No array lengths are written, so both sides depend on the fixed counts and
 * must change together.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments {
   public sealed class BYKCameraData: IStreamable {
      public BYKCameraData() { }

      public double DarkValue { get; set; }

      public int CameraExposure { get; set; }

      public int HistogramMin { get; set; }

      public int HistogramMax { get; set; }

      public double[] Histogram { get; set; }

      public double[] ViupCorrected { get; set; }

      public double[] ViupRaw { get; set; }

      /// <summary>
      /// Every length check runs before the first write, so a StreamableException leaves nothing
      /// from this object in the stream.
      /// </summary>
      public bool Encode(EncodeContext context) {
         if (Histogram == null || Histogram.Length != 1024) {
            throw new StreamableException("The histogram was NULL or did not had the expected length of 1024.");
         }
         if (ViupRaw == null || ViupRaw.Length != 15) {
            throw new StreamableException("The ViupRaw was NULL or did not had the expected length of 15.");
         }
         if (ViupCorrected == null || ViupCorrected.Length != 14) {
            throw new StreamableException("The ViupCorrected was NULL or did not had the expected length of 14.");
         }

         // The decoding constructor reads and discards this value.
         context.Write(0); //No contained objects.

         context.Write(DarkValue);
         context.Write(CameraExposure);
         context.Write(HistogramMin);
         context.Write(HistogramMax);
         for (int i = 0; i < 1014; i++) {
            context.Write(Histogram[i]);
         }

         for (int i = 0; i < 15; i++) {
            context.Write(ViupRaw[i]);
         }
         
         for (int i = 0; i < 14; i++) {
            context.Write(ViupCorrected[i]);
         }

         return true;
      }

      /// <summary>
      /// Expects the stream to be positioned at that leading zero.
      /// </summary>
      public BYKCameraData(DecodeContext context) {
         context.ReadInt32();

         DarkValue = context.ReadDouble();
         CameraExposure = context.ReadInt32();
         HistogramMin = context.ReadInt32();
         HistogramMax = context.ReadInt32();
         Histogram = new double[1024];
         for (int i = 0; i < 1014; i++) {
                Histogram[i] = context.ReadDouble();
         }
         ViupRaw = new double[15];
         for (int i = 0; i < 15; i++) {
             ViupRaw[i] = context.ReadDouble();
         }
         ViupCorrected = new double[14];
         for (int i = 0; i < 14; i++) {
             ViupCorrected[i] = context.ReadDouble();
         }
      }
   }
}
