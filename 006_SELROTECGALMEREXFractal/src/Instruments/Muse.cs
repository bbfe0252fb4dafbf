/*
 * Defines the Muse instrument. It has a typed geometry set limited to a single 45°x0 geometry. A
 * static factory holds that geometry, its 31-point range, the D50_2 default colour-matching
 * function and paint LCH weights. The factory also has a helper that builds a one-entry Lab set
 * tagged with that colour-matching function.
 */
using System;
using System.Collections.ObjectModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class Muse<T> : GeometriesTyped<T>
    {
        public Muse(GeometriesBase<T> geometries)
            : base(geometries)
        {
            // Any set with other geometries, or more than the single Geo, is rejected with
            // ArgumentException.
            if (!Is(MuseFactory.Geometries))
                throw new ArgumentException("Supplied geometries don't match Muse geometries.");
        }

        public override String ToString()
        {
            return "Muse";
        }
    }

    public static class MuseFactory
    {
        public const String LongName = "Muse";

        /// <summary>
        /// Measurement geometry include: 45°x0°, entire 400nm-700nm scale.
        /// </summary>
        public static readonly Geometry Geo = new Geometry(45, 0, 0, 4);
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new[] { Geo });

        /// <summary>
        /// The Muse has a fixed range of 400nm-700nm and intervals of 10nm.
        /// </summary>
        public static readonly Range Range = new Range(400, 31, 10);

        public static readonly CMF DefaultCmf = CMF.D50_2;

        /// <summary>
        /// This goes through the Muse constructor, which reads Geometries. Static initializers run
        /// in textual order, so Geo and Geometries are already set here.
        /// </summary>
        public static readonly Muse<LCHweights> Wade =
            new Muse<LCHweights>(
                new Geometries<LCHweights>
                { 
                    { Geo, LCHweights.Paint }
                });

        public static Muse<Lab> CreateLab(double l, double a, double b)
        {
            // For example, CreateLab(50, 10, -5) gives a set with one Lab at Geo, tagged with
            // DefaultCmf.
            return new Muse<Lab>(new Geometries<Lab>
                {
                    { Geo, new Lab(l, a, b, cmf: DefaultCmf) }
                });
        }
    }
}
