using System;
using System.ComponentModel;
using System.IO;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
  /// <summary>
  /// This is an abstract base class to implement ICanMeasureConfiguration.
  /// </summary>
  public abstract class MeasureConfiguration : ICanMeasureConfiguration, ICanCalibrateConfiguration
  {
    #region Implement ICanMeasureConfiguration interface

    /// <summary>
    /// Calibration Mandatory: when this value is set to true, the user is can no longer
    /// ignore the calibration status.
    /// </summary>
    [Description("Calibration Mandatory: when this value is set to true, the user is can no longer ignore the calibration status..")]
    [Category("Requirements")]
    public bool CalibrationMandatory { get; set; }

    /// <summary>
    /// The calibration interval.
    /// </summary>
    [Description("The calibration interval.")]
    [Category("Requirements")]
    public abstract TimeSpan CalibrationInterval { get; }

    /// <summary>
    /// Every instrument's configuration fixes its own interval (the overrides are get-only), so
    /// the interface setter has nothing to store.
    /// </summary>
    TimeSpan ICanCalibrateConfiguration.CalibrationInterval
    {
      get { return CalibrationInterval; }
      set { throw new NotSupportedException("The calibration interval is fixed by the instrument configuration."); }
    }

    /// <summary>
    /// Ignore calibration: when calibration is not valid you can ignore the state and
    /// continue measuring by setting this flag to true..
    /// </summary>
    [Description("Ignore calibration: when calibration is not valid you can ignore the state and continue measuring by setting this flag to true..")]
    [Category("Requirements")]
    public abstract bool IgnoreCalibration { get; set; }

    /// <summary>
    /// The interval between measurement repeats.
    /// </summary>
    [Description("The interval between measurement repeats.")]
    [Category("General")]
    public TimeSpan Interval { get; set; }

    /// <summary>
    /// If set to TRUE outliers are removed from the returned set.
    /// </summary>
    [Description("If set to TRUE outliers are removed from the returned set.")]
    [Category("General")]
    [DefaultValue(true)]
    public bool RemoveOutliers { get; set; }

    /// <summary>
    /// The number of measurements to average.
    /// </summary>
    [Description("The number of measurements to average.")]
    [Category("General")]
    [DefaultValue(4)]
    public int Average { get; set; }

    /// <summary>
    /// If set to TRUE, texture is included in the measurement process.
    /// </summary>
    [Description("If set to TRUE, texture is included in the measurement process.")]
    [Category("General")]
    [DefaultValue(true)]
    public virtual bool Texture { get; set; }

    /// <summary>
    /// If set to TRUE, texture is supported.
    /// </summary>
    [Browsable(false)]
    public abstract bool TextureSupported { get; }

    /// <summary>
    /// If set to TRUE, images are returned during measurement.
    /// </summary>
    [Description("If set to TRUE, images are returned during measurement.")]
    [Category("Pictures")]
    [DefaultValue(false)]
    public virtual bool Pictures { get; set; }

    /// <summary>
    /// If set to TRUE, pictures are supported.
    /// </summary>
    [Browsable(false)]
    public abstract bool PicturesSupported { get; }

    /// <summary>
    /// Provide also the measurements on which the average has been based.
    /// </summary>
    [Description("Provide also the measurements on which the average has been based.")]
    [Category("General")]
    [DefaultValue(false)]
    public bool Originals { get; set; }

    /// <summary>
    /// Naming format for the original measurements. @The default "{NAME}#{ROT}"
    /// will be used if not specified.
    /// </summary>
    [Description(@"Naming format for the original measurements. @The default ""{NAME}#{ROT}"" will be used if not specified.")]
    [Category("General")]
    [DefaultValue("")]
    public string OriginalNaming { get; set; }

    /// <summary>
    /// The maximum count of measurements attempts before AVERAGECOUNT is achieved
    /// taking REMOVEOUTLIERS into account.
    /// </summary>
    [Description("The maximum count of measurements attempts before AVERAGECOUNT is achieved taking REMOVEOUTLIERS into account.")]
    [Category("General")]
    [DefaultValue(8)]
    public int Attempts { get; set; }

    /// <summary>
    /// If set to TRUE, device or surface rotation is advised between repeats.
    /// </summary>
    [Description("If set to TRUE, device or surface rotation is advised between repeats.")]
    [Category("General")]
    [DefaultValue(true)]
    public bool Rotation
    { get; set; }

    /// <summary>
    /// Timeout for lifting the device for movement and/or rotation. If set then the movement
    /// and/or rotation is regarded as optional and measurement continues after this
    /// time has passed.
    /// </summary>
    [Description("Timeout for lifting the device for movement and/or rotation. If set then the movement and/or rotation is regarded as optional and measurement continues after this time has passed.")]
    [Category("General")]
    public TimeSpan LiftTimeout
    { get; set; }

    /// <summary>
    /// Empty, or the file path to the sound, to be played after one measurement
    /// is performed.
    /// </summary>
    [Description("Empty, or the file path to the sound, to be played after one measurement is performed.")]
    [Category("Feedback")]
    [DefaultValue(null)]
    public string Sound
    { get; set; }

    /// <summary>
    /// Perform a beep, if a sound has been specified.
    /// </summary>
    /// <param name="asynchronous">Specify if you want to continue or wait for the sound to finish.</param>
    public void Beep(bool asynchronous)
    {
      // Nothing is raised unless a handler is attached, Sound is set and the file exists at call
      // time; a missing file is skipped without any error.
      if ((PerformBeep != null) && (Sound != null) && File.Exists(Sound))
      {
        // This class plays nothing itself; the handler plays the sound and should honour the
        // asynchronous flag to either return at once or wait.
        PerformBeep(this, new PerformBeepArguments(asynchronous, Sound));
      }
    }

    /// <summary>
    /// Copy carries subscribers over, since the delegate field is cloned along with the other
    /// fields.
    /// </summary>
    public event EventHandler<PerformBeepArguments> PerformBeep;

    /// <summary>
    /// Ask for confirmation before metrologically verifying.
    /// </summary>
    public abstract bool ConfirmFinish { get; set; }

    /// <summary>
    /// The batch name, identifying several measurements belonging to the same group or series.
    /// This may for instance be employed to indicate so-called PA numbers.
    /// </summary>
    [Description("The batch name, identifying several measurements belonging to the same group or series.\nThis may for instance be employed to indicate so-called PA numbers.")]
    [Category("General")]
    [DefaultValue(null)]
    public string Batch { get; set; }

    #endregion Implement ICanMeasureConfiguration interface

    /// <summary>
    /// Return a shallow copy of myself.
    /// </summary>
    public virtual ICanMeasureConfiguration Copy()
    {
      // Shallow: value-type and string properties become independent, but PerformBeep subscribers
      // and any reference-type fields of derived classes are shared with the original.
      return MemberwiseClone() as ICanMeasureConfiguration;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public MeasureConfiguration()
    {
      // DefaultValue attributes set nothing at run time, so these assignments supply the real
      // start values and must stay in step with the attributes. Repeats are one second apart.
      Interval = new TimeSpan(0, 0, 1);
      RemoveOutliers = true;
      Average = 4;
      // With these defaults, up to 8 attempts may be made to gather 4 readings for the average, so
      // at most 4 can be rejected as outliers.
      Attempts = 8;
      Rotation = true;
      Texture = true;
      // Zero leaves the lift timeout unset, so movement or rotation is not treated as optional.
      LiftTimeout = TimeSpan.Zero;
      Sound = null;
      Batch = null;
    }
  }
}
