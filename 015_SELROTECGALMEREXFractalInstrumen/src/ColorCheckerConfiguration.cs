namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	using System;

	using SELROTEC.GALMEREX.Fractal.Helper;

	public class ColorCheckerConfiguration : MeasureConfiguration
	{
		/// <summary>
		/// Fixed at seven days; the base interval is overridden here.
		/// </summary>
		public override TimeSpan CalibrationInterval
		{
			get
			{
				return TimeSpan.FromDays(7);
			}
		}
	}
}
