/*
 * Reduces a gloss-included (SCI) and a gloss-excluded (SCE) spectrum to four scalars built from
 * their average values. The geometry-collection constructor requires exactly one geometry of the
 * right gloss kind in each input, then both constructors use the same calculation.
 */
using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Interfaces;

namespace SELROTEC.GALMEREX.Fractal
{
	internal class CoilReport
	{
		public double Qd { get; private set; }
		public double Q { get; private set; }
		public double Qr { get; private set; }
		public double Rd { get; private set; }

		public CoilReport(GeometriesBase<R> measurementSci, GeometriesBase<R> measurementSce)
		{			
			if (measurementSci == null || measurementSci.Count != 1)
				throw new ArgumentException("SCI measurment should contain only 1 geometry", "measurementSci");

			var g1 = measurementSci.Single(); // sci
			if (!g1.Key.GlossIncluded)
				throw new ArgumentException("SCI measurment should be gloss included", "measurementSci");

			if (measurementSce == null || measurementSce.Count != 1)
				throw new ArgumentException("SCE measurment should contain only 1 geometry", "measurementSce");

			var g2 = measurementSce.Single(); // sce
			if (g2.Key.GlossIncluded)
				throw new ArgumentException("SCE measurment should NOT be gloss included", "measurementSce");

			Calculate((Spectrum)g1.Value, (Spectrum)g2.Value);
		}

		public CoilReport(Spectrum measurementSci, Spectrum measurementSce)
		{
			Calculate(measurementSci, measurementSce);
		}

		private void Calculate(Spectrum measurementSci, Spectrum measurementSce)
		{
			// Ranges are compared by their string form.
			if (measurementSci.Range.ToString() != measurementSce.Range.ToString())
				throw new ArgumentException("SCI and SCE measurment should have the same range", "measurementSce");

			double sci = measurementSci.Average();
			double sce = measurementSce.Average();

			// Example: SCI average 0.6 and SCE average 0.4 give Qd 40, Q 50, Qr 10 and Rd 0.2/1.0
			// = 0.2.
			Qd = sce * 100;
			Q = (sci + sce) * 50;
			Qr = (sci - sce) * 50;
			// If the averages sum to zero, this double division yields NaN or infinity rather than
			// throwing.
			Rd = (sci - sce) / (sci + sce);
		}

	}
}
