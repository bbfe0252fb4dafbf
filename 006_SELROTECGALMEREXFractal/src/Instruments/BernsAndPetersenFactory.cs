using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using Coefficients = SELROTEC.GALMEREX.Fractal.BernsAndPetersen.Coefficients;

    /// <summary>
    /// Berns and Petersen coefficient sets for the instrument conversions in Conversions.
    /// </summary>
    /// <remarks>
    /// Placeholder: the fitted coefficients are not in the first commit. Every set is the identity
    /// (b1 = 1, b0 = b2 = b3 = b4 = 0), so BernsAndPetersen.Apply and ApplyQcap return their
    /// input unchanged. Create/CreateSolid/CreateEffect hand back a <see cref="CoefficientSet"/>
    /// that converts to the typed set the caller declares.
    /// </remarks>
    public static class BernsAndPetersenFactory
    {
        /// <summary>
        /// Coefficient set for the given geometries, converted on assignment to Coefficients (one
        /// geometry) or to an instrument's typed set. A typed set gets every geometry of its
        /// instrument; geometries not named here get the identity too.
        /// </summary>
        public sealed class CoefficientSet
        {
            private readonly Geometry[] geometries;

            internal CoefficientSet(Geometry[] geometries) { this.geometries = geometries; }

            private Geometries<Coefficients> Over(IEnumerable<Geometry> target)
            {
                var result = new Geometries<Coefficients>();
                foreach (var geometry in target)
                    result.Add(geometry, Identity(RangeOf(geometry)));
                return result;
            }

            public static implicit operator Coefficients(CoefficientSet set) { return Identity(RangeOf(set.geometries.Single())); }
            public static implicit operator SF600In<Coefficients>(CoefficientSet set) { return new SF600In<Coefficients>(set.Over(SF600InFactory.Geometries)); }
            public static implicit operator SF600Ex<Coefficients>(CoefficientSet set) { return new SF600Ex<Coefficients>(set.Over(SF600ExFactory.Geometries)); }
            public static implicit operator ColorChecker<Coefficients>(CoefficientSet set) { return new ColorChecker<Coefficients>(set.Over(ColorCheckerFactory.Geometries)); }
            public static implicit operator AM3<Coefficients>(CoefficientSet set) { return new AM3<Coefficients>(set.Over(AM3Factory.Geometries)); }
            public static implicit operator AM6i<Coefficients>(CoefficientSet set) { return new AM6i<Coefficients>(set.Over(AM6iFactory.Geometries)); }
            public static implicit operator MA60<Coefficients>(CoefficientSet set) { return new MA60<Coefficients>(set.Over(MA60Factory.Geometries)); }
        }

        public static CoefficientSet Create(params Geometry[] geometries) { return new CoefficientSet(geometries); }

        /// <summary>Solid-colour coefficients (placeholder: identity, as Create).</summary>
        public static CoefficientSet CreateSolid(params Geometry[] geometries) { return new CoefficientSet(geometries); }

        /// <summary>Effect-colour coefficients (placeholder: identity, as Create).</summary>
        public static CoefficientSet CreateEffect(params Geometry[] geometries) { return new CoefficientSet(geometries); }

        /// <summary>
        /// The coefficients are laid on the range of the spectra the conversions apply them to,
        /// so the result keeps that range: 16 points for the ColorChecker and TeleFlash
        /// geometries, the 31-point range of every other target.
        /// </summary>
        private static Range RangeOf(Geometry geometry)
        {
            if (ColorCheckerFactory.Geometries.Contains(geometry)) return ColorCheckerFactory.Range;
            if (TeleFlashFactory.Geometries.Contains(geometry)) return TeleFlashFactory.Range;
            return new Range(400, 31, 10);
        }

        private static Coefficients Identity(Range range)
        {
            return new Coefficients
            {
                b0 = Spectrum.CreateConstant(range, 0),
                b1 = Spectrum.CreateConstant(range, 1),
                b2 = Spectrum.CreateConstant(range, 0),
                b3 = Spectrum.CreateConstant(range, 0),
                b4 = Spectrum.CreateConstant(range, 0)
            };
        }
    }
}
