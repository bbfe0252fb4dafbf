/*
 * Calibration settings: an interval between calibrations and two switches governing it.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal
{
	public interface ICanCalibrateConfiguration
	{
		TimeSpan CalibrationInterval { get; set; }
		bool IgnoreCalibration { get; set; }
		bool CalibrationMandatory { get; set; }
	}
}
