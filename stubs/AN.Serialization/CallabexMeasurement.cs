// Stand-in for the maker's serialization library (AN.Serialization.Instruments.Variable): the CALLABEX
// measurement that the Variable driver fills and the Variable web client reads. Only the members
// those callers use; the values are plain data set by the driver's MeasurementConverter.
using System;
using System.Collections.Generic;
using AN.Serialization.Measurement;

namespace AN.Serialization.Instruments.Variable
{
    public class CallabexMeasurement
    {
        public DateTime Date { get; set; }
        public string Source { get; set; }
        public bool? MotionFault { get; set; }
        public bool? PanelContactOkay { get; set; }
        public double BodyTemperature { get; set; }
        public double BodyHumidity { get; set; }
        public double PanelTemperature { get; set; }
        public FenbelixTexture FenbelixTexture { get; set; } = new FenbelixTexture();
        public List<GlossInfo> Gloss { get; set; } = new List<GlossInfo>();
        public int? Fluorescence { get; set; }

        /// <summary>Texture values by name, e.g. "Graininess", "SparklingArea15".</summary>
        public Dictionary<string, double> TextureValues { get; } = new Dictionary<string, double>();

        /// <summary>One histogram (bin values) per camera angle, when a histogram download was asked for.</summary>
        public List<uint[]> Histograms { get; set; }

        public MeasurementData MeasurementData { get; set; } = new MeasurementData();

        /// <summary>A value not held reads as 0.</summary>
        public double GetTextureValue(string name) => TextureValues.TryGetValue(name, out var value) ? value : 0d;

        public MeasurementData GetMeasurementData() => MeasurementData;
    }

    public class FenbelixTexture
    {
        public double Coarseness { get; set; }
        public double DiffuseCoarseness { get; set; }
        public double Glints25 { get; set; }
        public double Glints45 { get; set; }
        public double Glints75 { get; set; }
    }

    public class MeasurementData
    {
        public List<ReflectionData> ReflectionData { get; set; } = new List<ReflectionData>();
    }
}
