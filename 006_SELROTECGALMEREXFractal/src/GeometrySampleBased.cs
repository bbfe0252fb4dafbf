/*
 * Holds a measurement geometry as source and detector angles and a detector azimuth in radians,
 * together with the air and coating refractive indices. It is built either from a packed Geometry
 * or from raw angles. It converts implicitly to GeometryFlakeBased and explicitly back to
 * Geometry, rounding to whole degrees.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal
{
    public struct GeometrySampleBased
    {
        const float halfπ = 0.5f * (float)Math.PI, π = (float)Math.PI, deg2rad = π / 180, rad2deg = 180 / π, π2 = 2f * (float)Math.PI;
        public float θSource, θDetector, ϕDetector;
        public readonly float ηcoat, ηair;
        public readonly byte SpotDiameter;
        public readonly Boolean GlossIncluded;
        public readonly Boolean? Hemisphere;

        public GeometrySampleBased(Geometry geo, float ηcoat, float ηair)
        {
            if (ηair < 1)
                throw new ArgumentOutOfRangeException("ηair", ηair, "The refractive index for air should equal or exceed one.");
            if (ηcoat < ηair)
                throw new ArgumentOutOfRangeException("ηcoat", ηcoat, "The refractive index of paint coating must exceed that of air.");

            this.θSource = geo.AngleIn * deg2rad; // > 0
            this.θDetector = geo.AngleOut * deg2rad; // > 0
            this.ϕDetector = geo.AzimuthAngle * deg2rad;
            this.ηcoat = ηcoat;
            this.ηair = ηair;
            this.SpotDiameter = geo.SpotDiameter;
            this.GlossIncluded = geo.GlossIncluded;
            // Hemisphere stays null unless the geometry has DiffuseIllumination, and that null
            // later sends the explicit conversion to the five-argument Geometry constructor.
            this.Hemisphere = geo.DiffuseIllumination ? (Boolean?)geo.Hemisphere : null;
        }
        public GeometrySampleBased(float θSource, float θDetector, float ϕDetector, float ηcoat, float ηair, byte spot, Boolean glossIncluded, Boolean? hemisphere = null)
        {
            if (ηair < 1)
                throw new ArgumentOutOfRangeException("ηair", ηair, "The refractive index for air should equal or exceed one.");
            if (ηcoat < ηair)
                throw new ArgumentOutOfRangeException("ηcoat", ηcoat, "The refractive index of paint coating must exceed that of air.");
            if (0 > spot || spot >= 128)
                throw new ArgumentOutOfRangeException("spot", spot, "Measurement spot diameter must be positive and not exceed 127°.");

            this.θSource = θSource; // > 0
            this.θDetector = θDetector; // > 0
            this.ϕDetector = ϕDetector;
            this.ηcoat = ηcoat;
            this.ηair = ηair;
            this.SpotDiameter = spot;
            this.GlossIncluded = glossIncluded;
            this.Hemisphere = hemisphere;
        }

        public static implicit operator GeometryFlakeBased(GeometrySampleBased geo) { return new GeometryFlakeBased(geo); }
        /// <summary>
        /// With Hemisphere set, the six-argument constructor is used, which throws on a negative
        /// azimuth; without it, the five-argument form keeps the sign. Example: a θSource of 0.7854
        /// rad becomes 45.0° + 0.5, giving 45.
        /// </summary>
        public static explicit operator Geometry(GeometrySampleBased geo)
        {
            // Rounds half up by adding 0.5 before truncation; the azimuth, which may be negative,
            // is floored instead so that it also rounds half up, e.g. -44.7 gives -45.
            return geo.Hemisphere.HasValue ?
                new Geometry((int)(geo.θSource * rad2deg + 0.5), (int)(geo.θDetector * rad2deg + 0.5), (int)Math.Floor(geo.ϕDetector * rad2deg + 0.5), geo.SpotDiameter, geo.GlossIncluded, geo.Hemisphere.Value) :
                new Geometry((int)(geo.θSource * rad2deg + 0.5), (int)(geo.θDetector * rad2deg + 0.5), (int)Math.Floor(geo.ϕDetector * rad2deg + 0.5), geo.SpotDiameter, geo.GlossIncluded);
        }

        /// <summary>
        /// Feasible only when neither angle is NaN and both stay below 90° in size; a θDetector of
        /// exactly π/2 fails, and ϕDetector is never checked.
        /// </summary>
        public Boolean IsFeasible => !(Double.IsNaN(θSource) || 2 * Math.Abs(θSource) >= Math.PI || Double.IsNaN(θDetector) || 2 * Math.Abs(θDetector) >= Math.PI);
    }
}
