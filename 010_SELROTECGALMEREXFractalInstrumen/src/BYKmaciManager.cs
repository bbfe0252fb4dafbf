/*
 * Finds connected BYK-mac i instruments for a composition-based instrument host. The driver lists
 * connections, each one is wrapped in an instrument, and any connection whose wrapping fails is
 * skipped.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Instrument manager for BYK-mac i instruments
    /// </summary>
    [Export(typeof(IInstrumentManager))]
    public class BYKmaciManager : IInstrumentManager
    {
        public string InstrumentName
        {
            get { return "BYK-mac i"; }
        }

        /// <summary>
        /// Lazy iterator: the driver is created on first enumeration and disposed when enumeration
        /// ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<BYKmaciInstrument> Detect(bool rescan)
        {
            using (var driver = new AN.Drivers.BYK.BYKmacIDriver())
                foreach (var connection in driver.GetInstruments(rescan))
                {
                    BYKmaciInstrument instrument;
                    // If the constructor throws for a connection, that connection is dropped and
                    // the loop moves on to the next one.
                    try
                    {
                        instrument = new BYKmaciInstrument(connection);
                    }
                    catch { continue; }
                    yield return instrument;
                }
        }

        public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan)
        {
            // Returns the same lazy sequence, so no scan happens until the caller enumerates it.
            return Detect(rescan);
        }
    }
}
