/*
 * Exported through MEF as an IInstrumentManager, it finds Selvera 800 In devices through a DC800
 * driver that stores data in the folder SelveRa.EnsureDataFolder returns. Detection is lazy: each
 * connection is opened and queried only as the caller enumerates, and the driver is disposed when
 * enumeration ends or is abandoned.
 */
using AN.Drivers.SelveRa;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Export(typeof(IInstrumentManager))]
	public class Selvera800InManager : IInstrumentManager
	{
		public static IEnumerable<Selvera800InInstrument> Detect(bool rescan)
		{
			using (var drv = new DriverDC800(SelveRa.EnsureDataFolder()))
			{
				foreach (var connection in drv.GetInstruments(rescan))
				{
					Selvera800InInstrument instrument;
					// A device whose connect, status query or setup throws is logged and skipped;
					// the yield stays outside because C# forbids yield return in a try that has a
					// catch.
					try
					{
						drv.Connect(connection);
						var status = drv.GetInstrumentStatusExtended();
						instrument = new Selvera800InInstrument(connection, status);
					}
					catch(Exception e)
					{
						Trace.TraceError(e.Message);
						continue;
					}
					yield return instrument;
				}
			}
		}
        public string InstrumentName => "Selvera 800 In";

        public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan)
        {
            return Detect(rescan);
        }
    }
}
