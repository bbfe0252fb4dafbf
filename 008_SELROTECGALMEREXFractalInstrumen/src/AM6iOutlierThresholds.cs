/*
 * Holds fixed outlier thresholds for AM6i data. Colour thresholds are kept per geometry in an
 * AM6i<double> built from six values. Coarseness and glint thresholds are constants, exposed with
 * Category and Description attributes for display. A shared Default instance is available.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System.ComponentModel;

    public class AM6iOutlierThresholds
    {
        public static AM6iOutlierThresholds Default
        {
            get { return @default; }
        }

        /// <summary>
        /// Every instance is built the same way and nothing here changes its values, so Default is
        /// only a shared instance and not a special configuration.
        /// </summary>
        private static readonly AM6iOutlierThresholds @default = new AM6iOutlierThresholds();

        private readonly AM6i<double> color = AM6iFactory
            .Create<double>(1.4, 1.4, 1.2, 0.8, 0.5, 0.4);

        /// <summary>
        /// Because these are constants, every instance reports the same values.
        /// </summary>
        private const double coarseness = 0.4, diffuseCoarseness = 0.4,
            glints25 = 1.0, glints45 = 1.0, glints75 = 1.0;

        public AM6i<double> Color
        {
            get { return this.color; }
        }

        /// <summary>
        /// Returns the colour threshold for one geometry, the same value as Color[geometry].
        /// </summary>
        public double this[Geometry geometry]
        {
            get { return this.color[geometry]; }
        }

        [Category("Outlier thresholds"), Description("Coarseness")]
        public double Coarseness
        {
            get { return AM6iOutlierThresholds.coarseness; }
        }

        [Category("Outlier thresholds"), Description("Diffuse coarseness")]
        public double DiffuseCoarseness
        {
            get { return AM6iOutlierThresholds.diffuseCoarseness; }
        }

        [Category("Outlier thresholds"), Description("Glints 25°")]
        public double Glints25
        {
            get { return AM6iOutlierThresholds.glints25; }
        }

        [Category("Outlier thresholds"), Description("Glints 45°")]
        public double Glints45
        {
            get { return AM6iOutlierThresholds.glints45; }
        }

        [Category("Outlier thresholds"), Description("Glints 75°")]
        public double Glints75
        {
            get { return AM6iOutlierThresholds.glints75; }
        }
    }
}
