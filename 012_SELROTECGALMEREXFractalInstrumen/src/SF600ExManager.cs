/*
 * Registers SF600 detection with MEF as an IInstrumentManager. Detect is lazy: the DriverSF600 on
 * the SelveRa data folder opens only when enumerated, yields one instrument per connection, skips
 * connections whose constructor throws, and is disposed when enumeration ends.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using AN.Drivers.SelveRa;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Export(typeof(IInstrumentManager))]
	public class SF600ExManager
		: IInstrumentManager
	{
		public static IEnumerable<SF600ExInstrument> Detect(bool rescan)
		{
			using ( var driver = new DriverSF600( SelveRa.EnsureDataFolder(), null ) )
				foreach ( var connection in driver.GetInstruments( rescan ) )
				{
					SF600ExInstrument sf;
					try
					{
						sf = new SF600ExInstrument( connection );
					}
					catch
					{
						continue;
					}
					yield return sf;
				}
		}

		public string InstrumentName
		{
			get
			{
				return "Selvera SF600 Ex";
			}
		}

		public IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan)
		{
			return Detect( rescan );
		}
	}
}
