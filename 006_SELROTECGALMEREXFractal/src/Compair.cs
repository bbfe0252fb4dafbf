/*
 * Measures how far a sample colour lies from a reference colour by many colour-difference
 * formulas, and also gives metamerism indices and contrast ratios. A Compair holds the two
 * coordinates and a scalar Multiplier. The arithmetic operators return scaled copies, and most
 * public results are multiplied by Multiplier, so -c or c * 2 flips or doubles a difference. Each
 * formula first converts both colours to the space it needs, through the coordinate's properties
 * or Conversions, and reuses the object directly when it already is that type; it then forms
 * component differences and combines them. Several formulas scale by the reference colour alone,
 * so swapping sample and reference can change the result.
 */
using System;
using System.Collections.Generic;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal {
	/// <summary>
	/// This contains various functions to compare things, like delta's and such.
	/// </summary>
	public struct Compair<T> : IEqualityComparer<Compair<T>> where T : Coordinate {
		/// <summary>
		/// Scale factor applied to most results. It starts at 1 in the constructor and is changed
		/// only on the copies the operators make. default(Compair&lt;T&gt;) skips the constructor,
		/// leaving Multiplier 0 and both coordinates null.
		/// </summary>
		private double Multiplier;
		private readonly T reference;
		private readonly T sample;

		/// <summary>
		/// Rejects null arguments, and pairs whose CMF values differ by !=, so every formula below
		/// compares colours of the same CMF. The order is sample first, then reference.
		/// </summary>
		public Compair(T sample, T reference) {
			if (sample == null)
				throw new ArgumentNullException("sample");
			if (reference == null)
				throw new ArgumentNullException("reference");
			if (sample.CMF != reference.CMF)
				throw new ArgumentException("Sample and reference must have identical CMF.");
			Multiplier = 1;
			this.reference = reference;
			this.sample = sample;
		}

		/// <summary>
		/// Raw difference of one component, sample minus reference, in T's own space with no
		/// conversion, then scaled.
		/// </summary>
		public double this[int index] {
			get {
				return Multiplier * (sample[index] - reference[index]);
			}
		}

		/// <summary>
		/// d0, d1 and d2 give the scaled sample-minus-reference of c0, c1 and c2. For example, c0
		/// values of 50 and 45 with Multiplier 2 give 10.
		/// </summary>
		public double d0 {
			get {
				return Multiplier * (sample.c0 - reference.c0);
			}
		}

		public double d1 {
			get {
				return Multiplier * (sample.c1 - reference.c1);
			}
		}

		public double d2 {
			get {
				return Multiplier * (sample.c2 - reference.c2);
			}
		}

		/// <summary>
		/// Struct assignment copies all three fields, so the result keeps the same sample and
		/// reference but carries its own Multiplier, and delta is unchanged. Multiplying by 2 and
		/// then by 3 leaves Multiplier at 6.
		/// </summary>
		public static Compair<T> operator *(Compair<T> delta, double m) {
			Compair<T> compair = delta;
			compair.Multiplier *= m;
			return compair;
		}

		/// <summary>
		/// Same as the operator above with the operands swapped, so 2 * c equals c * 2.
		/// </summary>
		public static Compair<T> operator *(double m, Compair<T> delta) {
			Compair<T> compair = delta;
			compair.Multiplier *= m;
			return compair;
		}

		/// <summary>
		/// Dividing by zero follows double rules and gives an infinite or NaN Multiplier, not an
		/// exception.
		/// </summary>
		public static Compair<T> operator /(Compair<T> delta, double m) {
			Compair<T> compair = delta;
			compair.Multiplier /= m;
			return compair;
		}

		/// <summary>
		/// Flips the sign of every Multiplier-scaled result. Norm and SS are unaffected.
		/// </summary>
		public static Compair<T> operator -(Compair<T> delta) {
			Compair<T> compair = delta;
			compair.Multiplier = -compair.Multiplier;
			return compair;
		}

		private static double sign(double a) {
			// Double.CompareTo gives -1, 0 or 1, used here as a sign factor. A zero hue step
			// therefore makes the whole hue term 0, however large the a,b change.
			return a.CompareTo(0);
		}

		/// <summary>
		/// A hue difference in degrees wrapped into (-180, 180], the shorter way round: 350 - 10
		/// gives -20.
		/// </summary>
		private static double hueStep(double dh) {
			// More cases: -200 gives ceil(-1.06) = -1 and so 160; both 180 and -180 end as 180.
			return dh - 360.0 * Math.Ceiling((dh - 180.0) / 360.0);
		}

		private static double sqr(double a) {
			return a * a;
		}

		/// <summary>
		/// Sum of squared differences of c0..c2 in whatever space both arguments share. A null
		/// argument shows up as the NullReferenceException from the member access; the catch turns
		/// it into an ArgumentNullException naming that argument and rethrows anything else.
		/// </summary>
		private static double ss(Coordinate sample, Coordinate reference) {
			try {
				return (sample.c0 - reference.c0) * (sample.c0 - reference.c0)
					+ (sample.c1 - reference.c1) * (sample.c1 - reference.c1)
				    + (sample.c2 - reference.c2) * (sample.c2 - reference.c2);
			} catch (Exception ex) {
				if (sample == null)
					throw new ArgumentNullException("sample", ex);
				if (reference == null)
					throw new ArgumentNullException("reference", ex);
				throw ex;
			}
		}

		/// <summary>
		/// Signed hue difference in Lab, scaled by Multiplier. AUDI95 uses it for its hue term.
		/// </summary>
		public double dHab() {
			return Multiplier * dHabX();
		}

		/// <summary>
		/// Hue difference derived without any hue angle arithmetic: dH² = da² + db² - dC². For
		/// example, da 3, db 4 and dC 3 give sqrt(25 - 9) = 4. The sign is taken from the hue
		/// difference wrapped into (-180, 180]. Max(0, …) keeps rounding from producing the square
		/// root of a small negative number.
		/// </summary>
		private double dHabX() {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = reference.Lab;
			// A coordinate that already is an LCh is used as is. Otherwise C and h come from the
			// Lab form fetched above.
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			double da = sampleLab.a - referenceLab.a;
			double db = sampleLab.b - referenceLab.b;
			double dC = sampleLCh.C - referenceLCh.C;
			return sign(hueStep(sampleLCh.h - referenceLCh.h)) * Math.Sqrt(Math.Max(0.0, da * da + db * db - dC * dC));
		}

		/// <summary>
		/// The same hue decomposition in u,v. Chroma is the hypotenuse of u and v, and the sign
		/// comes from the Atan2 angle difference, taken the shorter way round.
		/// </summary>
		public double dHuv() {
			Luv referenceLuv = this.reference.Luv;
			Luv sampleLuv = sample.Luv;
			double du = sampleLuv.u - referenceLuv.u;
			double dv = sampleLuv.v - referenceLuv.v;
			// Chroma in u,v is the length of the (u, v) vector.
			double sampleC = Conversions.Hypotenuse(sampleLuv.u, sampleLuv.v);
			double referenceC = Conversions.Hypotenuse(referenceLuv.u, referenceLuv.v);
			double sampleHue = Math.Atan2(sampleLuv.v, sampleLuv.u);
			double referenceHue = Math.Atan2(referenceLuv.v, referenceLuv.u);
			double dC = sampleC - referenceC;
			// Atan2 gives radians, so dividing by the degree-to-radian factor turns the hue step
			// into degrees before hueStep wraps it. Unlike dHabX, this method applies Multiplier
			// itself.
			return sign(hueStep((sampleHue - referenceHue) / 0.017453292519943295)) * Multiplier * Math.Sqrt(Math.Max(0.0, du * du + dv * dv - dC * dC));
		}

		/// <summary>
		/// Euclidean distance in Lab. When the sample already is a Lab, the c0..c2 of both objects
		/// are used unconverted; otherwise both are converted to Lab first.
		/// </summary>
		public double dEab() {
			if (sample is Lab)
				return Multiplier * Math.Sqrt(ss(sample, reference));
			else
				return Multiplier * Math.Sqrt(ss(sample.Lab, reference.Lab));
		}

		/// <summary>
		/// HunterdEab, dEuv and dEuvw follow the dEab pattern in HunterLab, Luv and UVW.
		/// </summary>
		public double HunterdEab() {
			if (sample is HunterLab)
				return Multiplier * Math.Sqrt(ss(sample, reference));
			else
				return Multiplier * Math.Sqrt(ss(sample.HunterLab, reference.HunterLab));
		}

		public double dEuv() {
			if (sample is Luv)
				return Multiplier * Math.Sqrt(ss(sample, reference));
			else
				return Multiplier * Math.Sqrt(ss(sample.Luv, reference.Luv));
		}

		public double dEuvw() {
			if (sample is UVW)
				return Multiplier * Math.Sqrt(ss(sample, reference));
			else
				return Multiplier * Math.Sqrt(ss(sample.UVW, reference.UVW));
		}

		/// <summary>
		/// dLCH returns components already divided by their scaling and weight, so only the overall
		/// weight w.w and Multiplier remain to apply to their length.
		/// </summary>
		public double dEcmc(LCHweights w) {
			double dL;
			double dC;
			double dH;
			dLCH(w, out dL, out dC, out dH);
			return Multiplier * w.w * Math.Sqrt(dL * dL + dC * dC + dH * dH);
		}

		/// <summary>
		/// Builds CmcScaling from the reference alone, so the pair is not symmetric. dH is found as
		/// in dHabX, then each component is divided by its scaling times its weight: a dL of 2 with
		/// Sl 1 and w.l 2 becomes 1. MIcmc calls this on two pairs and compares the outputs.
		/// </summary>
		private void dLCH(LCHweights w, out double dL, out double dC, out double dH) {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = reference.Lab;
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			CmcScaling cmcScaling = new CmcScaling(referenceLab.L, referenceLab.a, referenceLab.b, referenceLCh.C);
			dL = sampleLab.L - referenceLab.L;
			double da = sampleLab.a - referenceLab.a;
			double db = sampleLab.b - referenceLab.b;
			dC = sampleLCh.C - referenceLCh.C;
			dH = sign(hueStep(sampleLCh.h - referenceLCh.h)) * Math.Sqrt(Math.Max(0.0, da * da + db * db - dC * dC));
			dL = dL / (cmcScaling.Sl * w.l);
			dC = dC / (cmcScaling.Sc * w.c);
			dH = dH / (cmcScaling.Sh * w.h);
		}

		public double dE2000(LCHweights w) {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = this.reference.Lab;
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			// meanC is raised to the 7th power by squaring, cubing and one more multiply, then G =
			// 0.5 - 0.5 sqrt(C^7 / (C^7 + constant)). With meanC 0, G is 0.5 and a becomes 1.5a;
			// as meanC grows, G falls toward 0 and a is left almost unchanged.
			double meanC = (sampleLCh.C + referenceLCh.C) / 2.0;
			double G = meanC * meanC;
			G *= G * G;
			G *= meanC;
			G /= G + 6.103515625E+09;
			G = 0.5 - 0.5 * Math.Sqrt(G);
			// Only a is rescaled; L, b and CMF carry over, and the new Lab's LCh supplies C' and
			// h'.
			LCh referencePrime = new Lab(referenceLab.L, referenceLab.a * (1.0 + G), referenceLab.b, referenceLab.CMF).LCh;
			LCh samplePrime = new Lab(sampleLab.L, sampleLab.a * (1.0 + G), sampleLab.b, sampleLab.CMF).LCh;
			double dLPrime = samplePrime.L - referencePrime.L;
			double dCPrime = samplePrime.C - referencePrime.C;
			double dHPrime = samplePrime.h - referencePrime.h;
			double chromaProduct = samplePrime.C * referencePrime.C;
			// The mean hue starts as the sum of the two hues. When either chroma is zero the hue
			// is undefined, so the sum is kept unhalved and the hue step is zeroed below.
			double meanHPrime = referencePrime.h + samplePrime.h;
			if (chromaProduct != 0.0) {
				meanHPrime *= 0.5;
				// Hues more than 180 apart are averaged across 0/360: sample 10 and reference 350
				// give a mean of 180, which is moved to 0.
				if (Math.Abs(dHPrime) > 180.0) {
					if (meanHPrime < 180.0)
						meanHPrime += 180.0;
					else
						meanHPrime -= 180.0;
				}
			}
			// Wraps the hue step into [-180, 180], so 10 - 350 = -340 becomes 20.
			if (chromaProduct == 0.0) {
				dHPrime = 0.0;
			} else if (dHPrime > 180.0) {
				dHPrime -= 360.0;
			} else if (dHPrime < -180.0) {
				dHPrime += 360.0;
			}
			// Turns the angular step into a difference on the chroma scale, 2 sqrt(C1'C2')
			// sin(dh/2). Both C' at 10 with dh 60 give 2 · 10 · 0.5 = 10.
			dHPrime = 2.0 * Math.Sqrt(chromaProduct) * Math.Sin(dHPrime * 0.017453292519943295 / 2.0);
			// Mean L', C' and hue, built as an LCh in the reference's CMF; it feeds every
			// weighting function below.
			LCh meanPrime = new LCh((referencePrime.L + samplePrime.L) / 2.0, (referencePrime.C + samplePrime.C) / 2.0, meanHPrime, reference.CMF);
			double hueT = 1.0 - 0.17 * Math.Cos((meanPrime.h - 30.0) * 0.017453292519943295) + 0.24 * Math.Cos(2.0 * meanPrime.h * 0.017453292519943295) + 0.32 * Math.Cos((3.0 * meanPrime.h + 6.0) * 0.017453292519943295) - 0.2 * Math.Cos((4.0 * meanPrime.h - 63.0) * 0.017453292519943295);
			// SL grows with the distance of mean L' from 50: at 50 it is 1, and at 100 it is 1 +
			// 37.5 / sqrt(2520), about 1.75.
			double SL = (meanPrime.L - 50.0) * (meanPrime.L - 50.0);
			SL = 1.0 + 0.015 * SL / Math.Sqrt(20.0 + SL);
			double SC = 1.0 + 0.045 * meanPrime.C;
			double SH = 1.0 + 0.015 * meanPrime.C * hueT;
			// RC uses the same seventh-power ratio as G, doubled.
			double RC = meanPrime.C * meanPrime.C;
			RC *= RC * RC;
			RC *= meanPrime.C;
			RC = 2.0 * Math.Sqrt(RC / (RC + 6.103515625E+09));
			double dTheta = (meanPrime.h - 275.0) / 25.0 * ((meanPrime.h - 275.0) / 25.0);
			dTheta = 30.0 * Math.Exp(-dTheta);
			// The rotation term couples the chroma and hue differences. It peaks where the mean
			// hue is near 275°, through the Gaussian in dTheta.
			double RT = -Math.Sin(2.0 * dTheta * 0.017453292519943295) * RC;
			double termL = dLPrime / (w.l * SL);
			double termC = dCPrime / (w.c * SC);
			double termH = dHPrime / (w.h * SH);
			return Multiplier * w.w * Math.Sqrt((termL * termL + termC * termC + termH * termH) + (RT * termC * termH));
		}

		public double BFD(LCHweights w) {
			// log10e times a natural log gives a base-10 log, so each lightness below is 54.6
			// log10(Y + 1.5) - 9.6.
			double log10e = Math.Log10(2.718281828459045);
			Lab sampleLab = sample.Lab;
			Lab referenceLab = reference.Lab;
			double sampleL = sampleLab.L;
			double sampleA = sampleLab.a;
			double sampleB = sampleLab.b;
			double referenceL = referenceLab.L;
			double referenceA = referenceLab.a;
			double referenceB = referenceLab.b;
			double sampleY;
			// Inverts lightness to luminance Y, with the cube branch above the threshold and the
			// linear one below. L 100 gives Y 100 and a BFD lightness of about 99.95.
			if (sampleL > 7.996969) {
				sampleY = Math.Pow((sampleL + 16.0) / 116.0, 3.0) * 100.0;
			} else {
				sampleY = 100.0 * (sampleL / 903.3);
			}
			double sampleLBFD = 54.6 * (log10e * Math.Log(sampleY + 1.5)) - 9.6;
			double referenceY;
			if (referenceL > 7.996969) {
				referenceY = Math.Pow((referenceL + 16.0) / 116.0, 3.0) * 100.0;
			} else {
				referenceY = 100.0 * (referenceL / 903.3);
			}
			double referenceLBFD = 54.6 * (log10e * Math.Log(referenceY + 1.5)) - 9.6;
			double sampleC = Math.Sqrt(sampleA * sampleA + sampleB * sampleB);
			double referenceC = Math.Sqrt(referenceA * referenceA + referenceB * referenceB);
			// BFD differences run reference minus sample, the reverse of most methods here. The
			// signs of dL, dC and dH all flip, but the squares and the product dC·dH do not
			// change.
			double dL = referenceLBFD - sampleLBFD;
			double dC = referenceC - sampleC;
			double dESquared = sqr(referenceL - sampleL) + sqr(referenceA - sampleA) + sqr(referenceB - sampleB);
			// Hue difference by removing dL² and dC² from the total squared difference, clamped at
			// zero; below it takes the sign of the reference hue - sample hue, the shorter way round.
			double dH = Math.Sqrt(Math.Max(0.0, dESquared - sqr(referenceL - sampleL) - dC * dC));
			double meanC = (sampleC + referenceC) / 2.0;
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			double sampleHue = sampleLCh.h;
			double referenceHue = referenceLCh.h;
			// Midpoint hue taken the short way: sample 350 and reference 10 give a step of 20 and
			// a mean of 360, which the cosines treat as 0.
			double meanHue = sampleHue + hueStep(referenceHue - sampleHue) / 2.0;
			dH *= sign(hueStep(referenceHue - sampleHue));
			double SC = 0.035 * meanC / (1.0 + 0.00365 * meanC) + 0.521;
			double meanC4 = meanC * meanC * (meanC * meanC);
			// G sets how far SH follows hueT, from 0 for grey toward 1 at high chroma; meanC 10
			// gives sqrt(10000 / 24000), about 0.65.
			double G = Math.Sqrt(meanC4 / (meanC4 + 14000.0));
			double hueT = 0.627 + 0.055 * Math.Cos((meanHue - 254.0) * 0.017453292519943295) - 0.04 * Math.Cos((2.0 * meanHue - 136.0) * 0.017453292519943295) + 0.07 * Math.Cos((3.0 * meanHue - 32.0) * 0.017453292519943295) + 0.049 * Math.Cos((4.0 * meanHue + 114.0) * 0.017453292519943295) - 0.015 * Math.Cos((5.0 * meanHue - 103.0) * 0.017453292519943295);
			double SH = SC * (G * hueT + 1.0 - G);
			double RH = -0.26 * Math.Cos((meanHue - 308.0) * 0.017453292519943295) - 0.379 * Math.Cos((2.0 * meanHue - 160.0) * 0.017453292519943295) - 0.636 * Math.Cos((3.0 * meanHue + 254.0) * 0.017453292519943295) + 0.226 * Math.Cos((4.0 * meanHue + 140.0) * 0.017453292519943295) - 0.194 * Math.Cos((5.0 * meanHue + 280.0) * 0.017453292519943295);
			meanC = meanC * meanC * meanC;
			meanC = meanC * meanC;
			// meanC has become the mean chroma to the sixth power. This gives sqrt(C^6 / (C^6 +
			// 7E+07)), the weight of the rotation term.
			double RC = Math.Sqrt(meanC / (meanC + 7E+07));
			double RT = RH * RC;
			// The lightness term divides only by w.l and has no lightness scale.
			return Multiplier * w.w * Math.Sqrt(sqr(dL / w.l) + sqr(dC / (SC * w.c)) + sqr(dH / (SH * w.h)) + RT * (dC / SC) * (dH / SH));
		}

		/// <summary>
		/// Follows the BFD steps with Math.Log10 directly. SL comes from mean lightness and SC from
		/// a rational function of mean chroma.
		/// </summary>
		public double BFD2(LCHweights w) {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = reference.Lab;
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			double referenceY;
			if (referenceLab.L > 7.996969) {
				referenceY = Math.Pow((referenceLab.L + 16.0) / 116.0, 3.0) * 100.0;
			} else {
				referenceY = 100.0 * (referenceLab.L / 903.3);
			}
			double sampleY;
			if (sampleLab.L > 7.996969) {
				sampleY = Math.Pow((sampleLab.L + 16) / 116, 3) * 100;
			} else {
				sampleY = 100 * (sampleLab.L / 903.3);
			}
			double sampleLBFD = 54.6 * Math.Log10(sampleY + 1.5) - 9.6;
			double dL = 54.6 * Math.Log10(referenceY + 1.5) - 9.6 - sampleLBFD;
			double da = referenceLab.a - sampleLab.a;
			double db = referenceLab.b - sampleLab.b;
			double dC = referenceLCh.C - sampleLCh.C;
			// Differences again run reference minus sample, and dH takes the sign of the wrapped
			// reference-minus-sample hue step.
			double dH = sign(hueStep(referenceLCh.h - sampleLCh.h)) * Math.Sqrt(Math.Max(0.0, da * da + db * db - dC * dC));
			double meanL = (referenceLCh.L + sampleLCh.L) / 2.0;
			double meanC = (referenceLCh.C + sampleLCh.C) / 2.0;
			double meanHue = sampleLCh.h + hueStep(referenceLCh.h - sampleLCh.h) / 2.0;
			double hueT = 0.627 + 0.055 * Math.Cos((meanHue - 254.0) * 0.017453292519943295) - 0.04 * Math.Cos((2.0 * meanHue - 136.0) * 0.017453292519943295) + 0.07 * Math.Cos((3.0 * meanHue - 32.0) * 0.017453292519943295) + 0.049 * Math.Cos((4.0 * meanHue + 114.0) * 0.017453292519943295) - 0.015 * Math.Cos((5.0 * meanHue - 103.0) * 0.017453292519943295);
			double RH = -0.26 * Math.Cos((meanHue - 308.0) * 0.017453292519943295) - 0.379 * Math.Cos((2.0 * meanHue - 160.0) * 0.017453292519943295) - 0.636 * Math.Cos((3.0 * meanHue + 254.0) * 0.017453292519943295) + 0.226 * Math.Cos((4.0 * meanHue + 140.0) * 0.017453292519943295) - 0.194 * Math.Cos((5.0 * meanHue + 280.0) * 0.017453292519943295);
			// At mean L 50, SL = 0.75 + 0.05 + 0.2025 = 1.0025.
			double SL = 0.75 + 0.001 * meanL + sqr(0.009 * meanL);
			double SC = 0.78 * meanC / (19.0 + 0.07 * meanC);
			double G = meanC * meanC;
			G *= G;
			G = Math.Sqrt(G / (G + 14000.0));
			double SH = SC * (G * hueT + 1.0 - G);
			double meanC3 = meanC * meanC * meanC;
			double meanC6 = meanC3 * meanC3;
			double RC = Math.Sqrt(meanC6 / (meanC6 + 7.0E+07));
			double RT = RH * RC;
			return Multiplier * w.w * Math.Sqrt(sqr(dL / (SL * w.l)) + sqr(dC / (SC * w.c)) + sqr(dH / SH) / w.h + RT * dC * dH / (SC * SH));
		}

		/// <summary>
		/// Starts from LCh and derives Lab, reusing either when the coordinate already is one. All
		/// scales come from the reference: at chroma 4 or below, the chroma and hue factors are 1;
		/// above it they vary with the reference hue.
		/// </summary>
		public double LCD(LCHweights w) {
			LCh sampleLCh = sample.LCh;
			LCh referenceLCh = this.reference.LCh;
			Lab sampleLab = sample as Lab ?? sampleLCh.Lab;
			Lab referenceLab = this.reference as Lab ?? referenceLCh.Lab;
			double referenceHue = referenceLCh.h;
			double lightnessFactor = 1.0;
			double chromaFactor = ((referenceLCh.C <= 4.0) ? 1.0 : (1.0 + 0.07 * Math.Sin(referenceHue * 0.017453292519943295) - 0.16 * Math.Cos((2.0 * referenceHue + 250.0) * 0.017453292519943295) - 0.05 * Math.Cos(3.0 * referenceHue * 0.017453292519943295) - 0.03 * Math.Cos(4.0 * referenceHue * 0.017453292519943295)));
			double hueFactor = ((referenceLCh.C <= 4.0) ? 1.0 : (1.0 - 0.03 * Math.Cos((referenceHue + 60.0) * 0.017453292519943295) + 0.12 * Math.Cos(2.0 * referenceHue * 0.017453292519943295) + 0.12 * Math.Cos(3.0 * referenceHue * 0.017453292519943295) - 0.07 * Math.Cos((4.0 * referenceHue - 45.0) * 0.017453292519943295)));
			// Gaussian in the reference hue, reaching its peak of 30 at 275°.
			double dTheta = 30.0 * Math.Exp(-sqr((referenceHue - 275.0) / 25.0));
			double SL = 1.0 * lightnessFactor;
			double SC = (1.0 + 0.045 * referenceLCh.C) * chromaFactor;
			double SH = (1.0 + 0.015 * referenceLCh.C) * hueFactor;
			// Rotation term from the reference chroma and dTheta; it vanishes when dTheta is near
			// 0.
			double RT = (-referenceLCh.C) / Faster.Cube(2.0 + 0.07 * referenceLCh.C) * Math.Sin(2.0 * dTheta * 0.017453292519943295);
			double dL = sampleLab.L - referenceLab.L;
			double da = sampleLab.a - referenceLab.a;
			double db = sampleLab.b - referenceLab.b;
			double dC = sampleLCh.C - referenceLCh.C;
			double dH = sign(hueStep(sampleLCh.h - referenceLCh.h)) * Math.Sqrt(Math.Max(0.0, da * da + db * db - dC * dC));
			// Lightness is divided by w.l squared, while the chroma, hue and rotation part shares
			// the divisor w.c · w.h.
			return Multiplier * w.w * Math.Sqrt(dL * dL / (SL * SL * w.l * w.l) + (dC * dC / (SC * SC) + dH * dH / (SH * SH) + RT * dC * dH) / (w.c * w.h));
		}

		/// <summary>
		/// Multiplier is not applied. k weights the lightness part, which enters as k·k times the
		/// difference of the square roots of Y.
		/// </summary>
		private double dEnbs(double k) {
			Yxy referenceYxy = this.reference.Yxy;
			Yxy sampleYxy = sample.Yxy;
			// Both colours are mapped from chromaticity x,y to two opponent coordinates. dAlpha
			// and dBeta hold reference minus sample in each.
			double sampleAlpha = (2.4266 * sampleYxy.x - 1.3631 * sampleYxy.y - 0.3214) / (1.0 * sampleYxy.x + 2.2633 * sampleYxy.y + 1.1054);
			double dAlpha = (2.4266 * referenceYxy.x - 1.3631 * referenceYxy.y - 0.3214) / (1.0 * referenceYxy.x + 2.2633 * referenceYxy.y + 1.1054) - sampleAlpha;
			double sampleBeta = (0.571 * sampleYxy.x - 1.2447 * sampleYxy.y - 0.5708) / (1.0 * sampleYxy.x + 2.2633 * sampleYxy.y + 1.1054);
			double dBeta = (0.571 * referenceYxy.x - 1.2447 * referenceYxy.y - 0.5708) / (1.0 * referenceYxy.x + 2.2633 * referenceYxy.y + 1.1054) - sampleBeta;
			double meanY = (sampleYxy.Ybig + referenceYxy.Ybig) / 2.0;
			double dSqrtY = Math.Sqrt(sampleYxy.Ybig) - Math.Sqrt(referenceYxy.Ybig);
			double chromaticTerm = 221.0 * Math.Pow(meanY, 0.25) * Math.Sqrt(dAlpha * dAlpha + dBeta * dBeta);
			// Damps the result for dark pairs: meanY 2.5 gives 0.5, and meanY 97.5 gives 0.975.
			double meanYFactor = meanY / (meanY + 2.5);
			return meanYFactor * Math.Sqrt(chromaticTerm * chromaticTerm + k * k * dSqrtY);
		}

		/// <summary>
		/// The chroma and hue scales come from the reference chroma only, and the lightness scale
		/// is 1. Reference C 20 gives SC 1.9 and SH 1.3.
		/// </summary>
		public double dE94(LCHweights w) {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = this.reference.Lab;
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			double SC = 1.0 + 0.045 * referenceLCh.C;
			double SH = 1.0 + 0.015 * referenceLCh.C;
			double dL = sampleLab.L - referenceLab.L;
			double da = sampleLab.a - referenceLab.a;
			double db = sampleLab.b - referenceLab.b;
			double dC = sampleLCh.C - referenceLCh.C;
			double dH = sign(sampleLCh.h - referenceLCh.h) * Math.Sqrt(Math.Max(0.0, da * da + db * db - dC * dC));
			dL = dL / (1.0 * w.l);
			dC = dC / (SC * w.c);
			dH = dH / (SH * w.h);
			return Multiplier * w.w * Math.Sqrt(dL * dL + dC * dC + dH * dH);
		}

		/// <summary>
		/// Euclidean distance in Lab9 coordinates, using the sample directly when it already is a
		/// Lab9.
		/// </summary>
		public double dE99() {
			if (sample is Lab9)
				return Multiplier * 1.0 * Math.Sqrt(ss(sample, reference));
			else
				return Multiplier * 1.0 * Math.Sqrt(ss(sample.Lab9, reference.Lab9));
		}

		/// <summary>
		/// dE99b, dE99c, dE99d and dE99o share one pattern: convert both colours through a
		/// Conversions routine into three outputs, then take the Euclidean distance times
		/// Multiplier. They differ only in the routine and in its input, Lab or XYZ.
		/// </summary>
		public double dE99b() {
			double a1, b1, c1;
			Conversions.Lab2Lab9b(sample.Lab, out a1, out b1, out c1);
			double a2, b2, c2;
			Conversions.Lab2Lab9b(reference.Lab, out a2, out b2, out c2);
			double dL = (a1 - a2) / 1.0;
			double da = b1 - b2;
			double db = c1 - c2;
			return Multiplier * 1.0 * Math.Sqrt(dL * dL + da * da + db * db);
		}

		public double dE99c() {
			double A1 = 0.0;
			double B1 = 0.0;
			double C1 = 0.0;
			Conversions.XYZ2Lab9c(sample.XYZ, out A1, out B1, out C1);
			double A1ref = 0.0;
			double B1ref = 0.0;
			double C1ref = 0.0;
			Conversions.XYZ2Lab9c(reference.XYZ, out A1ref, out B1ref, out C1ref);
			double dA = (A1 - A1ref) / 1.0;
			double dB = B1 - B1ref;
			double dC = C1 - C1ref;
			return Multiplier * 1.0 * Math.Sqrt(dA * dA + dB * dB + dC * dC);
		}

		public double dE99d() {
			double A1 = 0.0;
			double B1 = 0.0;
			double C1 = 0.0;
			Conversions.XYZ2Lab9d(sample.XYZ, out A1, out B1, out C1);
			double A1ref = 0.0;
			double B1ref = 0.0;
			double C1ref = 0.0;
			Conversions.XYZ2Lab9d(reference.XYZ, out A1ref, out B1ref, out C1ref);
			double dA = (A1 - A1ref) / 1.0;
			double dB = B1 - B1ref;
			double dC = C1 - C1ref;
			return Multiplier * 1.0 * Math.Sqrt(dA * dA + dB * dB + dC * dC);
		}

		public double dE99o() {
			double a1, b1, c1;
			Conversions.Lab2Lab9o(sample.Lab, out a1, out b1, out c1);
			double a2, b2, c2;
			Conversions.Lab2Lab9o(reference.Lab, out a2, out b2, out c2);
			double dL = a1 - a2;
			double da = b1 - b2;
			double db = c1 - c2;
			return Multiplier * Math.Sqrt(dL * dL + da * da + db * db);
		}

		/// <summary>
		/// Works from luminance and chromaticity. Yxy2Yab maps each x,y to two values, whose
		/// differences are scaled by mean Y, with the b part weighted 1.8. The Y difference enters
		/// unscaled, and the length is multiplied by 1.5 and Multiplier and divided by a term that
		/// rises with mean Y.
		/// </summary>
		public double LABJNDS() {
			Yxy sampleYxy = sample.Yxy;
			Yxy referenceYxy = this.reference.Yxy;
			double sampleA;
			double sampleB;
			Conversions.Yxy2Yab(sampleYxy, out sampleA, out sampleB);
			double referenceA;
			double referenceB;
			Conversions.Yxy2Yab(referenceYxy, out referenceA, out referenceB);
			double dA = sampleA - referenceA;
			double dB = sampleB - referenceB;
			double meanY = (sampleYxy.Ybig + referenceYxy.Ybig) / 2.0;
			double dY = sampleYxy.Ybig - referenceYxy.Ybig;
			return Multiplier * 1.5 * Math.Sqrt(dY * dY + Faster.Sqr(1.0 * dA * meanY) + Faster.Sqr(1.8 * dB * meanY)) / (0.017 + 0.0058 * Faster.Pow(meanY, 1U));
		}

		/// <summary>
		/// dEc and dEp both forward to DIN6175 with the geometry's aspecular angle as gamma. dEc
		/// uses unit weights; dEp uses larger ones for lightness, a, b, chroma and hue. Neither
		/// applies Multiplier.
		/// </summary>
		public double dEc(Geometry geometry) {
			return DIN6175(geometry.AspecularAngle, 1.0, 1.0, 1.0, 1.0, 1.0);
		}

		public double dEp(Geometry geometry) {
			return DIN6175(geometry.AspecularAngle, 2.0, 1.2, 1.2, 1.8, 1.2);
		}

		/// <summary>
		/// Blends two normalized distances, one over L,a,b and one over L,C,H. Tolerances come from
		/// the geometric means of lightness and chroma and from gamma: a larger gamma shrinks the
		/// gamma terms, so 31.5/45 adds 0.7 to the lightness tolerance.
		/// </summary>
		private double DIN6175(double gamma, double gl, double ga, double gb, double gc, double gh) {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = this.reference.Lab;
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			// Geometric means: L values of 81 and 64 give 72.
			double meanL = Math.Sqrt(referenceLCh.L * sampleLCh.L);
			double meanC = Math.Sqrt(referenceLCh.C * sampleLCh.C);
			// dL here is the lightness tolerance, not a difference; deltaL below holds the
			// difference.
			double dL = 0.15 * Math.Sqrt(meanL) + 31.5 / gamma;
			// The chroma and hue tolerances are floored at 0.7, the fixed value also used for a
			// and b.
			double tolC = Math.Max(0.7, 0.48 * Math.Sqrt(meanC) - 0.35 * Math.Sqrt(meanL) + 42.0 / gamma);
			double dH = Math.Max(0.7, 0.14 * Math.Sqrt(meanC) - 0.2 * Math.Sqrt(meanL) + 21.0 / gamma + 0.7);
			double tolA = 0.7;
			double tolB = 0.7;
			// With meanL 50 the exponential is tiny and crossoverC is about 18. A meanC of 18 then
			// gives abWeight 0.5, and a meanC of 10 gives about 0.9997.
			double crossoverC = 10.0 + 8.0 / (1.0 + Math.Exp(27.0 - meanL));
			// A logistic weight in the range 0..1. For low chroma it moves toward the a,b form,
			// and for high chroma toward the C,h form. The crossover chroma crossoverC rises from 10
			// to 18 as lightness passes about 27.
			double abWeight = 1.0 / (1.0 + Math.Exp(meanC - crossoverC));
			double deltaL = sampleLab.L - referenceLab.L;
			double da = sampleLab.a - referenceLab.a;
			double db = sampleLab.b - referenceLab.b;
			double dC = sampleLCh.C - referenceLCh.C;
			double deltaH = sign(sampleLCh.h - referenceLCh.h) * Math.Sqrt(Math.Max(0.0, da * da + db * db - dC * dC));
			double abDistance = Math.Sqrt(Faster.Sqr(deltaL / (gl * dL)) + Faster.Sqr(da / (ga * tolA)) + Faster.Sqr(db / (gb * tolB)));
			double lchDistance = Math.Sqrt(Faster.Sqr(deltaL / (gl * dL)) + Faster.Sqr(dC / (gc * tolC)) + Faster.Sqr(deltaH / (gh * dH)));
			return abWeight * abDistance + (1.0 - abWeight) * lchDistance;
		}

		/// <summary>
		/// XYZ2Ljg yields L, j, g and a fourth value C, which is not used here. The lightness
		/// difference counts twice in the sum of squares, and Multiplier is not applied.
		/// </summary>
		public double dUCS() {
			double sampleL;
			double sampleJ;
			double sampleG;
			double sampleC;
			Conversions.XYZ2Ljg(sample.XYZ, out sampleL, out sampleJ, out sampleG, out sampleC);
			double referenceL;
			double referenceJ;
			double referenceG;
			double referenceC;
			Conversions.XYZ2Ljg(this.reference.XYZ, out referenceL, out referenceJ, out referenceG, out referenceC);
			double dL = sampleL - referenceL;
			double dJ = sampleJ - referenceJ;
			double dG = sampleG - referenceG;
			return Math.Sqrt(Math.Max(0.0, 2.0 * dL * dL + dJ * dJ + dG * dG));
		}

		/// <summary>
		/// Unlike dUCS, this takes the fourth XYZ2Ljg output as chroma. Multiplier is not applied.
		/// </summary>
		public double dEgp() {
			double sampleL;
			double sampleJ;
			double sampleG;
			double sampleC;
			Conversions.XYZ2Ljg(sample.XYZ, out sampleL, out sampleJ, out sampleG, out sampleC);
			double referenceL;
			double referenceJ;
			double referenceG;
			double referenceC;
			Conversions.XYZ2Ljg(this.reference.XYZ, out referenceL, out referenceJ, out referenceG, out referenceC);
			double dESquared = (sampleL - referenceL) * (sampleL - referenceL) + (sampleG - referenceG) * (sampleG - referenceG) + (sampleJ - referenceJ) * (sampleJ - referenceJ);
			double dL = 10.0 * (sampleL - referenceL);
			double dC = 10.0 * (sampleC - referenceC);
			// The hue difference: the square root of the total squared difference with the
			// lightness and chroma parts removed, clamped at zero, all on a ×10 scale.
			double dH = Math.Sqrt(Math.Max(0.0, 100.0 * dESquared - dL * dL - dC * dC));
			// All scales use the ×10 values: SL from mean L, and SC and SH from mean C. A mean
			// 10·L of 50 gives SL 2.849.
			double SL = 2.499 + 0.007 * (10.0 * (sampleL + referenceL) / 2.0);
			double SC = 1.235 + 0.058 * (10.0 * (sampleC + referenceC) / 2.0);
			double SH = 1.392 + 0.017 * (10.0 * (sampleC + referenceC) / 2.0);
			dL /= SL;
			dC /= SC;
			dH /= SH;
			return Math.Sqrt(dL * dL + dC * dC + dH * dH);
		}

		public double dEgpE() {
			double sampleL;
			double sampleJ;
			double sampleG;
			double sampleC;
			Conversions.XYZ2Ljg(sample.XYZ, out sampleL, out sampleJ, out sampleG, out sampleC);
			double referenceL;
			double referenceJ;
			double referenceG;
			double referenceC;
			Conversions.XYZ2Ljg(this.reference.XYZ, out referenceL, out referenceJ, out referenceG, out referenceC);
			// Hue is Atan2(-j, g). Rebuilding from CE gives GE = -CE·g/r and JE = -CE·j/r, with r
			// the length of (g, j). Both axes flip sign alike for each colour, so the differences
			// keep their size.
			double sampleHue = Math.Atan2(-sampleJ, sampleG);
			// Logarithmic compression: L 0 maps to 0, small L to about 10L/2.89, and larger values
			// grow more slowly. Chroma is compressed the same way with its own constants.
			double sampleLE = Math.Log(1.0 + 10.0 * sampleL * 0.015 / 2.89) / 0.015;
			double sampleCE = Math.Log(1.0 + 10.0 * sampleC * 0.05 / 1.256) / 0.05;
			double sampleGE = -sampleCE * Math.Cos(sampleHue);
			double sampleJE = sampleCE * Math.Sin(sampleHue);
			double referenceHue = Math.Atan2(-referenceJ, referenceG);
			double referenceLE = Math.Log(1.0 + 10.0 * referenceL * 0.015 / 2.89) / 0.015;
			double referenceCE = Math.Log(1.0 + 10.0 * referenceC * 0.05 / 1.256) / 0.05;
			double referenceGE = -referenceCE * Math.Cos(referenceHue);
			double referenceJE = referenceCE * Math.Sin(referenceHue);
			double dLE = sampleLE - referenceLE;
			double dGE = sampleGE - referenceGE;
			double dJE = sampleJE - referenceJE;
			return Math.Sqrt(dLE * dLE + dGE * dGE + dJE * dJE);
		}

		public double AUDI95(Geometry geometry) {
			// Calls the full overload with every factor set to 1.
			return AUDI95(geometry, 1.0, 1.0, 1.0, 1.0, 1.0);
		}

		/// <summary>
		/// Tolerances come from the reference and the absolute aspecular angle. Near-neutral
		/// references, with chroma up to 10, or up to 18 with lightness at least 27, use fixed a
		/// and b tolerances of 0.5 and return early. The rest use chroma and hue tolerances, with
		/// the hue difference from dHab.
		/// </summary>
		public double AUDI95(Geometry geometry, double kL = 1.0, double ka = 1.0, double kb = 1.0, double kC = 1.0,
			double kH = 1.0) {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = this.reference.Lab;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			// Reference L 100 at an angle of 45 gives tolL = 1.1 + 0.5 = 1.6.
			double tolL = 0.11 * Math.Sqrt(referenceLab.L) + 22.5 / Math.Abs(geometry.AspecularAngle);
			double termL = (sampleLab.L - referenceLab.L) / (kL * tolL);
			double result = 0.0;
			if (referenceLCh.C <= 10.0 || (referenceLCh.C <= 18.0 && referenceLCh.L >= 27.0)) {
				double termA = (sampleLab.a - referenceLab.a) / (ka * 0.5);
				double termB = (sampleLab.b - referenceLab.b) / (kb * 0.5);
				return Multiplier * Math.Sqrt(termL * termL + termA * termA + termB * termB);
			}
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			double tolC = 0.34 * Math.Sqrt(referenceLCh.C) - 0.25 * Math.Sqrt(referenceLCh.L) + 30.0 / Math.Abs(geometry.AspecularAngle);
			double tolH = 0.1 * Math.Sqrt(referenceLCh.C) - 0.14 * Math.Sqrt(referenceLCh.L) + 15.0 / Math.Abs(geometry.AspecularAngle) + 0.5;
			double termC = (sampleLCh.C - referenceLCh.C) / (kC * tolC);
			double termH = dHab() / (kH * tolH);
			result = Multiplier * Math.Sqrt(termL * termL + termC * termC + termH * termH);
			return result;
		}

		public double AUDI2000nf(LCHweights w) {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = this.reference.Lab;
			LCh sampleLCh = sample as LCh ?? sampleLab.LCh;
			LCh referenceLCh = this.reference as LCh ?? referenceLab.LCh;
			// Linear in the reference chroma: C 0 gives SL 0.33, SC 0.27 and SH 0.3; C 50 gives
			// 0.43, 0.97 and 0.5.
			double SL = 0.002 * referenceLCh.C + 0.33;
			double SC = 0.014 * referenceLCh.C + 0.27;
			double SH = 0.004 * referenceLCh.C + 0.3;
			double dL = sampleLab.L - referenceLab.L;
			double da = sampleLab.a - referenceLab.a;
			double db = sampleLab.b - referenceLab.b;
			double dC = sampleLCh.C - referenceLCh.C;
			double dH = sign(sampleLCh.h - referenceLCh.h) * Math.Sqrt(Math.Max(0.0, da * da + db * db - dC * dC));
			dL = dL / (SL * w.l);
			dC = dC / (SC * w.c);
			dH = dH / (SH * w.h);
			return Multiplier * w.w * Math.Sqrt(dL * dL + dC * dC + dH * dH);
		}

		/// <summary>
		/// Length of the raw coordinate difference in T's own space. The absolute value keeps it
		/// non-negative after negation.
		/// </summary>
		public double Norm() {
			return Math.Abs(Multiplier) * Math.Sqrt(ss(sample, reference));
		}

		/// <summary>
		/// Square of Norm, since Multiplier squared carries no sign.
		/// </summary>
		public double SS() {
			return Multiplier * Multiplier * ss(sample, reference);
		}

		/// <summary>
		/// Difference between two colour differences. Each pair's Lab delta is scaled by its own
		/// Multiplier, one delta is subtracted from the other, and the length of the remainder is
		/// returned. Identical deltas give 0.
		/// </summary>
		public double MI<U>(Compair<U> secundary) where U : Coordinate {
			Lab sampleLab = sample.Lab;
			Lab referenceLab = this.reference.Lab;
			Lab secundarySampleLab = secundary.sample.Lab;
			Lab secundaryReferenceLab = secundary.reference.Lab;
			double ddL = Multiplier * (sampleLab.L - referenceLab.L) - secundary.Multiplier * (secundarySampleLab.L - secundaryReferenceLab.L);
			double dda = Multiplier * (sampleLab.a - referenceLab.a) - secundary.Multiplier * (secundarySampleLab.a - secundaryReferenceLab.a);
			double ddb = Multiplier * (sampleLab.b - referenceLab.b) - secundary.Multiplier * (secundarySampleLab.b - secundaryReferenceLab.b);
			return Math.Sqrt(ddL * ddL + dda * dda + ddb * ddb);
		}

		/// <summary>
		/// Applies each CMF to the same two inputs under geo, then compares the two XYZ
		/// subtractions through the instance MI.
		/// </summary>
		public static double MI(R sample, R reference, CMF primary, CMF secundary, Geometry geo) {
			XYZ primarySampleXYZ = primary.Apply(geo, sample);
			XYZ primaryReferenceXYZ = primary.Apply(geo, reference);
			XYZ secundarySampleXYZ = secundary.Apply(geo, sample);
			XYZ secundaryReferenceXYZ = secundary.Apply(geo, reference);
			return (primarySampleXYZ - primaryReferenceXYZ).MI<XYZ>(secundarySampleXYZ - secundaryReferenceXYZ);
		}

		/// <summary>
		/// Like MI, but on the CMC-scaled components from dLCH, with CmcScaling taken from each
		/// pair's own reference; w.w is not applied.
		/// </summary>
		public double MIcmc<U>(Compair<U> secundary, LCHweights lch) where U : Coordinate {
			double dL;
			double dC;
			double dH;
			dLCH(lch, out dL, out dC, out dH);
			double secundaryDL;
			double secundaryDC;
			double secundaryDH;
			secundary.dLCH(lch, out secundaryDL, out secundaryDC, out secundaryDH);
			double ddL = Multiplier * dL - secundary.Multiplier * secundaryDL;
			double ddC = Multiplier * dC - secundary.Multiplier * secundaryDC;
			double ddH = Multiplier * dH - secundary.Multiplier * secundaryDH;
			return Math.Sqrt(ddL * ddL + ddC * ddC + ddH * ddH);
		}

		/// <summary>
		/// Same flow as the static MI, ending in MIcmc with lch.
		/// </summary>
		public static double MIcmc(R sample, R reference, CMF primary, CMF secundary, Geometry geo, LCHweights lch) {
			XYZ primarySampleXYZ = primary.Apply(geo, sample);
			XYZ primaryReferenceXYZ = primary.Apply(geo, reference);
			XYZ secundarySampleXYZ = secundary.Apply(geo, sample);
			XYZ secundaryReferenceXYZ = secundary.Apply(geo, reference);
			return (primarySampleXYZ - primaryReferenceXYZ).MIcmc<XYZ>(secundarySampleXYZ - secundaryReferenceXYZ, lch);
		}

		[System.Obsolete("Use ContrastRatioSikkens")]
		public double ContrastRatio() {
			return ContrastRatioSikkens();
		}

		/// <summary>
		/// Ratio of the summed tristimulus values, in percent: sums of 45 and 90 give 50. A zero
		/// reference sum gives Infinity or NaN under double division rather than an exception.
		/// </summary>
		public double ContrastRatioSikkens() {
			XYZ sampXYZ = sample.XYZ;
			XYZ refXYZ = reference.XYZ;
			return 100.0 * (sampXYZ.X + sampXYZ.Y + sampXYZ.Z) / (refXYZ.X + refXYZ.Y + refXYZ.Z);
		}

		[System.Obsolete("Use ContrastRatioASTM")]
		public double ContrastRatioOpacity() {
			return ContrastRatioASTM();
		}

		/// <summary>
		/// Uses Y alone: sample Y 40 and reference Y 80 give 50.
		/// </summary>
		public double ContrastRatioASTM() {
			XYZ sampXYZ = sample.XYZ;
			XYZ refXYZ = reference.XYZ;
			double result = 100.0 * (sampXYZ.Y / refXYZ.Y);
			return result;
		}

		public double ContrastRatioCieLab() {
			return dEab();
		}

		/// <summary>
		/// Returns the reference in a simple string format.
		/// </summary>
		public override string ToString() {
			// Describes only the reference's Meta; the sample and Multiplier are left out.
			return string.Format("Compair of {0}",
			                     reference.Meta.ToString());
		}

		public bool Equals(Compair<T> x, Compair<T> y)
		{
			// Pairs match when both sample and reference are Equals. Multiplier is ignored, so c
			// and -c compare equal. A default instance, whose fields are null, throws
			// NullReferenceException here.
			return x.sample.Equals(y.sample) && x.reference.Equals(y.reference);
		}

		public int GetHashCode(Compair<T> obj)
		{
			// XOR makes the hash symmetric, so a pair and its swap share a hash while Equals still
			// tells them apart. Multiplier plays no part, matching Equals.
			return obj.reference.GetHashCode() ^ obj.sample.GetHashCode();
		}
	}
}
