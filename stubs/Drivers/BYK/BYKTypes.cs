// Stand-in for the maker's BYK device-driver library (AN.Drivers.BYK): the enums, info records,
// interfaces and exceptions that the AM6i (008) and BYK-mac i (010) instrument managers use.
// Only the members those managers call; the simulated instrument is in BYKmacDevice.cs.
using System;
using System.Collections.Generic;

namespace AN.Drivers.BYK.Enums
{
    /// <summary>Measuring geometries: the AM6i names them Calibration*, the BYK-mac i by angle.</summary>
    public enum GeometryCode
    {
        CalibrationGeoMin15, CalibrationGeoPlus15, CalibrationGeo25, CalibrationGeo45, CalibrationGeo75, CalibrationGeo110,
        Min15, Plus15, Angle25, Angle45, Angle75, Angle110
    }

    /// <summary>Camera geometries: the AM6i names them CameraGeo*, the BYK-mac i by angle.</summary>
    public enum CameraGeometry
    {
        CameraGeo15, CameraGeo45, CameraGeo75, CameraGeoDiff,
        Angle15, Angle45, Angle75, Diffuse
    }
}

namespace AN.Drivers.BYK.Interfaces
{
    /// <summary>Approvals given by the calibration app (QCal): valid until these dates.</summary>
    public interface IQCalFlags
    {
        DateTime? SpectroApprovalDate { get; }
        DateTime? CameraApprovalDate { get; }
    }
}

namespace AN.Drivers.BYK.Exceptions
{
    /// <summary>The instrument could not carry out a command.</summary>
    public class BYKmacCommandExecutionException : Exception
    {
        public BYKmacCommandExecutionException(string message) : base(message) { }
    }

    /// <summary>The instrument has no result for the command.</summary>
    public class BYKmacCommandResultException : Exception
    {
        public BYKmacCommandResultException(string message) : base(message) { }
    }
}

namespace AN.Drivers.BYK.Info
{
    using AN.Drivers.BYK.Enums;
    using AN.Drivers.BYK.Interfaces;

    public class BYKmacInstrument
    {
        public int SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string BootloaderVersion { get; set; }
        public string CameraVersion { get; set; }
        public string FPGAVersion { get; set; }
        public string OpticsVersion { get; set; }
        public string CatalogNumber { get; set; }
    }

    public class BYKmacVersionInfo
    {
        public BYKmacInstrument Instrument { get; set; }

        public string ToFormattedString()
        {
            return string.Format("FW {0} BL {1} CAM {2} FPGA {3} OPT {4}", Instrument.FirmwareVersion,
                Instrument.BootloaderVersion, Instrument.CameraVersion, Instrument.FPGAVersion, Instrument.OpticsVersion);
        }
    }

    public class BYKmacCalibrationInfo
    {
        public bool PinsCalibrated { get; set; }
        public bool BlackCalibrated { get; set; }
        public bool WhiteCalibrated { get; set; }
        public bool CameraCalibrated { get; set; }
        public DateTime LastWhiteCalibrationDate { get; set; }
        public DateTime LastCameraCalibrationDate { get; set; }
        public DateTime LastCyanCheckDate { get; set; }
    }

    public class QCalFlags : IQCalFlags
    {
        public DateTime? SpectroApprovalDate { get; set; }
        public DateTime? CameraApprovalDate { get; set; }
    }

    public class BYKmacInstrumentSettings
    {
        public bool PincontrolEnabled { get; set; }
    }

    /// <summary>Texture values of the AKZO algorithm.</summary>
    public class BYKmacTexture
    {
        public double DiffuseCoarseness { get; set; }
        public double Coarseness { get; set; }
        public double Glints25 { get; set; }
        public double Glints45 { get; set; }
        public double Glints75 { get; set; }
    }

    /// <summary>Texture values of the OEM algorithm: the AKZO set plus graininess and sparkle.</summary>
    public class BYKmacOEMTexture : BYKmacTexture
    {
        public double Graininess { get; set; }
        public double SparklingGrade15 { get; set; }
        public double SparklingIntensity15 { get; set; }
        public double SparklingArea15 { get; set; }
        public double SparklingGrade45 { get; set; }
        public double SparklingIntensity45 { get; set; }
        public double SparklingArea45 { get; set; }
        public double SparklingGrade75 { get; set; }
        public double SparklingIntensity75 { get; set; }
        public double SparklingArea75 { get; set; }
        public double IntEmission { get; set; }
    }

    public class TextureCameraData
    {
        public int CameraExposure { get; set; }
        public double DarkValue { get; set; }
        public double[] Histogram { get; set; }
        public int HistogramMin { get; set; }
        public int HistogramMax { get; set; }
        public double[] ViupCorrected { get; set; }
        public double[] ViupRaw { get; set; }
    }

    /// <summary>Raw texture data of the last measurement, per camera geometry.</summary>
    public class TextureData
    {
        public string TextureAlgorithmVersion { get; set; }
        public double[] TextureConstants { get; set; }
        public Dictionary<CameraGeometry, TextureCameraData> TextureCameraData { get; set; }
    }

    /// <summary>A worklist entry stored in the AM6i, with the measurement taken for it.</summary>
    public class WorkListRecord
    {
        public int Identifier { get; set; }
        public string Name { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>The colour approval (QCal) valid-until date when the record was measured.</summary>
        public DateTime QCalCheckCOL { get; set; }
        public Dictionary<GeometryCode, double[]> Reflections { get; set; }
        public double UnitTemperature { get; set; }
        public double SurfaceTemperature { get; set; }
        public bool PinsPressed { get; set; }
        public double DiffuseCoarseness { get; set; }
        public double Coarseness { get; set; }
        public double Glints25 { get; set; }
        public double Glints45 { get; set; }
        public double Glints75 { get; set; }
    }
}
