using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal 
{	
	public class KM : Duncan
	{
		#region Constructor

		///<summary>Constructs an instance of the KM-model.</summary>
		///<param name="instrument">The <see cref="SpectrophotometerType"/> to be used for predictions.</param>
		///<param name="saunderson">The Saunderson correction.</param>
		///<param name="product">The <see cref="Product"/> supported by this <see cref="KM"/>.</param>
		///<param name="unit">The unit of the concentrations in Supports(Mixture mixture) and Predict(Mixture mixture)</param>
		///<param name="limitsRequired">The required concentration ranges.</param>
		///<param name="limitsPreferred">The preferred concentration ranges.</param>
		///<exception cref="ArgumentNullException"><paramref name="instrument"/>, <paramref name="saunderson"/> or <paramref name="product"/> is <code>null</code>.</exception>
		public KM(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Fractal.Model.Units unit = Fractal.Model.Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
			: base(instrument, saunderson, product, unit, limitsRequired, limitsPreferred)
		{ }

		///<summary>Constructs an instance of the KM-model.</summary>
		///<param name="instrument">The <see cref="SpectrophotometerType"/> to be used for predictions.</param>
		///<param name="saunderson">The Saunderson correction.</param>
		///<param name="product">The <see cref="Product"/> supported by this <see cref="KM"/>.</param>
		///<param name="version">The version of the ingredient-library used for predictions.</param>
		///<param name="unit">The unit of the concentrations in Supports(Mixture mixture) and Predict(Mixture mixture)</param>
		///<param name="limitsRequired">The required concentration ranges.</param>
		///<param name="limitsPreferred">The preferred concentration ranges.</param>
		///<exception cref="ArgumentNullException"><paramref name="instrument"/>, <paramref name="saunderson"/> or <paramref name="product"/> is <code>null</code>.</exception>	
		///<exception cref="ArgumentException">version is the same as Product.LatestVersion, but is not the same object.</exception>
		///<exception cref="LowerBoundException{BigInteger}"><paramref name="version"/> is less than Product.FirstVersion.</exception>
		///<exception cref="UpperBoundException{BigInteger}"><paramref name="version"/> is greater than Product.LatestVersion.</exception>
		public KM(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, int version, Fractal.Model.Units unit = Fractal.Model.Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
			: base (instrument, saunderson, product, version, unit, limitsRequired, limitsPreferred)
		{ }
		
		private KM(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Fractal.Model.Units unit)
			: base(instrument, saunderson, product, unit, false)
		{ }
		
		#endregion
		
		#region Public Methods
		
		///<summary>Creates a <see cref="Model"/> of this TYPE and with THIS, but without a physical location.</summary>
		///<returns>A <see cref="Model"/> of this TYPE and with this, but without a physical location.</returns>
		public override Model CreateEmptyModel()
		{
			// The private constructor passes false to the base, so the copy is built with no
			// library location.
			return new KM(this.Instrument, base.Saunderson, this.Product, this.Unit);
		}
		
		#endregion

		#region Predict

		///<summary>Predicts the reflectance of a sample (<see cref="R" />), constructed from the library and according to mixture.</summary>
		protected override GeometriesBase<R> Predict(Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null)
		{
			// With no ingredients nothing covers the background, so the background itself is the
			// prediction.
			if (ingredients.Count == 0)
				return background ?? this.Instrument.Background;

			Geometries<R> r = null;

			GeometriesBase<Spectrum> K;
			GeometriesBase<Spectrum> S;
			// When Mix fails, r stays null and the caller gets null, not a spectrum.
			if (this.Mix(ingredients, concentrations, out K, out S))
			{
				r = this.Instrument.CreateAlike<R>();

				// Each result spectrum is built with the instrument range and filled with zeros,
				// so any wavelength predictKM does not reach reads as 0.
				foreach (var kvp in this.Instrument)
					r[kvp.Key] = new R(0, kvp.Value, new double[kvp.Value.Count]);
				
				predictKM(r, background ?? this.Instrument.Background, K, S, base.Saunderson);
			}
			
			return r;
		}

		///<summary>Predicts the reflectance into result, replacing old values.</summary>
		protected override void Predict(Geometries<R> result, Geometries<Spectrum> K, Geometries<Spectrum> S, Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null)
		{	
			// The result is always overwritten: background values when empty, predicted values
			// when mixable, and cleared values when Mix fails.
			if (ingredients.Count == 0)
			{
				foreach (var kvp in background ?? this.Instrument.Background)
					R.CopyValues(kvp.Value, result[kvp.Key]);
			}
			else if (this.Mix(ingredients, concentrations, K, S))
			{
				predictKM(result, background ?? this.Instrument.Background, K, S, base.Saunderson);
			}
			else
			{
				foreach (var kvp in background ?? this.Instrument.Background)
					R.ClearValues(result[kvp.Key]);
			}
		}

		///<summary>Predicts reflectance according to formula.</summary>
		///<param name="result">the reflappearance of the given concentrations and surface presence.</param>
		///<param name="background">The reflectance of the background.</param>
		///<param name="K">the sum of the K-values for each ingredient according to their concentration.</param>
		///<param name="S">the sum of the S-values for each ingredient according to their concentration.</param>
		///<param name="saunderson">the Saunderson correction for background.</param>
		internal static void predictKM(Geometries<R> result, GeometriesBase<R> background
			, GeometriesBase<Spectrum> K, GeometriesBase<Spectrum> S, GeometriesBase<Saunderson> saunderson)
		{
			try
			{
				// The structure checks come first so that the loop can index S, background and
				// saunderson by every geometry of K without missing keys.
				if (!background.Is(K) || !background.Is(S))
					throw new ArgumentException("K and S must have same structure as background.");
				
				if (!background.Is(saunderson))
					throw new ArgumentException("background must have same structure as this Model.");
				
				foreach (var kvp in K)
				{
					var  geometry = kvp.Key;
					var  csaunderson = saunderson[geometry];
					// K and S may cover different wavelength ranges; only their common range is
					// computed, and result entries outside it are left as they were.
					var  range = Range.MatchRanges(kvp.Value.Range, S[geometry].Range);
					var k = (double[])kvp.Value.GetRanged(range);
					var s = (double[])S[geometry].GetRanged(range);
					var rg = background[geometry].GetRanged(range);
					double R;
					for (var i = 0; i < k.Length; i++)
					{
						if (s[i] > 0)
						{
							// With q = K/S, the infinite-thickness Kubelka–Munk reflectance is R =
							// 1 + q - sqrt(q^2 + 2q); for example K/S = 0.5 gives 1.5 -
							// sqrt(1.25), about 0.382. The Max(0, ...) only guards against a tiny
							// negative value from rounding, since (1+q)^2 - 1 is never negative
							// for q >= 0.
							var onePlusProportion = k[i] / s[i] + 1;
							R = onePlusProportion - Math.Sqrt(Math.Max(0, onePlusProportion * onePlusProportion - 1));
						}
						else
							R = k[i] != 0 ? 0 : csaunderson.ApplyToPaint(rg[i], i);
						
						// The Kubelka–Munk value holds inside the film; the Saunderson correction
						// turns it into the reflectance measured in air, including the surface
						// reflection.
						result[geometry][i] = csaunderson.ApplyToAir(R, i);
					}
					// Set once per geometry after all wavelengths, so every geometry of the result
					// carries the gloss correction of its own Saunderson instance.
					result[geometry].GlossCorrection = csaunderson.GlossCorrection;
				}
				
			}
			catch (Exception e)
			{
				// ArgumentException #a
				if (background == null)
					throw new ArgumentNullException("background", e);
				if (K == null)
					throw new ArgumentNullException("K", e);
				if (S == null)
					throw new ArgumentNullException("S", e);
				if (saunderson == null)
					throw new ArgumentNullException("saunderson", e);
				// Rethrowing with "throw e" resets the stack trace of the original exception.
				throw e;
			}
		}
		
		///<summary>Predicts the reflectance of a sample (<see cref="R" />), constructed from the library and according to mixture, at a single wavelength.</summary>
		///<param name="ingredients">Ingredients for sample to be predicted.</param>
		///<param name="concentrations">Concentrations of the ingredients.</param>
		///<param name="geometry">The wanted geometry.</param>
		///<param name="wavelength">The wanted wavelength</param>
		///<param name="background">the reflectance of the background.</param>
		///<param name="thickness">the surface presence of sample, default null gives infinite thickness. unit: g/m^2</param>
		///<exception cref="ArgumentNullException"><paramref name="ingredients"/> is <code>null</code>.</exception>
		///<exception cref="ArgumentException">Must match this.Product --or-- ingredients Must be supported by this model --or-- Background is not supported by this.Instrument</exception>
		protected override double Predict(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, double? background = null, float? thickness = null)
		{	
			// A null background falls back to the instrument background at this geometry and
			// wavelength; with no instrument background either, an empty mixture returns NaN and a
			// mixed one uses 0.
			var rg = background ?? this.Instrument.Background?[geometry][wavelength];
			
			try
			{
				if (ingredients.Count == 0)
					return rg ?? double.NaN;
				
				double K, S;
				return this.Mix(ingredients, concentrations, geometry, wavelength, out K, out S) // mix of K- and S-values
					? predictReflectance(rg ?? 0, K, S, this.Saunderson[geometry], wavelength)
					: double.NaN;
			}
			catch (Exception e)
			{
				// geometry, wavelenght #a
				if (!this.Instrument.ContainsKey(geometry))
					throw new ArgumentException("Geometry is not supported by this.Instrument.", "geometry");
				// The wavelength argument is an index into the instrument range, not a wavelength
				// in nanometres.
				if (wavelength < 0 || this.Instrument.GetRange().Count <= wavelength)
					throw new ArgumentException("Wavelength is not supported by this.Instrument.", "wavelength");
				throw e;
			}
		}
		
		/// <summary>
		/// Unlike predictKM, a zero K and zero S return Rg as it was given, with no Saunderson
		/// conversion, so Rg is taken to be a value in air already.
		/// </summary>
		internal static double predictReflectance(double Rg, double K, double S, Saunderson saunderson, int wavelength)
		{
			if (S > 0)
			{
				var onePlusProportion = K / S + 1;
				return saunderson.ApplyToAir(onePlusProportion - Math.Sqrt(Math.Max(0, onePlusProportion * onePlusProportion - 1)), wavelength);
			}
			// A layer with no absorption and no scattering is transparent, so the background is
			// returned.
			if (K == 0)
				return Rg;
			// A layer that absorbs but does not scatter has a paint-side reflectance of 0; the air
			// value is then only the surface part of the correction.
			return saunderson.ApplyToAir(0, wavelength);
		}
		
		///<summary>Calculates the Kubalka-Monk R (i.e. the reflectance).</summary>
		public static double PredictReflectance(double Rg, double K, double S)
		{
			if (S > 0)
			{
				var onePlusProportion = K / S + 1;
				return onePlusProportion - Math.Sqrt(Math.Max(0, onePlusProportion * onePlusProportion - 1));
			}

			// Same edge cases as predictReflectance: full absorption gives 0, and a layer with
			// neither K nor S passes the background through.
			return K == 0 ? Rg : 0;
		}
		
		#endregion

		#region PredictGradient

		///<summary>Predicts the gradient.</summary>
		///<param name="ingredients">Ingredients for sample to be predicted.</param>
		///<param name="concentrations">Concentration of each ingredient.</param>
		///<param name="background">Background reflectance</param>
		///<param name="thickness">the surface presence of sample, default null gives infinite thickness</param>
		///<returns>Null if not mix or not before supported. Otherwise the gradiant of each ingrediant</returns>
		protected override SortedList<string, GeometriesBase<Spectrum>> PredictGradient(Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null)
		{
			if (ingredients.Count == 0)
				return new SortedList<string,GeometriesBase<Spectrum>>();

			return predictKMgradient(ingredients, concentrations, background ?? this.Instrument.Background);
		}

		internal SortedList<string, GeometriesBase<Spectrum>> predictKMgradient(Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background)
		{
			try
			{
				if (ingredients.Count != concentrations.Length) // #a
					throw new ArgumentException("Ingredients and concentrations must have equal length");
				if (!object.ReferenceEquals(ingredients.Product, base.Product)) // #b
					throw new ArgumentException("ingredients.Product must match this.Product");

				if (!this.Supports(ingredients))
					throw new ArgumentException("ingredients Must be supported by this model."); // #c

				if (!background.Is<Range>(this.Instrument))
					throw new ArgumentException("background must have same structure as this.Instrument") { Data = { { "this.Instrument", this.Instrument } } }; // #d
				
				#region mix
				var K = this.Instrument.CreateAlike<Spectrum>();
				var S = this.Instrument.CreateAlike<Spectrum>();
				foreach (var kvp in this.Instrument)
				{
					Spectrum zero;
					S[kvp.Key] = zero = new Spectrum(kvp.Value, new double[kvp.Value.Count]);
					// K gets a clone so that K and S never share one array; Mix writes both in
					// place.
					K[kvp.Key] = (Spectrum)zero.Clone();
				}

				if (!this.Mix(ingredients, concentrations, K, S))
					return null;
				#endregion
				
				#region dr
				var dr_dKArry = new Geometries<Spectrum>();
				var dr_dr_gArry = new Geometries<Spectrum>();
				var invSArry = new Geometries<Spectrum>();
				foreach (var kvp in K)
				{
					var geometry = kvp.Key;
					var range = Range.MatchRanges(kvp.Value.Range, S[geometry].Range);
					var K_v0 = (double[])kvp.Value.GetRanged(range);
					var S_v0 = (double[])S[geometry].GetRanged(range);
					// Background converted into paint terms; it is used only where S is 0 and K is
					// 0.
					var R_v0 = (double[])this.Saunderson[geometry].Apply(background[geometry].GetRanged(range));
					var R_v0_g = new double[K_v0.Length];
					var dr_dKArry_v1 = new double[K_v0.Length];
					var dr_dr_gArry_v1 = new double[K_v0.Length];
					var invS_v1 = new double[K_v0.Length];
					double S_v;

					for (var i = 0; i < R_v0_g.Length; i++)
					{
						if ((S_v = S_v0[i]) > 0)
						{
							// The K/S ratio is stored in dr_dKArry; it is the value the gradient
							// loop multiplies by each ingredient's S.
							var ksPROPORTION = dr_dKArry_v1[i] = K_v0[i] / S_v;
							invS_v1[i] = 1 / S_v;
							var k0div1plusSqrt = ksPROPORTION + 1;
							var sqrt = Math.Sqrt(Math.Max(0, k0div1plusSqrt * k0div1plusSqrt - 1));
							R_v0_g[i] = k0div1plusSqrt - sqrt;
							// dR/dq for R = 1 + q - sqrt(q^2 + 2q) is 1 - (1 + q)/sqrt(q(q + 2)).
							// At q = 0 this divides by zero and gives negative infinity.
							dr_dr_gArry_v1[i] = 1 - (1 + ksPROPORTION) / Math.Sqrt(Math.Max(0, ksPROPORTION * (ksPROPORTION + 2)));
						}
						else
							R_v0_g[i] = K_v0[i] != 0 ? 0 : R_v0[i];
					}
					dr_dKArry.Add(geometry, new Spectrum(range, dr_dKArry_v1));
					invSArry.Add(geometry, new Spectrum(range, invS_v1));
					// Chain rule: the Saunderson derivative at the paint reflectance is multiplied
					// by dR/dq, giving the change of air reflectance per unit of K/S.
					dr_dr_gArry.Add(geometry, this.Saunderson[geometry].Derivative(new Spectrum(range, R_v0_g)));
					dr_dr_gArry[geometry].Multiply(new Spectrum(range, dr_dr_gArry_v1));
				}
				#endregion
				
				#region gradient
				var gradiants = new SortedList<string, GeometriesBase<Spectrum>>(ingredients.Count, StringComparer.Ordinal);
				foreach (var ingredient in ingredients.GetIngredients())
				{
					var dKSArry = new Geometries<Spectrum>(K.Count);
					foreach (var match in K.GetMatching(S))
					{
						// d(K/S)/dc = (k_i - S_i * K/S) / S for an ingredient with unit values k_i
						// and S_i, since mixed K and S are linear in concentration; multiplied by
						// dR_air/d(K/S) this is the reflectance gradient.
						var v = this[ingredient].S[match] * dr_dKArry[match]; // S * dr_dKArry
						v.Negate();                                         // - (S * dr_dKArry)
						v.Add(this[ingredient].K[match], 1);                // K - (S * dr_dKArry)
						v.Multiply(invSArry[match]);      // (K - (S * dr_dKArry)) / S
						
						dKSArry.Add(match, v);
						dKSArry[match].Multiply(dr_dr_gArry[match]);
					}
					gradiants.Add(ingredient, dKSArry);
				}
				#endregion
				
				return gradiants;
			}
			catch (Exception e) // #a #b #c #d
			{
				if (ingredients == null)
					throw new ArgumentNullException("ingredients", e);
				if (background == null)
					throw new ArgumentNullException("background", e);
				throw e;
			}
		}
		
		///<summary>Predicts the gradient in a single wavelength and geometry.</summary>
		///<param name="ingredients">Ingredients for which to predict the gradient.</param>
		///<param name="concentrations">Concentration of each ingredient.</param>
		///<param name="geometry">The geometry.</param>
		///<param name="wavelength">Wave length at which to predict the gradient.</param>
		///<param name="background">Background reflectance</param>
		///<param name="thickness">the surface presence of sample, default null gives infinite thickness</param>
		///<returns>Null if not mix or not before supported. Otherwise the gradiant of each ingrediant</returns>
		protected override SortedList<string, double> PredictGradient(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, GeometriesBase<R> background = null, float? thickness = null)
		{
			if (ingredients.Count == 0)
				return new SortedList<string,double>();

			return predictKMgradient(ingredients, concentrations, geometry, wavelength, background ?? this.Instrument.Background);
		}

		///<summary>Predicts the gradient in a single wavelength and geometry.</summary>
		///<param name="ingredients">Ingredients for sample to be predicted.</param>
		///<param name="concentrations">Concentration of each ingredient.</param>
		///<param name="geometry">The geometry.</param>
		///<param name="wavelength">Wave length at which to predict the gradient.</param>
		///<param name="background">Background reflectance</param>
		///<returns>Null if not mix or not before supported. Otherwise the gradiant of each ingrediant</returns>
		private SortedList<string, double> predictKMgradient(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, GeometriesBase<R> background)
		{
			try
			{
				if (ingredients.Count != concentrations.Length) // #a
					throw new ArgumentException("Ingredients and concentrations must have equal length");
				if (!object.ReferenceEquals(ingredients.Product, base.Product)) // #b
					throw new ArgumentException("ingredients.Product must match this.Product");

				if (!this.Supports(ingredients))
					throw new ArgumentException("ingredients Must be supported by this model."); // #c

				if (!background.Is<Range>(this.Instrument))
					throw new ArgumentException("background must have same structure as this.Instrument") { Data = { { "this.Instrument", this.Instrument } } }; // #d
				
				#region K and S
				/// calculates the K and S-values that corresponds to the desired mixture of ingredients and their concentrations:
				double sumK, sumS;
				if (!this.Mix(ingredients, concentrations, geometry, wavelength, out sumK, out sumS))
					return null;
				#endregion
				
				#region dr, air gradiant relative to K*
				/// Convert luminace to a the equivalent reflectance IN AIR
				/// Kubelka Monk model does not take internal reflection at the
				/// coated surface into consideration. The Saunderson correction
				/// takes the internal reflectance into consideration and calculates the
				/// luminance emerging from the coated film surface layer.
				double rAsPaint, proportion;
				double dr_dK = 0, proportion_v0 = 0, dr_dr_g = 0;
				if (sumS > 0)
				{
					proportion_v0 = sumK / sumS;
					var one_plus_proportion = 1 + (proportion = sumK / sumS);
					var sqrt = Math.Sqrt(Math.Max(0, one_plus_proportion * one_plus_proportion - 1));
					rAsPaint = one_plus_proportion - sqrt; // eg. dr: K* relative to air
					dr_dr_g = 1 - (1 + proportion) / Math.Sqrt(Math.Max(0, proportion * (proportion + 2)));
				}
				else
					rAsPaint = sumK != 0 ? 0 : this.Saunderson[geometry].ApplyToPaint(background[geometry][wavelength], wavelength);
				
				#region dr_dK
				// dr_dK is the air reflectance derivative with respect to K/S; it stays 0 when
				// sumS is 0, which makes every gradient 0.
				dr_dK = dr_dr_g * this.Saunderson[geometry].DerivativeToAir(rAsPaint, wavelength);
				#endregion
				#endregion
				
				#region gradient
				/// Gradient of very ingredient:
				var gradiants = new SortedList<string, double>(ingredients.Count);
				foreach (var ingredient in ingredients.GetIngredients())
				{
					var dK = this[ingredient].K[geometry][wavelength];         // K_
					var dS = this[ingredient].S[geometry][wavelength];         // S_
					// proportion_v0 stays 0 when sumS is 0; the quotient is then taken as 0,
					// and the product is also multiplied by a zero dr_dK.
					var dKS = dK - dS * proportion_v0;      // K_ - S_ * K*.v0 / S*.v0
					var dKS_dS = sumS > 0 ? dKS / sumS : 0; // d(K* / S*) relative to ingredient concentratiion
					var gradient = dKS_dS * dr_dK;
					gradiants.Add(ingredient, gradient);
				}
				#endregion
				return gradiants;
			}
			catch (Exception e)
			{
				// ArgumentException #a #b #c
				// geometry, loc #d
				if (!this.Instrument.ContainsKey(geometry))
					throw new ArgumentException("Geometry is not supported by this.Instrument.", "geometry");
				if (wavelength < 0 || this.Instrument.GetRange().Count <= wavelength)
					throw new ArgumentException("Wavelength is not supported by this.Instrument.", "wavelength");
				// null #e
				if (ingredients == null)
					throw new ArgumentNullException("ingredients", e);
				if (background == null)
					throw new ArgumentNullException("background", e);
				throw e;
			}
		}

		#endregion

		#region PredictInverse

		///<summary>Gets the value wether the invers is supported by the model</summary>
		public override bool CanPredictInverse
		{
			get { return true;}
		}

		///<summary>Predicts the inverse of <see cref="Predict(Mixture mixture, GeometriesBase[] background, float? thickness)"/>.</summary>
		///<exception cref="ArgumentNullException"><paramref name="reflectance"/> is <code>null</code>.</exception>
		public override GeometriesBase<Spectrum> PredictInverse(GeometriesBase<R> reflectance, GeometriesBase<R> background = null)
		{
			try
			{
				var result = new Geometries<Spectrum>(reflectance.Count);
				foreach (var kvpReflectance in reflectance)
				{
					var reflectanceCorrection = this.Saunderson[kvpReflectance.Key].Apply(kvpReflectance.Value);
					var reflectanceCorrectionArry = new double[reflectanceCorrection.Range.Count];
					double r;
					for (int i = 0; i < reflectanceCorrectionArry.Length; i++)
					{
						// Inverse of the Kubelka–Munk relation: K/S = (1 - R)^2 / (2R). For
						// example R = 0.5 gives 0.25 / 1 = 0.25. At R = 0 the finite value 0.5 is
						// used in place of infinity.
						if ((r = reflectanceCorrection[i]) != 0)
							reflectanceCorrectionArry[i] = 0.5 * (1 - r) * (1 - r) / r;
						else
							reflectanceCorrectionArry[i] = 0.5;
					}
					result.Add(kvpReflectance.Key, new Spectrum(reflectanceCorrection.Range, reflectanceCorrectionArry));
				}
				return result;
			}
			catch (Exception e) // ArgumentException #a
			{
				if (reflectance == null)
					throw new ArgumentNullException("reflectance", e);
				throw e;
			}
		}
		#endregion

		#region Create Pseudo Subset

		///<summary>Gets the value wether the model can create a pesudo library.</summary>
		public override bool CanCreatePseudoSubset
		{
			get { return true; }
		}
		///<summary>Creates a <see cref="Model"/> of this TYPE with this, but only <paramref name="samples"/>.</summary>
		public override Model CreatePseudoSubset(string prefix, IEnumerable<KeyValuePair<Mixture, GeometriesBase<R>>> samples, GeometriesBase<R> background = null, float? thickness = null)
		{
			return this.CreateDuncanPseudoSubset(prefix, samples, background);
		}
		#endregion

		#region Coding
		
		///<summary>Builds a flat copy of this specific object (i.e. value-types no references, except types which are not updated against version).</summary>
		///<param name="context">The current context.</param>
		protected KM(DecodeContext context) : base(context) { }

		///<summary>Decode a <see cref="KM"/>.</summary>
		///<param name="context">The decode maintenance class.</param>
		public static new KM Decode(DecodeContext context)
		{
			try
			{
				var i = context.ReadInt32();
				// A negative index marks a new object to be read from the stream; any other value
				// refers to a KM already decoded in this context.
				return i < 0 ? new KM(context) : (KM)context[i];
			}
			catch (Exception e)
			{
				if (context == null)
					throw new ArgumentNullException("context", e);
				throw e;
			}
		}
		
		#endregion
	}
}
