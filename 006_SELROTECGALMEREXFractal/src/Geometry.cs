/*
 * Packs a measurement geometry into one 32-bit value: the azimuth magnitude in the top byte, then
 * a 7-bit in-going angle, a 7-bit out-going angle, a 7-bit spot diameter, and three flag bits.
 * Properties unpack these fields and derive the aspecular angle from them. Equality, hashing and
 * ordering compare the raw value, and Encode and Decode stream it unchanged as one uint. Bit 2
 * marks diffuse illumination and changes how bit 0 is read: as the azimuth sign when bit 2 is
 * clear, and as the hemisphere flag when it is set.
 */
using System;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal
{
    [DebuggerDisplay("{AspecularAngle}°")]
    public struct Geometry : IComparable<Geometry>, IStreamable
    {
        const double deg = Math.PI / 180;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly uint Specification;
        /// <summary>
        /// Every bit is set, so Empty differs from any value the public constructors build, since
        /// their top byte never exceeds 180.
        /// </summary>
        readonly static public Geometry Empty = new Geometry(0xFFffFFff);

        /// <summary>
        /// Takes the packed bits as they are, with no range checks; Decode and the int conversion
        /// rely on this.
        /// </summary>
        internal Geometry(uint Specification) { this.Specification = Specification; }
        /// <summary>
        /// Always sets bit 2, so the result reports DiffuseIllumination and bit 0 carries
        /// Hemisphere; the azimuth must be 0 to 180 because no sign bit is left.
        /// </summary>
        public Geometry(int AngleIn, int AngleOut, int AzimuthAngle, byte Spot, Boolean GlossIncluded, Boolean Hemisphere)
        {
            if (0 > AzimuthAngle || AzimuthAngle > 180) throw new ArgumentOutOfRangeException(nameof(AzimuthAngle), AzimuthAngle, "AzimuthAngle must be positive and not exceed +180°.");
            if (0 > AngleIn || AngleIn >= 128) throw new ArgumentOutOfRangeException(nameof(AngleIn), AngleIn, "In-going angle AngleIn must be positive and not exceed 127°.");
            if (0 > AngleOut || AngleOut >= 128) throw new ArgumentOutOfRangeException(nameof(AngleOut), AngleOut, "Out-going angle AngleOut must be positive and not exceed 127°.");
            if (0 > Spot || Spot >= 128) throw new ArgumentOutOfRangeException(nameof(Spot), Spot, "Measurement Spot diameter must be positive and not exceed 127°.");

            // Example: AngleIn 45, AngleOut 30, azimuth 0 and spot 12 give 0x005A0000 | 0x7800 |
            // 0x60 = 0x005A7860, and bit 2 then makes it 0x005A7864.
            Specification = (uint)(AzimuthAngle > 0 ? (AzimuthAngle << 24) : (-AzimuthAngle << 24)); // +179 >= AzimuthAngle >= -180
            Specification |= ((uint)AngleIn << 17) & 0x00FE0000; // AngleIn <= 127
            Specification |= ((uint)AngleOut << 10) & 0x0001FC00; // AngleOut <= 127
            Specification |= (uint)Spot << 3 & 0x000003F8; // 0 <= Spot <= 127
            Specification |= 0x00000004; // Sample-based geometry
            if (GlossIncluded) Specification |= 0x00000002;
            if (Hemisphere) Specification |= 0x00000001;
        }
        /// <summary>
        /// Leaves bit 2 clear and stores only the azimuth magnitude, marking a negative azimuth
        /// with bit 0; -180 is rejected, so the accepted range is -179 to 180.
        /// </summary>
        public Geometry(int AngleIn, int AngleOut, int AzimuthAngle, byte Spot, Boolean GlossIncluded)
        {
            if (-180 >= AzimuthAngle || AzimuthAngle > 180) throw new ArgumentOutOfRangeException(nameof(AzimuthAngle), AzimuthAngle, "AzimuthAngle must not exceed [-179° +180°].");
            if (0 > AngleIn || AngleIn >= 128) throw new ArgumentOutOfRangeException(nameof(AngleIn), AngleIn, "In-going angle AngleIn must be positive and not exceed 127°.");
            if (0 > AngleOut || AngleOut >= 128) throw new ArgumentOutOfRangeException(nameof(AngleOut), AngleOut, "Out-going angle AngleOut must be positive and not exceed 127°.");
            if (0 > Spot || Spot >= 128) throw new ArgumentOutOfRangeException(nameof(Spot), Spot, "Measurement Spot diameter must be positive and not exceed 127°.");

            Specification = (uint)(AzimuthAngle > 0 ? (AzimuthAngle << 24) : (-AzimuthAngle << 24)); // +179 >= AzimuthAngle >= -180
            Specification |= ((uint)AngleIn << 17) & 0x00FE0000; // AngleIn <= 127
            Specification |= ((uint)AngleOut << 10) & 0x0001FC00; // AngleOut <= 127
            Specification |= (uint)Spot << 3 & 0x000003F8; // 0 <= Spot <= 127
            if (GlossIncluded) Specification |= 0x00000002;
            if (AzimuthAngle < 0) Specification |= 0x00000001;
        }

        /// <summary>
        /// Short form used by the instrument factories: the five-argument form without gloss.
        /// </summary>
        public Geometry(int AngleIn, int AngleOut, int AzimuthAngle, byte Spot) : this(AngleIn, AngleOut, AzimuthAngle, Spot, false) { }

        public int AzimuthAngle
        {
            get
            {
                // Bit 0 is read as a sign only when bit 2 is clear; for example, azimuth -45 from
                // the five-argument constructor is stored as 45 with bit 0 set and reads back as
                // -45.
                var azim = (0x00000004 & Specification) == 0 && (0x00000001 & Specification) != 0 ? -(int)(Specification >> 24) : (int)(Specification >> 24);
                return azim <= -179 ? -179 : azim >= 180 ? 180 : azim; // Nominal range [-180,180]; [-179,180] in .Net compliant systems.
            }
        }
        public int AngleIn
        {
            get
            {
                var angi = (int)((0x00FE0000 & Specification) >> 17); // 0 <= AngleIn <= +127
                return angi <= 0 ? 0 : angi >= 127 ? 127 : angi; // Truncated as not all instruments support full range [0,127]
            }
        }
        public Boolean IndirectIllumination => AngleIn >= 90;
        public int AngleOut
        {
            get
            {
                var anto = (int)((0x0001FC00 & Specification) >> 10); // 0 <= AngleOut <= +127
                return anto <= 0 ? 0 : anto >= 127 ? 127 : anto; // Truncated as not all instruments support full range [0,127]
            }
        }
        public Boolean IndirectDetection => AngleOut >= 90;
        public Boolean DiffuseIllumination => (0x00000004 & Specification) != 0;
        public byte SpotDiameter => (byte)((0x000003F8 & Specification) >> 3); // 0 <= Spot <= +127
        public Boolean GlossIncluded => (0x00000002 & Specification) != 0;
        public Boolean Hemisphere => (0x00000001 & Specification) != 0;
        /// <summary>
        /// An azimuth of 90 or more in size adds the two angles, and a smaller one subtracts them:
        /// AngleIn 45 and AngleOut 30 give 15 at azimuth 0 and 75 at azimuth 180.
        /// </summary>
        public int AspecularAngle => Math.Abs(AzimuthAngle) >= 90 ? AngleIn + AngleOut : AngleIn - AngleOut;
        public Boolean Cis => AspecularAngle >= 0; // Objects are Cis when Azimuth angle is either 0° or the scattering plane is parallel to the metallic affects orientation axes.
        public Boolean Trans => AspecularAngle < 0; // Objects are Trans when Azimuth angle is 180° so the scattering plane is perpendicular to the metallic affects orientation axes.

        /// <summary>
        /// All comparisons use the packed bits, so equal angles with different flag bits are
        /// distinct keys. CompareTo orders by azimuth magnitude first, because that field sits in
        /// the top byte.
        /// </summary>
        public static bool operator ==(Geometry a, Geometry b) { return a.Specification == b.Specification; }
        public static bool operator !=(Geometry a, Geometry b) { return a.Specification != b.Specification; }
        public override int GetHashCode() { return (int)Specification; }
        public override bool Equals(object obj) { return obj != null ? (obj is Geometry ? ((Geometry)obj).Specification == Specification : false) : false; }
        public int CompareTo(Geometry other) { return Specification.CompareTo(other.Specification); }

        public static explicit operator int(Geometry geometry) { return (int)geometry.Specification; }
        [CLSCompliant(false)]
        public static explicit operator uint(Geometry geometry) { return geometry.Specification; }
        /// <summary>
        /// Any int is accepted without checks, and casting back to int returns the same bits.
        /// </summary>
        public static explicit operator Geometry(int specification) { return new Geometry((uint)specification); }

        /// <summary>
        /// Both vectors have unit length, with angles measured from the z axis; the in-going vector
        /// lies in the x–z plane on the negative x side, and the out-going one is turned about z by
        /// the azimuth.
        /// </summary>
        public void ToVectors(out Vector inward, out Vector outward)
        {
            var Θ1 = (double)AngleIn * deg;
            var Θ2 = (double)AngleOut * deg;
            var ϕ = (double)AzimuthAngle * deg;
            inward = new Vector(new[] { -Math.Sin(Θ1), 0d, Math.Cos(Θ1) });
            outward = new Vector(new[] { Math.Sin(Θ2) * Math.Cos(ϕ), Math.Sin(Θ2) * Math.Sin(ϕ), Math.Cos(Θ2) });
        }

        public override string ToString() { return ToString(true); }
        public string ToString(Boolean aspecularAngles)
        {
            string format;
            // The azimuth suffix appears only when the azimuth is nonzero; {5} is IN or EX for
            // diffuse geometries and empty otherwise, and {6} adds (Hemi). Example: 45/30, azimuth
            // 0, spot 12 gives "15°ø12mm", or "D/15°EXø12mm" when diffuse without gloss.
            var addendum = AzimuthAngle != 0 ? ":{3}°" : string.Empty;

            if (aspecularAngles)
                if (DiffuseIllumination)
                    format = "D/{2}°" + '{' + "5" + '}' + addendum + "{6}ø{4}mm";
                else format = "{2}°" + '{' + "5" + '}' + addendum + "ø{4}mm";
            else
                if (DiffuseIllumination)
                format = "D/{1}°" + '{' + "5" + '}' + ",{0}°" + addendum + "{6}ø{4}mm";
            else format = "{1}°,{0}°" + '{' + "5" + '}' + addendum + "ø{4}mm";

            return string.Format(format, AngleIn, AngleOut, DiffuseIllumination ? Math.Abs(AspecularAngle) : AspecularAngle, AzimuthAngle, SpotDiameter,
                DiffuseIllumination ? (GlossIncluded ? "IN" : "EX") : string.Empty, Hemisphere ? "(Hemi)" : string.Empty);
        }

        /// <summary>
        /// A null context makes the read throw, and the catch rethrows that as an
        /// ArgumentNullException wrapping the first exception; any other exception is rethrown.
        /// Encode writes the packed value as one uint and returns false.
        /// </summary>
        public static Geometry Decode(DecodeContext context) { try { return new Geometry(context.ReadUInt32()); } catch (Exception e) { if (context == null) throw new ArgumentNullException(nameof(context), e); else throw e; } }
        public Boolean Encode(EncodeContext context) { try { context.Write(Specification); return false; } catch (Exception e) { if (context == null) throw new ArgumentNullException(nameof(context), e); else throw e; } }
    }
}
