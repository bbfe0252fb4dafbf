namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Use DC800+ specific factory to create a specific instance of this class.
    /// </summary>
    public class Selvera800ExOutlierThresholds
    {
        /// <summary>
        /// Shared by every configuration, so changing its values would affect all instruments.
        /// </summary>
        private static readonly Selvera800ExOutlierThresholds @default = new Selvera800ExOutlierThresholds();
        /// <summary>
        /// The pre-initialized instance with no specific.
        /// </summary>
        public static Selvera800ExOutlierThresholds Default => @default;
        /// <summary>
        /// Each colour component gets the same threshold of 0.8; FindOutliers flags a reading whose
        /// difference exceeds it.
        /// </summary>
        private readonly Selvera800Ex<double> _color = Selvera800ExFactory.Create<double>(0.8);
        /// <summary>
        /// the color component of the threshold.
        /// </summary>
        public Selvera800Ex<double> Color => _color;
    }
}
