/*
 * Finds connected AM6i instruments through a driver and exposes them as measuring devices to
 * MEF-based discovery; DetectDevices simply forwards to the static Detect.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using AN.Drivers.BYK;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    [Export(typeof(IInstrumentManager))]
    public class AM6iManager : IInstrumentManager
    {
        public static IEnumerable<AM6iInstrument> Detect(bool rescan)
        {
            // Because Detect is an iterator, the driver is created only once enumeration starts,
            // and it is disposed when enumeration ends or the enumerator is disposed.
            using (var driver = new AM6iDriver(true))
            {
                foreach (var con in driver.GetInstruments(rescan))
                {
                    AM6iInstrument inst;
                    // A connection whose instrument cannot be constructed is skipped, so one
                    // failing device does not stop the rest from being returned.
                    try { inst = new AM6iInstrument(con); }
                    catch { continue; }
                    yield return inst;
                }
            }
        }

        public string InstrumentName
        {
            get { return "AM6i"; }
        }

        public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan)
        {
            return AM6iManager.Detect(rescan);
        }
    }
}
