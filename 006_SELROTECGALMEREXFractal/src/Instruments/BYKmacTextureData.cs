/*
 * Groups a texture algorithm version string, 20 constants and four camera readings, and streams
 * them as one record. The decoding constructor reads a leading int, the string, the 20 doubles,
 * then four nested camera records. Encode writes the same sequence and hands each camera to its
 * own Encode.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments {
   public sealed class BYKmacTextureData: IStreamable {
      public BYKmacTextureData() { }
      public string TextureAlgorithmVersion { get; set; }
      public double[] TextureConstants { get; set; }
      public BYKCameraData TextureCameraData15 { get; set; }
      public BYKCameraData TextureCameraData45 { get; set; }
      public BYKCameraData TextureCameraData75 { get; set; }
      public BYKCameraData TextureCameraDataDiff { get; set; }
      public override string ToString() => string.Format("Raw Texture Data Available.");
      public BYKmacTextureData(DecodeContext context) {
         context.ReadInt32();
         TextureAlgorithmVersion = context.ReadString();
         TextureConstants = new double[20];
         for (int i = 0; i < 20; i++) {
            TextureConstants[i] = context.ReadDouble();
         }
         // These four reads must stay in the same order as the four Encode calls below.
         TextureCameraData15 = new BYKCameraData(context);
         TextureCameraData45 = new BYKCameraData(context);
         TextureCameraData75 = new BYKCameraData(context);
         TextureCameraDataDiff = new BYKCameraData(context);
      }
      /// <summary>
      /// A nested camera that fails its checks throws after the earlier parts have already been
      /// written.
      /// </summary>
      public bool Encode(EncodeContext context) {
         context.Write(0);
         context.Write(TextureAlgorithmVersion);
         for (int i = 0; i < 20; i++) {
            context.Write(TextureConstants[i]);
         }
         TextureCameraData15.Encode(context);
         TextureCameraData45.Encode(context);
         TextureCameraData75.Encode(context);
         TextureCameraDataDiff.Encode(context);
         return true;
      }
   }
}
