using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
#region NA
using System.IO;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Extensions;
#endregion

namespace SELROTEC.GALMEREX.Fractal.Data
   {
   /// <summary>
   ///    Measurement entity with condensed geometry measurements.
   /// </summary>
   public class Measurement : IMeasurement, ICreated, INamed, ITaggedData
      {
      #region Protected static variables

      /// <summary>
      ///    Empty dictionary intended to be returned for non-supporting instruments.
      /// </summary>
      protected static IReadOnlyDictionary<string, string> NoPictures = new ReadOnlyDictionary<string, string>( 0 ) ;

      /// <summary>
      ///    Empty dictionary intended for returning texture settings.
      /// </summary>
      protected static IReadOnlyDictionary<string, object> NoTexture = new ReadOnlyDictionary<string, object>( 0 ) ;

      #endregion

      #region Backing fields

      /// <summary>
      ///    <see cref="Name" /> backing field.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string name ;

      /// <summary>
      ///    <see cref="Creator" /> backing field.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string creator ;

      /// <summary>
      ///    <see cref="InstrumentType" /> backing field.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string instrumentType ;

      /// <summary>
      ///    <see cref="InstrumentId" /> backing field.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      private string instrumentId ;

      /// <summary>
      ///    <see cref="Tags" /> backing field.
      /// </summary>
      private List<Tag> tags = new List<Tag>() ;

      #endregion

      #region Constructors

      /// <summary>
      ///    Initializes a new instance of the <see cref="Measurement" /> class.
      /// </summary>
      public Measurement()
         {
         Creator = Environment.UserDomainName + "\\" + Environment.UserName ;
         // This is local time, not UTC.
         Created = DateTime.Now ;
         }

      /// <summary>
      ///    Initializes a new instance of the <see cref="Measurement" /> class.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="instrumentType">The type of the instrument.</param>
      /// <param name="instrumentId">The id of the instrument.</param>
      /// <param name="calibrated">Whether the instrument was calibrated.</param>
      /// <param name="geometries">The measured geometries.</param>
      /// <param name="gloss">The optional gloss geometries.</param>
      /// <param name="info">The optional instrument information.</param>
      /// <exception cref="System.ArgumentNullException">name;geometries;instrumentType;instrumentId</exception>
      public Measurement( string name, string instrumentType, string instrumentId, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null ) : this()
         {
         // An empty name passes this check. Only null is rejected, and the Name setter also limits
         // it to 31 characters.
         if ( name == null ) { throw new ArgumentNullException( "name" ) ; }
         if ( geometries == null ) { throw new ArgumentNullException( "geometries" ) ; }
         // Empty or whitespace-only values are also reported as ArgumentNullException here.
         if ( string.IsNullOrWhiteSpace( instrumentType ) ) { throw new ArgumentNullException( "instrumentType" ) ; }
         if ( string.IsNullOrWhiteSpace( instrumentId ) ) { throw new ArgumentNullException( "instrumentId" ) ; }

         this.Name           = name ;
         this.InstrumentType = instrumentType ;
         this.InstrumentId   = instrumentId ;
         this.Calibrated     = calibrated ;
         this.InstrumentInfo = info ;
         // Assigning through the properties clears any byte buffers, so the encoded form is built
         // later from these objects.
         this.Geometries     = geometries ;
         this.Gloss          = gloss ;
         }

      /// <summary>
      ///    Initializes a new instance of the <see cref="Measurement" /> class from any <see cref="IMeasurement" />.
      /// </summary>
      /// <param name="source">The source.</param>
      /// <exception cref="System.ArgumentNullException">source;Name;Geometries</exception>
      /// <exception cref="System.ArgumentException">source</exception>
      public Measurement( IMeasurement source )
         {
         // This constructor does not chain to this(), so Creator and Created come from the source
         // rather than the current user and time.
         if ( source == null ) { throw new ArgumentNullException( "source" ) ; }

         this.Name           = source.Name ;
         this.Creator        = source.Creator ;
         this.Created        = source.Created ;
         // The InstrumentId and InstrumentType setters already throw ArgumentNullException on
         // null, so the checks below only ever see empty or whitespace values.
         this.InstrumentId   = source.InstrumentId ;
         this.InstrumentType = source.InstrumentType ;
         this.Calibrated     = source.Calibrated ;

         var sourceMeasurement = source as Measurement ;
         // A Measurement source shares its InstrumentInfo object. Any other source gets a newly
         // constructed InstrumentInfo built from its info.
         this.InstrumentInfo = sourceMeasurement != null ? sourceMeasurement.InstrumentInfo : new InstrumentInfo( source.InstrumentInfo ) ;
         // The conversion results are assigned through the setters, which clear both byte buffers.
         this.Geometries     = source.ToFractal() ;
         this.Gloss          = source.ToFractalGloss() ;

         if ( this.Name == null ) { throw new ArgumentNullException( "Name" ) ; }
         // A null result from ToFractal is rejected only after all other fields were assigned.
         if ( this.Geometries == null ) { throw new ArgumentNullException( "Geometries" ) ; }
         if ( string.IsNullOrWhiteSpace( this.InstrumentType ) ) { throw new ArgumentException( "source.InstrumentType should not be empty.", "source" ) ; }
         if ( string.IsNullOrWhiteSpace( this.InstrumentId ) ) { throw new ArgumentException( "source.InstrumentId should not be empty.", "source" ) ; }
         }

      #endregion

      #region Frequently used geometries/gloss arrays

      /// <summary>
      ///    A cached <see cref="GeometriesBase{TYPE}" /> instance assuming the backing byte array in <see cref="bufferColorData" />.
      ///    <para>
      ///       This variable is possibly <see langword="null" /> even if <see cref="bufferColorData" /> is set.
      ///       <br />
      ///       When set, inert or stores <c>value</c> for future references.
      ///    </para>
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private GeometriesBase<R> cachedGeometries ;

      /// <summary>
      ///    Data able initialize an instance of <see cref="GeometriesBase{TYPE}" />.
      ///    <para>
      ///       This variable is possibly <see langword="null" /> even if <see cref="cachedGeometries" /> is set.
      ///       <br />
      ///       When set, discards any previously stored cached items.
      ///    </para>
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private byte[] bufferColorData ;

      /// <summary>
      ///    A cached <see cref="GeometriesBase{TYPE}" /> instance assuming the backing byte array in <see cref="bufferGlossData" />.
      ///    <para>
      ///       This variable is possibly <see langword="null" /> even if <see cref="bufferGlossData" /> is set.
      ///       <br />
      ///       When set, inert or stores <c>value</c> for future references.
      ///    </para>
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private GeometriesBase<float> cachedGloss ;

      /// <summary>
      ///    Data able initialize an instance of <see cref="GeometriesBase{TYPE}" />.
      ///    <para>
      ///       This variable is possibly <see langword="null" /> even if <see cref="cachedGloss" /> is set.
      ///       <br />
      ///       When set, discards any previously stored cached items.
      ///    </para>
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private byte[] bufferGlossData ;

      /// <summary>
      ///    Gets or sets the <see cref="GeometriesBase{TYPE}" /> properties of this instance.
      /// </summary>
      [DebuggerHidden]
      public GeometriesBase<R> Geometries
         {
         get {
            // Decoding is deferred until the first read after CoreColorData was assigned from
            // storage. Locking on the buffer lets concurrent readers decode only once, and the
            // inner null check makes a later thread reuse the first thread's result.
            if ( bufferColorData != null )
               {
               lock ( bufferColorData )
                  {
                  if ( cachedGeometries == null )
                     {
                     using ( var mem = new MemoryStream( bufferColorData ) )
                        {
                        var decoder = new DecodeContext( mem ) ;
                        // The buffer is kept after decoding, so CoreColorData returns the stored
                        // bytes unchanged instead of re-encoding them.
                        decoder.Decode( out cachedGeometries ) ;
                        }
                     }
                  }
               }
            // This is null when neither bytes nor geometries were ever assigned, as after the
            // parameterless constructor.
            return cachedGeometries ;
            }
         protected set {
            // The buffer is cleared together with the new value, so the next CoreColorData read
            // encodes this value and stale bytes are never handed to storage.
            bufferColorData = null ;
            cachedGeometries = value ;
            }
         }



      /// <summary>
      /// Gets or sets the <see cref="CoreColorData"/> backing byte array as retrieved from the database or storage context.
      /// <para>
      /// Set resets any previously assigned (expanded) <see cref="Geometries"/>.
      /// </para>
      /// </summary>
      /// <value>
      /// The core color data.
      /// </value>
      [DebuggerHidden]
      [Browsable( false )]
      [EditorBrowsable( EditorBrowsableState.Never )]
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      public byte[] CoreColorData
         {
         get {
            // Ensure buffer has the chance to update for storage contexts.
            if ( cachedGeometries != null )
               {
               lock ( cachedGeometries )
                  {
                  if ( bufferColorData == null )
                     {
                     using ( var mem = new MemoryStream() )
                        {
                        using ( var encoder = new EncodeContext( mem ) )
                           encoder.Encode( cachedGeometries ) ;

                        // Encoded data may hold at most 8000 bytes. For example, 8000 bytes passes
                        // and 8001 throws. The throw happens before the buffer is assigned, so the
                        // buffer stays null and the next read encodes and checks again.
                        if ( mem.Length > 8000L )
                           {
                           throw new StreamableException( string.Format( "You're about to store a {3}.  It contains a {0}<{1}> having {2} geometries which would exceed storage limits for some database providers. Track which {3} named '{4}', measured using instrument '{5}' of type '{6}' by {7} at {8} and tagged with ({9}) is rather large (many geometries/wavelengths). A possible work-around involves storing multiple measurements, each holding a selection of geometries.",
                                                                          this.cachedGeometries.GetType().Name,
                                                                          this.cachedGeometries.GetType().GetGenericArguments()[0].Name,
                                                                          this.cachedGeometries.Count,
                                                                          this.GetType().Name,
                                                                          this.name ?? "<unknown>",
                                                                          this.instrumentId ?? "<unknown>",
                                                                          this.instrumentType ?? "<unknown>",
                                                                          this.creator ?? "<unknown>",
                                                                          this.Created,
                                                                          this.Tags != null ? this.Tags.Join( ", ", tag => tag.Name ) : string.Empty ) ) ;
                           }

                        // Get the green serialization bytes
                        this.bufferColorData = mem.ToArray() ;
                        }
                     }
                  }
               }
            // This is null when no geometries and no bytes are set.
            return bufferColorData ;
            }
         protected set {
            // Dropping the cached geometries forces the Geometries getter to decode these new
            // bytes.
            bufferColorData = value ;
            cachedGeometries = null ;
            }
         }



      /// <summary>
      /// Gets or sets the <see cref="CoreGlossData"/> backing byte array as retrieved from the database or storage context.
      /// <para>
      /// Set resets any previously assigned (expanded) <see cref="Gloss"/>.
      /// </para>
      /// </summary>
      /// <value>
      /// The core gloss data.
      /// </value>
      [DebuggerHidden]
      [Browsable( false )]
      [EditorBrowsable( EditorBrowsableState.Never )]
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      public byte[] CoreGlossData
         {
         get {
            // Ensure buffer has the chance to update for storage contexts.
            if ( bufferGlossData == null && cachedGloss != null )
               {
               lock ( cachedGloss )
                  {
                  using ( var mem = new MemoryStream() )
                     {
                     using ( var encoder = new EncodeContext( mem ) )
                        encoder.Encode( cachedGloss ) ;

                     // This is the same 8000-byte limit as for colour data. A throw leaves
                     // bufferGlossData null, so a later read retries.
                     if ( mem.Length > 8000L )
                        {
                        throw new StreamableException( string.Format( "You're about to store a {3}.  It contains a {0}<{1}> having {2} geometries which would exceed storage limits for some database providers. Track which {3} named '{4}', measured using instrument '{5}' of type '{6}' by {7} at {8} and tagged with ({9}) is rather large (many gloss geometries). A possible work-around involves storing multiple measurements, each holding a selection of geometries.",
                                                                       this.cachedGloss.GetType().Name,
                                                                       this.cachedGloss.GetType().GetGenericArguments()[0].Name,
                                                                       this.cachedGloss.Count,
                                                                       this.GetType().Name,
                                                                       this.name ?? "<unknown>",
                                                                       this.instrumentId ?? "<unknown>",
                                                                       this.instrumentType ?? "<unknown>",
                                                                       this.creator ?? "<unknown>",
                                                                       this.Created,
                                                                       this.Tags != null ? this.Tags.Join( ", ", tag => tag.Name ) : string.Empty ) ) ;
                        }

                     // Get the green serialization bytes
                     this.bufferGlossData = mem.ToArray() ;
                     }
                  }
               }
            return bufferGlossData ;
            }
         protected set {
            // Clearing the cached gloss makes the Gloss getter decode these bytes on its next
            // read.
            bufferGlossData = value ;
            cachedGloss = null ;
            }
         }



      /// <summary>
      ///    Gets or sets <see cref="GeometriesBase{TYPE}" /> of this instance, describing gloss .
      /// </summary>
      [DebuggerHidden]
      public GeometriesBase<float> Gloss
         {
         get {
            // Decoding runs only while no gloss object is cached and stored bytes exist. Once
            // decoded, later reads return the cached object.
            if ( cachedGloss == null && bufferGlossData != null )
               {
               lock ( bufferGlossData )
                  {
                  using ( var mem = new MemoryStream( bufferGlossData ) )
                     {
                     var decoder = new DecodeContext( mem ) ;
                     decoder.Decode( out cachedGloss ) ;
                     }
                  }
               }
            return cachedGloss ;
            }
         protected set {
            // The old bytes are cleared so CoreGlossData re-encodes this value on its next read.
            bufferGlossData = null ;
            cachedGloss = value ;
            }
         }

      #endregion

      #region Frequently used picture arrays

      /* Picture arrays are not cached due to possible (independent) updates of substrates, absorbers and pigments. */



      /// <summary>
      ///    Backing field of <see cref="CoreTextureData" />.
      /// </summary>
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      protected byte[] bufferTextureData ;

      /// <summary>
      /// Encodes/resets the <see cref="bufferTextureData" /> array.
      /// </summary>
      protected virtual void EncodeTextureData()
         {
         }



      /// <summary>
      ///    Gets or sets the <see cref="CoreTextureData" /> backing byte array, either encoded by
      ///    <see cref="EncodeTextureData" /> or directly as retrieved from the database or storage context.
      /// </summary>
      /// <returns>
      ///    An array with elements of <c>byte</c>.
      /// </returns>
      [DebuggerHidden]
      [Browsable( false )]
      [EditorBrowsable( EditorBrowsableState.Never )]
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      public virtual byte[] CoreTextureData
         {
         get {
            // A null buffer gives a derived class the chance to fill it. The base
            // EncodeTextureData does nothing, so the base class returns null here.
            if ( bufferTextureData == null )
               {
               this.EncodeTextureData() ;
               }
            return bufferTextureData ;
            }
         protected set {
            bufferTextureData = value ;
            }
         }

      #endregion

      /// <summary>
      /// Gets or sets the name of this <see cref="Measurement"/> instance.
      /// </summary>
      /// <value>
      /// The name.
      /// </value>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">Name.Length must not exceed: {Name}.Length;value</exception>
      public string Name
         {
         get {
            return name ;
            }
         set {
            if ( value == null ) { throw new ArgumentNullException( "Name" ) ; }
            // The limit is 31 characters. For example, a 31-character name is accepted and a
            // 32-character name throws ArgumentException.
            if ( value.Length > 31 ) { throw new ArgumentException( "Name.Length must not exceed: " + 31 ) ; }
            name = value ;
            }
         }

      /// <summary>
      /// Gets the creator of this <see cref="Measurement"/> instance.
      /// </summary>
      /// <value>
      /// The name of the user.
      /// </value>
      /// <exception cref="System.ArgumentNullException"></exception>
      /// <exception cref="System.ArgumentException">Creator.Length must not exceed: {Creator}.Length;value</exception>
      public string Creator
         {
         get {
            return creator ;
            }
         protected set {
            if ( value == null ) { throw new ArgumentNullException( "Creator" ) ; }
            if ( value.Length > 253 ) { throw new ArgumentException( "Creator.Length must not exceed: " + 253 ) ; }
            creator = value ;
            }
         }


      /// <summary>
      /// Gets the timestamp, when this <see cref="Measurement"/> instance was recorded.
      /// </summary>
      /// <value>
      /// The DateTime value.
      /// </value>
      public DateTime Created
         {
         get ; protected set ;
         }


      /// <summary>
      /// Gets the type of the instrument providing this <see cref="Measurement"/> instance.
      /// </summary>
      /// <value>
      /// The type of the instrument.
      /// </value>
      /// <exception cref="System.ArgumentNullException">InstrumentType</exception>
      /// <exception cref="System.ArgumentException">InstrumentType.Length must not exceed: {InstrumentType}.Length;value</exception>
      public string InstrumentType
         {
         get {
            return instrumentType ;
            }
         protected set {
            if ( value == null ) { throw new ArgumentNullException( "InstrumentType" ) ; }
            if ( value.Length > 31 ) { throw new ArgumentException( "InstrumentType.Length must not exceed: " + 31 ) ; }
            instrumentType = value ;
            }
         }

      /// <summary>
      /// Gets the type & serial of the instrument providing this <see cref="Measurement"/> instance.
      /// </summary>
      /// <value>
      /// The instrument serial of the measurement.
      /// </value>
      /// <exception cref="System.ArgumentNullException">InstrumentId</exception>
      /// <exception cref="System.ArgumentException">InstrumentId.Length must not exceed: {InstrumentId}.Length;value</exception>
      public string InstrumentId
         {
         get {
            return instrumentId ;
            }
         protected set {
            if ( value == null ) { throw new ArgumentNullException( "InstrumentId" ) ; }
            if ( value.Length > 31 ) { throw new ArgumentException( "InstrumentId.Length must not exceed: " + 31 ) ; }
            instrumentId = value ;
            }
         }

      /// <summary>
      /// Gets a value indicating whether the instrument that provided this <see cref="Measurement"/>
      /// was properly calibrated.
      /// </summary>
      /// <value>
      ///   <c>true</c> if calibrated; otherwise, <c>false</c>.
      /// </value>
      public bool Calibrated
         {
         get ; protected set ;
         }

      /// <summary>
      ///    Gets or sets the instrument that provided this <see cref="Measurement"/>.
      /// </summary>
      public InstrumentInfo InstrumentInfo
         {
         get ;
         protected set ;
         }

      #region IMeasurement Members

      /// <summary>
      /// The interface member exposes the same InstrumentInfo object as the public property.
      /// </summary>
      IInstrumentInfo IMeasurement.InstrumentInfo => this.InstrumentInfo ;

      /// <summary>
      ///    Underlying geometries for this data point.
      /// </summary>
      IEnumerable<IMeasurementGeometry> IMeasurement.Geometries
         {
         get
            {
            // This is lazy. Each enumeration builds new MeasurementGeometry objects, and each key
            // string from ToString(true) must fit the 31-character Geometry limit, or construction
            // throws.
            foreach ( var geo in this.Geometries )
               {
               yield return new MeasurementGeometry( geo.Key.ToString( true ), geo.Value ) ;
               }
            }
         }

      /// <summary>
      ///    Underlying gloss geometries for this data point.
      /// </summary>
      IEnumerable<KeyValuePair<string, float>> IMeasurement.Gloss
         {
         get
            {
            // Gloss is optional. A null Gloss yields an empty sequence instead of throwing.
            if ( this.Gloss != null )
               {
               foreach ( var geo in this.Gloss )
                  {
                  var val = geo ;
                  yield return new KeyValuePair<string, float>( geo.Key.ToString( true ), val.Value ) ;
                  }
               }
            }
         }
      #endregion

      #region Instrument specific data

      /// <summary>
      ///    Gets the instrument specific settings; empty for non-supporting instruments.
      /// </summary>
      public virtual IReadOnlyDictionary<string, object> SpecificData
         {
         // The base class returns a shared, empty, read-only instance. Derived types override this
         // to supply settings.
         get { return NoTexture ; }
         }

      /// <summary>
      ///    Gets the storage location of pictures; <see langword="null" /> for non-supporting instruments.
      /// </summary>
      public virtual string PictureStorage
         {
         // A null result marks instruments without picture storage.
         get { return null ; }
         }

      /// <summary>
      ///    Gets the pictures of this measurement; empty for non-supporting instruments.
      /// </summary>
      public virtual IReadOnlyDictionary<string, string> Pictures
         {
         // The same shared empty dictionary is returned to every base-class caller.
         get { return NoPictures ; }
         }

      #endregion

      #region ITagged Members
      /// <summary>
      ///    The unique ID of this instance. Not used if value is <c>-1</c>.
      /// </summary>
      [ Browsable( false ), EditorBrowsable( EditorBrowsableState.Never ) ]
      [ DebuggerBrowsable( DebuggerBrowsableState.Never ) ]
      public int ID { get ; protected set ; }

      /// <summary>
      ///    Gets or sets the <see cref="Tag" />'s associated with this instance
      /// </summary>
      /// <value>
      ///    The tags.
      /// </value>
      public virtual List<Tag> Tags
         {
         get {
            return tags ;
            }
         protected set {
            tags = value ;
            }
         }
      #endregion

      #region Measurement Members

      /// <summary>
      /// (Backing field for) Textual representation of an <see cref="InstrumentInfo"/>.
      /// </summary>
      private string _instrumentSpecificData ;

      /// <summary>
      /// Gets or sets the textual representation of instrument specific data.
      /// <para>
      /// Getting falls back to <see cref="GetInstrumentSpecificData"/> when no value is stored; setting a non-empty value
      /// calls <see cref="SetInstrumentSpecificData"/>.
      /// </para>
      /// </summary>
      public string InstrumentSpecificData
         {
         get {
            // A null result from GetInstrumentSpecificData is not remembered, so the method is
            // called again on every read. The base implementation always returns null.
            if (_instrumentSpecificData == null)
               _instrumentSpecificData = GetInstrumentSpecificData() ;
            return _instrumentSpecificData ;
            }
         set {
            _instrumentSpecificData = value ;
            // Null or empty values are stored but are not pushed into InstrumentInfo.
            if (!string.IsNullOrEmpty(_instrumentSpecificData ))
               SetInstrumentSpecificData();
            }
         }

      /// <summary>
      /// assigns  <see cref="_instrumentSpecificData" />  into <see cref="InstrumentInfo" />
      /// </summary>
      internal virtual void SetInstrumentSpecificData()
         {
         }

      /// <summary>
      /// Gets  <see cref="InstrumentInfo" /> into <see cref="_instrumentSpecificData" />
      /// </summary>
      internal virtual string GetInstrumentSpecificData()
         {
         return null ;
         }

      #endregion

      #region Factory methods
      /// <summary>
      ///    Converts any <see cref="IMeasurement" /> to either this type instance directly or constructs a default instance from
      ///    <paramref name="measurement" />.
      /// </summary>
      /// <param name="measurement">The measurement to convert.</param>
      /// <returns>
      ///    A <see cref="Measurement" /> instance.
      /// </returns>
      /// <remarks>
      ///   <para>
      ///    This method should be used instead of direct constructor calls to construct a new instance from
      /// <see cref="IMeasurement" />.
      ///   </para>
      /// </remarks>
      public static Measurement Convert( IMeasurement measurement )
         {
         // An existing Measurement is returned as the same instance, not a copy. A null argument
         // reaches the constructor, which throws ArgumentNullException.
         return measurement as Measurement ?? new Measurement( measurement ) ;
         }

      #endregion

      /// <summary>
      ///    Indicates whether this instance uses default settings.
      /// </summary>
      /// <returns>
      ///    <c>true</c>.
      /// </returns>
      public virtual bool HasDefaultSettings()
         {
         return true ;
         }

      #region Override of ToString
      /// <summary>
      ///    Returns a <see cref="string" /> that represents this instance.
      /// </summary>
      /// <returns>
      ///    A <see cref="string" /> that represents this instance.
      /// </returns>
      public override string ToString()
         {
         // This is null for an instance built with the parameterless constructor, because Name is
         // never set there.
         return Name ;
         }
      #endregion
      }
   }
