namespace SELROTEC.GALMEREX.Fractal.Instruments {
    using AN.Drivers.SelveRa;
    using AN.Drivers.SelveRa.Info;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    /// This class provides scanning for the Selvera measurement instrument(s) the host application is connected to. Is also can be used when only one is connected if the ID is known.
    /// </summary>
    /// <include file='../Documentation/Drivers.xml' path='drivers/driver/named[@name="SF600InManager"]/*' />
    [Export(typeof(IInstrumentManager))]
    public class SF600InManager: IInstrumentManager {
        public static IEnumerable<SF600InInstrument> Detect(bool rescan) {
            // The driver is disposed only when enumeration finishes or the caller disposes the
            // enumerator. Nothing is scanned until the sequence is enumerated.
            using (var driver = new DriverSF600(SelveRa.EnsureDataFolder())) {
                foreach (var connection in driver.GetInstruments(rescan)) {
                    SF600InInstrument instrument;
                    try {
                        instrument = new SF600InInstrument(connection);
                    }
                    catch  { // Picking up instruments that where treated as Micro200 while they are not anymore.
                        continue;
                    }
                    yield return instrument;
                }
            }
        }

        /// <summary>
        /// Gets the name of the instrument type.
        /// </summary>
        public string InstrumentName {
            get { return "Selvera SF600 In"; }
        }

        public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan) {
            return Detect(rescan);
        }
    }
}
