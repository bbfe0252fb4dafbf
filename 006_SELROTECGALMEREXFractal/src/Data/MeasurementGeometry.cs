using System;
using System.Collections.Generic;
using System.Diagnostics;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Data
   {
   /// <summary>
   ///    <para>
   ///       Virtual entity containing internal measurements for a specific geometry
   ///    </para>
   /// </summary>
   public class MeasurementGeometry : IMeasurementGeometry
      {
      /// <summary>
      ///    Collection of geometries indexed by their string representation.
      /// </summary>
      public static readonly Dictionary<string, Geometry> Geometries = new Dictionary<string, Geometry>() ;

      /// <summary>
      /// Initializes a new instance of the <see cref="MeasurementGeometry" /> class.
      /// </summary>
      /// <param name="geo">The string representation of a <see cref="Geometry" />.</param>
      /// <param name="r">The measured values.</param>
      /// <exception cref="System.ArgumentNullException">
      /// Geometry
      /// </exception>
      /// <exception cref="System.ArgumentException">
      /// Geometry.Length must not exceed: {Geometry}.Length;geo
      /// </exception>        
      internal MeasurementGeometry( string geo, R r )
         {
         // The Geometry setter rejects null and strings longer than 31 characters. For example, a
         // 32-character key throws ArgumentException.
         this.Geometry = geo ;
         // The R object passed in is kept as a reference, and Values reads it on each enumeration.
         this.reflections = r ;
         }

      /// <summary>
      /// <see cref="Geometry"/> backing field.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string geometry;

      /// <summary>
      ///    Gets the geometry associated with this instance. Identical to the result of a simple or complex geometry
      ///    ToString() call.
      /// </summary>
      /// <value>
      ///    The geometry.
      /// </value>
      /// <exception cref="System.ArgumentNullException">
      ///    Geometry
      /// </exception>
      /// <exception cref="System.ArgumentException">
      ///    Geometry.Length must not exceed: {Geometry}.Length;value
      /// </exception>
      public string Geometry
         {
         get
            {
            return this.geometry ;
            }
         protected set
            {
            if ( value == null )
               {
               throw new ArgumentNullException( "Geometry" ) ;
               }
            if ( value.Length > 31 )
               {
               throw new ArgumentException( "Geometry.Length must not exceed: " + 31 ) ;
               }
            this.geometry = value ;
            }
         }

      #region Reflections

      /// <summary>
      ///    The reflections values for this instance.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private readonly R reflections ;

      /// <summary>
      ///    Gets the the values for this instance.
      /// </summary>
      /// <value>
      ///    An iterator.
      /// </value>
      public IEnumerable<KeyValuePair<int, double>> Values
         {
         get
            {
            // Each pair takes its key from Range at position i and its value from the R indexer at
            // the same position, so both must have matching order. A Range with 3 entries yields 3
            // pairs.
            for ( int i = 0 ; i < reflections.Range.Count ; i++ )
               yield return new KeyValuePair<int, double>( this.reflections.Range[ i ],
                                                           this.reflections[ i ] ) ;
            }
         }
      #endregion
      }
   }
