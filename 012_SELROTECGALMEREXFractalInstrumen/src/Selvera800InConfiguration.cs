/*
 * Holds measurement settings and device information for a Selvera 800 In instrument, layered on
 * MeasureConfiguration. Calibrated, RemainingCalibration, ReferenceAvailable and LastCalibration
 * have internal setters and are filled by Selvera800InInstrument when it builds this object.
 * FindOutliers casts its configuration to this type to read OutlierThresholds. CalibrationInterval
 * uses the instrument's interval when one was set and eight hours otherwise.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class Selvera800InConfiguration : Helper.MeasureConfiguration
    {
        /// <summary>
        /// A lift timeout of five seconds; Average of 2 makes each result hold two readings in its
        /// Originals array.
        /// </summary>
        public Selvera800InConfiguration() : base()
        {
            LiftTimeout = TimeSpan.FromSeconds(5);
            Average = 2;
        }
        
        [Description("Indication if the device is calibrated.")]
        [Category("Info")]
        public bool Calibrated { get; internal set; }
        /// <summary>
        /// Null when the instrument reported no remaining time and the base instrument supplied
        /// none.
        /// </summary>
        [Description("Remaining calibration time when connection is created (in minutes).")]
        [Category("Info")]
        public double? RemainingCalibration { get; internal set; }
        [Description("Indication if the required reference file is stored on the system (True), if not (False) contact the instrument specialist.")]
        [Category("Requirements")]
        public bool ReferenceAvailable { get; internal set; }

        /// <summary>
        /// Set to DateTime.MinValue when the instrument reports no last calibration.
        /// </summary>
        [Description("The last calibration date, if no calibration was performed on this system the date is set to a low default.")]
        [Category("Requirements")]
        public DateTime LastCalibration { get; internal set; }
       

        [Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
        [Category("Feedback")]
        [DefaultValue(false)]
        public override bool ConfirmFinish { get; set; }

        /// <summary>
        /// Read by FindOutliers; each call returns the shared static Default, so every
        /// configuration compares against the same limits.
        /// </summary>
        [Browsable(false)]
        public Selvera800InOutlierThresholds OutlierThresholds { get { return Selvera800InOutlierThresholds.Default; } }

        [Description("When calibration is not valid you can ignore the state by setting this flag to true.")]
        [Category("Calibration")]
        [DefaultValue(false)]
        public override bool IgnoreCalibration { get; set; }

        [Description("The calibration interval specified in hours")]
        [Category("Calibration")]
        public override TimeSpan CalibrationInterval {
            // e.g. a status interval of "24" becomes 24 hours here; without one the result is 8
            // hours.
            get
            {
                var interval = InstrumentCalibrationInterval;
                return (interval).HasValue ? interval.Value : TimeSpan.FromHours(8);
            }
        }

        /// <summary>
        /// Set while the instrument builds the configuration; the private getter keeps the raw,
        /// possibly null, value hidden.
        /// </summary>
        internal TimeSpan? InstrumentCalibrationInterval { private get; set; }
        
        /// <summary>
        /// No texture or picture capture; the switches are fixed to false and hidden.
        /// </summary>
        public override bool TextureSupported { get { return false; } }
        public override bool PicturesSupported { get { return false; } }
        [Browsable(false)]
        public override bool Texture { get { return false; } }
        [Browsable(false)]
        public override bool Pictures { get { return false; } }
    }
}
