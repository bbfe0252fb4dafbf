using SELROTEC.GALMEREX.Fractal.Helper;
using System;
using System.ComponentModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Auto documentation generation does not document properties when declared in an interface,
    /// therefore they are agains declared here.
    /// </summary>
    public class Selvera200ExConfiguration : MeasureConfiguration
    {
        public Selvera200ExConfiguration()
        {
            // Five-second lift timeout.
            LiftTimeout = new TimeSpan(0, 0, 0, 5);
            // Two readings are averaged by default, so UpdateAverage takes the running-mean path.
            Average = 2;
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
        /// Get the <see cref="Selvera200ExOutlierThresholds"/>.
        /// </summary>
        [Browsable(false)]
        public Selvera200ExOutlierThresholds OutlierThresholds => Selvera200ExOutlierThresholds.Default;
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
        public override TimeSpan CalibrationInterval => TimeSpan.FromDays(7);

        /// <summary>
        /// Indicates if texture is supported.
        /// </summary>
        public override bool TextureSupported => false;
        /// <summary>
        /// Indicates if capturing images is supported.
        /// </summary>
        public override bool PicturesSupported => false;
        /// <summary>
        /// Indication whether to retrieve the scattering profile.
        /// </summary>
        [Browsable(false)]
        public override bool Texture => false;
        /// <summary>
        /// Indication whether to capture images.
        /// </summary>
        [Browsable(false)]
        public override bool Pictures => false;
    }
}
