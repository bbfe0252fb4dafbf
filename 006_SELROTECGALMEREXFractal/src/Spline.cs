using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal
{
    #region Hermites Splines (written for repeatability)

    /// <summary>
    /// Statically hold onto the Hermite Spline functions.
    /// </summary>
    public static class Spline
    {
        #region Hermite Spline
        /// <summary>
        /// Cubic Hermite spline interpolator (uses the next and previous interval for calculating tangents at each data point)
        /// </summary>
        /// <param name="x">x</param><param name="f">f</param><param name="m0">m0</param><param name="m1">m1</param>
        /// <returns>A function of a type(double, double) that evaluates a Cubic Hermite spline.</returns>
        static Func<double, double> PCHIP( double[] x, double[] f, double[] m0, double[] m1 )
        {
            // The returned closure holds the arrays themselves, so x must stay sorted ascending
            // and none of the four arrays may change after the closure is built.
            return ( double p ) =>
            {
                // BinarySearch returns the index of an exact match or the complement of the
                // insertion point, so after this first complement an exact hit becomes negative
                // and a miss becomes the insertion index. Both branches then give the left end of
                // the bracketing interval.
                int i = ~Array.BinarySearch( x, p );
                if( i < 0 )  i = ~i - 1;
                else         i =  i - 1;

                // Values below x[0] are clamped to f[0], so there is no extrapolation on the left.
                if( i < 0             ) return f[ 0 ];
                // Values at or beyond the last x are clamped to the last f. An exact hit on the
                // last knot also lands here.
                if( i == f.Length - 1 ) return f[ i ];

                double h  = x[ i + 1 ] - x[ i ];
                // t is the position within the interval, normalised to [0, 1]. With x[i]=2,
                // x[i+1]=4 and p=3, t is 0.5. Duplicate x values give h = 0 and a division by
                // zero.
                double t  = ( p - x[ i ] ) / h;

                double t2 = t * t;
                double t3 = t * t * t;

                // These are the four cubic Hermite basis functions. At t=0 only h00 is 1, and at
                // t=1 only h01 is 1, so the curve passes through f[i] and f[i+1].
                double h00 =  2*t3 - 3*t2 + 1;
                double h10 =    t3 - 2*t2 + t;
                double h01 = -2*t3 + 3*t2;
                double h11 =    t3 -   t2;

                // Calculate the Hermite polynomial
                return h00*f[i] + h10*h*m0[i] + h11*h*m1[i] + h01*f[i+1];
            };
        }

        #endregion
        #region Linear Spline
        /// <summary>
        /// Technically the tangents should be infinite
        /// but we use the cord slope and it's still usefull for many things.
        /// </summary>
        /// <param name="x">x.</param><param name="f">f.</param><param name="m0">m0.</param><param name="m1">m1.</param>
        private static void guessSlopesLinear( double[] x, double[] f, out double[] m0, out double[] m1 )
        {
            // f needs at least two points, because the end slopes read f[1] and f[i-1].
            m0 = new double[ f.Length ];
            m1 = new double[ f.Length ];

            int i = 0;

            m0[ i ] = (double)( f[ i + 1 ] - f[ i ] ) / (double)( x[ i + 1 ] - x[ i ] );
            ++i;

            // Each interior slope is the mean of the two neighbouring chord slopes. With chords 1
            // and 3 the slope is 2.
            for( ; i < (f.Length-1); ++i )
                m0[ i ] = 0.5 * (double)( f[ i ] - f[ i - 1 ] ) / (double)( x[ i ] - x[ i - 1 ] )
                        + 0.5 * (double)( f[ i + 1 ] - f[ i ] ) / (double)( x[ i + 1 ] - x[ i ] );

            // After the loop, i is the last index, and the end slope is the single chord slope to
            // its left.
            m0[ i ] = (double)( f[i] - f[i-1] ) / (double)( x[i] - x[i-1] );

            // m1[i] is the slope at the right end of interval i, which is m0[i+1]. The last m1
            // stays 0, but PCHIP never reads it.
            Array.Copy( m0, 1, m1, 0, m0.Length-1 );
        }

        /// <summary>
        /// An interpreted Linear spline.
        /// </summary>
        /// <param name="x">The x values.</param>
        /// <param name="f">The f values.</param>
        /// <returns>A function that returns an interpolated value.</returns>
        public static Func<double, double> Linear( double[] x, double[] f )
        {
            double[] m0, m1;
            guessSlopesLinear( x, f, out m0, out m1 );

            return PCHIP( x, f, m0, m1 );
        }
        #endregion
        #region Kochanek-Bartels Spline
        /// <summary>
        /// Calulates the slope of an uneven point-wise planar Curve.
        /// </summary>
        /// <param name="x">Planar curve points.</param>
        /// <param name="f">Planar curve points.</param>
        /// <param name="tension">Corner parameter.</param>
        /// <param name="bias">Bias parameter.</param>
        /// <param name="continuity">Turning parameter.</param>
        /// <param name="m0">Slope previous.</param>
        /// <param name="m1">Slope next.</param>
        private static void guessSlopesKochanekBartels(
            double[] x, double[] f,
            double tension, double bias, double continuity,
            out double[] m0, out double[] m1
        )
        {
			// f needs at least three points, because m1[0] already reads f[2].
			m0 = new double[ f.Length ];
			m1 = new double[ f.Length ];

			int i=0;

            /* Estimates for Pk-1 && Pk+1 assume cord slope near end-points. */
			m0[i] = 0d;
			// In this weighting, tension 0 with zero bias and continuity gives the mean of the two
			// chord slopes, as in Catmull-Rom. Tension 1 flattens the slope to 0.
			m1[i] = 0.5 * (1-tension) * (1+bias) * (1+continuity) * (f[i+1] - f[i]  ) / (x[i+1] - x[i]  )
				  + 0.5 * (1-tension) * (1-bias) * (1-continuity) * (f[i+2] - f[i+1]) / (x[i+2] - x[i+1]);
			++i;
			// The loop stops at f.Length-2, so interior indices read up to i+2 and stay in range.
			for ( ; i<(f.Length-2); ++i )
			{
				m0[i] = 0.5 * (1-tension) * (1-bias) * (1+continuity) * (f[i  ] - f[i-1]) / (x[i  ] - x[i-1])
					  + 0.5 * (1-tension) * (1+bias) * (1-continuity) * (f[i+1] - f[i  ]) / (x[i+1] - x[i]  );
				m1[i] = 0.5 * (1-tension) * (1+bias) * (1+continuity) * (f[i+1] - f[i  ]) / (x[i+1] - x[i]  )
					  + 0.5 * (1-tension) * (1-bias) * (1-continuity) * (f[i+2] - f[i+1]) / (x[i+2] - x[i+1]);
			}
			// Here i is f.Length-2. Only m0 is set, and m1 at this index is forced to zero.
			m0[i] = 0.5 * (1-tension) * (1-bias) * (1+continuity) * (f[i  ] - f[i-1]) / (x[i  ] - x[i-1])
				  + 0.5 * (1-tension) * (1+bias) * (1-continuity) * (f[i+1] - f[i  ]) / (x[i+1] - x[i]  );
			m1[i] = 0d;
			// The pre-increment moves to the last index before the assignment. Both slopes there
			// are zeroed, although PCHIP never evaluates past the last interval.
			m1[++i] = m0[i] = 0d;
		}

		/// <summary>
		/// Hermite type interpolator.
		/// </summary>
		/// <param name="x">Planar curve points.</param>
		/// <param name="f">Planar curve points.</param>
        /// <param name="tension">Corner parameter.</param>
        /// <param name="bias">Bias parameter.</param>
        /// <param name="continuity">Turning parameter.</param>
		/// <returns>A Func of a type(double, double)' used to evaluate a datum within the defined domain.</returns>
		public static Func<double, double> KochanekBartels( double[] x, double[] f, double tension, double bias, double continuity )
        {
            double[] m0, m1;
            guessSlopesKochanekBartels( x, f, tension, bias, continuity, out m0, out m1 );

            return PCHIP( x, f, m0, m1 );
        }

        /// <summary>
        /// Cardinal spline
        /// </summary>
        /// <remarks>
        /// Special case of the Kochanek-Bartels type which has 0 bias and 0 continuity.
        /// </remarks>
        /// <param name="x">Planar curve points.</param>
        /// <param name="f">Planar curve points.</param>
        /// <param name="tension">Corner parameter.</param>
		/// <returns>A Func of a type(double, double).</returns>
		public static Func<double, double> Cardinal( double[] x, double[] f, double tension )
        {
            // With bias and continuity at 0, each slope is the chord average scaled by (1 -
            // tension).
            return KochanekBartels( x, f, tension, 0, 0 );
        }

        /// <summary>
        /// Catmull-Rom spline
        /// </summary>
        /// <remarks>
        /// Special case of the Kochanek-Bartels type with tension/continuity/bias = 0
        /// (a Cardinal spline with tension 0).
        /// </remarks>
        /// <param name="x">Planar curve points.</param>
		/// <param name="f">Planar curve points.</param>
        /// <returns>A Func of a type(double, double).</returns>
        public static Func<double, double> CatmullRom( double[] x, double[] f )
        {
            return KochanekBartels( x, f, 0, 0, 0 );
        }
        #endregion
        #region Natural Spline

        /// <summary>
        /// Creates a natural interpolator based on given points
        /// </summary>
        /// <remarks>
        /// The function is guaranteed to intersect all given points.
        /// </remarks>
        /// <param name="x">The x.</param><param name="f">The f.</param>
        /// <returns>A function of a type(double, double) that evaluates a natural spline.</returns>
        public static Func<double, double> Natural( double[] x, double[] f )
        {
            // The second-derivative array is computed once here, not on each evaluation.
            return naturalInterpolator( x, f, createSpline( x, f ) );
        }

        /// <summary>
        /// Creation of a Natural Interpolator
        /// </summary>
        /// <param name="x">The x.</param><param name="f">The f.</param><param name="f2">The f2.</param>
        /// <returns>A function of a type(double, double).</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        static Func<double, double> naturalInterpolator( double[] x, double[] f, double[] f2 )
        {
            if( x  == null ) throw new ArgumentNullException( "x"  );
            if( f  == null ) throw new ArgumentNullException( "f"  );
            if( f2 == null ) throw new ArgumentNullException( "f2" );

            return ( double p ) =>
            {
                int i = ~Array.BinarySearch( x, p );
                if( i < 0 )  i = ~i - 1;
                else         i =  i - 1;

                if( i < 0             ) return f[ 0 ];
                if( i == f.Length - 1 ) return f[ i ];

                // k starts as the interval width h, and C and D are the linear weights of the left
                // and right points. With h=2 and p at the midpoint, C = D = 0.5.
                double k = x[ i + 1 ] - x[ i ];
                double C = ( x[ i + 1 ] - p ) / k;
                double D =  1 - C;

                // k becomes h²/6, the factor in the cubic correction terms on the second
                // derivatives.
                k *= k / 6.0d;

                double A = C * ( C * C -1 ) * k;
                double B = D * ( D * D -1 ) * k;

                // evaluate function
                return C * f[i] + D * f[ i + 1 ] + A * f2[i] + B * f2[ i + 1 ];
            };
        }

        /// <summary>
        /// Cubic Natural Spline
        /// <para>Creates the natural cubic spline fx(x) for given function defined as the string
        /// value[i]=F[i], where F[i] defines function values at x[i] in an array of n
        /// points when i=0,...,n-1</para>
        /// </summary>
        /// <param name="x">The x.</param><param name="f">The f.</param>
        /// <returns>
        /// The natural cubic fx(x) for given function defined by x and f.
        /// </returns>
        static double[] createSpline( double[] x, double[] f )
        {
            // A null x or f first fails on .Length inside the try. The catch then rethrows it as
            // ArgumentNullException.
            try //To provide a friendlier exception message check null here.
            {
                if( x.Length != f.Length )
                    throw new ArgumentException( "x And f must have equal length." );

                double[] k      = new double[ x.Length ];
                // This needs at least two points, because the end step reads u[x.Length-2].
                double[] u      = new double[ x.Length - 1 ];
            
                // The first second derivative is fixed at zero, which is the natural boundary at
                // the left end.
                k[0] = u[0] = 0;
            
                // This is the forward sweep of the tridiagonal solve. k holds the elimination
                // factors and u the modified right-hand sides.
                for( int i = 1, l = x.Length - 1; i < l; ++i )
                {
                    // rho is the fraction of the combined span that lies to the left of x[i]. With
                    // even spacing it is 0.5.
                    double rho = ( x[i] - x[i-1] ) / ( x[i+1] - x[i-1] );
                    double V   = rho * k[i-1] + 2;

                    k[i] = ( rho - 1 ) / V;

                    u[i] = ( f[i+1] - f[i]  ) / ( x[i+1] - x[i]   ) -
                           ( f[i] - f[i-1]) / ( x[i]   - x[i-1] );
                    u[i] = ( 6.0d*u[i] / ( x[i+1] - x[i-1] ) - rho*u[i-1] ) / V;
                }

                double fp1, fpn;
                fp1 = fpn = 0;

                // With both terms zero this gives k[last] = 0, which is the natural boundary at
                // the right end.
                k[ x.Length-1 ] = ( fpn - fp1 * u[ x.Length-2 ] ) / ( fp1*k[ x.Length-2 ] + 1.0 );

                // Back substitution turns k into the second derivatives in place.
                for( int i = x.Length-2; i >= 0; --i )
                    k[i] = k[i] * k[ i + 1 ] + u[i];

                return k;
            }
            catch( Exception e )
            {
                if( x == null ) throw new ArgumentNullException( "x", e );
                if( f == null ) throw new ArgumentNullException( "f", e );
                // throw e resets the stack trace of the original exception.
                throw e;
            }
        }

        /// <summary>
        /// Creates a natural interpolator based on given points with given end slopes.
        /// </summary>
        /// <remarks>
        /// This should never be called on unsorted data as it relies on a sorted data set.
        /// <para>The function is guaranteed to intersect all given points.</para>
        /// </remarks>
        /// <param name="x">The x.</param>
        /// <param name="f">The f.</param>
        /// <param name="fp1">The slope at the first point; positive infinity for a natural end.</param>
        /// <param name="fpn">The slope at the last point; positive infinity for a natural end.</param>
        /// <returns>A function of a type(double, double).</returns>
        public static Func<double, double> Natural( double[] x, double[] f, double fp1, double fpn )
        {
            return naturalInterpolator( x, f, createSpline( x, f, fp1, fpn ) );
        }


        static double[] createSpline( double[] x, double[] f, double fp1, double fpn )
        {
            try //To provide a friendlier exception message check null here.
            {
                if( x.Length != f.Length )
                    throw new ArgumentException( "x And f must have equal length." );

                double[] k = new double[ x.Length ];
                double[] u = new double[ x.Length - 1 ];

                // Positive infinity selects a natural left end. Any other value fixes the first
                // derivative at x[0] to fp1.
                if( double.IsPositiveInfinity( fp1 ) ) k[0] = u[0] = 0;
                else
                {
                    k[0] = -0.5;
                    u[0] = 3 / ( x[1] - x[0] ) * ( ( f[1] - f[0] ) / ( x[1] - x[0] ) - fp1 );
                }

                for( int i = 1, l = x.Length - 1; i < l; ++i )
                {
                    double rho = ( x[i] - x[i-1] ) / ( x[i+1] - x[i-1] );
                    double V   = rho * k[i-1] + 2;

                    k[i] = ( rho - 1 ) / V;

                    u[i] = ( f[i+1] - f[i]  ) / ( x[i+1] - x[i]   ) -
                           ( f[i] - f[i-1]) / ( x[i]   - x[i-1] );
                    u[i] = ( 6.0d*u[i] / ( x[i+1] - x[i-1] ) - rho*u[i-1] ) / V;
                }

                double fp1n, fpnn;

                // Positive infinity selects a natural right end. Any other value fixes the first
                // derivative at the last x to fpn.
                if( double.IsPositiveInfinity( fpn ) ) fp1n = fpnn = 0;
                else
                {
                    fp1n = 0.5;
                    fpnn = ( 3 / ( x[ x.Length-1 ] - x[ x.Length-2 ] ) ) *
                           ( fpn - ( f[ x.Length-1 ] - f[ x.Length-2 ] ) / ( x[ x.Length-1 ] - x[ x.Length-2 ] ) );
                }

                k[ x.Length-1 ] = ( fpnn - fp1n * u[ x.Length-2 ] ) / ( fp1n*k[ x.Length-2 ] + 1.0 );

                for( int i = x.Length-2; i >= 0; --i )
                    k[i] = k[i] * k[ i + 1 ] + u[i];

                return k;
            }
            catch( Exception e )
            {
                if( x == null ) throw new ArgumentNullException( "x", e );
                if( f == null ) throw new ArgumentNullException( "f", e );
                throw e;
            }
        }
        #endregion
        #region Color Spline
        /// <summary>
        /// Splines the specified keys and returns a Lxy color.
        /// </summary>
        /// <typeparam name="T">.</typeparam>
        /// <param name="keys">The keys.</param>
        /// <returns>
        /// A <see cref="Func"/>(double, Lxy)
        /// </returns>
        public static Func<double, Lxy> Splines<T>( SortedList<double, T> keys ) where T : Coordinate
        {
            // SortedList keys are already ascending, which is what the binary search in the
            // closure needs.
            double[] k  = keys.Keys.ToArray<double>();
            double[] _L = new double[ k.Length ];
            double[] _x = new double[ k.Length ];
            double[] _y = new double[ k.Length ];

            CMF cmf = null;

            for( int i = 0; i < keys.Values.Count; i++ )
            {
                Lxy xyL = keys.Values[i].Lxy;

                _L[i] = xyL.L;
                _x[i] = xyL.x;
                _y[i] = xyL.y;
                // Only the CMF of the last key is kept, and all results use it. If keys is empty
                // it stays null.
                cmf   = xyL.CMF;
            }

            double[] Lm0, Lm1, xm0, xm1, ym0, ym1;
            // Each channel uses a Kochanek-Bartels spline with tension 0.2, so it needs at least
            // three keys.
            guessSlopesKochanekBartels( k, _L, 0.2d, 0.0d, 0.0d, out Lm0, out Lm1 );
            guessSlopesKochanekBartels( k, _x, 0.2d, 0.0d, 0.0d, out xm0, out xm1 );
            guessSlopesKochanekBartels( k, _y, 0.2d, 0.0d, 0.0d, out ym0, out ym1 );

            Lxy First = new Lxy( _L[ 0 ], _x[ 0 ], _y[ 0 ], cmf );

            Lxy Last  = new Lxy( _L[ _L.Length-1 ], _x[ _x.Length-1 ], _y[ _y.Length-1 ], cmf );

            Func<double, Lxy> fxy = ( double p ) =>
            {
                int i = ~Array.BinarySearch( k, p );
                if( i < 0 ) i = ~i - 1;
                else        i =  i - 1;

                // Positions outside the key range return the stored end colours.
                if( i < 0              ) return First;
                if( i == k.Length - 1  ) return  Last;

                double h  = k[ i + 1 ] - k[ i ];
                double t  = ( p - k[ i ] ) / h;

                double t2 = t * t;
                double t3 = t * t * t;

                double h00 =  2*t3 - 3*t2 + 1;
                double h10 =    t3 - 2*t2 + t;
                double h01 = -2*t3 + 3*t2;
                double h11 =    t3 -   t2;

                return ( new Lxy(h00*_L[i] + h10*h*Lm0[i] + h11*h*Lm1[i] + h01*_L[i+1],
                                 h00*_x[i] + h10*h*xm0[i] + h11*h*xm1[i] + h01*_x[i+1],
                                 h00*_y[i] + h10*h*ym0[i] + h11*h*ym1[i] + h01*_y[i+1] ,
                                 cmf)
                       );
            };


            return fxy;
        }
        #endregion
        #region Bicubic Interpolation

        #region Cubic Spline
        /// <summary>
        /// Creates a new Cubic spline
        /// </summary>
        /// <param name="f0">F0</param>
        /// <param name="f1">F1</param>
        /// <param name="f2">F2</param>
        /// <param name="f3">F3</param>
        /// <returns>An intermediate between the points.</returns>
        public static Func<double, double> CubicSpline( double f0, double f1, double f2, double f3 )
        {
            // These are Catmull-Rom style cubic coefficients for p in [0, 1] between f1 and f2. At
            // p=0 the result is f1, and at p=1 it is f2.
            double a0 = f3 - f2 - f0 + f1;
            double a1 = f0 - f1 - a0;
            double a2 = f2 - f0;
            double a3 = f1;

            Func<double, double> cubicSpline = ( double p ) =>
            {
                return a3 + p*( a2 + p*( a1 + p*a0 ) );
            };

            return cubicSpline;
        }
        #endregion
        #region Bicubic Spline

        /// <summary>
        /// Creates a new Bicubic spline
        /// </summary>
        /// <param name="f">The 4x4 grid of points.</param>
        /// <returns>An intermediate between the points.</returns>
        public static Func<double, double, double> BicubicSpline( double[,] f )
        {
            // These are the sixteen coefficients of the cubic surface for x, y in [0, 1] over the
            // centre cell from f[1,1] to f[2,2]. a00 = f[1,1] is the value at (0, 0).
            double a00 = f[1, 1];
            double a01 = -.5*f[1,0] + .5*f[1,2];
            double a02 = f[1,0] - 2.5*f[1,1] + 2*f[1,2] - .5*f[1,3];
            double a03 = -.5*f[1,0] + 1.5*f[1,1] - 1.5*f[1,2] + .5*f[1,3];

            double a10 = -.5*f[0,1] + .5*f[2,1];
            double a11 = .25*f[0,0] - .25*f[0,2] - .25*f[2,0] + .25*f[2,2];
            double a12 = -.5*f[0,0] + 1.25*f[0,1] - f[0,2] + .25*f[0,3] + .5*f[2,0] - 1.25*f[2,1] + f[2,2] - .25*f[2,3];
            double a13 = .25*f[0,0] - .75*f[0,1] + .75*f[0,2] - .25*f[0,3] - .25*f[2,0] + .75*f[2,1] - .75*f[2,2] + .25*f[2,3];

            double a20 = f[0,1] - 2.5*f[1,1] + 2*f[2,1] - .5*f[3,1];
            double a21 = -.5*f[0,0] + .5*f[0,2] + 1.25*f[1,0] - 1.25*f[1,2] - f[2,0] + f[2,2] + .25*f[3,0] - .25*f[3,2];
            double a22 = f[0,0] - 2.5*f[0,1] + 2*f[0,2] - .5*f[0,3] - 2.5*f[1,0] + 6.25*f[1,1] - 5*f[1,2] + 1.25*f[1,3] + 2*f[2,0] - 5*f[2,1] + 4*f[2,2] - f[2,3] - .5*f[3,0] + 1.25*f[3,1] - f[3,2] + .25*f[3,3];
            double a23 = -.5*f[0,0] + 1.5*f[0,1] - 1.5*f[0,2] + .5*f[0,3] + 1.25*f[1,0] - 3.75*f[1,1] + 3.75*f[1,2] - 1.25*f[1,3] - f[2,0] + 3*f[2,1] - 3*f[2,2] + f[2,3] + .25*f[3,0] - .75*f[3,1] + .75*f[3,2] - .25*f[3,3];

            double a30 = -.5*f[0,1] + 1.5*f[1,1] - 1.5*f[2,1] + .5*f[3,1];
            double a31 = .25*f[0,0] - .25*f[0,2] - .75*f[1,0] + .75*f[1,2] + .75*f[2,0] - .75*f[2,2] - .25*f[3,0] + .25*f[3,2];
            double a32 = -.5*f[0,0] + 1.25*f[0,1] - f[0,2] + .25*f[0,3] + 1.5*f[1,0] - 3.75*f[1,1] + 3*f[1,2] - .75*f[1,3] - 1.5*f[2,0] + 3.75*f[2,1] - 3*f[2,2] + .75*f[2,3] + .5*f[3,0] - 1.25*f[3,1] + f[3,2] - .25*f[3,3];
            double a33 = .25*f[0,0] - .75*f[0,1] + .75*f[0,2] - .25*f[0,3] - .75*f[1,0] + 2.25*f[1,1] - 2.25*f[1,2] + .75*f[1,3] + .75*f[2,0] - 2.25*f[2,1] + 2.25*f[2,2] - .75*f[2,3] - .25*f[3,0] + .75*f[3,1] - .75*f[3,2] + .25*f[3,3];

            return ( x, y ) =>
            {
                // This is a Horner-form evaluation of the sum of aij·x^i·y^j.
                return a00 + 
                    y*(a01 + 
                    y*(a02 + 
                    y*a03)) +
                    x*(a10 +
                    y*(a11 +
                    y*(a12 +
                    y*a13)) +
                    x*(a20 +
                    y*(a21 +
                    y*(a22 +
                    y*a23)) +
                    x*(a30 +
                    y*(a31 +
                    y*(a32 +
                    y*a33)))));
            };
        }

        /// <summary>
        /// Cubic interpolation between f[1] and f[2] through the four given points.
        /// </summary>
        /// <param name="f">The four points.</param>
        /// <param name="x">The position between f[1] and f[2].</param>
        /// <returns>An intermediate between the points.</returns>
        public static double CubicInterpolate( double[] f, double x)
        {
            // This is the Catmull-Rom form. x=0 gives f[1] and x=1 gives f[2], and f must have at
            // least four elements.
            return  f[1] + 0.5 * x*(  f[2] - f[0] + x*( 2.0 *f[0] - 5.0 *f[1] + 4.0*f[2] - f[3] + x*( 3.0*( f[1] - f[2])  + f[3] - f[0]) ) );
        }
        
        /// <summary>
        /// Cubic interpolation between f[1] and f[2] through the four given points.
        /// </summary>
        /// <param name="f">The four points.</param>
        /// <param name="x">The position between f[1] and f[2].</param>
        /// <returns>An intermediate between the points.</returns>
        static unsafe double CubicInterpolate( double* f, double x )
        {
            // This is the same formula through a pointer, with *f meaning f[0]. The caller must
            // provide four readable doubles.
            return  f[1] + 0.5 * x*(  f[2] - *f + x*( 2.0 **f - 5.0 *f[1] + 4.0*f[2] - f[3] + x*( 3.0*( f[1] - f[2])  + f[3] - *f) ) );
        }

        #endregion
        #endregion
    }
    #endregion
}
