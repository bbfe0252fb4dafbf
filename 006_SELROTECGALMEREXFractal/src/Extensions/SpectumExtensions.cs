/*
 * Spectral reflectance figures: a dark-to-light reflectance ratio, an R457 weighted average, a
 * total solar reflectance weighted by a fixed table, and colour inconstancy between two observers.
 * The colour inconstancy path computes, for each geometry, XYZ under a reference and a test CMF.
 * It maps the test XYZ onto the reference white with a CAT02-based adaptation matrix and compares
 * the two results in LCh with a CMC colour difference. The weight tables and matrices are static
 * read-only fields shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	public static class SpectumExtensions
	{
		/// <summary>
		/// Divides the summed dark reflectance by the summed light reflectance, so a dark sum of 30
		/// against a light sum of 120 gives 0.25.
		/// </summary>
		public static double ContrastRatioISO(this R dark, R light)
		{
			if (!dark.Range.Equals(light.Range))
				throw new ArgumentException("Range of dark reflection does not match with range of light reflection", "light");

			var darkRef = dark.Sum();
			var lightRef = light.Sum();

			// A light sum of zero or below returns double.MaxValue instead of dividing.
			return lightRef > 0 ? darkRef / lightRef : double.MaxValue;
		}

        /// <summary>
        /// Weights used when the spectrum has a 10-unit step starting at the same offset.
        /// </summary>
        private static readonly Spectrum R457Weights10 = new Spectrum(new Range(400, 12, 10,false),
                                                                                new[] { 1, 6.7, 18.2, 34.5, 57.6, 82.5, 100, 88.7, 53.1, 20.3, 5.6, 0.3 });

        /// <summary>
        /// Coarser table for a 20-unit step; each value equals every second entry of the 10-step
        /// table.
        /// </summary>
        private static readonly Spectrum R457Weights20 = new Spectrum(new Range(400, 6, 20, false),
                                                                               new[] { 1d, 18.2, 57.6, 100, 53.1, 5.6 });

		public static double WhitenessR457(this R curve)
		{
			return WhitenessR457((Spectrum)curve);
		}

		public static double WhitenessR457(this Spectrum spectrum)
		{
			if (spectrum == null) throw new ArgumentNullException("spectrum");

			Spectrum weights;

			// The 10-step table is checked first; a spectrum with more points than the table is
			// accepted, and its extra points past the table's count are ignored.
			if (spectrum.Range.Offset == R457Weights10.Range.Offset &&
				spectrum.Range.Step == R457Weights10.Range.Step &&
				spectrum.Range.Count >= R457Weights10.Range.Count)
				weights = R457Weights10;
			else if (spectrum.Range.Offset == R457Weights20.Range.Offset &&
				spectrum.Range.Step == R457Weights20.Range.Step &&
				spectrum.Range.Count >= R457Weights20.Range.Count)
				weights = R457Weights20;
			else	// any other value and this is not supported
				throw new NotSupportedException(String.Format("Spectra with range {0} are not supported.", spectrum.Range));

			var w = 0D;
			var s = 0D;
			// Spectrum index i is paired with weight index i, which relies on both starting at the
			// same offset.
			for (var i = 0; i < weights.Count; i++)
			{
				w += weights[i];
				s += spectrum[i] * weights[i];
			}
			// Weighted mean: a spectrum reading 80 at every point returns 80.
			return s / w;
		}

		/// <summary>
		/// Colour Inconstancy
		/// </summary>
		/// <param name="cmfRef">Standard observer</param>
		/// <param name="cmfTest">Not standard observer</param>
		public static GeometriesBase<double> ColorInconstancy(this GeometriesBase<R> measurement, CMF cmfRef, CMF cmfTest, LCHweights weights)
		{
			// The CMF arguments are checked only inside the per-geometry overload, so an empty
			// measurement returns an empty result even with null CMFs.
			if (measurement == null) throw new ArgumentNullException("measurement");

            // The result keeps the same geometry keys as the input, each mapped to its own
            // inconstancy value.
            var output = new Geometries<double>();
			foreach (var par in measurement)
			{
				//1. Reflection in terms of illuminant will be than converted to XYZ trichromaticity system
				//XYZ = f(reflection, Es, CMF)
				//several CMF could be used

				//2. Chromatic adaptation - there is a transformation of all XYZs created by another observer to the standard observer's system
				//This transformation - chromatic adaptation could be expressed by a chromatic adaptation matrix using Von Kries linear transformation
				//Matrix should be constructed in such a way that whiteXYZ will be transformed into whiteXYZ

                var pair = ColorInconstancy(par, cmfRef, cmfTest, weights);
				//3. Compair XYZs using LCH space XYZ = f(...) => LCH(XYZ), dE = LCh(XYZ)-LCh(XYZ)
                output.Add(par.Key, pair);
			}
            return output;
		}

        public static double ColorInconstancy(this KeyValuePair<Geometry, R> geometry, CMF cmfRef, CMF cmfTest, LCHweights weights)
        {
            var r = geometry.Value;
            var g = geometry.Key;
            if (cmfRef == null) throw new ArgumentNullException("cmfRef");
            if (cmfTest == null) throw new ArgumentNullException("cmfTest");

            // Both CMFs are resampled to the reflectance range so that the XYZ integrations line
            // up.
            var cmf1 = cmfRef.GetRanged(r.Range);
            var cmf2 = cmfTest.GetRanged(r.Range);

            // The matrix carries the test observer's white onto the reference observer's white.
            var matrix = GetTransformMatrix(cmf1.White, cmf2.White);

            var lchS1 = r.XYZ(g, cmf1).LCh;
            var xyzS2 = r.XYZ(g, cmf2);
            // Only the first three XYZ components are adapted; the result is wrapped with cmf1 so
            // that LCh is taken in the reference system.
            var transformed = matrix.Multiply(new Vector(new[] { xyzS2[0], xyzS2[1], xyzS2[2] }));

            var xyzC2 = new XYZ(transformed[0], transformed[1], transformed[2], cmf1);
            var lchC2 = xyzC2.LCh;

            // The adapted test colour comes first and the reference colour second in the
            // comparison.
            return new Compair<LCh>(lchC2, lchS1).dEcmc(weights);
        }

		/// <summary>
		/// Von Kries scaling in CAT02 space: Cat02Inv · D · Cat02, where D holds, per row, the
		/// ratio of the reference to the test white response.
		/// </summary>
		public static Matrix GetTransformMatrix(XYZ whiteRef, XYZ whiteTest)
		{
			if ((CoordinateBase)whiteRef == (CoordinateBase)null) throw new ArgumentNullException("whiteRef");
			if ((CoordinateBase)whiteTest == (CoordinateBase)null) throw new ArgumentNullException("whiteTest");

			//scalling matrix
			var hard = new Matrix(3, 3);
			for (var i = 0; i < 3; i++)
			{
				var a = 0D;
				var b = 0D;
				for (var j = 0; j < 3; j++)
				{
					a += Cat02[i, j] * whiteRef[j];
					b += Cat02[i, j] * whiteTest[j];
				}
				// A zero test-white response on any row yields an infinite or NaN diagonal entry.
				hard[i, i] = a / b;
			}

			// The diagonal scaling is applied after Cat02, and Cat02Inv is applied last, so the
			// product maps whiteTest to whiteRef.
			var test = hard.Multiply(Cat02);
			return Cat02Inv.Multiply(test);
		}

		/// <summary>
		/// The CAT02 chromatic adaptation matrix.
		/// </summary>
		private static readonly Matrix Cat02 = new Matrix(new double[][]
		{
			new[]{0.7328, 0.4296,    -0.1624},
			new[]{-0.7036,  1.6975,    0.0061},
			new[]{0.003, 0.0136,    0.9834}
		});

		/// <summary>
		/// Used as the inverse of Cat02; applied last to return from the scaled space.
		/// </summary>
		private static readonly Matrix Cat02Inv = new Matrix(new double[][]
		{
			new[]{ 1.096124, -0.278869, 0.182745},
			new[]{ 0.454369, 0.473533, 0.072098},
			new[]{ -0.009628, -0.005698, 1.015326}
		});

        #region tsr
		/// <summary>
		/// Weights for total solar reflectance, one for each point of the range below.
		/// </summary>
		private static readonly Spectrum _tsrWeigths = new Spectrum(new Range(300, 221, 10, false),
			new[]
		{
			0.00045631, 0.027826, 0.11277, 0.26192, 0.29659, 0.32913, 0.3924, 0.51666, 0.49751, 0.58457, 0.83989, 0.8091,
			0.88467, 0.70134, 1.0993, 1.2881, 1.2791, 1.2749, 1.3825, 1.3968, 1.3391, 1.3497, 1.3349, 1.3598, 1.3096,
			1.3648, 1.3118, 1.324, 1.3455, 1.2316, 1.3278, 1.3237, 1.3299, 1.2589, 1.2962, 1.2299, 1.2668, 1.2853, 1.265,
			1.0746, 1.1636, 1.1954, 0.8994, 1.0294, 1.1119, 1.1273, 0.24716, 1.0646, 1.0687, 1.0045, 0.98859, 0.97488,
			0.79899, 0.8493, 0.94124, 0.829, 0.91764, 0.89933, 0.87434, 0.86078, 0.69429, 0.58553, 0.69657, 0.40679,
			0.44411, 0.13944, 0.39685, 0.59689, 0.56941, 0.68843, 0.69159, 0.67695, 0.65839, 0.65092, 0.63366, 0.61802,
			0.60073, 0.57178, 0.56519, 0.52656, 0.46113, 0.45496, 0.13562, 0.067568, 0.24447, 0.11648, 0.27371, 0.43731,
			0.42052, 0.44124, 0.42789, 0.43267, 0.43724, 0.43928, 0.44011, 0.43684, 0.41235, 0.37087, 0.40387, 0.39522,
			0.33855, 0.28908, 0.24864, 0.22052, 0.16216, 0.015488, 2.0706E-06, 2.8266E-07, 7.9042E-05, 0.00047836,
			3.1513E-09, 0.00045332, 0.0080437, 0.059912, 0.038547, 0.026699, 0.083161, 0.048397, 0.059063, 0.16993,
			0.24339, 0.26269, 0.25688, 0.24789, 0.25737, 0.26226, 0.25821, 0.23497, 0.23772, 0.23486, 0.23133, 0.21146,
			0.22783, 0.22984, 0.20913, 0.21902, 0.21721, 0.21573, 0.20017, 0.19991, 0.19464, 0.18316, 0.18231, 0.16979,
			0.16405, 0.16162, 0.15608, 0.13831, 0.098143, 0.086831, 0.031112, 0.0094762, 0.00096578, 5.0896E-06,
			6.1337E-08, 2.9348E-06, 1.092E-05, 2.6148E-10, 7.6123E-05, 0.00021956, 8.4916E-07, 2.2726E-05, 0.00044451,
			0.00054474, 0.0032357, 0.016482, 0.021569, 0.048055, 0.074234, 0.084124, 0.037491, 0.039071, 0.044239,
			0.08346, 0.088344, 0.066892, 0.068157, 0.064715, 0.085528, 0.087779, 0.084869, 0.08832, 0.086281, 0.088422,
			0.08939, 0.083369, 0.082912, 0.080776, 0.080597, 0.077905, 0.070175, 0.078174, 0.076631, 0.074727, 0.07214,
			0.071034, 0.066143, 0.064138, 0.065551, 0.062534, 0.058193, 0.063189, 0.051489, 0.056231, 0.045366, 0.041115,
			0.049724, 0.030514, 0.042128, 0.036748, 0.043726, 0.033504, 0.026358, 0.044725, 0.042926, 0.013523, 0.033157,
			0.016635, 0.0079996, 0.0034957, 0.0070328
		});

		public static double TotalSolarReflectance(this R curve)
		{
			if (curve == null) throw new ArgumentNullException("curve");
			// The range must equal the weight range exactly, unlike the looser match used for
			// R457.
			if (!curve.Range.Equals(_tsrWeigths.Range)) throw new ArgumentException(String.Format("Curve must have range {0}", _tsrWeigths.Range), "curve");
			// AddMul applies the weights to the curve, and dividing by the weight total scales the
			// result to the weights.
			return _tsrWeigths.AddMul((Spectrum)curve) / _tsrWeigths.Sum();
		}
		#endregion
	}
}
