namespace SELROTEC.GALMEREX.Fractal {
   public static class Manifest {

      private static bool endUserApplication = true;
      private static int conversionsParallelLimit = 128;
      private static int comparisonParallelLimit = 2048;
      private static int matrixMultiplyParallelLimit = 128*256;

      public const bool TCCSTANDARDS_COMPATIBLE = false;
      public const bool HACKABLE = false;
      public const bool DEBUG =
#if DEBUG
          true;
#else
          false;
#endif
      public const bool TRACE =
#if TRACE
          true;
#else
          false;
#endif

      public static bool EndUserApplication {
         get {
            return Manifest.endUserApplication;
         }
         set {
            Manifest.endUserApplication = value;
         }
      }
      public static int ConversionsParallelLimit {
         get {
            return Manifest.conversionsParallelLimit;
         }
         set {
            Manifest.conversionsParallelLimit = value;
         }
      }
      public static int ComparisonParallelLimit {
         get {
            return Manifest.comparisonParallelLimit;
         }
         set {
            Manifest.comparisonParallelLimit = value;
         }
      }
      public static int MatrixMultiplyParallelLimit {
         get {
            return Manifest.matrixMultiplyParallelLimit;
         }
         set {
            Manifest.matrixMultiplyParallelLimit = value;
         }
      }
      private static string streamableKeyLookupUrl = "http://intranet.example/labnotes/Fractal/_vti_bin/Lists.asmx";
      public static string StreamableKeyLookupUrl {
         get {
            return Manifest.streamableKeyLookupUrl;
         }
         set {
            Manifest.streamableKeyLookupUrl = value;
         }
      }
      private static string streamableKeyLookupListname = "IStreamable";
      public static string StreamableKeyLookupListname {
         get {
            return Manifest.streamableKeyLookupListname;
         }
         set {
            Manifest.streamableKeyLookupListname = value;
         }
      }
      private static string streamableKeyLookupViewName = "{7AA27D40-9C46-4DFB-BE76-8816A6BE9EC9}";
      public static string StreamableKeyLookupViewName {
         get {
            return Manifest.streamableKeyLookupViewName;
         }
         set {
            Manifest.streamableKeyLookupViewName = value;
         }
      }
   }
}
