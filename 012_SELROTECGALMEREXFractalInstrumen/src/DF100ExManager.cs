/*
 * Registers DF100 detection with MEF as an IInstrumentManager. Detect is lazy: the DriverDF110 on
 * the SelveRa data folder opens only when enumerated, yields one instrument per connection, skips
 * connections whose constructor throws, and is disposed when enumeration ends.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using AN.Drivers.SelveRa;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Export(typeof(IInstrumentManager))]
	public class DF100ExManager
		: IInstrumentManager
	{
		public static IEnumerable<DF100ExInstrument> Detect(bool rescan)
		{
			using ( var driver = new DriverDF110( SelveRa.EnsureDataFolder(), null ) )
				foreach ( var connection in driver.GetInstruments( rescan ) )
				{
					DF100ExInstrument df;
					try
					{
						df = new DF100ExInstrument( connection );
					}
					catch
					{
						continue;
					}
					yield return df;
				}
		}

		public string InstrumentName
		{
			get
			{
				return "Selvera DF100 Ex";
			}
		}

		public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan)
		{
			return Detect( rescan );
		}
	}
}
