/*
 * Predicts reflectance from a mixture by dividing the mixed scattering (S) by the mixed absorption
 * (K) at each wavelength and passing that ratio through the per-geometry Saunderson ApplyToAir.
 * The inherited Mix must fill K and S before predictSSM reads them. If Mix fails, callers get
 * null, NaN or cleared values rather than a prediction. The gradient methods apply the quotient
 * rule to S/K and multiply by the Saunderson derivative to get one sensitivity per ingredient id.
 * PredictInverse maps reflectance back through Saunderson Apply and returns its reciprocal. Decode
 * lets a serialized stream refer back to an SSM it has already decoded.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// SSM Model
    /// </summary>
    public class SSM : Duncan
    {
        /// <summary>
        /// SSM model constructor
        /// </summary>
        public SSM( SpectrophotometerType  instrument,
                    GeometriesBase<Saunderson>    saunderson,
                    Product           product,
                    Model.Units       unit               = Units.Gravimetric,
                    List<Limits>      limitsRequired     = null,
                    List<Limits>      limitsPreferred    = null
                  ) : base( instrument, saunderson, product, unit, limitsRequired, limitsPreferred )
        {
        }

        /// <summary>
        /// SSM model constructor
        /// </summary>
        public SSM( SpectrophotometerType  instrument,
                    GeometriesBase<Saunderson>    saunderson,
                    Product           product,
                    int               version,
                    Model.Units       unit               = Units.Gravimetric,
                    List<Limits>      limitsRequired     = null,
                    List<Limits>      limitsPreferred    = null
                  ) : base( instrument, saunderson, product, version, unit, limitsRequired, limitsPreferred )
        {
        }

        /// <summary>
        /// only for derived classes
        /// </summary>
        protected SSM( SpectrophotometerType  instrument,
                       GeometriesBase<Saunderson>    saunderson,
                       Product           product,
                       Units             unit,
                       bool              addModelToProduct
                     ) : base( instrument, saunderson, product, unit, addModelToProduct )
        {
        }


        /// <summary>
        /// Private constructor that passes false for addModelToProduct to the base; in this class
        /// only CreateEmptyModel calls it.
        /// </summary>
        SSM(SpectrophotometerType  instrument,
            GeometriesBase<Saunderson>    saunderson,
            Product           product,
            Units             unit)
            : base(instrument, saunderson, product, unit, false) { }

        /// <summary>
        /// Builds a fresh SSM on the same Instrument, Saunderson, Product and Unit, through the
        /// private constructor with the false flag.
        /// </summary>
        public override Fractal.Model CreateEmptyModel()
        {
            return new SSM( Instrument, this.Saunderson, this.Product, Unit );
        }

        #region Predict
        /// <exception cref="System.ArgumentNullException"></exception>
        protected override GeometriesBase<R>
        Predict( Ingredients        ingredients,
                 Concentrations     concentrations,
                 GeometriesBase<R>  background = null,
                 float?             thickness  = null
               )
        {
            // With no ingredients the background object itself is returned, either the caller's or
            // the instrument's, and no new Geometries is built.
            if( ingredients.Count == 0 )
                return background ?? Instrument.Background;

            // Stays null when Mix fails, so a failed mix returns null and not a background.
            Geometries<R> result = null;

            GeometriesBase<Spectrum> K, S;
            // Mix produces the mixed K and S spectra per geometry and reports through its bool
            // whether that worked.
            if( Mix( ingredients, concentrations, out K, out S ) )
            {
                // Each instrument geometry gets a zero-filled R sized to its range, because
                // predictSSM writes into result by index and never adds entries.
                result = (Geometries<R>)Instrument.CreateAlike<R>( null );

                foreach( KeyValuePair<Geometry, Range> pair in Instrument )
                    result[ pair.Key ] = new R( 0, pair.Value, new double[ pair.Value.Count ] );

                predictSSM( result, background ?? Instrument.Background, K, S, this.Saunderson );
            }

            return result;
        }


        /// <summary>
        /// Buffer-reusing overload that writes into caller-owned result, K and S. It loops over the
        /// background's geometries, so result must already hold an entry for each of them.
        /// </summary>
        protected override void
        Predict( Geometries<R>      result,
                 Geometries<Spectrum>     K,
                 Geometries<Spectrum>     S,
                 Ingredients        ingredients,
                 Concentrations     concentrations,
                 GeometriesBase<R>  background = null,
                 float?             thickness  = null
               )
        {
            // Empty mix: the background values are copied into result; a failed Mix clears those
            // same entries instead.
            if( ingredients.Count == 0 ){
                foreach( KeyValuePair<Geometry, R> background_pair
                         in ( background ?? Instrument.Background ) )
                    R.CopyValues( background_pair.Value, result[ background_pair.Key ] );
            }
            else if( Mix( ingredients, concentrations, K, S ) )
                predictSSM( result,
                            background ?? Instrument.Background,
                            K,
                            S,
                            this.Saunderson );
            else
                foreach( KeyValuePair<Geometry, R> background_pair
                           in ( background ?? Instrument.Background ) )
                    R.ClearValues( result[ background_pair.Key ] );
        }

        /// <exception cref="System.ArgumentNullException">
        /// background is null.
        /// <para>or</para>
        /// <para>K is null.</para>
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// background must have same structure as this Model.
        /// </exception>
        internal static void predictSSM( Geometries<R>      result,
                                      GeometriesBase<R>      background,
                                      GeometriesBase<Spectrum>      K,
                                      GeometriesBase<Spectrum>      S,
                                      GeometriesBase<Saunderson> saunderson )
         {
            // The arguments are not null-checked up front; a null makes a call fail inside the
            // try, and the catch then turns it into a named ArgumentNullException.
            try
            {
                // K, S and the Saunderson set must all match the background's structure, so that
                // every geometry read below exists in each of them.
                if( !background.Is( K ) || !background.Is( S ) )
                    throw new ArgumentException( "K and S must have same structure as background." );

                if( !background.Is( saunderson ) )
                    throw new ArgumentException( "background must have same structure as this Model." );

                foreach( KeyValuePair<Geometry, Spectrum> K_pair in K )
                {
                    Geometry     geometry = K_pair.Key;
                    Saunderson         D  = saunderson[ geometry ];

                    // A range derived from both the K and S ranges slices k, s and the background,
                    // so index w refers to the same wavelength in all three arrays.
                    Range     range  = Range.MatchRanges( K_pair.Value.Range, S[ geometry ].Range );
                    double[]      k  = (double[])K_pair.Value.GetRanged( range );
                    double[]      s  = (double[])S[ geometry ].GetRanged( range);
                    R  geomBackground  = background[ geometry ].GetRanged( range );

                    // w runs over the sliced length, not over the instrument's full range.
                    for( int w = 0, l = k.Length; w < l; ++w )
                    {
                        double S_over_K;

                        double s_value  = s[ w ];
                        double k_value = k[ w ];
                        // Ratio choice: k=0.5, s=2 gives 4. k=0 with s=3 uses 3 directly. When k
                        // and s are both 0, the background reflectance is converted with
                        // ApplyToPaint and that value is the ratio.
                        if( k_value != 0 ) S_over_K = s_value / k_value;
                        else if( s_value != 0 ) S_over_K = s_value;
                        else S_over_K = D.ApplyToPaint( geomBackground[ w ], w );

                        // Every branch above feeds the ratio through ApplyToAir for this geometry.
                        result[ geometry ][ w ] = D.ApplyToAir( S_over_K, w );
                    }

                    // The geometry's Saunderson gloss correction is stamped on the result
                    // spectrum.
                    result[ geometry ].GlossCorrection = D.GlossCorrection;
                }
            }
            catch( Exception e )
            {
                // Checks run in argument order, so the first null found is the one reported, with
                // the original exception as the inner one. With no null, the original exception is
                // rethrown.
                if( background == null ) throw new ArgumentNullException( "background", e );
                if( K          == null ) throw new ArgumentNullException( "K",          e );
                if( S          == null ) throw new ArgumentNullException( "S",          e );
                if( saunderson == null ) throw new ArgumentNullException( "saunderson", e );
                throw e;
            }
        }


        /// <exception cref="System.ArgumentException">
        /// Wavelength is not supported by this.Instrument.
        /// </exception>
        protected override double
        Predict( Ingredients    ingredients,
                 Concentrations concentrations,
                 Geometry       geometry,
                 int            wavelength,
                 double?        background = null,
                 float?         thickness  = null
               )
        {
            // An explicit background wins. Otherwise the instrument's background value at
            // [geometry][wavelength] is used, or null when the instrument has none.
            double? B = background ?? (this.Instrument.Background==null? null : (double?)this.Instrument.Background[geometry][wavelength] );

            try
            {
                // With no ingredients and no background there is nothing to report, so the result
                // is NaN.
                if( ingredients.Count == 0 )
                    return ( B == null ? double.NaN : (double)B );

                double K, S;

                // A missing background is passed as 0. The scalar predictSSM reads it only when K
                // and S are both zero.
                if( Mix( ingredients, concentrations, geometry, wavelength, out K, out S ) )
                    return    ( B == null ?
                                predictSSM( 0,           K, S, this.Saunderson[ geometry ], wavelength ) :
                                predictSSM( (double)B,   K, S, this.Saunderson[ geometry ], wavelength ) );
                else
                    return double.NaN;
            }
            catch( Exception e )
            {
                // Indexing failures are told apart here: the geometry is checked first, then the
                // wavelength as an index from 0 to Count-1.
                if( !Instrument.ContainsKey( geometry ) )
                    throw new ArgumentException( "Geometry is not supported by this.Instrument.", "geometry" );

                if( wavelength < 0 || Instrument.GetRange().Count <= wavelength )
                    throw new ArgumentException( "Wavelength is not supported by this.Instrument.", "wavelength" );

                throw e;
            }
        }


        /// <summary>
        /// The scalar form differs from the array form when K and S are both zero: it returns the
        /// background unchanged, without ApplyToPaint or ApplyToAir.
        /// </summary>
        internal static double
        predictSSM( double         background,
                    double             K,
                    double             S,
                    Saunderson   saunderson,
                    int             wavelength )
        {
            // Example: K=0.2, S=1 gives ApplyToAir(5, wavelength). K=0 with S=1 gives
            // ApplyToAir(1, wavelength).
            if( K != 0 )
                return saunderson.ApplyToAir( S/K, wavelength );
            else if( S == 0 )
                return background;
            else
                return saunderson.ApplyToAir( S, wavelength );
        }
        #endregion

        #region PredictGradient
        /// <exception cref="System.ArgumentNullException"></exception>
        protected override SortedList<string, GeometriesBase<Spectrum>>
        PredictGradient( Ingredients        ingredients,
                         Concentrations     concentrations,
                         GeometriesBase<R>  background = null,
                         float?             thickness  = null
                       )
        {
            // No ingredients means no concentrations to differentiate by, so an empty list is
            // returned rather than null.
            if( ingredients.Count == 0 )
                return new SortedList<string, GeometriesBase<Spectrum>>();

            return predictSSMgradient( ingredients, concentrations, background ?? Instrument.Background );
        }

        /// <param name="ingredients">The ingredients.</param>
        /// <param name="concentrations">The concentrations.</param>
        /// <param name="background">The background.</param>
        /// <returns>
        /// A
        /// <see cref="System.Collections.Generic.SortedList{System.String, Geometries{Spectrum}}">
        /// SortedList&lt;string, Geometries&lt;SpectrumMutable&gt;&gt;
        /// </see>
        /// </returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException">
        /// ingredients.Product must reference this.Product
        /// <para>or</para>
        /// Ingredients must be supported by this model.
        /// <para>or</para>
        /// background must have same structure as this.Instrument.
        /// </exception>
        SortedList<string, GeometriesBase<Spectrum>>
        predictSSMgradient( Ingredients        ingredients,
                            Concentrations     concentrations,
                            GeometriesBase<R>  background )
        {
            // Validation order is count match, same Product reference, supported ingredients, then
            // background structure. The first failing check is the one reported.
            try
            {
                if( ingredients.Count != concentrations.Length )
                    throw new ArgumentException( "Ingredients and concentrations must have equal count." );

                if( !ReferenceEquals( ingredients.Product, this.Product ) )
                    throw new ArgumentException( "ingredients.Product must reference this.Product" );

                if( !Supports( ingredients ) )
                    throw new ArgumentException( "Ingredients must be supported by this model." );

                if( !background.Is( Instrument ) )
                    throw new ArgumentException( "background must have same structure as this.Instrument." );

                // Zero-filled K and S buffers shaped like the instrument, for Mix to fill.
                Geometries<Spectrum> K = (Geometries<Spectrum>)Instrument.CreateAlike<Spectrum>( null );
                Geometries<Spectrum> S = (Geometries<Spectrum>)Instrument.CreateAlike<Spectrum>( null );

                // K and S are GeometriesBase<SpectrumMutable>
                // coefficients is GeometriesBase<Spectrum>
                // need to mix into K and S then transfer to coefficients

                foreach( KeyValuePair<Geometry, Range> pair in Instrument )
                {
                    K[ pair.Key ] = new Spectrum( pair.Value, new double[ pair.Value.Count ] );
                    // S is cloned from K so the two hold separate arrays of the same shape.
                    S[ pair.Key ] = (Spectrum)K[ pair.Key ].Clone();
                }

                // A failed mix yields null, unlike the empty list returned for no ingredients.
                if( !Mix( ingredients, concentrations, K, S ) )
                    return null;

                // coefficients keeps the masked Saunderson derivative per geometry. _K keeps S/K,
                // or 0 where K is 0. _D keeps the divisor: K, or 1 where K is 0.
                Geometries<Spectrum> coefficients = new Geometries<Spectrum>();
                Geometries<Spectrum> _K           = new Geometries<Spectrum>();
                Geometries<Spectrum> _D           = new Geometries<Spectrum>();

                foreach( KeyValuePair<Geometry, Spectrum> pair in K )
                {
                    Geometry geometry    = pair.Key;

                    Range           range  = Range.MatchRanges( pair.Value.Range, S[ geometry ].Range );
                    double[]            k  = (double[])pair.Value.GetRanged( range );
                    double[]            s  = (double[])S[ geometry ].GetRanged( range );
                    // Background reflectance converted by Saunderson Apply; it is the fallback
                    // ratio where k and s are both zero.
                    double[]            B  = (double[])this.Saunderson[ geometry ].Apply( background[ geometry ].GetRanged( range ) );

                    double[] _S = new double[ k.Length ],
                             _k =        k.Clone() as double[],
                             _1 =        k.Clone() as double[],
                             _d =        k.Clone() as double[];

                    // Example: k=0.5, s=1 gives _S=2, _k=2, _1=1, _d=0.5. k=0 gives _k=0, _1=0 and
                    // _d=1, and _S becomes s or else B[i]; these start as clones of k, which is
                    // why the zeros hold.
                    for( int i = 0; i < _S.Length; ++i )
                    {
                        double k_value = k[ i ];
                        double s_value = s[ i ];
                        if( k_value != 0 )
                        {
                            double S_over_K;
                            _S[ i ]  = S_over_K = s_value / k_value;
                            _k[ i ]  = S_over_K;
                            _1[ i ]  = 1;
                        }
                        else
                        {
                            _S[ i ] = ( s_value != 0 ? (double)s_value : B[ i ] );
                            _d[ i ] = 1;
                        }
                    }

                    _K   .Add( geometry, new Spectrum( range, _k ) );
                    _D   .Add( geometry, new Spectrum( range, _d ) );

                    // The derivative is taken at each wavelength's ratio _S. Multiplying by the
                    // mask _1 zeroes it wherever the mix's K is 0.
                    coefficients.Add( geometry, this.Saunderson[ geometry ].Derivative( new Spectrum( range, _S ) ) );
                    coefficients[ geometry ].Multiply( new Spectrum( range, _1 ) );
                }

                // Ordinal comparison keeps the key order independent of culture. Capacity is the
                // ingredient count.
                SortedList<string, GeometriesBase<Spectrum>> result = new SortedList<string, GeometriesBase<Spectrum>>( ingredients.Count, StringComparer.Ordinal );

                foreach( string id in ingredients.GetIngredients() )
                {
                    Geometries<Spectrum> ingredientCoefficients = new Geometries<Spectrum>( K.Count );

                    // Only geometries present in both K and S get a gradient entry.
                    foreach( Geometry geometry in K.GetMatching<Spectrum>( S ) )
                    {
                        // (S_i - K_i·S/K)/K is the derivative of S/K by ingredient i when dS and
                        // dK are that ingredient's S and K. It is then multiplied by the
                        // Saunderson derivative.
                        Spectrum componentCoefficient = ( this[ id ].S[ geometry ] - this[ id ].K[ geometry ] * _K[ geometry ] ) / _D[ geometry ];
                        ingredientCoefficients.Add( geometry, componentCoefficient );
                        ingredientCoefficients[ geometry ].Multiply( coefficients[ geometry ] );
                    }

                    // SortedList.Add throws ArgumentException if the same id comes twice.
                    result.Add( id, ingredientCoefficients );
                }
                return result;
            }
            catch( Exception e )
            {
                // Only nulls that could have caused the failure are renamed; anything else is
                // rethrown as it is.
                if( ingredients == null ) throw new ArgumentNullException( "ingredients", e );
                if( background  == null ) throw new ArgumentNullException( "background",  e );
                throw e;
            }
        }

        /// <summary>
        /// Scalar gradient at one geometry and wavelength index; empty ingredients again give an
        /// empty list.
        /// </summary>
        protected override SortedList<string, double>
        PredictGradient( Ingredients        ingredients,
                         Concentrations     concentrations,
                         Geometry           geometry,
                         int                wavelength,
                         GeometriesBase<R>  background = null,
                         float?             thickness  = null
                       )
        {
            if( ingredients.Count == 0 )
                return new SortedList<string, double>();

            return predictSSMgradient( ingredients, concentrations, geometry, wavelength, background ?? Instrument.Background );
        }

        /// <returns>
        /// A
        /// <see cref="System.Collections.Generic.SortedList{System.String, System.Double}">
        /// SortedList&lt;string, Double&gt;
        /// </see>
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// Geometry is not supported by this.Instrument.
        /// <para>or</para>
        /// Wavelength is not supported by this.Instrument.
        /// </exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        SortedList<string, double>
        predictSSMgradient( Ingredients        ingredients,
                            Concentrations     concentrations,
                            Geometry           geometry,
                            int                wavelength,
                            GeometriesBase<R>  background )
        {
            try
            {
                // Same validation order as the array gradient, checked before Mix runs.
                if( ingredients.Count != concentrations.Length )
                    throw new ArgumentException( "Ingredients and concentrations must have equal length" );

                if( !ReferenceEquals( ingredients.Product, this.Product ) )
                    throw new ArgumentException( "ingredients.Product must match this.Product" );

                if( !Supports( ingredients ) )
                    throw new ArgumentException( "ingredients Must be supported by this model." );

                if( !background.Is( Instrument ) )
                    throw new ArgumentException( "background must have same structure as this.Instrument" );

                double K, S;

                // A failed Mix returns null with no exception.
                if( !Mix( ingredients,
                          concentrations,
                          geometry,
                          wavelength,
                          out K,
                          out S ) )
                    return null;

                double S_over_K, coefficientValue, _1;
                // When K is nonzero the derivative is taken at S/K with mask 1.
                if( K != 0 ){ S_over_K =  S/K;
                              coefficientValue =  S_over_K;
                              _1 =  1;
                }
                else{         S_over_K =  0;
                              coefficientValue =
                                 K != 0 ?
                                  0 :
                                  this.Saunderson[geometry].ApplyToPaint( background[ geometry ][ wavelength ], wavelength);
                              _1       =  0;
                }

                // Example: S=2, K=0.5 gives S/K=4. An ingredient with s_i=1, k_i=0.25 gets
                // (1-0.25·4)/0.5 = 0, so an ingredient whose own ratio equals the mix's ratio has
                // zero gradient.
                double coefficient = _1 * this.Saunderson[ geometry ].DerivativeToAir( coefficientValue, wavelength );

                // Default comparer here, unlike the ordinal one in the array gradient.
                SortedList<string, double> result = new SortedList<string, double>( ingredients.Count );

                foreach( string id in ingredients.GetIngredients() )
                {
                    // When K is 0 the divisor is taken as 1, so the product with a zero
                    // coefficient gives 0.
                    double componentCoefficient = ( this[ id ].S[ geometry ][ wavelength ]
                                                  - this[ id ].K[ geometry ][ wavelength ] *
                                                    S_over_K
                                                  ) / ( K != 0 ? K : 1 ) * coefficient;

                    result.Add( id, componentCoefficient );
                }
                return result;
            }
            catch( Exception e )
            {
                // The geometry and wavelength checks come before the null checks, so a bad index
                // is reported even if an argument is also null.
                if( !Instrument.ContainsKey( geometry ) )
                    throw new ArgumentException( "Geometry is not supported by this.Instrument.", "geometry" );

                if( wavelength < 0 || Instrument.GetRange().Count <= wavelength )
                    throw new ArgumentException( "Wavelength is not supported by this.Instrument.", "wavelength" );

                if( ingredients == null ) throw new ArgumentNullException( "ingredients", e );
                if( background  == null ) throw new ArgumentNullException( "background",  e );
                throw e;
            }
        }
        #endregion

        #region PredictInverse
        /// <summary>
        /// Always true for SSM.
        /// </summary>
        public override bool CanPredictInverse { get { return true; } }

        /// <exception cref="System.ArgumentNullException"></exception>
        public override GeometriesBase<Spectrum> PredictInverse( GeometriesBase<R> reflectance, GeometriesBase<R> background = null )
        {
            try
            {
                // One spectrum per reflectance geometry; the background parameter plays no part in
                // the result.
                Geometries<Spectrum> result = new Geometries<Spectrum>( reflectance.Count );

                foreach( KeyValuePair<Geometry, R> pair in reflectance )
                {
                    // The Saunderson correction is applied to the measured reflectance first; the
                    // local R hides the type name R inside this loop.
                    Spectrum R = this.Saunderson[ pair.Key ].Apply( pair.Value );
                    double[] D = new double[ R.Range.Count ];
                    for( int w = 0; w < D.Length; ++w )
                        D[ w ] = 1 / R[ w ];

                    result.Add( pair.Key, new Spectrum( R.Range, D ) );
                }
                return result;
            }
            catch( Exception e )
            {
                // A null reflectance fails at reflectance.Count and is reported by name.
                if( reflectance == null ) throw new ArgumentNullException( "reflectance", e );
                throw e;
            }
        }
        #endregion

        #region Create Pseudo Subset
        /// <summary>
        /// Always true; the work is handed to the Duncan routine.
        /// </summary>
        public override bool CanCreatePseudoSubset { get { return true; } }

        public override Model
        CreatePseudoSubset( string prefix, IEnumerable<KeyValuePair<Mixture, GeometriesBase<R>>> samples, GeometriesBase<R> background = null, float? thickness = null)
        {
            // Only prefix, samples and background are passed on.
            return this.CreateDuncanPseudoSubset(prefix, samples, background);
        }
        #endregion
        #region Serialization
        /// <summary>
        /// Deserialization constructor; the base reads the model's state from the context.
        /// </summary>
        protected SSM( DecodeContext context ) : base( context ) { }

        /// <summary>Decodes</summary>
        /// <param name="context">The context.</param>
        /// <returns>SSM</returns>
        public static new SSM Decode( DecodeContext context )
        {
            try
            {
                // A negative index means a full SSM follows in the stream. Zero or more refers to
                // an object already decoded in this context, so shared references stay shared.
                int index = context.ReadInt32();

                // The cast throws InvalidCastException if the referenced object is not an SSM.
                return ( index < 0 ? new SSM( context ) : (SSM)context[ index ] );
            }
            catch( Exception e )
            {
                // A null context fails at ReadInt32 and is reported by name; other failures are
                // rethrown.
                if( context == null )
                    throw new ArgumentNullException( "context", e );

                throw e;
            }
        }
        #endregion
    }
}
