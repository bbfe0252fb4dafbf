/*
 * Finds Selvera 800 Ex instruments for a host that discovers this manager through its MEF export.
 * DetectDevices returns Detect's sequence, which connects to each connection the driver lists,
 * reads its extended status and wraps both in an instrument.
 */
using System;
using System.Collections.Generic;
using AN.Drivers.SelveRa;
using System.ComponentModel.Composition;
using AN.Drivers.SelveRa.Info;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Export(typeof(IInstrumentManager))]
    public class Selvera800ExManager : IInstrumentManager
    {
        public static IEnumerable<Selvera800ExInstrument> Detect(bool rescan)
        {
            // Detect is an iterator, so the driver is created only when enumeration starts and is
            // disposed when enumeration ends.
            using (var driver = new DriverDC800(SelveRa.EnsureDataFolder()))
            {
                foreach (var connection in driver.GetInstruments(rescan))
                {
                    Selvera800ExInstrument device;
                    try
                    {
                        driver.Connect(connection);
                        var status = driver.GetInstrumentStatusExtended();
                        device = new Selvera800ExInstrument(connection, status);
                    }
                    catch (Exception e)
                    {
                        // A connection that fails to connect or report status is traced and
                        // skipped, and the scan goes on.
                        System.Diagnostics.Trace.TraceError(e.Message);
                        continue;
                    }
                    yield return device;
                }
            }
        }

        public string InstrumentName => "Selvera 800 Ex";

        public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan)
        {
            return Detect(rescan);
        }
    }
}
