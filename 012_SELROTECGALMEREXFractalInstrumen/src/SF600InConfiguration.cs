namespace SELROTEC.GALMEREX.Fractal.Instruments {
    using System.ComponentModel;
    using Helper;
    using System;

    /// <summary>
    /// Supporting the picture scans provided by <see cref="SF600InManager"/>.
    /// </summary>
    /// <include file='../Documentation/Drivers.xml' path='drivers/driver/named[@name="SF600InConfiguration"]/*' />
    public class SF600InConfiguration : MeasureConfiguration {
        public SF600InConfiguration() {
            LiftTimeout = TimeSpan.FromSeconds(5);
            // Each measurement averages two readings by default. The result class sizes its
            // Originals array from this value.
            Average = 2;

        }
        #region IsCalibrated
        [Description("Indication if the device is calibrated.")]
        [Category("Info")]
        public bool Calibrated { get; internal set; }
        #endregion

        #region ReferenceAvailable
        [Description("Indication if the required reference file is stored on the system, if not contact the instrument specialist.")]
        [Category("Info")]
        public bool ReferenceAvailable { get; internal set; }
        #endregion

        #region CalibrationStatus

        /// <summary>
        /// When no calibration is known, the instrument sets this to DateTime.MinValue, so any
        /// calibration interval check treats the device as overdue.
        /// </summary>
        [Description("The last calibration date, if no calibration was performed on this system the date is set to a low default.")]
        [Category("Requirements")]
        public DateTime LastCalibration { get; internal set; }

        /// <summary>
        /// Gets or sets a value indicating whether use the feedback should confirm completion of an operation.
        /// </summary>
        /// <value><c>true</c> if feedback should confirmation from the user; <c>false</c>, after completion.</value>
        [Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
        [Category("Feedback")]
        [DefaultValue(false)]
        public override bool ConfirmFinish { get; set; }

        #region OutlierThresholds
        [Browsable(false)]
        public SF600InOutlierThresholds OutlierThresholds {
            // This always returns the shared default thresholds, so they cannot be set per
            // configuration.
            get { return SF600InOutlierThresholds.Default; }
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether the instrument should "skip" calibration validation.
        /// </summary>
        /// <value><c>true</c> if ignore calibration; otherwise, <c>false</c>.</value>
        /// <include file='../Documentation/Drivers.xml' path='drivers/driver/named[@name="SF600InConfig-Calibration"]/*' />
        [Description("When calibration is not valid you can ignore the state by setting this flag to true.")]
        [Category("Calibration")]
        [DefaultValue(false)]
        public override bool IgnoreCalibration { get; set; }

        [Description("The calibration interval specified in days")]
        [Category("Calibration")]
        public override TimeSpan CalibrationInterval {
            // The interval is fixed at seven days and has no setter, so users cannot change it.
            get { return TimeSpan.FromDays(7); }
        }
        #endregion

        /// <summary>
        /// Texture and pictures are not supported by this model. The matching flags always return
        /// false and are hidden from the property grid.
        /// </summary>
        public override bool TextureSupported {
            get { return false; }
        }

        public override bool PicturesSupported {
            get { return false; }
        }

        [Browsable(false)]
        public override bool Texture {
            get { return false; }
        }

        [Browsable(false)]
        public override bool Pictures {
            get { return false; }
        }
    }
}
