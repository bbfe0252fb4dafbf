/*
 * Holds one instrument type's settings, annotated with System.ComponentModel attributes so a
 * property grid can group, describe or hide them. The constructor fixes body and panel temperature
 * bounds at 0 to 60. Calibration interval, texture support and picture support are constant
 * overrides. Callers can change only the two ignore flags and the feedback flag.
 */
using System;
using System.ComponentModel;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class AutomatchicVisionConfiguration : MeasureConfiguration
	{
		private readonly int _calibrationInterval;

        /// <summary>
        /// The temperature properties have private setters, so the values set here hold for the
        /// object's lifetime unless this class changes them.
        /// </summary>
        public AutomatchicVisionConfiguration()
            : base()
        {
            MinimumBodyTemperature = 0;
            MaximumBodyTemperature = 60;
            MinimumPanelTemperature = 0;
            MaximumPanelTemperature = 60;
        }

        /// <summary>
        /// Browsable(false) keeps this out of a property grid, and the getter reads
        /// AutomatchicVisionOutlierThresholds.Default each time instead of storing a value.
        /// </summary>
        [Browsable(false)]
        public AutomatchicVisionOutlierThresholds OutlierThresholds
        {
            get { return AutomatchicVisionOutlierThresholds.Default; }
        }

        #region Measurement diagnostic settings

        [Description("Minimum body temperature (not available).")]
        [Category("Temperature settings")]
        public double MinimumBodyTemperature { get; private set; }

        [Description("Maximum body temperature (not available).")]
        [Category("Temperature settings")]
        public double MaximumBodyTemperature { get; private set; }

        [Description("Minimum panel temperature.")]
        [Category("Temperature settings")]
        [DefaultValue(-10.0)]
        public double MinimumPanelTemperature { get; private set; }

        [Description("Maximum panel temperature.")]
        [Category("Temperature settings")]
        [DefaultValue(60.0)]
        public double MaximumPanelTemperature { get; private set; }

        #endregion

        #region Behavior settings

        /// <summary>
        /// As an overriding auto-property, this keeps its own backing value in this class.
        /// </summary>
        [Description("If set to TRUE, failed calibration checks will be ignored during measuring.")]
        [Category("Overrides")]
        [DefaultValue(false)]
        public override bool IgnoreCalibration { get; set; }

        [Description("If set to TRUE, failed panel temperature checks will be ignored during measuring.")]
        [Category("Overrides")]
        [DefaultValue(false)]
        public bool IgnorePanelTemperature { get; set; }

		[Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
		[Category("Feedback")]
		[DefaultValue(false)]
		public override bool ConfirmFinish { get; set; }

		[Description("Minimum body temperature (not available).")]
		[Category("Temperature settings")]
		public override TimeSpan CalibrationInterval
		{
			// Fixed at seven days with no setter, so it cannot be configured.
			get
			{
				return TimeSpan.FromDays(7);
			}
		}

		[Description("Instrument can measure texture.")]
		[Category("Instrument options")]
		public override bool TextureSupported
		{
			// Constant false, as PicturesSupported below is too.
			get
			{
				return false;
			}
		}

		[Description("Instrument can take pictures.")]
		[Category("Instrument options")]
		public override bool PicturesSupported
		{
			get
			{
				return false;
			}
		}

        #endregion
    }
}
