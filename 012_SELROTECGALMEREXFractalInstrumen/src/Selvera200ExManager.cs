using System.Collections.Generic;
using System.ComponentModel.Composition;
using AN.Drivers.SelveRa;
using AN.Drivers.SelveRa.Info;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Export(typeof(IInstrumentManager))]
    public class Selvera200ExManager : IInstrumentManager
    {
        /// <summary>
        /// Detect and initialize all supported instruments connected to the computer
        /// </summary>
        /// <param name="rescan">whether or not the instruments should be redetected, as opposed to using cached results when available</param>
        /// <returns>an enumeration of all the instruments detected</returns>

        public static IEnumerable<Selvera200ExInstrument> Detect(bool rescan)
        {
            // Only one driver is opened per enumeration and it stays open until the caller
            // finishes or abandons the loop, so instruments are built while it is open.
            using (DriverDC200 driver = new DriverDC200(SelveRa.EnsureDataFolder(), null))
                foreach (SelveRaConnection conn in driver.GetInstruments(rescan))
                {
                    Selvera200ExInstrument dci;
                    try
                    {
                        // A connection whose instrument cannot be constructed is skipped silently,
                        // so one failing device never stops detection of the others.
                        dci = new Selvera200ExInstrument(conn);
                    }
                    catch
                    {
                        continue;
                    }
                    yield return dci;
                }
        }

        public string InstrumentName
        {
            get { return "Selvera 200 Ex"; }
        }

        /// <summary>
        /// Returns the lazy sequence as is; no device is touched until the caller enumerates it.
        /// </summary>
        public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan)
        {
            return Detect(rescan);
        }
    }
}
