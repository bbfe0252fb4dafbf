using SELROTEC.GALMEREX.Fractal.Helper;
using System;
using System.Linq;
using System.ComponentModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class DF100InConfiguration : MeasureConfiguration
    {
        public DF100InConfiguration()
        {
            // Two readings are averaged by default, which makes outlier detection meaningful.
            this.LiftTimeout = TimeSpan.FromSeconds(5);
            // Each measurement result sizes its Originals array from this value.
            this.Average = 2;
        }
        
        /// <summary>
        /// Indication if the device is calibrated.
        /// </summary>
        [Description("Indication if the device is calibrated.")]
        [Category("Info")]
        public bool Calibrated { get; internal set; }

        /// <summary>
        /// Indication if the required reference file is stored on the system, if not contact the instrument specialist.
        /// </summary>
        [Description("Indication if the required reference file is stored on the system, if not contact the instrument specialist.")]
        [Category("Info")]
        public bool ReferenceAvailable { get; internal set; }

        /// <summary>
        /// The last calibration date, if no calibration was performed on this system the date is set to a low default.
        /// </summary>
        [Description("The last calibration date, if no calibration was performed on this system the date is set to a low default.")]
        [Category("Requirements")]
        public DateTime LastCalibration { get; internal set; }

        /// <summary>
        /// Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.
        /// </summary>
        [Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
        [Category("Feedback")]
        [DefaultValue(false)]
        public override bool ConfirmFinish { get; set; }

        /// <summary>
        /// Always returns the shared default thresholds; per-configuration values are not
        /// supported.
        /// </summary>
        [Browsable(false)] 
        public DF100InOutlierThresholds OutlierThresholds { get { return DF100InOutlierThresholds.Default; } }

        /// <summary>
        /// When calibration is not valid you can ignore the state by setting this flag to true.
        /// </summary>
        [Description("When calibration is not valid you can ignore the state by setting this flag to true.")]
        [Category("Calibration")]
        [DefaultValue(false)]
        public override bool IgnoreCalibration { get; set; }

        /// <summary>
        /// The calibration interval specified in days
        /// </summary>
        [Description("The calibration interval specified in days")]
        [Category("Calibration")]
        public override TimeSpan CalibrationInterval { get { return TimeSpan.FromDays(7); } }

        /// <summary>
        /// Texture and pictures are fixed off, and their flags are hidden from the property grid to
        /// match.
        /// </summary>
        public override bool TextureSupported { get { return false; } }
        public override bool PicturesSupported { get { return false; } }

        [Browsable(false)]
        public override bool Texture { get { return false; } }
        
        [Browsable(false)]
        public override bool Pictures { get { return false; } }
    }
}
