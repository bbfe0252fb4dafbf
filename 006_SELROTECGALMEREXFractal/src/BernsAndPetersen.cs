using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Categorie 2.6.3 Berns and Petersen method
	/// </summary>
	public static class BernsAndPetersen
	{
        #region method
        /// <summary>
        /// Calculate the B&amp;P factors
        /// </summary>
        public static Geometries<Coefficients> Calculate(GeometriesBase<R>[] sources, GeometriesBase<R>[] targets)
        {
            return Calculate(sources, targets, BnpMethod.Maisai);
        }

        /// <summary>
        /// According to QCA
        /// </summary>
        public static Geometries<Coefficients> CalculateQcap(GeometriesBase<R>[] sources, GeometriesBase<R>[] targets)
        {
            return Calculate(sources, targets, BnpMethod.Qcap);
        }

		/// <summary>
		/// Calculate the B&amp;P factors
		/// </summary>
		private static Geometries<Coefficients> Calculate(GeometriesBase<R>[] sources, GeometriesBase<R>[] targets, BnpMethod method)
		{
			if (sources == null)
				throw new ArgumentNullException("sources");
			if (targets == null)
				throw new ArgumentNullException("targets");
			if (sources.Length != targets.Length)
				throw new ArgumentException("sources.Length != targets.Length");
			// common geomteries
			GeometriesBase<R> geometries = sources[0];
			for (int i = 1; i < sources.Length; i++)
			{
				if (!sources[i].Is<R>(geometries))
					throw new ArgumentException(string.Format("sources[{0}] has different geometries than sources[0]", i));
			} // for i
			for (int i = 1; i < targets.Length; i++)
			{
				if (!targets[i].Is<R>(geometries))
					throw new ArgumentException(string.Format("targets[{0}] has different geometries than sources[0]", i));
			} // for i
			// Common range
			Range range = geometries.GetAny().Range;
			// All spectra must share one range, because the per-wavelength solve indexes sources
			// and targets at the same j.
			for (int j = 0; j < sources.Length; j++)
			{
				foreach (KeyValuePair<Geometry, R> pair in sources[j])
				{
					if (pair.Value.Range != range)
						throw new ArgumentException(string.Format("sources[{0}][{1}] has other range than sources[0][first]", j, pair));
				} // foreach pair
			} // for j
			for (int j = 0; j < targets.Length; j++)
			{
				foreach (KeyValuePair<Geometry, R> pair in targets[j])
				{
					if (pair.Value.Range != range)
						throw new ArgumentException(string.Format("targets[{0}][{1}] has other range than sources[0][first]", j, pair));
				} // foreach pair
			} // for j
			// M and d are reused for every geometry and wavelength. Each fill overwrites all of
			// their entries before solving.
			Matrix M = new Matrix(targets.Length, 5);
			Vector d = new Vector(targets.Length);
			Geometries<Coefficients> result = new Geometries<Coefficients>(geometries.Count);
			foreach (KeyValuePair<Geometry, R> pair in geometries)
			{
				double[] b0, b1, b2, b3, b4;
				// Calculate factors
				result.Add(pair.Key, new Coefficients()
				{ 
					b0 = new Spectrum(range, b0 = new double[range.Count]),
					b1 = new Spectrum(range, b1 = new double[range.Count]),
					b2 = new Spectrum(range, b2 = new double[range.Count]),
					b3 = new Spectrum(range, b3 = new double[range.Count]),
					b4 = new Spectrum(range, b4 = new double[range.Count])
				});
				// Calculate 5 factors
				Coefficients[] b = new Coefficients[sources.Length];
				// Factors depend only on the source spectrum and method. They are computed once
				// per geometry and then sliced per wavelength below.
				for (int i = 0; i < sources.Length; i++)
					b[i] = Factors(sources[i][pair.Key], method);
				for (int j = 0; j < range.Count; j++)
				{
					// Fill combined b matrix and d vector
					for (int i = 0; i < sources.Length; i++)
					{
						M[i, 0] = b[i].b0[j];
						M[i, 1] = b[i].b1[j];
						M[i, 2] = b[i].b2[j];
						M[i, 3] = b[i].b3[j];
						M[i, 4] = b[i].b4[j];
						d[i] = targets[i][pair.Key][j];
					}
					// Solve for current wavelength and store result
					Vector c = M.SolveQR(d);
					b0[j] = c[0];
					b1[j] = c[1];
					b2[j] = c[2];
					b3[j] = c[3];
					b4[j] = c[4];
				} // for wavelength
			} // for pair
			return result;
		}

        public static Spectrum Apply(R v, Coefficients b)
        {
            // Maisai terms, so use this with coefficients from Calculate. Coefficients from
            // CalculateQcap belong with ApplyQcap.
            var c = Factors(v, BnpMethod.Maisai);
            return c.b0 * b.b0 + c.b1 * b.b1 + c.b2 * b.b2 + c.b3 * b.b3 + c.b4 * b.b4;
        }

        public static Spectrum ApplyQcap(R v, Coefficients b)
        {
            var c = Factors(v, BnpMethod.Qcap);
            return c.b0*b.b0 + c.b1*b.b1 + c.b2*b.b2 + c.b3*b.b3 + c.b4*b.b4;
        }

		/// <summary>
		/// Calculate the factors b0...b4 for the given value array
		/// </summary>
		private static Coefficients Factors(R v, BnpMethod method)
		{
			Coefficients result = new Coefficients();
			result.b0 = Spectrum.CreateConstant(v.Range, 1);
			result.b1 = (Spectrum)v;
			result.b2 = (1 - result.b1) * result.b1;
			// Since B&P is defined on the complete spectrum, we cannot use
			// "normal" arithmetic vector operations -- we have to split the
			// array in three segments: (v.Range.Count - #Bn)
			double[] b3 = new double[v.Range.Count];
			double[] b4 = new double[v.Range.Count];
			// given formula assumes the arrays contain an equal spacing for 5 or more wavelengths
			if (v.Range.Count > 4)
			{
				// Edge stencils are one-sided five-point fits, so each row's weights sum to zero
				// and a flat spectrum gives b3 = b4 = 0. For example, at index 0: -125 + 136 + 48
				// - 88 + 29 = 0.
				b3[0] = (-125 * v[0] + 136 * v[1] + 48 * v[2] - 88 * v[3] + 29 * v[4]) / 84;
				b4[0] = (108 * v[0] - 180 * v[1] - 24 * v[2] + 156 * v[3] - 60 * v[4]) / 84;
				b3[1] = (-38 * v[0] - 2 * v[1] + 24 * v[2] + 26 * v[3] - 10 * v[4]) / 84;
				b4[1] = (66 * v[0] - 96 * v[1] - 24 * v[2] + 72 * v[3] - 18 * v[4]) / 84;
				// The interior covers indices 2 to Count-3. With exactly five wavelengths only i =
				// 2 is interior; the edge rows fill the rest.
				for (int i = 2; i < v.Range.Count - 2; i++)
				{
					// Centred first derivative. 7, -56, 0, 56, -7 over 84 equals 1, -8, 0, 8, -1
					// over 12.
					b3[i] = (7 * v[i - 2] - 56 * v[i - 1] + 56 * v[i + 1] - 7 * v[i + 2]) / 84;
					switch (method)
					{
						case BnpMethod.Maisai:
							b4[i] = (24 * v[i - 2] - 12 * v[i - 1] - 24 * v[i] - 12 * v[i + 1] + 24 * v[i + 2]) / 84;
							break;
						case BnpMethod.Qcap:
							// The Qcap curvature omits the centre sample, so its weights sum to 24
							// rather than 0. A flat v = 0.5 gives b4 = 24 * 0.5 / 84 ≈ 0.143 here,
							// but 0 under Maisai. Because of this, the two methods' coefficients
							// are not interchangeable.
							b4[i] = (24 * v[i - 2] - 12 * v[i - 1] - 12 * v[i + 1] + 24 * v[i + 2]) / 84;
							break;
						default:
							throw new NotSupportedException(string.Format(" B&P method {0} not supported", method));
					} // switch
				} // for i
				int k = v.Range.Count - 1;
				b3[k - 1] = (10 * v[k - 4] - 26 * v[k - 3] - 24 * v[k - 2] + 2 * v[k - 1] + 38 * v[k]) / 84;
				b4[k - 1] = (-18 * v[k - 4] + 72 * v[k - 3] - 24 * v[k - 2] - 96 * v[k - 1] + 66 * v[k]) / 84;
				b3[k] = (-29 * v[k - 4] + 88 * v[k - 3] - 48 * v[k - 2] - 136 * v[k - 1] + 125 * v[k]) / 84;
				b4[k] = (-60 * v[k - 4] + 156 * v[k - 3] - 24 * v[k - 2] - 180 * v[k - 1] + 108 * v[k]) / 84;
			}
			else
				throw new NotSupportedException("v.Range must contain at least 5 wavelengths");
			result.b3 = new Spectrum(v.Range, b3);
			result.b4 = new Spectrum(v.Range, b4);
			return result;
		}
		#endregion

		#region Coefficients
		/// <summary>
		/// B&P b0...4 coefficients
		/// </summary>
		public struct Coefficients
		{
			public Spectrum b0; // 1
			public Spectrum b1; // R
			public Spectrum b2; // (1 - R) * R
			public Spectrum b3; // modified B&P
			public Spectrum b4; // modified B&P
		} // struct Coefficients
        #endregion

        #region BnpMethod
        /// <summary>
        /// B&amp;P implemenation according to Maisai or Qcap
        /// </summary>
        private enum BnpMethod
        {
            Maisai,
            Qcap
        }
        #endregion
    } // class BernsAndPetersen
} // namespace SELROTEC.GALMEREX.Fractal
