/*
 * Holds the AM3 instrument's measuring settings as properties, with attributes that describe and
 * group them for a property-grid style editor. Writable flags let users override the calibration
 * and temperature checks. The operating temperature limits, calibration interval and supported
 * features are getters that return fixed values. The constructor sets the starting values, because
 * DefaultValue attributes only describe defaults and do not assign them.
 */
using SELROTEC.GALMEREX.Fractal.Helper;
using System;
using System.ComponentModel;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class AM3Configuration : MeasureConfiguration
    {
        [Description("If set to TRUE, calibration will be regulated via Calibration App settings instead of instrument calibration settings.")]
        [Category("Requirements")]
        [DefaultValue(true)]
        public bool UseCalibrationAppSettings { get; set; }

        [Description("If set to TRUE, failed calibration checks will be ignored during measuring.")]
        [Category("Overrides")]
        [DefaultValue(false)]
        public override bool IgnoreCalibration { get; set; }

        [Description("If set to TRUE, failed body temperature checks will be ignored during measuring.")]
        [Category("Overrides")]
        [DefaultValue(false)]
        public bool IgnoreBodyTemperature { get; set; }

        [Description("If set to TRUE, failed panel temperature checks will be ignored during measuring.")]
        [Category("Overrides")]
        [DefaultValue(false)]
        public bool IgnorePanelTemperature { get; set; }

        [Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
        [Category("Feedback")]
        [DefaultValue(false)]
        public override bool ConfirmFinish { get; set; }

        [Browsable(false)]
        public AM3OutlierThresholds OutlierThresholds { get { return AM3OutlierThresholds.Default; } }

        public AM3Configuration()
        {
            // Texture starts false, matching TextureSupported, which returns false.
            Texture = false;
            // Without this line the auto-property would start false, despite its
            // DefaultValue(true).
            UseCalibrationAppSettings = true;
        }

        [Description("The minimum body temperature at which the instrument operates correctly.")]
        [Category("Requirements")]
        public double MinimumBodyTemperature {
            // The body and panel limits are fixed at 5 and 45 and have no setters, so they can't
            // be configured.
            get { return 5; }
        }

        [Description("The maximum body temperature at which the instrument operates correctly.")]
        [Category("Requirements")]
        public double MaximumBodyTemperature {
            get { return 45; }
        }

        [Description("The minimum panel temperature at which the instrument operates correctly.")]
        [Category("Requirements")]
        public double MinimumPanelTemperature {
            get { return 5; }
        }

        [Description("The maximum panel temperature at which the instrument operates correctly.")]
        [Category("Requirements")]
        public double MaximumPanelTemperature {
            get { return 45; }
        }

        [Description("The calibration interval.")]
        [Category("Requirements")]
        public override TimeSpan CalibrationInterval {
            // The interval is fixed at 28 days and has no setter here, so any base-class storage
            // for it is bypassed.
            get { return TimeSpan.FromDays(28); }
        }

        public override bool TextureSupported {
            get { return false; }
        }

        public override bool PicturesSupported {
            get { return false; }
        }
    }
}
