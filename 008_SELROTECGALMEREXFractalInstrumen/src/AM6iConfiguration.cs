using System;
using System.ComponentModel;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// AM6i instrument configuration (the BYK-mac i configuration without the uncorrected spectra).
    /// </summary>
    public class AM6iConfiguration : MeasureConfiguration
    {
        /// <summary>
        /// Gets or sets the UNC path of the image vault. NOTE: Choose a location which is accessible by all who need to be able to view as you cannot change it afterwards.
        /// <para>Example "R:\Tcc-pictures\Lab Requests\2012\{BATCH}\{INSTRUMENTID}\{DATE}".</para>
        /// <para>The final path will then be named similar to "R:\Tcc-pictures\Lab Requests\2012\PA35125\1029274\2012-10-17"</para>
        /// </summary>
        [DefaultValue(null)]
        [Category("Pictures")]
        [Description("Gets or sets the UNC path of the image vault. NOTE: Choose a location which is accessible by all who need to be able to view as you cannot change it afterwards." +
            "\nExample \"R:\\Tcc-pictures\\Lab Requests\\2012\\{BATCH}\\{INSTRUMENTID}\\{DATE}\"." +
            "\nThe final path will then be named similar to \"R:\\Tcc-pictures\\Lab Requests\\2012\\PA35125\\1029274\\2012-10-17\"")]
        public String ImageVault { get; set; }

        /// <summary>
        /// Gets or sets the diffuse image file name format without path nor extension (default when empty: "{NAME}#{ROT}_{DATE}{TIME}_Dif").
        /// </summary>
        [DefaultValue("{NAME}_Dif")]
        [Category("Pictures")]
        [Description("Gets or sets the diffuse image file name format without path nor extension (default when empty: \"{NAME}#{ROT}_{DATE}{TIME}_Dif\").")]
        public String ImageDiffFormat { get; set; }

        /// <summary>
        /// Gets or sets the 15° directional image file name format without path nor extension (default when empty: "{NAME}#{ROT}_{DATE}{TIME}_A15").
        /// </summary>
        [DefaultValue("{NAME}_A15")]
        [Category("Pictures")]
        [Description("Gets or sets the 15° directional image file name format without path nor extension (default when empty: \"{NAME}#{ROT}_{DATE}{TIME}_A15\").")]
        public String ImageA15Format { get; set; }

        /// <summary>
        /// Gets or sets the 45° directional image file name format without path nor extension (default when empty: "{NAME}#{ROT}_{DATE}{TIME}_A45").
        /// </summary>
        [DefaultValue("{NAME}_A45")]
        [Category("Pictures")]
        [Description("Gets or sets the 45° directional image file name format without path nor extension (default when empty: \"{NAME}#{ROT}_{DATE}{TIME}_A45\").")]
        public String ImageA45Format { get; set; }

        /// <summary>
        /// Gets or sets the 75° directional image file name format without path nor extension (default when empty: "{NAME}#{ROT}_{DATE}{TIME}_A75").
        /// </summary>
        [DefaultValue("{NAME}_A75")]
        [Category("Pictures")]
        [Description("Gets or sets the 75° directional image file name format without path nor extension (default when empty: \"{NAME}#{ROT}_{DATE}{TIME}_A75\").")]
        public String ImageA75Format { get; set; }

        /// <summary>
        /// If set to TRUE, calibration will be regulated via Calibration App settings instead of instrument calibration settings.
        /// </summary>
        [DefaultValue(true)]
        [Category("Requirements")]
        [Description("If set to TRUE, calibration will be regulated via Calibration App settings instead of instrument calibration settings.")]
        public Boolean UseCalibrationAppSettings { get; set; }

        /// <summary>
        /// If set to TRUE, failed calibration checks will be ignored during measuring.
        /// </summary>
        [DefaultValue(false)]
        [Category("Overrides")]
        [Description("If set to TRUE, failed calibration checks will be ignored during measuring.")]
        public override Boolean IgnoreCalibration { get; set; }

        /// <summary>
        /// If set to TRUE, failed body temperature checks will be ignored during measuring.
        /// </summary>
        [DefaultValue(false)]
        [Category("Overrides")]
        [Description("If set to TRUE, failed body temperature checks will be ignored during measuring.")]
        public Boolean IgnoreBodyTemperature { get; set; }

        /// <summary>
        /// If set to TRUE, failed panel temperature checks will be ignored during measuring.
        /// </summary>
        [DefaultValue(false)]
        [Category("Overrides")]
        [Description("If set to TRUE, failed panel temperature checks will be ignored during measuring.")]
        public Boolean IgnorePanelTemperature { get; set; }

        /// <summary>
        /// Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.
        /// </summary>
        [DefaultValue(false)]
        [Category("Feedback")]
        [Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
        public override Boolean ConfirmFinish { get; set; }

        /// <summary>
        /// If set to TRUE, raw texture is included in the measurement process.
        /// </summary>
        [DefaultValue(false)]
        [Category("General")]
        [Description("If set to TRUE, raw texture is included in the measurement process.")]
        public Boolean RawTextureData { get; set; }

        /// <summary>
        /// Gets the outlier detection thresholds which define the way certain reflection values are considered outliers.
        /// </summary>
        [Browsable(false)]
        public AM6iOutlierThresholds OutlierThresholds { get { return AM6iOutlierThresholds.Default; } }

        /// <summary>
        /// Builds up a new instance of a <see cref="AM6iConfiguration"/>.
        /// </summary>
        public AM6iConfiguration()
        {
            // A DefaultValue attribute only informs designers and serializers and never assigns
            // anything, so the real starting value of each property comes from this constructor.
            // The vault begins as a local folder, while its attribute declares null.
            this.ImageVault = @"C:\Temp";
            // Texture is turned on because this instrument reports TextureSupported as true. Set
            // it to false to leave texture out of the run for a configuration.
            this.Texture = true;
            // Without this assignment the auto-property would start as false, its type's default.
            // Setting it here matches the attribute's declared default of true, so calibration
            // starts under the Calibration App settings.
            this.UseCalibrationAppSettings = true;
            // Outlier removal starts on. It relies on OutlierThresholds, which always returns
            // AM6iOutlierThresholds.Default and cannot be changed per instance.
            this.RemoveOutliers = true;
        }

        /// <summary>
        /// The minimum body temperature at which the instrument operates correctly.
        /// </summary>
        [Description("The minimum body temperature at which the instrument operates correctly.")]
        [Category("Requirements")]
        public Double MinimumBodyTemperature { get { return 5.0; } }

        /// <summary>
        /// The maximum body temperature at which the instrument operates correctly.
        /// </summary>
        [Description("The maximum body temperature at which the instrument operates correctly.")]
        [Category("Requirements")]
        public Double MaximumBodyTemperature { get { return 45.0; } }

        /// <summary>
        /// The minimum panel temperature at which the instrument operates correctly.
        /// </summary>
        [Description("The minimum panel temperature at which the instrument operates correctly.")]
        [Category("Requirements")]
        public Double MinimumPanelTemperature { get { return 5.0; } }

        /// <summary>
        /// The maximum panel temperature at which the instrument operates correctly.
        /// </summary>
        [Description("The maximum panel temperature at which the instrument operates correctly.")]
        [Category("Requirements")]
        public Double MaximumPanelTemperature { get { return 45.0; } }

        /// <summary>
        /// The calibration interval.
        /// </summary>
        [Description("The calibration interval.")]
        [Category("Requirements")]
        public override TimeSpan CalibrationInterval { get { return TimeSpan.FromDays(25.0); } }

        /// <summary>
        /// Gets if the given instrument is able to provide texture analysis.
        /// </summary>
        public override bool TextureSupported { get { return true; } }

        /// <summary>
        /// Gets if the given instrument is able to provide generation of pictures.
        /// </summary>
        public override bool PicturesSupported { get { return true; } }
    }
}
