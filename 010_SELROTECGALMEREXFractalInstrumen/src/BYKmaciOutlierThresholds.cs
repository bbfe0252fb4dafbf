/*
 * Holds a fixed set of outlier threshold values and exposes them as read-only properties on one
 * shared instance reached through Default. Most thresholds are compile-time constants. The
 * per-geometry colour thresholds come from a six-value AM6i and are read through an indexer that
 * takes a Geometry. The Category and Description attributes group every threshold under "Outlier
 * thresholds" for tools that read System.ComponentModel attributes.
 */
using System;
using System.ComponentModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class BYKmaciOutlierThresholds
    {
        /// <summary>
        /// Callers get the same instance each time, created once when the type is initialized.
        /// </summary>
        public static BYKmaciOutlierThresholds Default { get { return BYKmaciOutlierThresholds.@default; } }
        private static readonly BYKmaciOutlierThresholds @default = new BYKmaciOutlierThresholds();

        /// <summary>
        /// Int32.MaxValue converted to double gives exactly 2147483647.0, far above every other
        /// threshold here.
        /// </summary>
        private const double intEmission = (double)Int32.MaxValue;

        private const double graininess = 5.0;

        /// <summary>
        /// Every sparkling grade, area and intensity threshold is 5.0 at each of the 15°, 45° and
        /// 75° angles.
        /// </summary>
        private const double sparklingGrade15 = 5.0;

        private const double sparklingGrade45 = 5.0;

        private const double sparklingGrade75 = 5.0;

        private const double sparklingArea15 = 5.0;

        private const double sparklingArea45 = 5.0;

        private const double sparklingArea75 = 5.0;

        private const double sparklingIntensity15 = 5.0;

        private const double sparklingIntensity45 = 5.0;

        private const double sparklingIntensity75 = 5.0;

        /// <summary>
        /// Both coarseness thresholds are 0.4, and every glints threshold is 1.0.
        /// </summary>
        private const double coarseness = 0.4;

        private const double diffuseCoarseness = 0.4;

        private const double glints25 = 1.0;

        private const double glints45 = 1.0;

        private const double glints75 = 1.0;

        
        /// <summary>
        /// Six colour thresholds are passed in order: 1.4, 1.4, 1.2, 0.8, 0.5, 0.4. AM6i decides
        /// which geometry each position belongs to.
        /// </summary>
        readonly AM6i<double> color = AM6iFactory.Create<double>(1.4, 1.4, 1.2, 0.8, 0.5, 0.4);

        public AM6i<double> Color { get { return color; } }

        /// <summary>
        /// The getter casts the AM6i to GeometriesBase&lt;double&gt; so it can index by Geometry.
        /// That cast only works if AM6iFactory returns an object of that type.
        /// </summary>
        public double this[Geometry geometry]
        {
            get { return ((GeometriesBase<double>)this.color)[geometry]; }
        }

        /// <summary>
        /// Each property below simply returns its constant, so no instance can hold different
        /// values.
        /// </summary>
        [Category("Outlier thresholds"), Description("Coarseness")]
        public double Coarseness { get { return coarseness; } }

        [Category("Outlier thresholds"), Description("Diffuse coarseness")]
        public double DiffuseCoarseness { get { return diffuseCoarseness; } }
        
        [Category("Outlier thresholds"), Description("Glints 25°")]
        public double Glints25 { get { return glints25; } }

        [Category("Outlier thresholds"), Description("Glints 45°")]
        public double Glints45 { get { return glints45; } }

        [Category("Outlier thresholds"), Description("Glints 75°")]
        public double Glints75 { get { return glints75; } }
                
        [Category("Outlier thresholds"), Description("IntEmission")]
        public double IntEmission { get { return intEmission; } }

        [Category("Outlier thresholds"), Description("Graininess")]
        public double Graininess { get { return graininess; } }

        [Category("Outlier thresholds"), Description("Sparkling Area 15°")]
        public double SparklingArea15 { get { return sparklingArea15; } }
        [Category("Outlier thresholds"), Description("Sparkling Grade 15°")]
        public double SparklingGrade15 { get { return sparklingGrade15; } }
        [Category("Outlier thresholds"), Description("Sparkling Intesity 15°")]
        public double SparklingIntensity15 { get { return sparklingIntensity15; } }

        [Category("Outlier thresholds"), Description("Sparkling Area 45°")]
        public double SparklingArea45 { get { return sparklingArea45; } }
        [Category("Outlier thresholds"), Description("Sparkling Grade 45°")]
        public double SparklingGrade45 { get { return sparklingGrade45; } }
        [Category("Outlier thresholds"), Description("Sparkling Intesity 45°")]
        public double SparklingIntensity45 { get { return sparklingIntensity45; } }

        [Category("Outlier thresholds"), Description("Sparkling Area 75°")]
        public double SparklingArea75 { get { return sparklingArea75; } }
        [Category("Outlier thresholds"), Description("Sparkling Grade 75°")]
        public double SparklingGrade75 { get { return sparklingGrade75; } }
        [Category("Outlier thresholds"), Description("Sparkling Intensity 75°")]
        public double SparklingIntensity75 { get { return sparklingIntensity75; } }
    }
}
