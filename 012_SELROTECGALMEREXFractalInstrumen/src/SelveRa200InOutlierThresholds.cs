namespace SELROTEC.GALMEREX.Fractal.Instruments {
    /// <summary>
    /// This class provides the threshold settings to determine if a measurement better be ignored in the calculation of the average
    /// </summary>
    /// <include file='../Documentation/Drivers.xml' path='drivers/driver/named[@name="Selvera200InOutlierThresholds"]/*' />
    public class Selvera200InOutlierThresholds {
        /// <summary>
        /// The same 0.8 dEab threshold is applied to every geometry. Because Default is a single
        /// shared instance, every configuration sees the same thresholds.
        /// </summary>
        private readonly Selvera200In<double> _color = Selvera200InFactory.Create(0.8);

        public static Selvera200InOutlierThresholds Default { get; } = new Selvera200InOutlierThresholds();

        public Selvera200In<double> Color {
            get { return _color; }
        }
    }
}
