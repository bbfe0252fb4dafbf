/*
 * Supplies measurement settings for a color checker: weekly calibration, adjustable calibration
 * and finish flags, and no texture or picture support.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	using System;

	using SELROTEC.GALMEREX.Fractal.Helper;

	public class ColorCheckerConfiguration : MeasureConfiguration
	{
		public override TimeSpan CalibrationInterval
		{
			get
			{
				// This value is fixed because the property has no setter, unlike the two flags
				// below.
				return TimeSpan.FromDays(7);
			}
		}

		public override bool IgnoreCalibration { get; set; }

		public override bool ConfirmFinish { get; set; }

		public override bool TextureSupported { get { return false; } }

		public override bool PicturesSupported { get { return false; } }
	}
}
