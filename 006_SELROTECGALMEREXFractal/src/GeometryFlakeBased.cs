/*
 * Describes a measurement by the orientation of a mirror that would reflect the source direction,
 * refracted into the coating, onto the refracted detector direction. One constructor derives that
 * orientation from a GeometrySampleBased by refracting both directions with Snell's law.
 * Equivalent goes the other way, solving a quadratic for an outside source and detector, with sign
 * choosing the root. Refractive indices, spot size, gloss and hemisphere flags pass through both
 * directions unchanged.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal
{
    public struct GeometryFlakeBased
    {
        const float halfπ = 0.5f * (float)Math.PI, π = (float)Math.PI, π2 = 2f * (float)Math.PI;
        /// <summary>
        /// When built from a sample geometry, ϕFlake and θFlake are the azimuth and polar angle of
        /// the bisector of the refracted directions, and θInc is half the angle between them, all
        /// in radians.
        /// </summary>
        public readonly float ϕFlake, θFlake, θInc;
        public readonly float ηcoat, ηair;
        public readonly byte SpotDiameter;
        public readonly Boolean GlossIncluded;
        public readonly Boolean? Hemisphere;

        public double DepthInward => 1 / Math.Cos(θFlake - θInc);
        public double DepthOutward => 1 / Math.Cos(θFlake + θInc);
        public GeometryFlakeBased(float ϕFlake, float θFlake, float θInc, float ηcoat, float ηair, byte spot, Boolean glossIncluded, Boolean? hemisphere = null)
        {
            // Checked in order: the air index must be at least 1, the coating index must not be
            // below it, |θInc| must be at most π/2, and the spot must be below 128.
            if (ηair < 1)
                throw new ArgumentOutOfRangeException("ηair", ηair, "The refractive index for air should equal or exceed one.");
            if (ηcoat < ηair)
                throw new ArgumentOutOfRangeException("ηcoat", ηcoat, "The refractive index of paint coating must exceed that of air.");
            if (Math.Abs(θInc) > halfπ)
                throw new ArgumentOutOfRangeException("θInc", θInc, "θInc cannot exceed 90°.");
            if (0 > spot || spot >= 128)
                throw new ArgumentOutOfRangeException("spot", spot, "Measurement spot diameter must be positive and not exceed 127°.");

            this.ϕFlake = ϕFlake;
            this.θFlake = θFlake;
            this.θInc = θInc;
            this.ηcoat = ηcoat;
            this.ηair = ηair;
            this.SpotDiameter = spot;
            this.GlossIncluded = glossIncluded;
            this.Hemisphere = hemisphere;
        }
        public GeometryFlakeBased(GeometrySampleBased geo)
        {
            this.SpotDiameter = geo.SpotDiameter;
            this.GlossIncluded = geo.GlossIncluded;
            this.Hemisphere = geo.Hemisphere;
            // Dividing the outside sines by μ = ηcoat/ηair gives the sines inside the coating. For
            // example, μ 1.5 and a 30° source give 0.5/1.5 ≈ 0.333; the detector angle is taken by
            // absolute value.
            var μ = (double)geo.ηcoat / (double)geo.ηair;
            var sinSourceRefracted = Math.Sin(geo.θSource) / μ;
            var sinDetectorRefracted = Math.Sin(Math.Abs(geo.θDetector)) / μ;
            var cosSourceRefracted = Math.Sqrt(1d - sinSourceRefracted * sinSourceRefracted);
            var cosDetectorRefracted = Math.Sqrt(1 - sinDetectorRefracted * sinDetectorRefracted);
            var scalar = sinSourceRefracted * sinDetectorRefracted * Math.Cos(geo.ϕDetector) + cosSourceRefracted * cosDetectorRefracted; // Scalar product between refracted source and detector directions
            // The clamp keeps rounding from pushing the dot product past ±1 into NaN. θFlake is
            // the polar angle of the sum of the two unit directions, whose length is sqrt(2 +
            // 2·scalar); with both angles zero, scalar is 1 and both results are 0.
            this.θInc = (float)(0.5 * Math.Acos(Math.Max(-1d, Math.Min(scalar, +1d))));
            this.θFlake = (float)Math.Acos((cosSourceRefracted + cosDetectorRefracted) / Math.Sqrt(2 + 2 * scalar));
            // The x part of that sum is the source sine plus the detector's x projection, and the
            // y part is the detector's y projection.
            this.ϕFlake = (float)Math.Atan2(sinDetectorRefracted * Math.Sin(geo.ϕDetector), sinSourceRefracted + sinDetectorRefracted * Math.Cos(geo.ϕDetector));
            this.ηcoat = geo.ηcoat;
            this.ηair = geo.ηair;
        }

        /// <summary>
        /// Uses a flake azimuth of 0, whereas ToSampleBasedGeometry uses the stored ϕFlake; either
        /// output is null when its root has no real solution.
        /// </summary>
        public void InPlane(out GeometrySampleBased? pos, out GeometrySampleBased? neg)
        {
            pos = Equivalent(+1, 0);
            neg = Equivalent(-1, 0);
        }
        public void ToSampleBasedGeometry(out GeometrySampleBased? pos, out GeometrySampleBased? neg)
        {
            pos = Equivalent(+1, ϕFlake);
            neg = Equivalent(-1, ϕFlake);
        }
        public GeometrySampleBased? Equivalent(float sign, float ϕFlake)
        {
            // sign chooses which root of the quadratic below is used; only +1 and -1 pass, because
            // sign * sign must equal 1.
            if (sign * sign != 1) throw new ArgumentException("sign Must be either +1 or -1", nameof(sign));

            // When both flake tilt and θInc are zero, both outside angles are zero, so the result
            // is returned directly with the given azimuth instead of solving.
            if (θFlake == 0 && θInc == 0)
                return new GeometrySampleBased(0, 0, ϕFlake, ηcoat, ηair, SpotDiameter, GlossIncluded, Hemisphere);
            var Tx = Math.Cos(ϕFlake); var Ty = Math.Sin(ϕFlake); var Tz = Math.Cos(θFlake); var Pz = Math.Sin(θFlake); var cosθInc = Math.Cos(θInc);
            var a = -(Ty * Pz - 1) * (Ty * Pz + 1);
            var b = -2 * Tz * cosθInc;
            var D = -4 * Tx * Tx * Pz * Pz * (cosθInc * cosθInc - Tx * Tx * Pz * Pz - Tz * Tz);
            // A discriminant below -1e-8 means no real root, and the result is null; smaller
            // negative values are treated as rounding and used by absolute value.
            if (D < -1.0E-8) return null;
            var SQRTD = sign * Math.Sqrt(Math.Abs(D));
            var PyDivPixelData = 0.5 * (SQRTD - b) / a;
            var PxDivPixelData = cosθInc - Tz * PyDivPixelData;
            // When the numerator is zero, the value comes from the unit-length condition on
            // PyDivPixelData instead of from a division.
            if (PxDivPixelData != 0)
                PxDivPixelData = PxDivPixelData / (Pz * Tx);
            else
                PxDivPixelData = Math.Sqrt(Math.Max(0, 1 - PyDivPixelData * PyDivPixelData));
            var OneMinusTz = 2 * (Pz * Tx * PxDivPixelData + Tz * PyDivPixelData) * Tz - PyDivPixelData;
            var S1Ux = Math.Sqrt(Math.Max(0, 1 - OneMinusTz * OneMinusTz));
            double ϕCam;
            var ϕarg = (Math.Cos(2 * θInc) - PyDivPixelData * OneMinusTz) / (PxDivPixelData * S1Ux); // arg can be NaN or infinite in corner cases; instead of returning NaN, fall back to ϕFlake
            if (double.IsNaN(ϕarg) || double.IsInfinity(ϕarg))
                ϕCam = ϕFlake;
            else
                ϕCam = Math.Acos(Math.Max(-1, Math.Min(ϕarg, +1.0)));
            // Refracting back out multiplies the inside sines by μ, clamped to ±1 so that asin
            // stays defined.
            var μ = (double)ηcoat / (double)ηair;
            var θObs = Math.Asin(Math.Max(-1, Math.Min(PxDivPixelData * μ, +1.0))); // θObs can be negative and needs adjustment with signum and +π shift
            var θCam = Math.Asin(Math.Max(-1, Math.Min(S1Ux * μ, +1.0)));
            // A negative source angle is mirrored: its sign is dropped and the azimuth is turned
            // by π, reduced modulo 2π.
            if (θObs < 0) { θObs = -θObs; ϕCam = (ϕCam + π) % (2 * π); }
            return new GeometrySampleBased((float)θObs, (float)θCam, (float)ϕCam, ηcoat, ηair, SpotDiameter, GlossIncluded, Hemisphere);
        }
    }
}
