using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Colour matching function: the weights (illuminant × standard observer, normalised so that the
	/// perfect diffuser has Y = 100) that turn a reflectance into tristimulus values.
	/// </summary>
	/// <remarks>
	/// There is one instance per table and range: <see cref="GetRanged(Range)"/> hands out a cached
	/// instance, and <see cref="Decode"/> returns the canonical one, so that colours of the same CMF
	/// compare. Weights for another range are built from the table by triangular (trapezoidal)
	/// weighting over the target interval, without end folding.
	/// </remarks>
	public class CMF : IStreamable
	{
		/// <summary>Canonical tables by name; the statics below register here.</summary>
		static readonly Dictionary<string, CMF> registry = new Dictionary<string, CMF>();

		/// <summary>D65 and the CIE 1964 10° observer, 360–830 nm at 5 nm.</summary>
		public static readonly CMF D65_10 = FromTables("D65-10°", CieTables.IlluminantD65, 360, false);
		/// <summary>Illuminant A and the CIE 1964 10° observer, 360–830 nm at 5 nm.</summary>
		public static readonly CMF A_10 = FromTables("A-10°", CieTables.IlluminantA, 360, false);
		/// <summary>Illuminant F11 and the CIE 1964 10° observer, 380–780 nm at 5 nm.</summary>
		public static readonly CMF F11_10 = FromTables("F11-10°", CieTables.IlluminantF11, 380, false);
		/// <summary>D50 and the CIE 1931 2° observer, 360–830 nm at 5 nm.</summary>
		public static readonly CMF D50_2 = FromTables("D50-2°", CieTables.IlluminantD50, 360, true);
		/// <summary>Illuminant C and the CIE 1931 2° observer, 360–780 nm at 5 nm (C is not tabulated beyond).</summary>
		public static readonly CMF C_2_old = FromTables("C-2° old", CieTables.IlluminantC, 360, true);
		/// <summary>D65 and the CIE 1964 10° observer restricted to the 400–700 nm of paint work.</summary>
		public static readonly CMF D65_10_Paints = Register(new CMF("D65-10° Paints", D65_10.GetRanged(new Range(400, 61, 5))));
		/// <summary>ASTM E308 Table 6 weights for D65/10° at 10 nm, 360–780 nm.</summary>
		public static readonly CMF StdOneD65_10_10 = FromAstm("D65-10° StdOne 10nm", CieTables.AstmD6510);
		/// <summary>ASTM E308 Table 6 weights for A/10° at 10 nm, 360–780 nm.</summary>
		public static readonly CMF StdOneA_10_10 = FromAstm("A-10° StdOne 10nm", CieTables.AstmA10);
		/// <summary>ASTM E308 Table 6 weights for F11/10° at 10 nm, 360–780 nm.</summary>
		public static readonly CMF StdOneF11_10_10 = FromAstm("F11-10° StdOne 10nm", CieTables.AstmF1110);

		readonly Dictionary<KeyValuePair<Range, bool>, CMF> ranged = new Dictionary<KeyValuePair<Range, bool>, CMF>();
		readonly CMF source;
		readonly bool fixedWhitePoint;
		double[] wx, wy, wz;
		XYZ white;
		int? hash;

		/// <summary>Name as "illuminant-observer" (e.g. "D65-10°"); the indices test its prefix.</summary>
		public string Name { get; }

		/// <summary>The wavelength range of the weights.</summary>
		public Range Range { get; private set; }

		protected internal CMF(string name)
		{
			Name = name;
		}

		CMF(string name, Range range, double[] wx, double[] wy, double[] wz, CMF source, bool fixedWhitePoint) : this(name)
		{
			Range = range;
			this.wx = wx;
			this.wy = wy;
			this.wz = wz;
			this.source = source;
			this.fixedWhitePoint = fixedWhitePoint;
		}

		CMF(string name, CMF copy) : this(name, copy.Range, copy.wx, copy.wy, copy.wz, null, false) { }

		static CMF Register(CMF cmf)
		{
			lock (registry)
				registry[cmf.Name] = cmf;
			return cmf;
		}

		/// <summary>Weights S·x̄, S·ȳ, S·z̄ on the 5 nm grid of the tables, scaled to ΣWy = 100.</summary>
		static CMF FromTables(string name, double[] illuminant, int offset, bool twoDegree)
		{
			double[] x = twoDegree ? CieTables.Observer2X : CieTables.Observer10X, y = twoDegree ? CieTables.Observer2Y : CieTables.Observer10Y,
				z = twoDegree ? CieTables.Observer2Z : CieTables.Observer10Z;
			int n = illuminant.Length, skip = (offset - 360) / 5;
			double[] wx = new double[n], wy = new double[n], wz = new double[n];
			for (int i = 0; i < n; i++)
			{
				wx[i] = illuminant[i] * x[i + skip];
				wy[i] = illuminant[i] * y[i + skip];
				wz[i] = illuminant[i] * z[i + skip];
			}
			double k = 100 / wy.Sum();
			for (int i = 0; i < n; i++)
			{
				wx[i] *= k;
				wy[i] *= k;
				wz[i] *= k;
			}
			return Register(new CMF(name, new Range(offset, n, 5), wx, wy, wz, null, false));
		}

		/// <summary>Rows of Wx, Wy, Wz from 360 nm at 10 nm.</summary>
		static CMF FromAstm(string name, double[] rows)
		{
			int n = rows.Length / 3;
			double[] wx = new double[n], wy = new double[n], wz = new double[n];
			for (int i = 0; i < n; i++)
			{
				wx[i] = rows[3 * i];
				wy[i] = rows[3 * i + 1];
				wz[i] = rows[3 * i + 2];
			}
			return Register(new CMF(name, new Range(360, n, 10), wx, wy, wz, null, false));
		}

		/// <summary>
		/// Creates a CMF from given weights [Wx, Wy, Wz] on one range.
		/// </summary>
		/// <param name="weights">The three weighting spectra.</param>
		/// <param name="observer">The observer angle in degrees, for the name.</param>
		public static CMF Create(Spectrum[] weights, int observer)
		{
			return new CMF("Custom-" + observer + "°", weights[0].Range, weights[0].ToArray(), weights[1].ToArray(), weights[2].ToArray(), null, false);
		}

		/// <summary>The perfect diffuser under this CMF (Y = 100, or the full-range white for a fixed white point).</summary>
		public XYZ White
		{
			get
			{
				if (white == null)
					white = fixedWhitePoint ? new XYZ(source.White.X, source.White.Y, source.White.Z, this) : new XYZ(wx.Sum(), wy.Sum(), wz.Sum(), this);
				return white;
			}
		}

		/// <summary>
		/// Tristimulus values of a reflectance (0..1); the result carries the CMF ranged to the reflectance's range.
		/// </summary>
		public XYZ Apply(Geometry geo, R r)
		{
			var c = r.Range == Range ? this : GetRanged(r.Range);
			double x = 0, y = 0, z = 0;
			for (int i = 0; i < c.wx.Length; i++)
			{
				x += c.wx[i] * r[i];
				y += c.wy[i] * r[i];
				z += c.wz[i] * r[i];
			}
			return new XYZ(x, y, z, c);
		}

		/// <summary>The CMF for another range, renormalised to ΣWy = 100.</summary>
		public CMF GetRanged(Range range)
		{
			return GetRanged(range, false);
		}

		/// <summary>
		/// The CMF for another range, one cached instance per range. With <paramref name="fixedWhitePoint"/>
		/// the weights are not renormalised and <see cref="White"/> stays the full-range white.
		/// </summary>
		public virtual CMF GetRanged(Range range, bool fixedWhitePoint)
		{
			if (range == Range && fixedWhitePoint == this.fixedWhitePoint)
				return this;
			var root = source ?? this;
			if (range == root.Range && !fixedWhitePoint)
				return root;
			var key = new KeyValuePair<Range, bool>(range, fixedWhitePoint);
			lock (root.ranged)
			{
				if (!root.ranged.TryGetValue(key, out var cmf))
					root.ranged.Add(key, cmf = root.Resample(range, fixedWhitePoint));
				return cmf;
			}
		}

		CMF Resample(Range range, bool fixedWhitePoint)
		{
			// Each source weight is shared out over the target wavelengths within one interval H by a
			// triangle; for a finer target grid (h < s) this is linear interpolation scaled by h/s.
			int n = range.Count, h = range.Step, s = Range.Step, H = Math.Max(h, s);
			double[] x = new double[n], y = new double[n], z = new double[n];
			for (int i = 0; i < n; i++)
			{
				for (int j = 0; j < wx.Length; j++)
				{
					double d = Math.Abs(Range[j] - range[i]);
					if (d >= H)
						continue;
					double t = (1 - d / H) * h / H;
					x[i] += t * wx[j];
					y[i] += t * wy[j];
					z[i] += t * wz[j];
				}
			}
			if (!fixedWhitePoint)
			{
				double k = 100 / y.Sum();
				for (int i = 0; i < n; i++)
				{
					x[i] *= k;
					y[i] *= k;
					z[i] *= k;
				}
			}
			return new CMF(Name, range, x, y, z, this, fixedWhitePoint);
		}

		/// <summary>The weights as [Wx, Wy, Wz].</summary>
		public static explicit operator Spectrum[](CMF cmf)
		{
			return new[] { new Spectrum(cmf.Range, (double[])cmf.wx.Clone()), new Spectrum(cmf.Range, (double[])cmf.wy.Clone()), new Spectrum(cmf.Range, (double[])cmf.wz.Clone()) };
		}

		/// <summary>
		/// A hash that stays the same across processes (a database key): djb2 over the range packed
		/// with offset, step and count 8 bits apart, then the SHA-256 of the name in 32-bit words.
		/// </summary>
		public int GetHashCodeUniversal()
		{
			int hash = 5381;
			int merge = (Range.Offset << 8 | Range.Step) << 8 | Range.Count;
			int i = 3;
			using (var sha = SHA256.Create())
			{
				foreach (var ch in sha.ComputeHash(Encoding.UTF8.GetBytes(Name)))
				{
					merge = merge << 8 | ch;
					if (++i == 4)
					{
						hash = ((hash << 5) + hash) + merge;
						i = merge = 0;
					}
				}
			}
			return hash;
		}

		public override int GetHashCode()
		{
			if (hash == null)
				hash = GetHashCodeUniversal();
			return hash.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is CMF other && other.Name == Name && other.Range == Range && other.fixedWhitePoint == fixedWhitePoint;
		}

		public static bool operator ==(CMF a, CMF b)
		{
			return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
		}

		public static bool operator !=(CMF a, CMF b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>Writes a back reference, or the version, name, range, white point mode and weights.</summary>
		public bool Encode(EncodeContext context)
		{
			int index = context[this];
			context.Write(index);
			if (index < 0)
			{
				context.Add(this);
				context.Write((byte)1);
				context.Write(Name);
				Range.Encode(context);
				context.Write(fixedWhitePoint);
				foreach (var w in new[] { wx, wy, wz })
					foreach (var v in w)
						context.Write(v);
			}
			return index >= 0;
		}

		/// <summary>Reads a CMF and returns the canonical instance of its table and range.</summary>
		public static CMF Decode(DecodeContext context)
		{
			int index = context.ReadInt32();
			if (index >= 0)
				return (CMF)context[index];
			context.ReadByte();
			string name = context.ReadString();
			var range = Range.Decode(context);
			bool fixedWhitePoint = context.ReadBoolean();
			var w = new double[3][];
			for (int c = 0; c < 3; c++)
			{
				w[c] = new double[range.Count];
				for (int i = 0; i < w[c].Length; i++)
					w[c][i] = context.ReadDouble();
			}
			CMF known;
			lock (registry)
				registry.TryGetValue(name, out known);
			var cmf = known != null ? known.GetRanged(range, fixedWhitePoint) : new CMF(name, range, w[0], w[1], w[2], null, false);
			context.Add(cmf);
			return cmf;
		}
	}

	/// <summary>
	/// Weighting tables by the standard that defines them.
	/// </summary>
	public sealed class CMFType
	{
		/// <summary>ASTM E308 (Table 6, D65/10°, 10 nm; the table the first commit meant is not in it).</summary>
		public static readonly CMFType E_308 = new CMFType(CMF.StdOneD65_10_10);

		readonly CMF cmf;

		CMFType(CMF cmf)
		{
			this.cmf = cmf;
		}

		/// <summary>The weights as [Wx, Wy, Wz].</summary>
		public Spectrum[] Data => (Spectrum[])cmf;
	}
}
