/*
 * Defines the Nix Mini instrument. It has a typed geometry set limited to one 45°x0 geometry. A
 * static factory holds that geometry, paint LCH weights, and a choice of colour-matching function
 * by NixConfiguration. A helper builds a one-entry Lab set tagged with the function chosen for a
 * given configuration.
 */
using System;
using System.Collections.ObjectModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class NixMini<T> : GeometriesTyped<T>
    {
        public NixMini(GeometriesBase<T> geometries)
            : base(geometries)
        {
            if (!Is(NixMiniFactory.Geometries))
                throw new ArgumentException("Supplied geometries don't match Nix Mini geometries.");
        }

        public override String ToString()
        {
            return "Nix Mini";
        }
    }

    public static class NixMiniFactory
    {
        public const String LongName = "Nix Mini";

        public static CMF DefaultCMF(NixConfiguration nixConfiguration)
        {
            // FactoryDefault maps to D50_2 and Gloss2014 maps to FenbelixCmf; any other value
            // throws NotSupportedException.
            switch (nixConfiguration)
            {
                case NixConfiguration.FactoryDefault:
                    return CMF.D50_2;

                case NixConfiguration.Gloss2014:
                    return FenbelixCmf;

                default:
                    throw new NotSupportedException(String.Format("Nix Configuration {0} not supported", nixConfiguration));
            }
        }

        public static CMF FenbelixCmf
        {
            // Each read calls GetRanged again on D65_10_Paints, with a range that starts at 400
            // and has 16 points spaced 20 apart.
            get { return CMF.D65_10_Paints.GetRanged(new Range(400, 16, 20)); }
        }

        /// <summary>
        /// Measurement geometry include: ISO_45x0_Mini
        /// </summary>
        public static readonly Geometry Geo = new Geometry(45, 0, 0, 4);
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });
        /// <summary>
        /// Geo and Geometries are declared above, so they are set before this constructor's
        /// geometry check reads them.
        /// </summary>
        public static readonly NixMini<LCHweights> Wade =
            new NixMini<LCHweights>(
                new Geometries<LCHweights>
                { 
                    { Geo, LCHweights.Paint }
                });

        public static NixMini<Lab> CreateLab(double l, double a, double b, NixConfiguration nixConfiguration = NixConfiguration.Gloss2014)
        {
            // With the default Gloss2014 configuration, CreateLab(50, 10, -5) tags its Lab with
            // FenbelixCmf; passing FactoryDefault tags it with D50_2 instead.
            return new NixMini<Lab>(new Geometries<Lab>
                {
                    { Geo, new Lab(l, a, b, cmf: DefaultCMF(nixConfiguration)) }
                });
        }
    }
}
