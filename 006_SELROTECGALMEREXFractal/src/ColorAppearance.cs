using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Interfaces;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Methods to do CIECAM02 forward and reverse mode calculations.
	/// </summary>
	public class ColorAppearance
	{
		/// <summary>
		/// FL calculation for CIECAM02 color-appearance model. Adaptation factor
		/// </summary>
		/// <param name="la">
		/// Adapting field luminance in cd/m^2.
		/// </param>
		/// <returns>
		/// FL
		/// </returns>
		static double calculate_fl_from_la_ciecam02(double la) {
			// Same FL as the CIECAM02vc constructor; 1/(k+1)^4 is formed by squaring twice.
			double k = 5 * la;
			double inv_kp1 = 1 / (k + 1);
			inv_kp1 *= inv_kp1;
			inv_kp1 *= inv_kp1;
			return 0.2 * inv_kp1 * k + 0.1 * (1 - inv_kp1) * (1 - inv_kp1) * Math.Pow(k, 1.0 / 3);
		}
		/// <summary>
		/// CAT02 matrix to convert XYZ tristimulus values to sharpened cone responses.
		/// </summary>
		static void xyz_to_cat02(out double r, out double g, out double b, double x, double y, double z) {
			// Each row sums to 1, so X = Y = Z gives r = g = b.
			r = 0.7328 * x + 0.4296 * y - 0.1624 * z;
			g = -0.7036 * x + 1.6975 * y + 0.0061 * z;
			b = 0.003 * x + 0.0136 * y + 0.9834 * z;
		}

		static void cat02_to_xyz(out double x, out double y, out double z, double r, double g, double b) {
			// Inverse of the xyz_to_cat02 matrix; change the two together or the reverse model
			// stops round-tripping.
			x = 1.096124 * r - 0.278869 * g + 0.182745 * b;
			y = 0.454369 * r + 0.473533 * g + 0.072098 * b;
			z = -0.009628 * r - 0.005698 * g + 1.015326 * b;
		}
		/// <summary>
		/// Inverse Hunt-Pointer-Estevez matrix.
		/// </summary>
		static void hpe_to_xyz(out double x, out double y, out double z, double r, double g, double b) {
			x = 1.910197 * r - 1.112124 * g + 0.201908 * b;
			y = 0.370950 * r + 0.629054 * g - 0.000008 * b;
			z = b;
		}
		/// <summary>
		/// Converts CAT02 responses to Hunt-Pointer-Estevez space.
		/// </summary>
		static void cat02_to_hpe(out double rh, out double gh, out double bh, double r, double g, double b) {
			// The third row equals that of cat02_to_xyz, because hpe_to_xyz takes Z straight from
			// the blue response.
			rh = 0.7409792 * r + 0.218025 * g + 0.0410058 * b;
			gh = 0.2853532 * r + 0.6242014 * g + 0.0904454 * b;
			bh = -0.009628 * r - 0.005698 * g + 1.015326 * b;
		}

		/// <summary>
		/// pseudo-exponential to compress (inverts later) and model non-linearity of response
		/// </summary>
		static double nonlinear_adaptation(double c, double fl) {
			// For non-negative c the result lies between 0.1 and 400.1; negative c makes Math.Pow
			// return NaN. Example: fl * c / 100 = 1 gives about 14.32.
			double t = Math.Pow(fl * c / 100, 0.42);
			return 0.1 + 400 * t / (27.13 + t);
		}
		static double inverse_nonlinear_adaptation(double c, double fl) {
			// The sign of c - 0.1 carries over to the result; inputs need |c - 0.1| below 400.
			return Math.Sign(c - 0.1) * 100 / fl * Math.Pow(27.13 * Math.Abs(c - 0.1) / (400 - Math.Abs(c - 0.1)), 1 / 0.42);
		}

		public static CIECAM02color CIECAM02(XYZ sample, CIECAM02vc vc) {
			// CMF is compared by reference, so equal but separate CMF objects are rejected.
			if((object)sample .CMF != (object)vc.w.CMF) {
				throw new ArgumentException("Sample and viewing conditions white-point w must have identical CMF.");
			}
			
			// conversion of [X,Y,Z] of the sample to [r,g,b]
			double r, g, b;
			xyz_to_cat02(out r, out g, out b, sample.X, sample.Y, sample.Z);

			// conversion of [X,Y,Z] of the white point to [r,g,b]
			double rw, gw, bw;
			xyz_to_cat02(out rw, out gw, out bw, vc.w.X, vc.w.Y, vc.w.Z);

			// von Kries-like chromatic adaptation transformation
			double rc = r * (vc.w.Y * vc.D / rw + 1 - vc.D);
			double gc = g * (vc.w.Y * vc.D / gw + 1 - vc.D);
			double bc = b * (vc.w.Y * vc.D / bw + 1 - vc.D);

			// convert the result to Hunt-Pointer-Estevez colour space.
			double rp, gp, bp;
			cat02_to_hpe(out rp, out gp, out bp, rc, gc, bc);

			// compress all three components using the pseudo-exponential (non-linear) function
			// non-linear response
			double rpa = nonlinear_adaptation(rp, vc.Fl);
			double gpa = nonlinear_adaptation(gp, vc.Fl);
			double bpa = nonlinear_adaptation(bp, vc.Fl);

			// calculate red-green, yellow-blue, and A temporary variables
			double a_ = rpa - 12.0 / 11 * gpa + bpa / 11;
			double b_ = 1.0 / 9 * (rpa + gpa - 2 * bpa);
			// The 0.305 offset is added back in Aab_to_rgb.
			double A = (2 * rpa + gpa + 0.05 * bpa - 0.305) * vc.Nbb;

			// calculate the hue angle in degrees
			const double rad2deg = 180 / Math.PI;
			const double deg2rad = Math.PI / 180;
			double h = rad2deg * Math.Atan2(b_, a_);
			// Atan2 gives (-180, 180]; HueComposition expects h in [0, 360).
			if(h < 0) h += 360;

			// calculate the eccentricity factor
			double e = 0.25 * (Math.Cos(h * deg2rad + 2) + 3.8);

			// calculate the resulting color appearance attributes
			// calculate Lightness
			double J = 100 * Math.Pow(A / vc.Aw, vc.c * vc.z);

			// calculate the temporary variable t
			double t = Math.Pow(
				vc.Nc * vc.Ncb * e * Math.Sqrt(a_ * a_ + b_ * b_) / (rpa + gpa + 1.05 * bpa) * (50000.0 / 13)
				, 9.0 / 10);

			// calculate Chroma
			double C = t * Math.Sqrt(J / 100) * Math.Pow(1.64 - Math.Pow(0.29, vc.n), 0.73);

			// calculate Brightness
			double Q = 4 / vc.c * Math.Sqrt(J / 100) * (vc.Aw + 4) * Math.Pow(vc.Fl, 0.25);

			// calculate Colorfulness
			double M = C * Math.Pow(vc.Fl, 0.25);
			// calculate Saturation
			double s = 100 * Math.Sqrt(M / Q);

			return new CIECAM02color(J, C, h, Q, M, s, vc);
		}

		static void Aab_to_rgb(out double r, out double g, out double b, double A, double aa, double bb, double nbb) {
			double P1 = A / nbb + 0.305;

			r = 0.32787 * P1 + 0.32145 * aa + 0.20527 * bb;
			g = 0.32787 * P1 - 0.63507 * aa - 0.18603 * bb;
			b = 0.32787 * P1 - 0.15681 * aa - 4.49038 * bb;
		}

		/// <summary>
		/// reverse algorihtm CIECAM02 color appearance model
		/// </summary>
		/// <returns></returns>
		public static XYZ CIECAM02(CIECAM02color color) {
			double rp_a, gp_a, bp_a, X, Y, Z, r, g, b, r_c, g_c, b_c;
			CIECAM02vc vc = color.vc;

			// r, g, b first hold the white's CAT02 responses, used as divisors below, and only
			// then are overwritten with the sample's.
			xyz_to_cat02(out r, out g, out b, vc.w.X, vc.w.Y, vc.w.Z);

			#region calculation of t, p1, hue_comp
			// C of zero makes t zero and p1 infinite, which drives a and b to zero, so neutral
			// colours still invert.
			double t = Math.Pow(color.C / (Math.Sqrt(color.J / 100) * Math.Pow(1.64 - Math.Pow(0.29, vc.n), 0.73)), 1.0 / 0.9);
			double e = 0.25 * (Math.Cos(color.h * Math.PI / 180 + 2) + 3.8);
			double A = Math.Pow(color.J / 100, 1 / (vc.c * vc.z)) * vc.Aw;
			double p1 = 50000.0 / 13 * vc.Nc * vc.Ncb * e / t;
			double hue_comp = color.h * Math.PI / 180;
			double P2 = A / vc.Nbb + 0.305;
			double P3 = 21.0 / 20;
			#endregion

			double aw, bw;
			double sh = Math.Abs(Math.Sin(hue_comp));
			double ch = Math.Abs(Math.Cos(hue_comp));
			// Dividing by whichever of sin h and cos h is larger in magnitude keeps the divisor at
			// least about 0.707.
			if(sh >= ch) {
				double P4 = p1 / Math.Sin(hue_comp);
				bw = P2 * (2 + P3) * (460.0 / 1403) / (P4 + (2 + P3) * (220.0 / 1403) * (Math.Cos(hue_comp) / Math.Sin(hue_comp)) - (27.0 / 1403) + P3 * (6300.0 / 1403));
				aw = bw * (Math.Cos(hue_comp) / Math.Sin(hue_comp));

			}
			else {
				double P5 = p1 / Math.Cos(hue_comp);
				aw = P2 * (2 + P3) * (460.0 / 1403) / (P5 + (2 + P3) * (220.0 / 1403) - ((27.0 / 1403) - P3 * (6300.0 / 1403)) * (Math.Sin(hue_comp) / Math.Cos(hue_comp)));
				bw = aw * (Math.Sin(hue_comp) / Math.Cos(hue_comp));
			}

			Aab_to_rgb(out rp_a, out gp_a, out bp_a, A, aw, bw, color.vc.Nbb);

			double r_a = inverse_nonlinear_adaptation(rp_a, color.vc.Fl);
			double g_a = inverse_nonlinear_adaptation(gp_a, color.vc.Fl);
			double b_a = inverse_nonlinear_adaptation(bp_a, color.vc.Fl);

			// Goes back through XYZ to CAT02 to undo the adaptation made in CAT02 space.
			hpe_to_xyz(out X, out Y, out Z, r_a, g_a, b_a);

			xyz_to_cat02(out r_c, out g_c, out b_c, X, Y, Z);

			r = (r_c / (vc.w.Y * vc.D / r + 1 - vc.D));
			g = (g_c / (vc.w.Y * vc.D / g + 1 - vc.D));
			b = (b_c / (vc.w.Y * vc.D / b + 1 - vc.D));

			double x, y, z;
			cat02_to_xyz(out x, out y, out z, r, g, b);
			// The result takes the white point's CMF, matching the check in the forward model.
			return new XYZ(x, y, z, color.vc.w.CMF);
		}

		/// <summary>
		/// Appearance correlates computed by the forward CIECAM02 model.
		/// </summary>
		public struct CIECAM02color {
			public readonly CIECAM02vc vc;

			public readonly double J; // Lightness
			public readonly double C; // Chroma
			public readonly double h; // Hue
			public readonly double Q; // Brightness
			public readonly double M; // Colorfullness
			public readonly double s; // Saturation

			public CIECAM02color(double J, double C, double h, double Q, double M, double s, CIECAM02vc vc) {
				this.J = J; this.C = C; this.h = h; this.Q = Q; this.M = M; this.s = s; this.vc = vc;
			}
			/// <summary>
			/// a component of CIECAM02 chroma axes
			/// C * cos h
			/// </summary>
			public double ac { get { return C * Math.Cos(h * Math.PI / 180); } }
			/// <summary>
			/// b component of CIECAM02 chroma axes
			/// C * sin h
			/// </summary>
			public double bc { get { return C * Math.Sin(h * Math.PI / 180); } }
			/// <summary>
			/// a component of CIECAM02 "colorfulness" axes
			/// M * cos h
			/// </summary>
			public double am { get { return M * Math.Cos(h * Math.PI / 180); } }
			/// <summary>
			/// b component of CIECAM02 "colorfulness" axes
			/// M * sin h
			/// </summary>
			public double bm { get { return M * Math.Sin(h * Math.PI / 180); } }
			/// <summary>
			/// a component of CIECAM02 "Saturation" axes
			/// s * cos h
			/// </summary>
			public double @as { get { return s * Math.Cos(h * Math.PI / 180); } }
			/// <summary>
			/// b component of CIECAM02 "Saturation" axes
			/// s * sin h
			/// </summary>
			public double bs { get { return s * Math.Sin(h * Math.PI / 180); } }
			/// <summary>
			/// Hue composition based on the four unique hues of CIECAM02
			/// Red = 20.14, yellow = 90.00, Green = 164.25, Blue = 237.53, Red = 380.14
			/// </summary>
			public double HueComposition {
				get {
					// The red segment wraps past 360: h + 122.47 equals h + 360 - 237.53. H runs 0
					// to 400 with red at both ends; example: h = 90 gives 100.
					if(h < 20.14) { //red
						return 300 + 100 * ((h + 122.47) / 1.2) / ((h + 122.47) / 1.2 + (20.14 - h) / 0.8);
					}
					else if(h < 90.00) { // yellow
						return 0 + 100 * ((h - 20.14) / 0.8) / ((h - 20.14) / 0.8 + (90.00 - h) / 0.7);
					}
					else if(h < 164.25) { // green
						return 100 + 100 * ((h - 90.00) / 0.7) / ((h - 90.00) / 0.7 + (164.25 - h) / 1.0);
					}
					else if(h < 237.53) { // blue
						return 200 + 100 * ((h - 164.25) / 1.0) / ((h - 164.25) / 1.0 + (237.53 - h) / 1.2);
					}
					else { // hRed
						return 300 + 100 * ((h - 237.53) / 1.2) / ((h - 237.53) / 1.2 + (360 - h + 20.14) / 0.8);
					}
				}
			}
		}

		/// <summary>
		/// CIECAM02 viewing conditions, either from a predefined surround or from custom parameters.
		/// </summary>
		public class CIECAM02vc {
			   
			public enum Surround {
				Average,
				Dim,
				Dark
			}

			/// <summary>
			/// Indexed by Surround's order: Average, Dim, Dark. Reordering the enum changes the
			/// values picked.
			/// </summary>
			static double[] FTable = new double[] { 1.0, 0.9, 0.8 };
			static double[] cTable = new double[] { 0.69, 0.59, 0.525 };
			static double[] NcTable = new double[] { 1.0, 0.9, 0.8 };

			public readonly XYZ w;
			public readonly double La;
			public readonly double Yb;

			public readonly double D;
			public readonly double c;
			public readonly double Nc;
			public readonly double F;

			public readonly double n;

			public readonly double Nbb;
			public readonly double Ncb;
			public readonly double Fl;
			public readonly double z;
			public readonly double Aw;

			/// <summary>
			/// Initialize the viewing conditions with the defaults for a predefined surround.
			/// </summary>
			/// <remarks>
			/// F, c, and Nc are constants that depend on the surround condition.
			/// </remarks>
			public CIECAM02vc(XYZ w, double la, double yb, Surround surround) :
				this(w, la, yb, FTable[(int)surround], cTable[(int)surround], NcTable[(int)surround]) { }

			/// <summary>
			/// Initialize the viewing conditions
			/// </summary>
			public CIECAM02vc(XYZ w, double la, double yb, double F, double c, double Nc) {
				this.w = w;
				this.La = la;
				this.Yb = yb;
				this.c = c;
				this.Nc = Nc;
				this.F = F;

				// background induction factor
				n = yb / w.Y;

				// exponential non-linearity
				z = 1.48 + Math.Pow(n, 0.5);

				// luminance level adaptation factor
				var k = 1.0 / (5 * la + 1);
				Fl = 0.2 * Math.Pow(k, 4) * (5 * la) + 0.1 * Math.Pow(1 - Math.Pow(k, 4), 2) * Math.Pow(5 * la, 1.0 / 3);
				Nbb = 0.725 * Math.Pow(1 / n, 0.2); // background induction factor
				Ncb = Nbb;

				// For positive F, D stays below F; at la = 0 it is about 0.82 F.
				D = F * (1 - (1.0 / 3.6) * Math.Exp((-la - 42) / 92));

				double r, g, b;
				xyz_to_cat02(out r, out g, out b, w.X, w.Y, w.Z);
				// The white is adapted exactly as the sample is in CIECAM02, so Aw matches the A
				// it is compared against.
				r = r * (w.Y * D / r + 1 - D);
				g = g * (w.Y * D / g + 1 - D);
				b = b * (w.Y * D / b + 1 - D);

				double rp, gp, bp;
				cat02_to_hpe(out rp, out gp, out bp, r, g, b);

				double rpa = nonlinear_adaptation(rp, Fl);
				double gpa = nonlinear_adaptation(gp, Fl);
				double bpa = nonlinear_adaptation(bp, Fl);

				Aw = (2 * rpa + gpa + 0.05 * bpa - 0.305) * Nbb; // fully adapted achromatic response for WHITE REF
			}
		}
	}
}
