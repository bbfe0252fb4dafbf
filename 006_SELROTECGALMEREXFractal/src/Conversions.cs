using System;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Conversions between the colour spaces of the coordinate classes (CIE 15, DIN 6176, OSA-UCS, sRGB).
	/// Each result keeps the CMF of its input; the CMF's white is the reference white.
	/// </summary>
	public static class Conversions
	{
		const double Epsilon = 216.0 / 24389.0, Kappa = 24389.0 / 27.0, Deg = Math.PI / 180;

		public static double Hypotenuse(double a, double b) => Math.Sqrt(a * a + b * b);

		static double F(double t) => t > Epsilon ? Math.Cbrt(t) : (Kappa * t + 16) / 116;

		static double FInverse(double f) => f * f * f > Epsilon ? f * f * f : (116 * f - 16) / Kappa;

		static double Lightness(double Y, double Yn) => 116 * F(Y / Yn) - 16;

		static double LightnessInverse(double L, double Yn) => Yn * (L > Kappa * Epsilon ? Math.Pow((L + 16) / 116, 3) : L / Kappa);

		/// <summary>Hue angle in degrees, 0..360.</summary>
		static double Hue(double a, double b)
		{
			var h = Math.Atan2(b, a) / Deg;
			return h < 0 ? h + 360 : h;
		}

		/// <summary>CIE 1976 u′, v′ of a tristimulus triple.</summary>
		static void UV(double X, double Y, double Z, out double u, out double v)
		{
			var d = X + 15 * Y + 3 * Z;
			u = d == 0 ? 0 : 4 * X / d;
			v = d == 0 ? 0 : 9 * Y / d;
		}

		#region XYZ

		public static Lab Lab(XYZ c)
		{
			var w = c.CMF.White;
			double fx = F(c.X / w.X), fy = F(c.Y / w.Y), fz = F(c.Z / w.Z);
			return new Lab(116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz), c.CMF);
		}

		public static XYZ XYZ(Lab c)
		{
			var w = c.CMF.White;
			double fy = (c.L + 16) / 116, fx = fy + c.a / 500, fz = fy - c.b / 200;
			return new XYZ(w.X * FInverse(fx), LightnessInverse(c.L, w.Y), w.Z * FInverse(fz), c.CMF);
		}

		public static Yxy Yxy(XYZ c)
		{
			var s = c.X + c.Y + c.Z;
			if (s == 0)
			{
				var w = c.CMF.White;
				s = w.X + w.Y + w.Z;
				return new Yxy(0, w.X / s, w.Y / s, c.CMF);
			}
			return new Yxy(c.Y, c.X / s, c.Y / s, c.CMF);
		}

		public static XYZ XYZ(Yxy c)
		{
			if (c.y == 0)
				return new XYZ(0, 0, 0, c.CMF);
			return new XYZ(c.x * c.Ybig / c.y, c.Ybig, (1 - c.x - c.y) * c.Ybig / c.y, c.CMF);
		}

		public static Yuv Yuv(XYZ c)
		{
			var w = c.CMF.White;
			UV(c.X, c.Y, c.Z, out var u, out var v);
			if (c.X + 15 * c.Y + 3 * c.Z == 0)
				UV(w.X, w.Y, w.Z, out u, out v);
			return new Yuv(c.Y, u, v, c.CMF);
		}

		public static XYZ XYZ(Yuv c)
		{
			if (c.v == 0)
				return new XYZ(0, 0, 0, c.CMF);
			return new XYZ(c.Y * 9 * c.u / (4 * c.v), c.Y, c.Y * (12 - 3 * c.u - 20 * c.v) / (4 * c.v), c.CMF);
		}

		public static Luv Luv(XYZ c) => Luv(Yuv(c));

		public static XYZ XYZ(Luv c) => XYZ(Yuv(c));

		/// <summary>L* with the chromaticity x, y.</summary>
		public static Lxy Lxy(XYZ c)
		{
			var yxy = Yxy(c);
			return new Lxy(Lightness(c.Y, c.CMF.White.Y), yxy.x, yxy.y, c.CMF);
		}

		public static XYZ XYZ(Lxy c) => XYZ(new Yxy(LightnessInverse(c.L, c.CMF.White.Y), c.x, c.y, c.CMF));

		/// <summary>Hunter Lab with Ka, Kb from the reference white.</summary>
		public static HunterLab HunterLab(XYZ c)
		{
			var w = c.CMF.White;
			double ka = 175.0 / 198.04 * (w.X + w.Y), kb = 70.0 / 218.11 * (w.Y + w.Z), y = c.Y / w.Y, sy = Math.Sqrt(y);
			if (sy == 0)
				return new HunterLab(0, 0, 0, c.CMF);
			return new HunterLab(100 * sy, ka * (c.X / w.X - y) / sy, kb * (y - c.Z / w.Z) / sy, c.CMF);
		}

		public static XYZ XYZ(HunterLab c)
		{
			var w = c.CMF.White;
			double ka = 175.0 / 198.04 * (w.X + w.Y), kb = 70.0 / 218.11 * (w.Y + w.Z), sy = c.L / 100, y = sy * sy;
			return new XYZ(w.X * (c.a * sy / ka + y), w.Y * y, w.Z * (y - c.b * sy / kb), c.CMF);
		}

		/// <summary>sRGB (IEC 61966-2-1), 0..255, with the white scaled onto D65; not clamped.</summary>
		public static RGB RGB(XYZ c)
		{
			var w = c.CMF.White;
			double x = c.X / w.X * 0.95047, y = c.Y / w.Y, z = c.Z / w.Z * 1.08883;
			return new RGB(255 * Compand(3.2404542 * x - 1.5371385 * y - 0.4985314 * z), 255 * Compand(-0.9692660 * x + 1.8760108 * y + 0.0415560 * z),
				255 * Compand(0.0556434 * x - 0.2040259 * y + 1.0572252 * z), c.CMF);
		}

		public static XYZ XYZ(RGB c)
		{
			var w = c.CMF.White;
			double r = Linear(c.R / 255), g = Linear(c.G / 255), b = Linear(c.B / 255);
			return new XYZ(w.X * (0.4124564 * r + 0.3575761 * g + 0.1804375 * b) / 0.95047, w.Y * (0.2126729 * r + 0.7151522 * g + 0.0721750 * b),
				w.Z * (0.0193339 * r + 0.1191920 * g + 0.9503041 * b) / 1.08883, c.CMF);
		}

		static double Compand(double v) => v <= 0.0031308 ? 12.92 * v : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;

		static double Linear(double v) => v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);

		#endregion

		#region Lab

		public static LCh LCh(Lab c) => new LCh(c.L, Hypotenuse(c.a, c.b), Hue(c.a, c.b), c.CMF);

		public static Lab Lab(LCh c) => new Lab(c.L, c.C * Math.Cos(c.h * Deg), c.C * Math.Sin(c.h * Deg), c.CMF);

		/// <summary>DIN99 (DIN 6176), kE = kCH = 1.</summary>
		public static Lab9 Lab9(Lab c)
		{
			Din99(c.L, c.a, c.b, 105.51, 0.0158, 16, 0.7, 1 / 0.045, 0.045, out var L, out var a, out var b, false);
			return new Lab9(L, a, b, c.CMF);
		}

		public static Lab Lab(Lab9 c)
		{
			double h = Math.Atan2(c.b, c.a), G = (Math.Exp(0.045 * Hypotenuse(c.a, c.b)) - 1) / 0.045, e = G * Math.Cos(h), f = G * Math.Sin(h) / 0.7;
			double cs = Math.Cos(16 * Deg), sn = Math.Sin(16 * Deg);
			return new Lab((Math.Exp(c.L / 105.51) - 1) / 0.0158, e * cs - f * sn, e * sn + f * cs, c.CMF);
		}

		/// <summary>
		/// The DIN99 family: L99 = kL·ln(1 + cL·L*); e, f = a*, b* turned by θ with f scaled;
		/// C99 = kC·ln(1 + cC·G); the hue turned back by θ where <paramref name="rotateBack"/>.
		/// </summary>
		static void Din99(double L, double a, double b, double kL, double cL, double theta, double fScale, double kC, double cC,
			out double L99, out double a99, out double b99, bool rotateBack)
		{
			double cs = Math.Cos(theta * Deg), sn = Math.Sin(theta * Deg), e = a * cs + b * sn, f = fScale * (-a * sn + b * cs);
			double C = kC * Math.Log(1 + cC * Hypotenuse(e, f)), h = Math.Atan2(f, e) + (rotateBack ? theta * Deg : 0);
			L99 = kL * Math.Log(1 + cL * L);
			a99 = C * Math.Cos(h);
			b99 = C * Math.Sin(h);
		}

		/// <summary>DIN99b (Cui et al. 2002).</summary>
		public static void Lab2Lab9b(Lab c, out double L, out double a, out double b) => Din99(c.L, c.a, c.b, 303.67, 0.0039, 26, 0.83, 23.0, 0.075, out L, out a, out b, true);

		/// <summary>DIN99o (DIN 6176).</summary>
		public static void Lab2Lab9o(Lab c, out double L, out double a, out double b) => Din99(c.L, c.a, c.b, 303.67, 0.0039, 26, 0.83, 1 / 0.0435, 0.075, out L, out a, out b, true);

		/// <summary>DIN99c (Cui et al. 2002): Lab of X′ = 1.1X − 0.1Z.</summary>
		public static void XYZ2Lab9c(XYZ c, out double L, out double a, out double b)
		{
			var lab = Lab(new XYZ(1.1 * c.X - 0.1 * c.Z, c.Y, c.Z, c.CMF));
			Din99(lab.L, lab.a, lab.b, 317.65, 0.0037, 0, 0.94, 23.0, 0.066, out L, out a, out b, false);
		}

		/// <summary>DIN99d (Cui et al. 2002): Lab of X′ = 1.12X − 0.12Z.</summary>
		public static void XYZ2Lab9d(XYZ c, out double L, out double a, out double b)
		{
			var lab = Lab(new XYZ(1.12 * c.X - 0.12 * c.Z, c.Y, c.Z, c.CMF));
			Din99(lab.L, lab.a, lab.b, 325.22, 0.0036, 50, 1.14, 22.5, 0.06, out L, out a, out b, true);
		}

		/// <summary>CIEDE2000 a′ = a*(1 + G), G from the colour's own C*ab.</summary>
		public static Lab00 Lab00(Lab c) => new Lab00(c.L, c.a * (1 + G00(Hypotenuse(c.a, c.b))), c.b, c.CMF);

		/// <summary>Solves a′ = a*(1 + G(C*ab)) for a* by fixed-point iteration.</summary>
		public static Lab Lab(Lab00 c)
		{
			double a = c.a / 1.5;
			for (int i = 0; i < 100; i++)
			{
				var next = c.a / (1 + G00(Hypotenuse(a, c.b)));
				if (Math.Abs(next - a) < 1e-12)
					break;
				a = next;
			}
			return new Lab(c.L, a, c.b, c.CMF);
		}

		static double G00(double C)
		{
			var c7 = Math.Pow(C, 7);
			return 0.5 * (1 - Math.Sqrt(c7 / (c7 + 6103515625.0)));
		}

		#endregion

		#region Yuv

		public static Luv Luv(Yuv c)
		{
			var w = c.CMF.White;
			UV(w.X, w.Y, w.Z, out var un, out var vn);
			var L = Lightness(c.Y, w.Y);
			return new Luv(L, 13 * L * (c.u - un), 13 * L * (c.v - vn), c.CMF);
		}

		public static Yuv Yuv(Luv c)
		{
			var w = c.CMF.White;
			UV(w.X, w.Y, w.Z, out var un, out var vn);
			if (c.L == 0)
				return new Yuv(0, un, vn, c.CMF);
			return new Yuv(LightnessInverse(c.L, w.Y), c.u / (13 * c.L) + un, c.v / (13 * c.L) + vn, c.CMF);
		}

		public static Yxy Yxy(Yuv c)
		{
			var d = 6 * c.u - 16 * c.v + 12;
			return new Yxy(c.Y, 9 * c.u / d, 4 * c.v / d, c.CMF);
		}

		public static Yuv Yuv(Yxy c)
		{
			var d = -2 * c.x + 12 * c.y + 3;
			return new Yuv(c.Ybig, 4 * c.x / d, 9 * c.y / d, c.CMF);
		}

		/// <summary>CIE 1964 U*V*W* (u, v of CIE 1960: u = u′, v = 2v′/3); Y relative to Yn = 100.</summary>
		public static UVW UVW(Yuv c)
		{
			var w = c.CMF.White;
			UV(w.X, w.Y, w.Z, out var un, out var vn);
			var W = 25 * Math.Cbrt(100 * c.Y / w.Y) - 17;
			return new UVW(13 * W * (c.u - un), 13 * W * (c.v - vn) * 2 / 3, W, c.CMF);
		}

		public static Yuv Yuv(UVW c)
		{
			var w = c.CMF.White;
			UV(w.X, w.Y, w.Z, out var un, out var vn);
			var Y = Math.Pow((c.W + 17) / 25, 3) * w.Y / 100;
			if (c.W == 0)
				return new Yuv(Y, un, vn, c.CMF);
			return new Yuv(Y, c.U / (13 * c.W) + un, c.V * 1.5 / (13 * c.W) + vn, c.CMF);
		}

		#endregion

		#region RGB, HSI, HSL, HSV (H in degrees, S, I, L, V in 0..1)

		public static HSV HSV(RGB c)
		{
			double r = c.R / 255, g = c.G / 255, b = c.B / 255, max = Math.Max(r, Math.Max(g, b)), d = max - Math.Min(r, Math.Min(g, b));
			return new HSV(HueOf(r, g, b, max, d), max == 0 ? 0 : d / max, max, c.CMF);
		}

		public static HSL HSL(RGB c)
		{
			double r = c.R / 255, g = c.G / 255, b = c.B / 255, max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min, L = (max + min) / 2;
			return new HSL(HueOf(r, g, b, max, d), d == 0 ? 0 : d / (1 - Math.Abs(2 * L - 1)), L, c.CMF);
		}

		/// <summary>Gonzalez &amp; Woods: I = mean, S = 1 − min/I, H from the angle θ.</summary>
		public static HSI HSI(RGB c)
		{
			double r = c.R / 255, g = c.G / 255, b = c.B / 255, I = (r + g + b) / 3, min = Math.Min(r, Math.Min(g, b));
			double num = 0.5 * ((r - g) + (r - b)), den = Math.Sqrt((r - g) * (r - g) + (r - b) * (g - b));
			double theta = den == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, num / den))) / Deg;
			return new HSI(b > g ? 360 - theta : theta, I == 0 ? 0 : 1 - min / I, I, c.CMF);
		}

		public static RGB RGB(HSV c)
		{
			double C = c.V * c.S;
			return FromChroma(c.H, C, c.V - C, c.CMF);
		}

		public static RGB RGB(HSL c)
		{
			double C = (1 - Math.Abs(2 * c.L - 1)) * c.S;
			return FromChroma(c.H, C, c.L - C / 2, c.CMF);
		}

		public static RGB RGB(HSI c)
		{
			double h = ((c.H % 360) + 360) % 360, sector = Math.Floor(h / 120), H = (h - 120 * sector) * Deg;
			double x = c.I * (1 - c.S), y = c.I * (1 + c.S * Math.Cos(H) / Math.Cos(60 * Deg - H)), z = 3 * c.I - x - y;
			return sector == 0 ? new RGB(255 * y, 255 * z, 255 * x, c.CMF) : sector == 1 ? new RGB(255 * x, 255 * y, 255 * z, c.CMF) : new RGB(255 * z, 255 * x, 255 * y, c.CMF);
		}

		public static HSL HSL(HSV c)
		{
			double L = c.V * (1 - c.S / 2);
			return new HSL(c.H, L == 0 || L == 1 ? 0 : (c.V - L) / Math.Min(L, 1 - L), L, c.CMF);
		}

		public static HSV HSV(HSL c)
		{
			double V = c.L + c.S * Math.Min(c.L, 1 - c.L);
			return new HSV(c.H, V == 0 ? 0 : 2 * (1 - c.L / V), V, c.CMF);
		}

		static double HueOf(double r, double g, double b, double max, double d)
		{
			if (d == 0)
				return 0;
			double h = max == r ? (g - b) / d % 6 : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
			return h < 0 ? 60 * h + 360 : 60 * h;
		}

		static RGB FromChroma(double H, double C, double m, CMF cmf)
		{
			double h = (((H % 360) + 360) % 360) / 60, X = C * (1 - Math.Abs(h % 2 - 1));
			double r = 0, g = 0, b = 0;
			switch ((int)h)
			{
				case 0: r = C; g = X; break;
				case 1: r = X; g = C; break;
				case 2: g = C; b = X; break;
				case 3: g = X; b = C; break;
				case 4: r = X; b = C; break;
				default: r = C; b = X; break;
			}
			return new RGB(255 * (r + m), 255 * (g + m), 255 * (b + m), cmf);
		}

		#endregion

		#region OSA-UCS

		/// <summary>OSA-UCS (MacAdam 1974) L, j, g of XYZ (10° data, Y 0..100), and the chroma C = √(j² + g²).</summary>
		public static void XYZ2Ljg(XYZ c, out double L, out double j, out double g, out double C)
		{
			var s = c.X + c.Y + c.Z;
			double x = s == 0 ? 0 : c.X / s, y = s == 0 ? 0 : c.Y / s;
			double Y0 = c.Y * (4.4934 * x * x + 4.3034 * y * y - 4.276 * x * y - 1.3744 * x - 2.5643 * y + 1.8103);
			double Lp = 5.9 * (Math.Cbrt(Y0) - 2.0 / 3 + 0.042 * Math.Cbrt(Y0 - 30)), k = Lp / (5.9 * (Math.Cbrt(Y0) - 2.0 / 3));
			double R = Math.Cbrt(0.7790 * c.X + 0.4194 * c.Y - 0.1648 * c.Z), G = Math.Cbrt(-0.4493 * c.X + 1.3265 * c.Y + 0.0927 * c.Z),
				B = Math.Cbrt(-0.1149 * c.X + 0.3394 * c.Y + 0.7170 * c.Z);
			L = (Lp - 14.3993) / Math.Sqrt(2);
			j = k * (1.7 * R + 8 * G - 9.7 * B);
			g = k * (-13.7 * R + 17.7 * G - 4 * B);
			C = Hypotenuse(j, g);
		}

		#endregion

		#region Without a specification

		/// <summary>Hunter's α, β chromaticity of the LAB-JND formula: the coefficients are not in the code base.</summary>
		public static void Yxy2Yab(Yxy c, out double A, out double B) => throw new NotSupportedException("Yxy2Yab: the α, β chromaticity transform of the LABJNDS formula is not specified in the code base.");

		public static string ACC(Lab c) => throw new NotSupportedException("ACC: the ACC colour code specification is not available.");

		public static string ExternalACC(Lab c) => throw new NotSupportedException("ExternalACC: the external ACC colour code specification is not available.");

		public static string MasterPalette(Lab c) => throw new NotSupportedException("MasterPalette: the master palette code specification is not available.");

		public static string Trimetal(LCh c) => throw new NotSupportedException("Trimetal: the Trimetal code specification is not available.");

		public static ADCS ADCS(XYZ c) => throw new NotSupportedException("ADCS: the aesthetic design colour space specification is not available.");

		public static XYZ XYZ(ADCS c) => throw new NotSupportedException("ADCS: the aesthetic design colour space specification is not available.");

		#endregion
	}
}
