/*
 * Describes the measurement settings of the SF600Ex instrument on top of the MeasureConfiguration
 * base. The constructor sets a five-second lift timeout and an average of two readings. The
 * calibration state, reference availability and last calibration date can only be set from within
 * the assembly. Calibration interval, outlier thresholds, texture and picture support are fixed
 * read-only values, so callers cannot change them.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System;
    using System.ComponentModel;

    using SELROTEC.GALMEREX.Fractal.Helper;

    /// <summary>
    /// This is a <see cref="ICanMeasureConfiguration"/> configuration interface for <see cref="SF600ExInstrument"/>.
    /// </summary>
    public class SF600ExConfiguration : MeasureConfiguration
    {
        public SF600ExConfiguration()
        {
            // With Average 2, each measurement session fills two reading slots before averaging.
            // LiftTimeout bounds the countdown that PositionAndMeasure shows before a repositioned
            // reading.
            this.LiftTimeout = TimeSpan.FromSeconds(5);
            this.Average = 2;
        }

        [Description("Indication if the device is calibrated.")]
        [Category("Info")]
        public bool Calibrated { get; internal set; }

        [Description("Indication if the required reference file is stored on the system, if not contact the instrument specialist.")]
        [Category("Info")]
        public bool ReferenceAvailable { get; internal set; }

        [Description("The last calibration date, if no calibration was performed on this system the date is set to a low default.")]
        [Category("Requirements")]
        public DateTime LastCalibration { get; internal set; }

        /// <inheritdoc/>
        [Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
        [Category("Feedback")]
        [DefaultValue(false)]
        public override bool ConfirmFinish { get; set; }

        /// <summary>
        /// Hidden from property grids and always returns SF600ExOutlierThresholds.Default, so
        /// thresholds cannot be tuned per instance.
        /// </summary>
        [Browsable(false)]
        public SF600ExOutlierThresholds OutlierThresholds
        {
            get
            {
                return SF600ExOutlierThresholds.Default;
            }
        }

        /// <inheritdoc/>
        public override bool IgnoreCalibration { get; set; }

        /// <inheritdoc/>
        [Description("The calibration interval specified in days")]
        [Category("Calibration")]
        public override TimeSpan CalibrationInterval
        {
            get
            {
                // Fixed at seven days with no setter; the base instrument adds it to the last
                // calibration time to decide whether a measurement counts as calibrated.
                return TimeSpan.FromDays(7d);
            }
        }

        /// <inheritdoc/>
        public override bool TextureSupported
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public override bool PicturesSupported
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc/>
        [Browsable(false)]
        public override bool Texture
        {
            get
            {
                // Hidden and fixed to false, matching TextureSupported returning false.
                return false;
            }
        }

        /// <inheritdoc/>
        [Browsable(false)]
        public override bool Pictures
        {
            get
            {
                // Hidden and fixed to false, matching PicturesSupported returning false.
                return false;
            }
        }
    }
}
