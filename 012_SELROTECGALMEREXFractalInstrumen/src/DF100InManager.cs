/*
 * MEF-exported manager that lists DF100 In devices reported by a DF110 driver opened on the
 * SelveRa data folder. Detect is lazy, so the driver exists only while its sequence is being
 * enumerated and is disposed when enumeration finishes or stops.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Export(typeof(SELROTEC.GALMEREX.Fractal.IInstrumentManager))]
	public class DF100InManager : SELROTEC.GALMEREX.Fractal.IInstrumentManager
	{
		public static IEnumerable<DF100InInstrument> Detect(bool rescan)
		{
			using (var d = new AN.Drivers.SelveRa.DriverDF110(SelveRa.EnsureDataFolder()))
			{
				foreach (var item in d.GetInstruments(rescan))
				{
					DF100InInstrument instr;
					try
					{
						instr = new DF100InInstrument(item);
					}
					catch
					{
						// A connection whose instrument construction throws is skipped, so fewer
						// instruments can come back than the driver reports.
						continue;
					}

					yield return instr;
				}
			}
		}

		public string InstrumentName
		{
			get
			{
				return "Selvera DF100 In";
			}
		}

		public IEnumerable<SELROTEC.GALMEREX.Fractal.ICanMeasure<SELROTEC.GALMEREX.Fractal.IMeasurement>> DetectDevices(bool rescan)
		{
			return Detect(rescan);
		}
	}
}
