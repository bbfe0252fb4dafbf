using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// Weighting coeffecients for the lightness, chroma, and hue... the coeffecients 
    /// combine multiplicatively with the respective kL, kC, and kH parameter 
    /// </summary>
    public struct LCHweights
    {
        /// <summary>
        /// Overall weight
        /// </summary>
        public double w { get; private set; }
        /// <summary>
        /// Weight lightness
        /// </summary>
        public double l { get; private set; }
        /// <summary>
        /// Weight chroma
        /// </summary>
        public double c { get; private set; }
        /// <summary>
        /// Weight difference between hues.
        /// </summary>
        public double h { get; private set; }
        /// <summary>
        /// Construts a new set of wieghts.
        /// </summary>
        public LCHweights(double w, double l, double c, double h) : this() { this.w = w; this.l = l; this.c = c; this.h = h; }
        /// <summary>
        /// Returns a comma delimited listing of the weights for easy viewing
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Formatting uses the current culture, so the decimal separator can vary between
            // machines.
            return string.Format("w:{0}, l:{1}, c:{2}, h:{3}", w, l, c, h);
        }

        /// <summary>
        /// Returns weights of (1, 1, 1, 1) for w, l, c, h
        /// </summary>
        public static LCHweights Empty = new LCHweights( 1,    1,   1,   1 );

        /// <summary>
        /// Returns weights of (1, 1.5, 1, 1) for w, l, c, h
        /// </summary>
        public static LCHweights Paint = new LCHweights( 1,  1.5,   1,   1 );
    }

    /// <summary>
    /// Per-geometry weight tables for a six-angle instrument, keyed by the BYKmaciFactory geometry
    /// constants.
    /// </summary>
    public static class DalnemexWeights
    {
        /// <summary>
        /// Solid colours weight lightness 2 at 25, 45 and 75 and leave every other component at 1.
        /// </summary>
        public readonly static BYKmaci<LCHweights> SolidWeights = new BYKmaci<LCHweights>(new Geometries<LCHweights>()
        {
            { BYKmaciFactory.GeoMin15 , new LCHweights(1,  1,   1,   1) },
            { BYKmaciFactory.GeoPlus15, new LCHweights(1,  1,   1,   1) },
            { BYKmaciFactory.Geo25    , new LCHweights(1,  2,   1,   1) },
            { BYKmaciFactory.Geo45    , new LCHweights(1,  2,   1,   1) },
            { BYKmaciFactory.Geo75    , new LCHweights(1,  2,   1,   1) },
            { BYKmaciFactory.Geo110   , new LCHweights(1,  1,   1,   1) },
        });
        
        /// <summary>
        /// Effect colours weight all three components 5 at the -15 geometry but only lightness 5 at
        /// +15, plus lightness 3 at 110.
        /// </summary>
        public readonly static BYKmaci<LCHweights> EffectWeights = new BYKmaci<LCHweights>(new Geometries<LCHweights>()
        {
            { BYKmaciFactory.GeoMin15 , new LCHweights(1, 5,   5,   5) },
            { BYKmaciFactory.GeoPlus15, new LCHweights(1, 5,   1,   1) },
            { BYKmaciFactory.Geo25    , new LCHweights(1, 2,   1,   1) },
            { BYKmaciFactory.Geo45    , new LCHweights(1, 2,   1,   1) },
            { BYKmaciFactory.Geo75    , new LCHweights(1, 2,   1,   1) },
            { BYKmaciFactory.Geo110   , new LCHweights(1, 3,   1,   1) },
        });
    }
}
