// Stand-in for a physical panel or calibration tile under the CALLABEX stand-in device: what the
// simulated instrument "sees" when it measures. Tests set it; the device stores it with its clock time.
namespace Stubs.Variable
{
    public sealed class CallabexSample
    {
        public const int SpectralAngles = 6, SpectralPoints = 31, CameraAngles = 3;

        public CallabexSample(float reflectance)
        {
            for (var i = 0; i < Reflectance.Length; i++) Reflectance[i] = reflectance;
        }

        /// <summary>SpectralAngles x SpectralPoints values, angle by angle.</summary>
        public float[] Reflectance { get; } = new float[SpectralAngles * SpectralPoints];
        public float BodyTemperature { get; set; } = 24.5f;
        public float BodyHumidity { get; set; } = 40f;
        public float PanelTemperature { get; set; } = 22f;
        public float Coarseness { get; set; }
        public float DiffuseCoarseness { get; set; }
        /// <summary>At 25, 45 and 75 degrees.</summary>
        public float[] Glints { get; set; } = new float[CameraAngles];
        public float Graininess { get; set; }
        /// <summary>At 15, 45 and 75 degrees.</summary>
        public float[] SparklingArea { get; set; } = new float[CameraAngles];
        public float[] SparklingGrade { get; set; } = new float[CameraAngles];
        public float[] SparklingIntensity { get; set; } = new float[CameraAngles];
        public float Gloss60 { get; set; }
        public short Fluorescence { get; set; }
        public bool MotionFault { get; set; }
        public bool PanelContactOkay { get; set; } = true;
        /// <summary>One histogram per camera angle.</summary>
        public uint[][] Histograms { get; set; } = { new uint[0], new uint[0], new uint[0] };
    }
}
