/*
 * Predicts texture values for a Mixture (coarseness, diffuse coarseness and glint impressions) by
 * turning the mixture into one flat feature vector and dotting it with coefficient sets stored per
 * geometry. CalculateFactors builds that vector. It runs the base model's spectral Predict at
 * three geometries and adds per-ingredient K and S sums grouped by ingredient type, curve
 * statistics and CIE colour values, with Offset fixed at 1. Parameters operator * takes the dot
 * product with each Texture entry, and CoarsenessParameters weights four of those products into
 * one number. Texture and Coarseness are set once, at construction or decoding, and stream through
 * matching Encode/Decode pairs in a fixed field order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Numerics;

using SELROTEC.GALMEREX.Fractal.Interfaces;

#pragma warning disable 1591

namespace SELROTEC.GALMEREX.Fractal {
    /// <summary>
    /// An instance of an SST prediction
    /// </summary>
    [DebuggerTypeProxy(typeof(DebugView))]
    public class SST : SSM {

		/// <summary>
		/// Shared geometry keys for every SST instance. The four Camera keys are looked up in
		/// Texture by PredictCoarseness and tested by CanPredictDiffuseCoarseness. AM6iGeo25,
		/// AM6iGeo45 and AM6iGeo110 select the predicted curves and the K and S coefficient curves
		/// inside CalculateFactors. A Texture collection only works with the coarseness path if it
		/// was built with keys those lookups can find.
		/// </summary>
		public static readonly Geometry AM6iGeoCamera25 = new Geometry(25, 0, 0, 20, false);
		public static readonly Geometry AM6iGeoCamera45 = new Geometry(45, 0, 0, 20, false);
		public static readonly Geometry AM6iGeoCamera75 = new Geometry(75, 0, 0, 20, false);
		/// <summary>
		/// The only static key here built with a sixth constructor argument; PredictCoarseness
		/// reads the Texture entry under it as the diffuse term, weighted by FactorDiffuse.
		/// </summary>
		public static readonly Geometry AM6iGeoCameraDiffuse = new Geometry(30, 0, 90, 20, false, false);
		public static readonly Geometry AM6iGeo25 = new Geometry(45, 20, 0, 20, false);
		public static readonly Geometry AM6iGeo45 = new Geometry(45, 0, 0, 20, false);
		public static readonly Geometry AM6iGeo110 = new Geometry(45, 65, 180, 20, false);

		/// <summary>
		/// Debugger proxy named by the DebuggerTypeProxy attribute on SST. It keeps the base model
		/// view and adds the two SST-specific properties by casting the wrapped model back to SST.
		/// </summary>
		new internal class DebugView : Model.DebugView {
			public DebugView(Model m) : base(m) { }
			public GeometriesBase<Parameters> Texture { get { return (m as SST).Texture; } }
			public CoarsenessParameters Coarseness { get { return (m as SST).Coarseness; } }
        }

        /// <summary>
        /// The portion of the texture prediction derived from the Ingredients in the Product under test.
        /// </summary>
        public GeometriesBase<Parameters> Texture { get; private set; }

        /// <summary>
        /// The portion of the coarseness prediction derived from the Ingredients in the Product under test.
        /// </summary>
        public CoarsenessParameters Coarseness { get; private set; }

        /// <summary>
        /// Construct an Instance of the Prediction according to the provided parameters.
        /// </summary>
        /// <param name="instrument">The instrument this Product will be measured on</param>
        /// <param name="saunderson">A collection of saunderson correction coefficients</param>
        /// <param name="product">The Product we are predicting</param>
        /// <param name="texture">The Product's texture</param>
        /// <param name="coarseness">The Product's coarseness.</param>
        /// <param name="unit">The units this Prediction will predict in</param>
        /// <param name="limitsRequired">Required constraints of producing a valid Prediction.</param>
        /// <param name="limitsPreferred">Preferred constraints of producing a valid Prediction.</param>
        public SST(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Geometries<Parameters> texture, CoarsenessParameters coarseness, Units unit = Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
            : base(instrument, saunderson, product, unit, limitsRequired, limitsPreferred) {
            //validate
            if (texture == null) throw new ArgumentNullException("texture");
            // Both objects are required because every prediction path uses them: Texture is
            // indexed or enumerated, and Coarseness supplies the weights. The base constructor has
            // already run by the time either check can throw.
            if (coarseness == null) throw new ArgumentNullException("coarseness");

            //set properties
            Texture = texture;
            Coarseness = coarseness;
        }

        /// <summary>
        /// Construct an Instance of the Prediction according to the provided parameters.
        /// </summary>
        /// <param name="instrument">The instrument this Product will be measured on</param>
        /// <param name="saunderson">A collection of saunderson correction coefficients</param>
        /// <param name="product">The Product we are predicting</param>
        /// <param name="version">The version number of said Product</param>
        /// <param name="texture">The Product's texture</param>
        /// <param name="coarseness">The Product's coarseness.</param>
        /// <param name="unit">The units this Prediction will predict in</param>
        /// <param name="limitsRequired">Required constraints of producing a valid Prediction.</param>
        /// <param name="limitsPreferred">Preferred constraints of producing a valid Prediction.</param>
        public SST(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, int version, Geometries<Parameters> texture, CoarsenessParameters coarseness, Units unit = Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
            : base(instrument, saunderson, product, version, unit, limitsRequired, limitsPreferred) {
            //validate
            if (texture == null) throw new ArgumentNullException("texture");
            // Same checks and assignments as the constructor without a version; only the base call
            // differs, by passing the version through.
            if (coarseness == null) throw new ArgumentNullException("coarseness");

            //set properties
            Texture = texture;
            Coarseness = coarseness;

        }

        /// <summary>
        /// Called only by CreateEmptyModel. It takes the broader GeometriesBase&lt;Parameters&gt;,
        /// so the existing Texture property can be passed straight back in. It calls a base
        /// overload with a trailing false instead of the two limit lists, so limits are not passed
        /// on.
        /// </summary>
        private SST(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, GeometriesBase<Parameters> texture, CoarsenessParameters coarseness, Units unit = Units.Gravimetric)
            : base(instrument, saunderson, product, unit, false) {
            //validate
            if (texture == null) throw new ArgumentNullException("texture");
            if (coarseness == null) throw new ArgumentNullException("coarseness");

            //set properties
            Texture = texture;
            Coarseness = coarseness;
        }

        /// <summary>
        /// Creates an empty Model of the same type with the same parameters.
        /// </summary>
        /// <returns>An empty Model with the same types and parameters as <code>this</code></returns>
        public override Model CreateEmptyModel() {
            // Reuses this model's instrument, Saunderson coefficients, product, texture,
            // coarseness and unit; the required and preferred limit lists are not handed to the
            // new model, because the private constructor has no parameters for them.
            return new SST(this.Instrument, this.Saunderson, this.Product, this.Texture, this.Coarseness, this.Unit);
        }

        /// <summary>
        /// Whether it is able to predict coarseness VALUE.
        /// </summary>
		public override bool CanPredictCoarseness {
			// Returns true unconditionally, whatever keys Texture holds;
			// CanPredictDiffuseCoarseness is the property that actually inspects Texture for the
			// four keys this method indexes.
			get { return true; }
		}

        /// <summary>
        /// Predict the coarseness VALUES from an input <code>Mixture</code>
        /// </summary>
        /// <param name="mixture">The Mixture to decompose and predict the coarseness of</param>
        /// <param name="background">Background source of Product</param>
        /// <exception cref="ArgumentNullException">mixture was null</exception>
        /// <exception cref="ArgumentException">mixture contains an Ingredient that is not supported</exception>
		public override double PredictCoarseness(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null) {
            // Get Factors for this mixture
            try {
                // Any exception from CalculateFactors or from the four Texture lookups below goes
                // to the catch block. The result is Offset plus four weighted absolute dot
                // products, one per Camera geometry. For example, with Offset 0.5, FactorDiffuse
                // 2, the other three factors 1 and dot products -3, 1, 2 and -0.5, the value is
                // 0.5 + 2*3 + 1 + 2 + 0.5 = 10. Abs makes the sign of each dot product irrelevant.
                var factors = this.CalculateFactors(mixture, background, thickness);

                // Do some maths
                return this.Coarseness.Offset
                    + this.Coarseness.FactorDiffuse * Math.Abs(factors * this.Texture[AM6iGeoCameraDiffuse])
                    + this.Coarseness.FactorGeo25 * Math.Abs(factors * this.Texture[AM6iGeoCamera25])
                    + this.Coarseness.FactorGeo45 * Math.Abs(factors * this.Texture[AM6iGeoCamera45])
                    + this.Coarseness.FactorGeo75 * Math.Abs(factors * this.Texture[AM6iGeoCamera75]);
            } catch (Exception e) {
                // Converts the failure into NotSupportedException, with the original as inner
                // exception, only when CanPredictCoarseness is false; otherwise the caught
                // exception is thrown again.
                if (!this.CanPredictCoarseness) {
                    throw new NotSupportedException("Cannot predict Coarseness according to property: CanPredictDiffuseCoarseness", e);
                }
                throw e;
            }
        }

        /// <summary>
        /// Whether it is able to predict the diffuse coarseness VALUES.
        /// </summary>
		public override bool CanPredictDiffuseCoarseness {
			get {
				// Requires a non-null Texture and Coarseness plus all four Camera keys, exactly
				// the entries PredictCoarseness indexes. PredictDiffuseCoarseness itself does not
				// consult this property; it enumerates whatever keys Texture holds.
				return this.Texture != null 
					&& this.Coarseness != null
					&& this.Texture.ContainsKey(AM6iGeoCameraDiffuse)
					&& this.Texture.ContainsKey(AM6iGeoCamera25)
					&& this.Texture.ContainsKey(AM6iGeoCamera45)
					&& this.Texture.ContainsKey(AM6iGeoCamera75);
			}
		}

        /// <summary>
        /// Predict the diffuse coarseness VALUES from an input <code>Mixture</code> according to the different geometries provided
        /// </summary>
        /// <param name="mixture">The Mixture to decompose and predict the coarseness of</param>
        /// <exception cref="ArgumentNullException">mixture was null</exception>
        /// <exception cref="ArgumentException">mixture contains an Ingredient that is not supported</exception>
        public override GeometriesBase<double> PredictDiffuseCoarseness(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null) {
            //Get Factors for this mixture
            var factors = this.CalculateFactors(mixture, background, thickness);
			// Collects results only for Texture keys whose DiffuseIllumination flag is set.
			// PredictGlintImpressions takes the complementary keys, so across the two calls every
			// Texture entry is scored once. With no diffuse keys, the returned collection is
			// empty, not null.
			var diffuse = new Geometries<double>();
			foreach (var geometry in Texture)
			{
				if (geometry.Key.DiffuseIllumination)
				{
					// Each value is the absolute dot product of the mixture factors with that
					// geometry's coefficient set, through Parameters operator *; a negative sum
					// such as -2.5 is reported as 2.5.
					diffuse.Add(geometry.Key,Math.Abs(factors * geometry.Value));
				}
			}
			return diffuse;
        }

        /// <summary>
        /// Whether it is able to predict glint impression VALUES.
        /// </summary>
		public override bool CanPredictGlintImpressions {
			get { return true; }
		}

        /// <summary>
        /// Predict the glint impression VALUES from an input <code>Mixture</code> according to the different geometries provided
        /// </summary>
        /// <param name="mixture">The Mixture to decompose and predict the glint impressions for</param>
        /// <exception cref="ArgumentNullException">mixture was null</exception>
        /// <exception cref="ArgumentException">mixture contains an Ingredient that is not supported</exception>
        public override GeometriesBase<double> PredictGlintImpressions(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null) {
            //Get Factors for this mixture
            var factors = this.CalculateFactors(mixture, background, thickness);
			// Mirror of PredictDiffuseCoarseness that keeps only keys without DiffuseIllumination;
			// the local is named diffuse but holds the non-diffuse results.
			var diffuse = new Geometries<double>();
			foreach (var geometry in Texture)
			{
				if (!geometry.Key.DiffuseIllumination)
				{
                    diffuse.Add(geometry.Key, Math.Abs(factors * geometry.Value));
				}
			}
			return diffuse;
        }

        /// <summary>
        /// Builds the feature vector shared by all three Predict methods. In order, it validates
        /// the mixture, runs the base spectral Predict, accumulates ingredient K and S sums,
        /// derives curve statistics, converts the curves to colour coordinates and packs everything
        /// into WritableParameters. Every property set here pairs by name with a Texture
        /// coefficient in operator *, so this list, operator * and the streaming code must stay
        /// aligned.
        /// </summary>
        private WritableParameters CalculateFactors(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null) {
            // Check Arguments
            if (mixture == null) throw new ArgumentNullException("mixture");
            // Rejects a mixture holding ingredients this model cannot handle before any
            // per-ingredient coefficient lookup through this[name] is attempted.
            if (!this.Supports(mixture.Ingredients)) {
                throw new ArgumentException("Ingredients in mixture are not supported by this model.");
            }
			// The instrument's range fixes how many spectral points the curve loop visits, so each
			// predicted curve must hold at least range.Count entries.
			var range = Instrument.GetRange();

            // Predict the spectral curve
            R r25;
            R r45;
            R r110;
            {
                // The inner block keeps the full prediction local; only the three curves needed
                // below remain in scope. The prediction must contain entries under AM6iGeo25,
                // AM6iGeo45 and AM6iGeo110.
                var prediction = Predict(mixture,background,thickness);
                r25 = prediction[AM6iGeo25];
                r45 = prediction[AM6iGeo45];
                r110 = prediction[AM6iGeo110];
            }
            
            // Simple Sums
            double sumNonEffects = 0, sumMetals = 0, sumPearls = 0,
                sumMetalS25 = 0, sumPearlS25 = 0, sumSolidS25 = 0,
                sumMetalK25 = 0, sumPearlK25 = 0, sumSolidK25 = 0,
                sumMetalS45 = 0, sumPearlS45 = 0, sumSolidS45 = 0,
                sumMetalK45 = 0, sumPearlK45 = 0, sumSolidK45 = 0,
                sumMetalS110 = 0, sumPearlS110 = 0, sumSolidS110 = 0,
                sumMetalK110 = 0, sumPearlK110 = 0, sumSolidK110 = 0;

            // Albedo Related
            double kSum25 = 0, kSum45 = 0, kSum110 = 0,
                sSum25 = 0, sSum45 = 0, sSum110 = 0;

            // Mixture
            foreach (var name in mixture.Ingredients.GetIngredients()) {
                // Each ingredient's K and S coefficient curves are summed over all points and
                // scaled by its amount in the mixture. For example, a K curve summing to 4 with an
                // amount of 0.25 gives k25 = 1.
                var wByM = mixture[name];
                var coef = this[name];
                var k25 = coef.K[AM6iGeo25].Sum() * wByM;
                var s25 = coef.S[AM6iGeo25].Sum() * wByM;
                var k45 = coef.K[AM6iGeo45].Sum() * wByM;
                var s45 = coef.S[AM6iGeo45].Sum() * wByM;
                var k110 = coef.K[AM6iGeo110].Sum() * wByM;
                var s110 = coef.S[AM6iGeo110].Sum() * wByM;

                // Totals over every ingredient regardless of type; they feed only the three
                // overall albedo ratios.
                kSum25 += k25;
                sSum25 += s25;
                kSum45 += k45;
                sSum45 += s45;
                kSum110 += k110;
                sSum110 += s110;

                // The three type tests are separate ifs, not else-ifs. An ingredient whose Type
                // carries several flags therefore adds to every matching family, and one with none
                // of the three flags reaches only the overall totals.
                var type = this.Product.ingredients[name].Type;
                if ((type & IngredientType.Metallic) != 0) {
                    // it's in the metal family
                    sumMetalS25 += s25;
                    sumMetalK25 += k25;
                    sumMetalS45 += s45;
                    sumMetalK45 += k45;
                    sumMetalS110 += s110;
                    sumMetalK110 += k110;
                    // The family amount totals add raw mixture amounts, not K or S values; they
                    // later act as the guards for that family's albedo ratios.
                    sumMetals += wByM;
                }
                if ((type & IngredientType.Pearlescent) != 0) {
                    // it's in the pearl family
                    sumPearlS25 += s25;
                    sumPearlK25 += k25;
                    sumPearlS45 += s45;
                    sumPearlK45 += k45;
                    sumPearlS110 += s110;
                    sumPearlK110 += k110;
                    sumPearls += wByM;
                }
                if ((type & IngredientType.Solid) != 0) {
                    // it's a solid
                    sumSolidS25 += s25;
                    sumSolidK25 += k25;
                    sumSolidS45 += s45;
                    sumSolidK45 += k45;
                    sumSolidS110 += s110;
                    sumSolidK110 += k110;
                    sumNonEffects += wByM;
                }
            }

            // Curve Related
            var p = new Statistics(r25);
            var q = new Statistics(r45);
            var r = new Statistics(r110);

            var sumR25 = p.Sum;
            var sumR45 = q.Sum;
            var sumR110 = r.Sum;

            var sumIR25 = 0d;
            var sumIR45 = 0d;
            var sumIR110 = 0d;
            var sumSR25 = p.SS;
            var sumSR45 = q.SS;
            var sumSR110 = r.SS;
            var sumSRR25 = 0d;
            var sumSRR45 = 0d;
            var sumSRR110 = 0d;
            {
                // help out any carbons
                var n = 0d;
                var m = 0d;
                var l = 0d;
                for (var i = 0; i < range.Count; i++) {
                    // Incremental mean of 1/r over points whose absolute reflectance exceeds
                    // 1e-10, skipping zero or near-zero values whose reciprocal would explode. For
                    // r values 0.5, 0 and 0.25, the first point gives mean 2, the zero is skipped,
                    // and the third gives 2 + (4 - 2)/2 = 3.
                    if (Math.Abs(r25[i]) > 1e-10) sumIR25 += (1 / r25[i] - sumIR25) / ++n;
                    if (Math.Abs(r45[i]) > 1e-10) sumIR45 += (1 / r45[i] - sumIR45) / ++m;
                    if (Math.Abs(r110[i]) > 1e-10) sumIR110 += (1 / r110[i] - sumIR110) / ++l;
                    // Sum of square roots, with negative reflectance clamped to 0 so Math.Sqrt
                    // never sees a negative argument; r = 0.25 adds 0.5 and r = -0.1 adds 0.
                    sumSRR25 += Math.Sqrt(r25[i] > 0 ? r25[i] : 0);
                    sumSRR45 += Math.Sqrt(r45[i] > 0 ? r45[i] : 0);
                    sumSRR110 += Math.Sqrt(r110[i] > 0 ? r110[i] : 0);
                }
                // Scaling the mean by the full point count turns it back into a sum over all
                // points, with skipped points counted at the mean. In the three-point example,
                // this gives 3 * 3 = 9. If every point is skipped, the value stays 0.
                sumIR25 *= range.Count;
                sumIR45 *= range.Count;
                sumIR110 *= range.Count;
            }

            // Translating to CIE L*a*b*
            var XYZ25 = r25.XYZ(AM6iGeo25, CMF.D65_10);
            var XYZ45 = r45.XYZ(AM6iGeo45, CMF.D65_10);
            var XYZ110 = r110.XYZ(AM6iGeo110, CMF.D65_10);
            Lab Lab25 = XYZ25.Lab, Lab45 = XYZ45.Lab, Lab110 = XYZ110.Lab;
            LCh LCh25 = Lab25.LCh, LCh45 = Lab45.LCh, LCh110 = Lab110.LCh;

            // Offset is fixed at 1, so each Texture set's Offset passes through operator *
            // unchanged as an intercept. Each albedo is S over K, falling back to 0: the overall
            // ones require K above 0, and the family ones require that family's amount total above
            // 0. For example, sSum25 = 3 and kSum25 = 2 give SumAlbedo25 = 1.5, and a mixture with
            // no metallic ingredient gets 0 for every metal albedo.
            return new WritableParameters("Calculated") {
                Offset = 1,
                // simple sums
                SumNonEffects = sumNonEffects, SumMetals = sumMetals, SumPearls = sumPearls,
                SumSolidK25 = sumSolidK25, SumSolidS25 = sumSolidS25,
                SumSolidK45 = sumSolidK45, SumSolidS45 = sumSolidS45,
                SumSolidK110 = sumSolidK110, SumSolidS110 = sumSolidS110,
                SumMetalK25 = sumMetalK25, SumMetalS25 = sumMetalS25,
                SumMetalK45 = sumMetalK45, SumMetalS45 = sumMetalS45,
                SumMetalK110 = sumMetalK110, SumMetalS110 = sumMetalS110,
                SumPearlK25 = sumPearlK25, SumPearlS25 = sumPearlS25,
                SumPearlK45 = sumPearlK45, SumPearlS45 = sumPearlS45,
                SumPearlK110 = sumPearlK110, SumPearlS110 = sumPearlS110,

                // albedos
                SumAlbedo25 = kSum25 > 0 ? sSum25/kSum25 : 0, SumAlbedo45 = kSum45 > 0 ? sSum45/kSum45 : 0, SumAlbedo110 = kSum110 > 0 ? sSum110/kSum110 : 0,
                SumSolidAlbedo25 = sumNonEffects > 0 ? sumSolidS25 / sumSolidK25 : 0, SumMetalAlbedo25 = sumMetals > 0 ? sumMetalS25 / sumMetalK25 : 0, SumPearlAlbedo25 = sumPearls > 0 ? sumPearlS25 / sumPearlK25 : 0,
                SumSolidAlbedo45 = sumNonEffects > 0 ? sumSolidS45 / sumSolidK45 : 0, SumMetalAlbedo45 = sumMetals > 0 ? sumMetalS45 / sumMetalK45 : 0, SumPearlAlbedo45 = sumPearls > 0 ? sumPearlS45 / sumPearlK45 : 0,
                SumSolidAlbedo110 = sumNonEffects > 0 ? sumSolidS110 / sumSolidK110 : 0, SumMetalAlbedo110 = sumMetals > 0 ? sumMetalS110 / sumMetalK110 : 0, SumPearlAlbedo110 = sumPearls > 0 ? sumPearlS110 / sumPearlK110 : 0,

                // curve related
                SumIR25 = sumIR25, SumIR45 = sumIR45, SumIR110 = sumIR110,
                SumR25 = sumR25, SumR45 = sumR45, SumR110 = sumR110,
                SumSR25 = sumSR25, SumSR45 = sumSR45, SumSR110 = sumSR110,
                SumSRR25 = sumSRR25, SumSRR45 = sumSRR45, SumSRR110 = sumSRR110,

                // Folded into Parameters
                CIEX25 = XYZ25.X, CIEX45 = XYZ45.X, CIEX110 = XYZ110.X,
                CIEY25 = XYZ25.Y, CIEY45 = XYZ45.Y, CIEY110 = XYZ110.Y,
                CIEZ25 = XYZ25.Z, CIEZ45 = XYZ45.Z, CIEZ110 = XYZ110.Z,
                CIEL25 = Lab25.L, CIEL45 = Lab45.L, CIEL110 = Lab110.L,
                CIEa25 = Lab25.a, CIEa45 = Lab45.a, CIEa110 = Lab110.a,
                CIEb25 = Lab25.b, CIEb45 = Lab45.b, CIEb110 = Lab110.b,
                CIEC25 = LCh25.C, CIEC45 = LCh45.C, CIEC110 = LCh110.C,
                CIEh25 = LCh25.h, CIEh45 = LCh45.h, CIEh110 = LCh110.h,
            };
        }

        #region Streaming

        /// <summary>
        /// The constructor used to DecodeContext an instance of SST
        /// </summary>
        /// <param name="context">The decode context</param>
        protected SST(DecodeContext context)
            : base(context) {
            // Runs after the base decode constructor has consumed its part of the stream. It then
            // reads the SST part in the order Encode writes it: a version number, Texture, then
            // Coarseness.
            try {
                var version = context.ReadInt32();
                // Version 0 is the only layout understood; any other number stops decoding with
                // StreamableException.
                switch (version) {
                    case 0:
                        this.Texture = context.Decode<Geometries<Parameters>>();
                        this.Coarseness = context.Decode<CoarsenessParameters>();
                        break;
                    default:
                        // Attaches the reader's non-public pos and b fields, read by reflection
                        // through the BufferReader type, to the exception's Data so the stopping
                        // point in the stream can be inspected.
                        throw new StreamableException(String.Format("Version {0} of {1} cannot be un-streamed.", version, GetType().Name)) { Data = { { "cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) }, { "stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) } } };
                }
            } catch (Exception e) {
                // A null context surfaces as ArgumentNullException wrapping whatever was thrown;
                // any other failure is thrown again.
                if (context == null) throw new ArgumentNullException("context", e);
                else throw e;
            }
        }

        /// <summary>
        /// Decode and return an instance of this SST
        /// </summary>
        /// <param name="context">The decode context</param>
        /// <returns>An instance of SST if the reference at the current position in the context maps to a valid instance, otherwise a new object with the context added to its dictionary.</returns>
        new public static SST Decode(DecodeContext context) {
            try {
                // A negative reference means a full SST body follows in the stream. Otherwise the
                // number indexes an object already decoded from the same context, which is
                // returned and cast to SST instead of being read again.
                var reference = context.ReadInt32();
                return reference < 0 ? new SST(context) : (SST)context[reference];
            } catch (Exception e) {
                if (context == null) throw new ArgumentNullException("context", e);
                else throw e;
            }
        }

        /// <summary>
        /// Streams an instance of SST to the provided context
        /// </summary>
        /// <param name="context">The encode context</param>
        /// <returns>True if the object was already in the buffer and a reference was written, false if a reference was not written and the object has been streamed</returns>
        override public bool Encode(EncodeContext context) {
            try {
                // The base writes its own part and reports whether it wrote only a back-reference.
                // Only after a full base write does SST append version 0, Texture and Coarseness,
                // matching what the decode constructor reads.
                var reference = base.Encode(context);
                if (!reference) {
                    context.Write(0);
                    context.Encode(this.Texture);
                    context.Encode(this.Coarseness);
                }
                return reference;
            } catch (Exception e) {
                if (context == null) throw new ArgumentNullException("context", e);
                else throw e;
            }
        }

        #endregion Streaming

        /// <summary>
        /// Holds the independent variables used in the texture prediction.
        /// Is readonly, only created internally or through streaming.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public class Parameters : IStreamable {

            /// <summary>
            /// The descriptive name for this collection.
            /// </summary>
            [Browsable(false)]
            public string Name { get; private set; }

            // simple sums
            public double Offset { get; protected set; }
            /// <summary>
            /// Mixture amount totals per ingredient family, followed by the K and S sums per family
            /// and geometry. The suffix 25, 45 or 110 names the CalculateFactors prediction
            /// geometry each value came from. Setters are protected, so values are filled only
            /// through WritableParameters or decoding.
            /// </summary>
            public double SumNonEffects { get; protected set; }
            public double SumMetals { get; protected set; }
            public double SumPearls { get; protected set; }
            public double SumSolidK25 { get; protected set; }
            public double SumSolidS25 { get; protected set; }
            public double SumSolidK45 { get; protected set; }
            public double SumSolidS45 { get; protected set; }
            public double SumSolidK110 { get; protected set; }
            public double SumSolidS110 { get; protected set; }
            public double SumMetalK25 { get; protected set; }
            public double SumMetalS25 { get; protected set; }
            public double SumMetalK45 { get; protected set; }
            public double SumMetalS45 { get; protected set; }
            public double SumMetalK110 { get; protected set; }
            public double SumMetalS110 { get; protected set; }
            public double SumPearlK25 { get; protected set; }
            public double SumPearlS25 { get; protected set; }
            public double SumPearlK45 { get; protected set; }
            public double SumPearlS45 { get; protected set; }
            public double SumPearlK110 { get; protected set; }
            public double SumPearlS110 { get; protected set; }
            
            // albedos
            public double SumAlbedo25 { get; protected set; }
            /// <summary>
            /// S over K ratios, overall and per family, for each geometry; a value is 0 when the
            /// matching guard in CalculateFactors was not met.
            /// </summary>
            public double SumAlbedo45 { get; protected set; }
            public double SumAlbedo110 { get; protected set; }
            public double SumSolidAlbedo25 { get; protected set; }
            public double SumSolidAlbedo45 { get; protected set; }
            public double SumSolidAlbedo110 { get; protected set; }
            public double SumMetalAlbedo25 { get; protected set; }
            public double SumMetalAlbedo45 { get; protected set; }
            public double SumMetalAlbedo110 { get; protected set; }
            public double SumPearlAlbedo25 { get; protected set; }
            public double SumPearlAlbedo45 { get; protected set; }
            public double SumPearlAlbedo110 { get; protected set; }

            // curve related
            public double SumIR25 { get; protected set; }
            /// <summary>
            /// Curve-derived values: SumIR is the mean-scaled reciprocal sum, SumR the Statistics
            /// Sum, SumSR the Statistics SS and SumSRR the sum of clamped square roots.
            /// </summary>
            public double SumIR45 { get; protected set; }
            public double SumIR110 { get; protected set; }
            public double SumR25 { get; protected set; }
            public double SumR45 { get; protected set; }
            public double SumR110 { get; protected set; }
            public double SumSR25 { get; protected set; }
            public double SumSR45 { get; protected set; }
            public double SumSR110 { get; protected set; }
            public double SumSRR25 { get; protected set; }
            public double SumSRR45 { get; protected set; }
            public double SumSRR110 { get; protected set; }

            // color related stuff
            public double CIEX25 { get; protected set; }
            /// <summary>
            /// Colour coordinates of each predicted curve: X, Y and Z, then L, a and b, then chroma
            /// C and hue h from the LCh conversion.
            /// </summary>
            public double CIEX45 { get; protected set; }
            public double CIEX110 { get; protected set; }
            public double CIEY25 { get; protected set; }
            public double CIEY45 { get; protected set; }
            public double CIEY110 { get; protected set; }
            public double CIEZ25 { get; protected set; }
            public double CIEZ45 { get; protected set; }
            public double CIEZ110 { get; protected set; }
            public double CIEL25 { get; protected set; }
            public double CIEL45 { get; protected set; }
            public double CIEL110 { get; protected set; }
            public double CIEa25 { get; protected set; }
            public double CIEa45 { get; protected set; }
            public double CIEa110 { get; protected set; }
            public double CIEb25 { get; protected set; }
            public double CIEb45 { get; protected set; }
            public double CIEb110 { get; protected set; }
            public double CIEC25 { get; protected set; }
            public double CIEC45 { get; protected set; }
            public double CIEC110 { get; protected set; }
            public double CIEh25 { get; protected set; }
            public double CIEh45 { get; protected set; }
            public double CIEh110 { get; protected set; }

            /// <summary>
            /// Construct a Parameters collection with a name to identify it
            /// </summary>
            /// <param name="name">The name to identify this collection</param>
            public Parameters(string name) {
                // Rejects null, empty and whitespace-only names, so an instance built through this
                // constructor always carries a readable Name.
                if (String.IsNullOrWhiteSpace(name)) throw new ArgumentException("name Must be non-whitespace","name");
                Name = name;
            }

            /// <summary>
            /// Multiplies 2 Parameters together, useful for factoring Products with prediction values for final texture value.
            /// </summary>
            /// <param name="a">The Product's texture values</param>
            /// <param name="b">The Product's Texture prediction</param>
            public static double operator *(Parameters a, Parameters b) {
                // Dot product over every numeric property through safeMul; Name takes no part. A
                // Texture entry holds coefficients and the CalculateFactors output holds features,
                // so the result is a linear model. For example, Offset 0.2 and SumR25 0.01 against
                // factors Offset 1 and SumR25 30 give 0.2 + 0.3 = 0.5 when all other terms are 0.
                // A property added to the class only counts once a term for it is added here.
                return
                    safeMul(a.Offset, b.Offset) +
                    safeMul(a.SumNonEffects, b.SumNonEffects) +
                    safeMul(a.SumMetals, b.SumMetals) +
                    safeMul(a.SumPearls, b.SumPearls) +
                    safeMul(a.SumSolidK25, b.SumSolidK25) +
                    safeMul(a.SumSolidS25, b.SumSolidS25) +
                    safeMul(a.SumSolidK45, b.SumSolidK45) +
                    safeMul(a.SumSolidS45, b.SumSolidS45) +
                    safeMul(a.SumSolidK110, b.SumSolidK110) +
                    safeMul(a.SumSolidS110, b.SumSolidS110) +
                    safeMul(a.SumMetalK25, b.SumMetalK25) +
                    safeMul(a.SumMetalS25, b.SumMetalS25) +
                    safeMul(a.SumMetalK45, b.SumMetalK45) +
                    safeMul(a.SumMetalS45, b.SumMetalS45) +
                    safeMul(a.SumMetalK110, b.SumMetalK110) +
                    safeMul(a.SumMetalS110, b.SumMetalS110) +
                    safeMul(a.SumPearlK25, b.SumPearlK25) +
                    safeMul(a.SumPearlS25, b.SumPearlS25) +
                    safeMul(a.SumPearlK45, b.SumPearlK45) +
                    safeMul(a.SumPearlS45, b.SumPearlS45) +
                    safeMul(a.SumPearlK110, b.SumPearlK110) +
                    safeMul(a.SumPearlS110, b.SumPearlS110) +
                    safeMul(a.SumAlbedo25, b.SumAlbedo25) +
                    safeMul(a.SumAlbedo45, b.SumAlbedo45) +
                    safeMul(a.SumAlbedo110, b.SumAlbedo110) +
                    safeMul(a.SumSolidAlbedo25, b.SumSolidAlbedo25) +
                    safeMul(a.SumSolidAlbedo45, b.SumSolidAlbedo45) +
                    safeMul(a.SumSolidAlbedo110, b.SumSolidAlbedo110) +
                    safeMul(a.SumMetalAlbedo25, b.SumMetalAlbedo25) +
                    safeMul(a.SumMetalAlbedo45, b.SumMetalAlbedo45) +
                    safeMul(a.SumMetalAlbedo110, b.SumMetalAlbedo110) +
                    safeMul(a.SumPearlAlbedo25, b.SumPearlAlbedo25) +
                    safeMul(a.SumPearlAlbedo45, b.SumPearlAlbedo45) +
                    safeMul(a.SumPearlAlbedo110, b.SumPearlAlbedo110) +
                    safeMul(a.SumIR25, b.SumIR25) +
                    safeMul(a.SumIR45, b.SumIR45) +
                    safeMul(a.SumIR110, b.SumIR110) +
                    safeMul(a.SumR25, b.SumR25) +
                    safeMul(a.SumR45, b.SumR45) +
                    safeMul(a.SumR110, b.SumR110) +
                    safeMul(a.SumSR25, b.SumSR25) +
                    safeMul(a.SumSR45, b.SumSR45) +
                    safeMul(a.SumSR110, b.SumSR110) +
                    safeMul(a.SumSRR25, b.SumSRR25) +
                    safeMul(a.SumSRR45, b.SumSRR45) +
                    safeMul(a.SumSRR110, b.SumSRR110) +
                    safeMul(a.CIEX25, b.CIEX25) +
                    safeMul(a.CIEX45, b.CIEX45) +
                    safeMul(a.CIEX110, b.CIEX110) +
                    safeMul(a.CIEY25, b.CIEY25) +
                    safeMul(a.CIEY45, b.CIEY45) +
                    safeMul(a.CIEY110, b.CIEY110) +
                    safeMul(a.CIEZ25, b.CIEZ25) +
                    safeMul(a.CIEZ45, b.CIEZ45) +
                    safeMul(a.CIEZ110, b.CIEZ110) +
                    safeMul(a.CIEL25, b.CIEL25) +
                    safeMul(a.CIEL45, b.CIEL45) +
                    safeMul(a.CIEL110, b.CIEL110) +
                    safeMul(a.CIEa25, b.CIEa25) +
                    safeMul(a.CIEa45, b.CIEa45) +
                    safeMul(a.CIEa110, b.CIEa110) +
                    safeMul(a.CIEb25, b.CIEb25) +
                    safeMul(a.CIEb45, b.CIEb45) +
                    safeMul(a.CIEb110, b.CIEb110) +
                    safeMul(a.CIEC25, b.CIEC25) +
                    safeMul(a.CIEC45, b.CIEC45) +
                    safeMul(a.CIEC110, b.CIEC110) +
                    safeMul(a.CIEh25, b.CIEh25) +
                    safeMul(a.CIEh45, b.CIEh45) +
                    safeMul(a.CIEh110, b.CIEh110);
            }

			/// <summary>
			/// Treats zero or NaN on either side as a zero term, so a NaN field never turns the
			/// whole dot product into NaN. For example, safeMul(2, 3) is 6, while safeMul(NaN, 3)
			/// and safeMul(0, +Infinity) are both 0; an infinity times a nonzero finite value stays
			/// infinite.
			/// </summary>
			private static double safeMul(double a, double b)
			{
				return (a == 0 || b == 0 || Double.IsNaN(a) || Double.IsNaN(b)) ? 0 : (a * b);
			}

            /// <summary>
            /// The constructor used to DecodeContext an instance of SST.Parameters
            /// </summary>
            /// <param name="context">The decode context</param>
            protected Parameters(DecodeContext context) {
                // Registers itself with the context before reading anything, just as Encode adds
                // the object before writing its body. This keeps table positions aligned between
                // writer and reader, so later back-references to this object resolve.
                try {
                    context.Add(this);
                    // Version 0 layout: Name, then the doubles in exactly the order Encode writes
                    // them; reordering either side misreads every Parameters streamed with the
                    // other order.
                    var version = context.ReadInt32();
                    switch (version) {
                        case 0:
                            this.Name = context.ReadString();
                            // simple sums
                            this.Offset = context.ReadDouble();
                            this.SumNonEffects = context.ReadDouble();
                            this.SumMetals = context.ReadDouble();
                            this.SumPearls = context.ReadDouble();
                            this.SumSolidK25 = context.ReadDouble();
                            this.SumSolidS25 = context.ReadDouble();
                            this.SumSolidK45 = context.ReadDouble();
                            this.SumSolidS45 = context.ReadDouble();
                            this.SumSolidK110 = context.ReadDouble();
                            this.SumSolidS110 = context.ReadDouble();
                            this.SumMetalK25 = context.ReadDouble();
                            this.SumMetalS25 = context.ReadDouble();
                            this.SumMetalK45 = context.ReadDouble();
                            this.SumMetalS45 = context.ReadDouble();
                            this.SumMetalK110 = context.ReadDouble();
                            this.SumMetalS110 = context.ReadDouble();
                            this.SumPearlK25 = context.ReadDouble();
                            this.SumPearlS25 = context.ReadDouble();
                            this.SumPearlK45 = context.ReadDouble();
                            this.SumPearlS45 = context.ReadDouble();
                            this.SumPearlK110 = context.ReadDouble();
                            this.SumPearlS110 = context.ReadDouble();
                            // albedos
                            this.SumAlbedo25 = context.ReadDouble();
                            this.SumAlbedo45 = context.ReadDouble();
                            this.SumAlbedo110 = context.ReadDouble();
                            this.SumSolidAlbedo25 = context.ReadDouble();
                            this.SumSolidAlbedo45 = context.ReadDouble();
                            this.SumSolidAlbedo110 = context.ReadDouble();
                            this.SumMetalAlbedo25 = context.ReadDouble();
                            this.SumMetalAlbedo45 = context.ReadDouble();
                            this.SumMetalAlbedo110 = context.ReadDouble();
                            this.SumPearlAlbedo25 = context.ReadDouble();
                            this.SumPearlAlbedo45 = context.ReadDouble();
                            this.SumPearlAlbedo110 = context.ReadDouble();
                            // curve related
                            this.SumIR25 = context.ReadDouble();
                            this.SumIR45 = context.ReadDouble();
                            this.SumIR110 = context.ReadDouble();
                            this.SumR25 = context.ReadDouble();
                            this.SumR45 = context.ReadDouble();
                            this.SumR110 = context.ReadDouble();
                            this.SumSR25 = context.ReadDouble();
                            this.SumSR45 = context.ReadDouble();
                            this.SumSR110 = context.ReadDouble();
                            this.SumSRR25 = context.ReadDouble();
                            this.SumSRR45 = context.ReadDouble();
                            this.SumSRR110 = context.ReadDouble();
                            // color related magic
                            this.CIEX25 = context.ReadDouble();
                            this.CIEX45 = context.ReadDouble();
                            this.CIEX110 = context.ReadDouble();
                            this.CIEY25 = context.ReadDouble();
                            this.CIEY45 = context.ReadDouble();
                            this.CIEY110 = context.ReadDouble();
                            this.CIEZ25 = context.ReadDouble();
                            this.CIEZ45 = context.ReadDouble();
                            this.CIEZ110 = context.ReadDouble();
                            this.CIEL25 = context.ReadDouble();
                            this.CIEL45 = context.ReadDouble();
                            this.CIEL110 = context.ReadDouble();
                            this.CIEa25 = context.ReadDouble();
                            this.CIEa45 = context.ReadDouble();
                            this.CIEa110 = context.ReadDouble();
                            this.CIEb25 = context.ReadDouble();
                            this.CIEb45 = context.ReadDouble();
                            this.CIEb110 = context.ReadDouble();
                            this.CIEC25 = context.ReadDouble();
                            this.CIEC45 = context.ReadDouble();
                            this.CIEC110 = context.ReadDouble();
                            this.CIEh25 = context.ReadDouble();
                            this.CIEh45 = context.ReadDouble();
                            this.CIEh110 = context.ReadDouble();
                            break;
                        default:
                            // Same diagnostic Data as the SST decode constructor: the reader's pos
                            // and b fields, read by reflection.
                            throw new StreamableException(String.Format("Version {0} of {1} cannot be un-streamed.", version, GetType().Name)) { Data = { { "cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) }, { "stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) } } };
                    }
                } catch (Exception e)
                {
                    if (context == null) throw new ArgumentNullException("context", e);
                    else throw e;
                }
            }

            /// <summary>
            /// Decode and return an instance of this SST.Parameters
            /// </summary>
            /// <param name="context">The decode context</param>
            /// <returns>An instance of SST.Parameters if the reference at the current position in the context maps to a valid instance, otherwise a new object with the context added to its dictionary.</returns>
            public static Parameters Decode(DecodeContext context) {
                try {
                    var reference = context.ReadInt32();
                    // A negative reference means a full Parameters body follows; zero or more
                    // indexes an object already decoded from this context.
                    return reference < 0 ? new Parameters(context) : (Parameters)context[reference];
                } catch (Exception e) {
                    if (context == null) throw new ArgumentNullException("context", e);
                    else throw e;
                }
            }

            /// <summary>
            /// Streams an instance of SST.Parameters to the provided context
            /// </summary>
            /// <param name="context">The encode context</param>
            /// <returns>True if the object was already in the buffer and a reference was written, false if a reference was not written and the object has been streamed</returns>
            public bool Encode(EncodeContext context) {
                try {
                    // context[this] is negative when this object has not yet been written to this
                    // context; that value is written first either way, so the decoder can tell a
                    // body from a back-reference.
                    var reference = context[this];
                    context.Write(reference);
                    if (reference < 0) {
                        // On first appearance, the object is added before its body is written,
                        // mirroring the early Add in the decode constructor. Then version 0, Name
                        // and the doubles follow in decode order.
                        context.Add(this);
                        context.Write(0);
                        context.Write(Name);
                        // simple sums
                        context.Write(this.Offset);
                        context.Write(this.SumNonEffects);
                        context.Write(this.SumMetals);
                        context.Write(this.SumPearls);
                        context.Write(this.SumSolidK25);
                        context.Write(this.SumSolidS25);
                        context.Write(this.SumSolidK45);
                        context.Write(this.SumSolidS45);
                        context.Write(this.SumSolidK110);
                        context.Write(this.SumSolidS110);
                        context.Write(this.SumMetalK25);
                        context.Write(this.SumMetalS25);
                        context.Write(this.SumMetalK45);
                        context.Write(this.SumMetalS45);
                        context.Write(this.SumMetalK110);
                        context.Write(this.SumMetalS110);
                        context.Write(this.SumPearlK25);
                        context.Write(this.SumPearlS25);
                        context.Write(this.SumPearlK45);
                        context.Write(this.SumPearlS45);
                        context.Write(this.SumPearlK110);
                        context.Write(this.SumPearlS110);
                        // albedos
                        context.Write(this.SumAlbedo25);
                        context.Write(this.SumAlbedo45);
                        context.Write(this.SumAlbedo110);
                        context.Write(this.SumSolidAlbedo25);
                        context.Write(this.SumSolidAlbedo45);
                        context.Write(this.SumSolidAlbedo110);
                        context.Write(this.SumMetalAlbedo25);
                        context.Write(this.SumMetalAlbedo45);
                        context.Write(this.SumMetalAlbedo110);
                        context.Write(this.SumPearlAlbedo25);
                        context.Write(this.SumPearlAlbedo45);
                        context.Write(this.SumPearlAlbedo110);
                        // curve related
                        context.Write(this.SumIR25);
                        context.Write(this.SumIR45);
                        context.Write(this.SumIR110);
                        context.Write(this.SumR25);
                        context.Write(this.SumR45);
                        context.Write(this.SumR110);
                        context.Write(this.SumSR25);
                        context.Write(this.SumSR45);
                        context.Write(this.SumSR110);
                        context.Write(this.SumSRR25);
                        context.Write(this.SumSRR45);
                        context.Write(this.SumSRR110);
                        // Colorimetric prediction
                        context.Write(this.CIEX25);
                        context.Write(this.CIEX45);
                        context.Write(this.CIEX110);
                        context.Write(this.CIEY25);
                        context.Write(this.CIEY45);
                        context.Write(this.CIEY110);
                        context.Write(this.CIEZ25);
                        context.Write(this.CIEZ45);
                        context.Write(this.CIEZ110);
                        context.Write(this.CIEL25);
                        context.Write(this.CIEL45);
                        context.Write(this.CIEL110);
                        context.Write(this.CIEa25);
                        context.Write(this.CIEa45);
                        context.Write(this.CIEa110);
                        context.Write(this.CIEb25);
                        context.Write(this.CIEb45);
                        context.Write(this.CIEb110);
                        context.Write(this.CIEC25);
                        context.Write(this.CIEC45);
                        context.Write(this.CIEC110);
                        context.Write(this.CIEh25);
                        context.Write(this.CIEh45);
                        context.Write(this.CIEh110);
                    }
                    // True when only a back-reference was written; false after the full body was
                    // streamed.
                    return reference >= 0;
                } catch (Exception e) {
                    if (context == null) throw new ArgumentNullException("context", e);
                    else throw e;
                }
            }

            /// <summary>
            /// The default description for this collection
            /// </summary>
            /// <returns>{this.Name} parameters</returns>
            override public string ToString() {
                // Falls back to "Prediction" when Name is null; the output of CalculateFactors
                // shows as "Calculated parameters".
                return (Name ?? "Prediction") + " parameters";
            }
        }

        /// <summary>
        /// A versions of the SST.Parameters collection that allows manual manipulation (for intermediary steps)
        /// </summary>
        public class WritableParameters : Parameters {
            /// <summary>
            /// Construct a Parameters collection with a name to identify it
            /// </summary>
            /// <param name="name">The name to identify this collection</param>
            public WritableParameters(string name)
                : base(name) { }
			/// <summary>
			/// Set-only properties that hide the inherited ones and forward to their protected
			/// setters. With no getter at this level, reading a value needs a Parameters-typed
			/// reference; operator *, inherited from Parameters, reads through the base getters.
			/// CalculateFactors fills them through an object initializer.
			/// </summary>
			new public double Offset { set { base.Offset = value; } }
			new public double SumNonEffects { set { base.SumNonEffects = value; } }
			new public double SumMetals { set { base.SumMetals = value; } }
			new public double SumPearls { set { base.SumPearls = value; } }
			new public double SumSolidK25 { set { base.SumSolidK25 = value; } }
			new public double SumSolidS25 { set { base.SumSolidS25 = value; } }
			new public double SumSolidK45 { set { base.SumSolidK45 = value; } }
			new public double SumSolidS45 { set { base.SumSolidS45 = value; } }
			new public double SumSolidK110 { set { base.SumSolidK110 = value; } }
			new public double SumSolidS110 { set { base.SumSolidS110 = value; } }
			new public double SumMetalK25 { set { base.SumMetalK25 = value; } }
			new public double SumMetalS25 { set { base.SumMetalS25 = value; } }
			new public double SumMetalK45 { set { base.SumMetalK45 = value; } }
			new public double SumMetalS45 { set { base.SumMetalS45 = value; } }
			new public double SumMetalK110 { set { base.SumMetalK110 = value; } }
			new public double SumMetalS110 { set { base.SumMetalS110 = value; } }
			new public double SumPearlK25 { set { base.SumPearlK25 = value; } }
			new public double SumPearlS25 { set { base.SumPearlS25 = value; } }
			new public double SumPearlK45 { set { base.SumPearlK45 = value; } }
			new public double SumPearlS45 { set { base.SumPearlS45 = value; } }
			new public double SumPearlK110 { set { base.SumPearlK110 = value; } }
			new public double SumPearlS110 { set { base.SumPearlS110 = value; } }

            // albedos
			new public double SumAlbedo25 { set { base.SumAlbedo25 = value; } }
			new public double SumAlbedo45 { set { base.SumAlbedo45 = value; } }
			new public double SumAlbedo110 { set { base.SumAlbedo110 = value; } }
			new public double SumSolidAlbedo25 { set { base.SumSolidAlbedo25 = value; } }
			new public double SumSolidAlbedo45 { set { base.SumSolidAlbedo45 = value; } }
			new public double SumSolidAlbedo110 { set { base.SumSolidAlbedo110 = value; } }
			new public double SumMetalAlbedo25 { set { base.SumMetalAlbedo25 = value; } }
			new public double SumMetalAlbedo45 { set { base.SumMetalAlbedo45 = value; } }
			new public double SumMetalAlbedo110 { set { base.SumMetalAlbedo110 = value; } }
			new public double SumPearlAlbedo25 { set { base.SumPearlAlbedo25 = value; } }
			new public double SumPearlAlbedo45 { set { base.SumPearlAlbedo45 = value; } }
			new public double SumPearlAlbedo110 { set { base.SumPearlAlbedo110 = value; } }

            // curve related
			new public double SumIR25 { set { base.SumIR25 = value; } }
			new public double SumIR45 { set { base.SumIR45 = value; } }
			new public double SumIR110 { set { base.SumIR110 = value; } }
			new public double SumR25 { set { base.SumR25 = value; } }
			new public double SumR45 { set { base.SumR45 = value; } }
			new public double SumR110 { set { base.SumR110 = value; } }
			new public double SumSR25 { set { base.SumSR25 = value; } }
			new public double SumSR45 { set { base.SumSR45 = value; } }
			new public double SumSR110 { set { base.SumSR110 = value; } }
			new public double SumSRR25 { set { base.SumSRR25 = value; } }
			new public double SumSRR45 { set { base.SumSRR45 = value; } }
			new public double SumSRR110 { set { base.SumSRR110 = value; } }

            // color related magic
			new public double CIEX25 { set { base.CIEX25 = value; } }
			new public double CIEX45 { set { base.CIEX45 = value; } }
			new public double CIEX110 { set { base.CIEX110 = value; } }
			new public double CIEY25 { set { base.CIEY25 = value; } }
			new public double CIEY45 { set { base.CIEY45 = value; } }
			new public double CIEY110 { set { base.CIEY110 = value; } }
			new public double CIEZ25 { set { base.CIEZ25 = value; } }
			new public double CIEZ45 { set { base.CIEZ45 = value; } }
			new public double CIEZ110 { set { base.CIEZ110 = value; } }
			new public double CIEL25 { set { base.CIEL25 = value; } }
			new public double CIEL45 { set { base.CIEL45 = value; } }
			new public double CIEL110 { set { base.CIEL110 = value; } }
			new public double CIEa25 { set { base.CIEa25 = value; } }
			new public double CIEa45 { set { base.CIEa45 = value; } }
			new public double CIEa110 { set { base.CIEa110 = value; } }
			new public double CIEb25 { set { base.CIEb25 = value; } }
			new public double CIEb45 { set { base.CIEb45 = value; } }
			new public double CIEb110 { set { base.CIEb110 = value; } }
			new public double CIEC25 { set { base.CIEC25 = value; } }
			new public double CIEC45 { set { base.CIEC45 = value; } }
			new public double CIEC110 { set { base.CIEC110 = value; } }
			new public double CIEh25 { set { base.CIEh25 = value; } }
			new public double CIEh45 { set { base.CIEh45 = value; } }
			new public double CIEh110 { set { base.CIEh110 = value; } }
			
			/// <summary>
			/// Construct a writable Parameters collection from a DecodeContext
			/// </summary>
			/// <param name="context">The decode context</param>
			public WritableParameters(DecodeContext context) : base(context) { }
        }

        /// <summary>
        /// Holds the coarseness related parameters.
        /// Is readonly, only created internally or through streaming.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public class CoarsenessParameters : IStreamable {
            /// <summary>
            /// Intercept and the four weights that PredictCoarseness applies to the absolute dot
            /// products of the diffuse, 25, 45 and 75 Camera Texture entries.
            /// </summary>
            public double Offset { get; protected set; }
            public double FactorDiffuse { get; protected set; }
            public double FactorGeo25 { get; protected set; }
            public double FactorGeo45 { get; protected set; }
            public double FactorGeo75 { get; protected set; }

            /// <summary>
            /// Leaves every value at 0, so with finite dot products PredictCoarseness on such an
            /// instance returns 0.
            /// </summary>
            public CoarsenessParameters() { }

            /// <summary>
            /// The constructor used to DecodeContext an instance of SST.CoarsenessParameters
            /// </summary>
            /// <param name="context">The decode context</param>
            protected CoarsenessParameters(DecodeContext context) {
                try {
                    // Added to the context before the version is read, as in Parameters, so
                    // back-reference indexes line up with Encode.
                    context.Add(this);
                    var version = context.ReadInt32();
                    switch (version) {
                        case 0:
                            // Version 0 layout: Offset, FactorDiffuse, FactorGeo25, FactorGeo45
                            // and FactorGeo75, the same order Encode writes.
                            this.Offset = context.ReadDouble();
                            this.FactorDiffuse = context.ReadDouble();
                            this.FactorGeo25= context.ReadDouble();
                            this.FactorGeo45 = context.ReadDouble();
                            this.FactorGeo75 = context.ReadDouble();
                            break;
                        default:
                            throw new StreamableException(String.Format("Version {0} of {1} cannot be un-streamed.", version, GetType().Name)) { Data = { { "cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) }, { "stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) } } };
                    }
                } catch (Exception e) {
                    if (context == null) throw new ArgumentNullException("context", e);
                    else throw e;
                }
            }

            /// <summary>
            /// Decode and return an instance of this SST.CoarsenessParameters
            /// </summary>
            /// <param name="context">The decode context</param>
            /// <returns>An instance of SST.CoarsenessParameters if the reference at the current position in the context maps to a valid instance, otherwise a new object with the context added to its dictionary.</returns>
            public static CoarsenessParameters Decode(DecodeContext context) {
                try {
                    var reference = context.ReadInt32();
                    // Same reference rule as the other Decode methods: negative reads a new body,
                    // otherwise an earlier decoded object is returned by index.
                    return reference < 0 ? new CoarsenessParameters(context) : (CoarsenessParameters)context[reference];
                } catch (Exception e) {
                    if (context == null) throw new ArgumentNullException("context", e);
                    else throw e;
                }
            }

            /// <summary>
            /// Streams an instance of SST.CoarsenessParameters to the provided context
            /// </summary>
            /// <param name="context">The encode context</param>
            /// <returns>True if the object was already in the buffer and a reference was written, false if a reference was not written and the object has been streamed</returns>
            public bool Encode(EncodeContext context) {
                try {
                    // Same reference protocol as Parameters.Encode: a negative lookup registers
                    // the object and writes the full body, otherwise only the index is written.
                    var reference = context[this];
                    context.Write(reference);
                    if (reference < 0) {
                        context.Add(this);
                        context.Write(0);
                        context.Write(this.Offset);
                        context.Write(this.FactorDiffuse);
                        context.Write(this.FactorGeo25);
                        context.Write(this.FactorGeo45);
                        context.Write(this.FactorGeo75);
                    }
                    // True when only a back-reference was written; false after version 0 and the
                    // five values were streamed.
                    return reference >= 0;
                } catch (Exception e) {
                    if (context == null) throw new ArgumentNullException("context", e);
                    else throw e;
                }
            }
        }

        /// <summary>
        /// A versions of the SST.CoarsenessParameters collection that allows manual manipulation (for intermediary steps)
        /// </summary>
        public class WritableCoarsenessParameters : CoarsenessParameters {
            /// <summary>
            /// Unlike WritableParameters, these hiding properties keep a getter, so values can be
            /// read as well as written through a WritableCoarsenessParameters reference.
            /// </summary>
            new public double Offset { get { return base.Offset; } set { base.Offset = value; } }
            new public double FactorDiffuse { get { return base.FactorDiffuse; } set { base.FactorDiffuse = value; } }
            new public double FactorGeo25 { get { return base.FactorGeo25; } set { base.FactorGeo25 = value; } }
            new public double FactorGeo45 { get { return base.FactorGeo45; } set { base.FactorGeo45 = value; } }
            new public double FactorGeo75 { get { return base.FactorGeo75; } set { base.FactorGeo75 = value; } }

            /// <summary>
            /// Starts with every value at 0, like the base default constructor.
            /// </summary>
            public WritableCoarsenessParameters() { }

            /// <summary>
            /// Decodes through the protected base constructor, so the stream layout is the same as
            /// CoarsenessParameters; unlike the base constructor, this one is public.
            /// </summary>
            public WritableCoarsenessParameters(DecodeContext context) : base(context) { }
        }
    }
}
