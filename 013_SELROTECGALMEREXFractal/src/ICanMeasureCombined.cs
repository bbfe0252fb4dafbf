/*
 * One named measurement request that returns either two results as a pair or any number as a list.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
	public interface ICanMeasureCombined
	{
		System.Tuple<IMeasurementResult<IMeasurement>, IMeasurementResult<IMeasurement>> MeasureCombined(string name);
		IList<IMeasurementResult<IMeasurement>> MeasureCombinedList(string name);
	}
}
