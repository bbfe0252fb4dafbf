/*
 * Holds measurement settings and device information for an Ex instrument on top of
 * MeasureConfiguration. The Info and Requirements properties have internal setters, so they are
 * filled from inside this assembly and are read-only for property-grid users. The calibration
 * interval falls back to eight hours when the instrument gave none. Texture and pictures are fixed
 * off, and the outlier thresholds always come from the threshold type's static Default.
 */
using SELROTEC.GALMEREX.Fractal.Helper;
using System;
using System.ComponentModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class Selvera800ExConfiguration : MeasureConfiguration
    {
        /// <summary>
        /// Overrides the base defaults with a five-second lift timeout and an Average of 2.
        /// </summary>
        public Selvera800ExConfiguration()
            : base()
        {
            LiftTimeout = TimeSpan.FromSeconds(5);
            Average = 2;
        }

        [Description("Indication if the device is calibrated.")]
        [Category("Info")]
        public bool Calibrated { get; internal set; }
        [Description("Remaining calibration time when connection is created (in minutes).")]
        [Category("Info")]
        public double? RemainingCalibration { get; internal set; }
        [Description("Indication if the required reference file is stored on the system, if not contact the instrument specialist.")]
        [Category("Info")]
        public bool ReferenceAvailable { get; internal set; }
        /// <summary>
        /// Holds whatever value the setting code assigns; this class keeps no default of its own
        /// here.
        /// </summary>
        [Description("The last calibration date, if no calibration was performed on this system the date is set to a low default.")]
        [Category("Requirements")]
        public DateTime LastCalibration { get; internal set; }

        [Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
        [Category("Feedback")]
        [DefaultValue(false)]
        public override bool ConfirmFinish { get; set; }

        /// <summary>
        /// Hidden from the property grid; each call returns the same static Default instance, so
        /// nothing here is per configuration.
        /// </summary>
        [Browsable(false)]
        public Selvera800ExOutlierThresholds OutlierThresholds { get { return Selvera800ExOutlierThresholds.Default; } }

        [Description("When calibration is not valid you can ignore the state by setting this flag to true.")]
        [Category("Calibration")]
        [DefaultValue(false)]
        public override bool IgnoreCalibration { get; set; }

        [Description("The calibration interval specified in hours")]
        [Category("Calibration")]
        public override TimeSpan CalibrationInterval
        {
            // A set instrument interval wins, e.g. 12 hours gives 12 hours; when it is null the
            // result is 8 hours.
            get
            {
                var interval = InstrumentCalibrationInterval;
                return (interval).HasValue ? interval.Value : TimeSpan.FromHours(8);
            }
        }

        /// <summary>
        /// The getter is private, so outside code can only set it and reads the effective value
        /// through CalibrationInterval.
        /// </summary>
        internal TimeSpan? InstrumentCalibrationInterval { private get; set; }

        /// <summary>
        /// Texture and pictures are reported as unsupported, and both switches always return false.
        /// </summary>
        public override bool TextureSupported { get { return false; } }
        public override bool PicturesSupported { get { return false; } }
        [Browsable(false)]
        public override bool Texture { get { return false; } }
        [Browsable(false)]
        public override bool Pictures { get { return false; } }
    }
}
