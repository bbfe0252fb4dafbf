/*
 * Instrument contract adding calibration to connection, with last and next calibration times.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal
{
	public interface ICanCalibrate : ICanConnect
	{
		ICanCalibrateConfiguration Configuration { get; }
		DateTime? LastCalibrated { get; }
		bool Calibrate();
		DateTime? NextCalibration { get; }
	}
}
