/*
 * Bundles an instrument's setup information with its port settings and four settable measurement
 * slots (reference and calibration, each for SE and SI). It formats the instrument as its name,
 * model and serial number.
 */
namespace AN.Drivers.SelveRa.Info
{
    public sealed class SelveRaConnection
    {
        #region Constructors

        public SelveRaConnection(SelveRaSetupInformation instrumentSetupInfo)
        {
            InstrumentSetupInformation = instrumentSetupInfo;
            // Read once here, so replacing the setup object's PortSettings later does not change
            // this property; a null setup object throws here.
            PortSettings = instrumentSetupInfo.PortSettings;
        }

        #endregion
        #region Properties

        public SelveRaSetupInformation InstrumentSetupInformation { get; private set; }

        public SelveRaPortSettings PortSettings { get; private set; }

        public SelveRaMeasurement ReferenceMeasurementSE { get; set; }

        public SelveRaMeasurement ReferenceMeasurementSI { get; set; }

        public SelveRaMeasurement CalibrationMeasurementSE { get; set; }

        public SelveRaMeasurement CalibrationMeasurementSI { get; set; }

        #endregion
        #region Methods

        public override string ToString()
        {
            return string.Format("{0} {1} ({2})", InstrumentSetupInformation.DeviceName, InstrumentSetupInformation.DeviceModel,
                                 InstrumentSetupInformation.SerialNumber);
        }

        #endregion
    }
}
