using System;
using System.Collections.Generic;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Base of the models that mix absorption (K) and scattering (S) by Duncan's rule: the K and S
	/// of a mixture are the concentration-weighted sums of its ingredients' K and S, per geometry
	/// and wavelength. KM, KMA and SSM turn those sums into reflectance.
	/// </summary>
	public abstract class Duncan : Model
	{
		#region construct
		protected Duncan(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Units unit = Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
			: base(instrument, saunderson, product, unit, limitsRequired, limitsPreferred)
		{ }

		protected Duncan(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, int version, Units unit = Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
			: base(instrument, saunderson, product, version, unit, limitsRequired, limitsPreferred)
		{ }

		internal Duncan(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Units unit, bool addModelToProduct)
			: base(instrument, saunderson, product, unit, addModelToProduct)
		{ }

		/// <summary>Duncan adds no stream fields of its own.</summary>
		protected Duncan(DecodeContext context)
			: base(context)
		{ }
		#endregion

		#region Mix
		/// <summary>
		/// Looks up the coefficients of each ingredient. An ingredient the model lacks is skipped
		/// when the product does not class it as coloured (as <see cref="Model.Supports(Ingredients)"/>
		/// tolerates it); a missing coloured one makes the mixture impossible.
		/// </summary>
		private bool lookup(Ingredients ingredients, out Coefficients[] coefficients)
		{
			coefficients = new Coefficients[ingredients.Count];
			for (int i = 0; i < coefficients.Length; i++)
			{
				if (TryGetValue(ingredients[i], out coefficients[i]))
					continue;
				IngredientInfo info;
				if (!Product.ingredients.TryGetValue(ingredients[i], out info) || info.Type.IsColored())
					return false;
			}
			return true;
		}

		/// <summary>
		/// Mixes K and S into new spectra shaped like the instrument.
		/// </summary>
		/// <returns>False when an ingredient cannot be mixed.</returns>
		protected bool Mix(Ingredients ingredients, Concentrations concentrations, out GeometriesBase<Spectrum> K, out GeometriesBase<Spectrum> S)
		{
			var k = Instrument.CreateAlike<Spectrum>();
			var s = Instrument.CreateAlike<Spectrum>();
			foreach (var pair in Instrument)
			{
				k[pair.Key] = new Spectrum(pair.Value);
				s[pair.Key] = new Spectrum(pair.Value);
			}
			K = k;
			S = s;
			return Mix(ingredients, concentrations, k, s);
		}

		/// <summary>
		/// Mixes K and S into the given spectra, overwriting their values, so callers may reuse
		/// them between predictions.
		/// </summary>
		/// <returns>False when an ingredient cannot be mixed; K and S are then left unchanged.</returns>
		protected bool Mix(Ingredients ingredients, Concentrations concentrations, Geometries<Spectrum> K, Geometries<Spectrum> S)
		{
			if (ingredients.Count != concentrations.Length)
				throw new ArgumentException("Ingredients and concentrations must have equal length.");
			Coefficients[] coefficients;
			if (!lookup(ingredients, out coefficients))
				return false;
			foreach (var pair in K)
			{
				var geometry = pair.Key;
				double[] k = pair.Value, s = S[geometry];
				Array.Clear(k, 0, k.Length);
				Array.Clear(s, 0, s.Length);
				for (int j = 0; j < coefficients.Length; j++)
				{
					if (coefficients[j] == null) continue;
					double c = concentrations[j];
					double[] kj = coefficients[j].K[geometry], sj = coefficients[j].S[geometry];
					for (int i = 0; i < k.Length; i++)
					{
						k[i] += c * kj[i];
						s[i] += c * sj[i];
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Mixes K and S at one geometry and wavelength index.
		/// </summary>
		/// <returns>False when an ingredient cannot be mixed.</returns>
		protected bool Mix(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, out double K, out double S)
		{
			K = S = 0;
			if (ingredients.Count != concentrations.Length)
				throw new ArgumentException("Ingredients and concentrations must have equal length.");
			Coefficients[] coefficients;
			if (!lookup(ingredients, out coefficients))
				return false;
			for (int j = 0; j < coefficients.Length; j++)
			{
				if (coefficients[j] == null) continue;
				K += concentrations[j] * coefficients[j].K[geometry][wavelength];
				S += concentrations[j] * coefficients[j].S[geometry][wavelength];
			}
			return true;
		}
		#endregion

		#region pseudo subset
		/// <summary>
		/// Builds a copy of this model plus one pseudo ingredient that stands for every ingredient
		/// of the samples this model has no coefficients for. Its concentration in a sample is the
		/// sum of those ingredients. Per geometry and wavelength its K and S are the non-negative
		/// least-squares solution of Duncan's rule against the sample's K/S from
		/// <see cref="Model.PredictInverse"/>:
		/// (Σ cᵢKᵢ + c·K) = q·(Σ cᵢSᵢ + c·S), i.e. c·K − q·c·S = q·Σ cᵢSᵢ − Σ cᵢKᵢ.
		/// When the samples hold no known ingredient the scale is free; S is then fixed at 1.
		/// </summary>
		/// <param name="prefix">Name of the pseudo ingredient (a number is appended if taken).</param>
		/// <param name="samples">Sample mixtures and their measured reflectances.</param>
		/// <param name="background">Optional background passed to PredictInverse.</param>
		/// <returns>The pseudo model; the pseudo ingredient is added through the indexer, as it is not an ingredient of the product.</returns>
		protected Model CreateDuncanPseudoSubset(string prefix, IEnumerable<KeyValuePair<Mixture, GeometriesBase<R>>> samples, GeometriesBase<R> background)
		{
			if (prefix == null) throw new ArgumentNullException("prefix");
			if (samples == null) throw new ArgumentNullException("samples");

			var list = new List<KeyValuePair<Mixture, GeometriesBase<R>>>(samples);
			if (list.Count == 0) throw new ArgumentException("At least one sample is needed.", "samples");

			var name = prefix;
			for (int n = 1; Contains(name) || Product.Contains(name); n++)
				name = prefix + n;

			// Per sample: the pseudo concentration, the K/S of the measurement and the known part.
			var pseudo = new double[list.Count];
			var ratio = new GeometriesBase<Spectrum>[list.Count];
			var knownK = new GeometriesBase<Spectrum>[list.Count];
			var knownS = new GeometriesBase<Spectrum>[list.Count];
			var anyKnown = false;
			for (int s = 0; s < list.Count; s++)
			{
				var mixture = list[s].Key;
				var known = new List<string>();
				var concs = new List<double>();
				foreach (var toner in mixture)
				{
					if (Contains(toner.Name))
					{
						known.Add(toner.Name);
						concs.Add(toner.Concentration);
						anyKnown |= toner.Concentration != 0;
					}
					else
						pseudo[s] += toner.Concentration;
				}
				var part = new Mixture(new Ingredients(Product, known), concs.ToArray());
				GeometriesBase<Spectrum> k, sc;
				if (!Mix(part.Ingredients, part.Values, out k, out sc))
					throw new ArgumentException("Sample " + s + " cannot be mixed by this model.", "samples");
				knownK[s] = k;
				knownS[s] = sc;
				ratio[s] = PredictInverse(list[s].Value, background);
			}

			var K = Instrument.CreateAlike<Spectrum>();
			var S = Instrument.CreateAlike<Spectrum>();
			foreach (var pair in Instrument)
			{
				var geometry = pair.Key;
				var kp = new double[pair.Value.Count];
				var sp = new double[pair.Value.Count];
				for (int i = 0; i < kp.Length; i++)
				{
					// Normal equations of rows (c, -q·c) · (K, S) = q·B - A.
					double aa = 0, ab = 0, bb = 0, ay = 0, by = 0, cc = 0, cq = 0;
					for (int s = 0; s < list.Count; s++)
					{
						double c = pseudo[s], q = ratio[s][geometry][i];
						double y = q * knownS[s][geometry][i] - knownK[s][geometry][i];
						double a = c, b = -q * c;
						aa += a * a; ab += a * b; bb += b * b; ay += a * y; by += b * y;
						cc += c * c; cq += c * c * q;
					}
					double K0, S0;
					var det = aa * bb - ab * ab;
					if (!anyKnown || Math.Abs(det) <= 1e-12 * Math.Max(aa * bb, double.Epsilon))
					{
						S0 = 1;
						K0 = cc > 0 ? cq / cc : 0;
					}
					else
					{
						K0 = (ay * bb - ab * by) / det;
						S0 = (aa * by - ab * ay) / det;
						if (S0 < 0) { S0 = 0; K0 = aa > 0 ? Math.Max(0, ay / aa) : 0; }
						else if (K0 < 0) { K0 = 0; S0 = bb > 0 ? Math.Max(0, by / bb) : 0; }
					}
					kp[i] = K0;
					sp[i] = S0;
				}
				K[geometry] = new Spectrum(pair.Value, kp);
				S[geometry] = new Spectrum(pair.Value, sp);
			}

			var model = CreateSubset();
			model[name] = new Coefficients(K, S);
			return model;
		}
		#endregion
	}
}
