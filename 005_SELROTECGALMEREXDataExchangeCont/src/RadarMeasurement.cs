using System;
using System.Numerics;
using System.Runtime.Serialization;


namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class with Radar measurements that are returned from a radar instrument
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class RadarMeasurement
    {
        /// <summary>
        /// name of a measurement
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// transmission of a radar measurement
        /// </summary>
        [DataMember]
        public Complex Transmission { get; set; }

        /// <summary>
        /// Amplitude in Decibel
        /// </summary>
        [DataMember]
        public double AmplitudeIndB { get; set; }

        /// <summary>
        /// Phase in Degrees
        /// </summary>
        [DataMember]
        public double PhaseInDegrees { get; set; }

        /// <summary>
        /// The Reflection of the circlet at the end of the measurement
        /// </summary>
        [DataMember]
        public Complex? Reflection { get; set; }

        /// <summary>
        /// Wavelength of the circlet
        /// </summary>
        [DataMember]
        public double Wavelength { get; set; }
        
        /// <summary>
        /// The type of instrument
        /// </summary>
        [DataMember]
        public InstrumentInfo InstrumentInfo { get; set; }

        /// <summary>
        /// Parameterless constructor leaves InstrumentInfo and Reflection null and Transmission at
        /// zero.
        /// </summary>
        public RadarMeasurement()
        {
        }

        /// <summary>
        /// Values are stored as given. Amplitude and phase are not derived from transmission here,
        /// so the caller must keep them consistent. A null reflection means there is no reflection
        /// value.
        /// </summary>
        public RadarMeasurement(string name, Complex transmission, double amplitudeIndB, double phaseInDegrees, Complex? reflection, double wavelength, InstrumentInfo instrumentInfo)
        {
            Name = name;
            Transmission = transmission;
            AmplitudeIndB = amplitudeIndB;
            PhaseInDegrees = phaseInDegrees;
            Reflection = reflection;
            Wavelength = wavelength;
            InstrumentInfo = instrumentInfo;
        }
    }
}
