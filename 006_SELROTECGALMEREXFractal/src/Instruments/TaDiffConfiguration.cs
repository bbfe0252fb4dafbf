/*
 * Holds the weights for a difference calculation: per-geometry LCH colour weights and three scalar
 * weights for diffuse coarseness and the 25° and 75° glints. Values are fixed once constructed
 * because the setters are private.
 */
using SELROTEC.GALMEREX.Fractal;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class TaDiffConfiguration
    {
        public GeometriesBase<LCHweights> ColorWeights { get; private set; }

        public double DiffuseCoarsenessWeight { get; private set; }

        public double Glint25Weigth { get; private set; }
        
        public double Glint75Weigth { get; private set; }

        /// <summary>
        /// No checks are made, so a null ColorWeights or negative weights are stored as given.
        /// </summary>
        public TaDiffConfiguration(GeometriesBase<LCHweights> colorWeights, double diffuseCoarsenessWeight, double glint25Weigth, double glint75Weigth)
        {
            this.ColorWeights=colorWeights;
            this.DiffuseCoarsenessWeight=diffuseCoarsenessWeight;
            this.Glint25Weigth=glint25Weigth;
            this.Glint75Weigth=glint75Weigth;
        }
    }
}
