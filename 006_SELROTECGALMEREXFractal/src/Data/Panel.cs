using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
#region NA

using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;
#endregion

namespace SELROTEC.GALMEREX.Fractal.Data
   {
   /// <summary>
   ///    Groups written <see cref="SELROTEC.GALMEREX.Fractal.Data.Measurement" />'s (swatches) from any instrument.
   /// </summary>
   public class Panel : IPanel, ICreated, INamed, ITaggedData
      {
      /// <summary>
      ///    Initializes a new instance of the <see cref="Panel" /> class.
      /// </summary>
      protected Panel()
         {
         Creator           = Environment.UserDomainName + "\\" + Environment.UserName ;
         // This is local time, not UTC. The copy constructor overwrites it with the source's
         // value.
         Created           = DateTime.Now ;
         }

      /// <summary>
      /// Initializes a new instance of the <see cref="Panel"/> class.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="applicated">The applicated.</param>
      /// <param name="applicator">The applicator.</param>
      /// <param name="application">The application.</param>
      /// <param name="program">The program.</param>
      /// <param name="substrate">The substrate.</param>
      /// <param name="temperature">The temperature.</param>
      /// <param name="humidity">The humidity.</param>
      /// <param name="visualCoarseness">The visual coarseness.</param>
      /// <param name="remarks">The remarks.</param>
      /// <exception cref="System.ArgumentNullException">Name</exception>
      /// <exception cref="System.ArgumentException">Name.Length must not exceed: Name.Length;Remarks.Length must not exceed: Remarks.Length;Application.Length must not exceed:  Application.Length;Applicator.Length must not exceed: Applicator.Length;Program.Length must not exceed: Program.Length;Substrate.Length must not exceed: Substrate.Length</exception>
      public Panel( string name, DateTime? applicated = null, string applicator = null, string application = null, string program = null, string substrate = null, float? temperature = null, float? humidity = null, float? visualCoarseness = null, string remarks = null ) : this()
         {
         // Name is validated first, so a null name or one over 31 characters throws before any
         // other field is set. Each later setter enforces its own length limit.
         this.Name               = name ;
         this.Remarks            = remarks ;
         this.Applicator         = applicator ;
         this.Applicated         = applicated ;
         this.Application        = application ;
         this.Humidity           = humidity ;
         this.Temperature        = temperature ;
         this.Program            = program ;
         this.Substrate          = substrate ;
         this.VisualCoarseness   = visualCoarseness ;
         }

      /// <summary>
      /// Initializes a new instance of the <see cref="Panel"/> class.
      /// </summary>
      /// <param name="source">The source.</param>
      public Panel( IPanel source ) : this()
         {
         // ICreatable
         Created           = source.Created ;
         // These assignments replace the Creator and Created values just set by this().
         Creator           = source.Creator ;

         // INameCreatedTags
         Name              = source.Name ;

         // Fields
         Applicated        = source.Applicated ;
         // The source values are re-validated by the setters, so text exceeding this class's
         // limits throws here. Barcodes and Tags are not taken from the source and start empty.
         Application       = source.Application ;
         Applicator        = source.Applicator ;
         Humidity          = source.Humidity ;
         Program           = source.Program ;
         Substrate         = source.Substrate ;
         Temperature       = source.Temperature ;
         VisualCoarseness  = source.VisualCoarseness ;
         Remarks           = source.Remarks ;
         // Null entries are skipped. Entries that are already Measurement instances are added by
         // reference, and the others are converted into new instances.
         foreach ( var measurement in source.Measurements )
            {
            if ( measurement != null )
               {
               var                 measurementToAdd = Measurement.Convert( measurement ) ;
               if ( measurementToAdd != null )
                  {
                  this.measurements.Add( measurementToAdd ) ;
                  }
               else
                  {
                  throw new NotSupportedException( "The specified source panel contains measurements(s) of unknown type." ) ;
                  }
               }
            }
         }

      #region Backing fields

      /// <summary>
      ///    <see cref="Name" /> field
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string name ;

      /// <summary>
      ///    <see cref="Creator" /> field
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string creator ;

      /// <summary>
      ///    <see cref="IPanel.Remarks" /> field
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string remarks ;

      /// <summary>
      ///    <see cref="IPanel.Application" /> field
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string application ;

      /// <summary>
      ///    <see cref="IPanel.Program" /> field
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string program ;

      /// <summary>
      ///    <see cref="IPanel.Applicator" /> field
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string applicator ;

      /// <summary>
      ///    <see cref="IPanel.Substrate" /> field
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private string substrate ;
      #endregion

      #region Barcodes


      /// <summary>
      /// (Backing field for) Gets or sets a list of all user-supplied barcodes tied to this instance.
      /// </summary>
      private List<Barcode> barcodes = new List<Barcode>() ;

      /// <summary>
      /// Gets or sets a list of all user-supplied barcodes tied to this instance.
      /// </summary>
      /// <value>
      /// A collection of <see cref="Barcode" />.
      /// </value>
      public virtual List<Barcode> Barcodes
         {
         // This returns the live list. Changes made by callers affect this panel directly.
         get {
            return this.barcodes ;
            }
         protected set {
            this.barcodes = value ;
            }
         }


      #endregion

      #region Measurements

      /// <summary>
      ///    Collection holding all the <see cref="Measurement" />'s (swatches) informations, where each entry has
      ///    points to a physical swatch (chart) with the same name.
      /// </summary>
      private List<Measurement> measurements = new List<Measurement>() ;


      /// <summary>
      ///    Collection holding all the <see cref="Measurement" />'s (swatches) informations, where each entry has
      ///    points to a physical swatch (chart) with the same name.
      /// </summary>
      /// <value>
      ///    The list.
      /// </value>
      public virtual List<Measurement> Measurements
         {
         get {
            // This returns the live list. Adding or removing entries changes this panel's contents
            // directly.
            return this.measurements ;
            }
         protected set {
            this.measurements = value ;
            }
         }

      /// <summary>
      /// Enumerates measurements through the <see cref="Measurements"/> based property.
      /// </summary>
      IEnumerable<IMeasurement> IPanel.Measurements => Measurements ;

      #endregion

      #region Properties

      /// <summary>
      ///    Gets the <see cref="ICreatable.Created" /> time stamp of this instance.
      /// </summary>
      /// <value>
      ///    The DateTime value.
      /// </value>
      public DateTime Created { get ; protected set ; }

      /// <summary>
      ///    Gets the <see cref="ICreatable.Creator" /> of this instance.
      /// </summary>
      /// <value>
      ///    The name of the user.
      /// </value>
      /// <exception cref="System.ArgumentNullException">
      ///    Creator
      /// </exception>
      /// <exception cref="System.ArgumentException">
      ///    Creator.Length must not exceed: {Creator}.Length;value
      /// </exception>
      public string Creator
         {
         get { return this.creator ; }
         protected set
            {
            if ( value == null ) { throw new ArgumentNullException( "Creator" ) ; }
            if ( value.Length > 253 ) { throw new ArgumentException( "Creator.Length must not exceed: " + 253 ) ; }
            this.creator = value ;
            }
         }

      /// <summary>
      ///    Gets the <see cref="Name" />.
      ///    <para />
      ///    Unique key (if set).
      /// </summary>
      /// <value>
      ///    The name.
      /// </value>
      /// <exception cref="System.ArgumentNullException">
      ///    Name
      /// </exception>
      /// <exception cref="System.ArgumentException">
      ///    Name.Length must not exceed: {Name}.Length;value
      /// </exception>
      public string Name
         {
         get { return this.name ; }
         protected set
            {
            if ( value == null ) { throw new ArgumentNullException( "Name" ) ; }
            if ( value.Length > 31 ) { throw new ArgumentException( "Name.Length must not exceed: " + 31 ) ; }
            this.name = value ;
            }
         }

      #endregion

      #region IPanel Members
      /// <summary>
      ///    Gets or sets additional remarks associated with this instance.
      /// </summary>
      /// <value>
      ///    The remarks.
      /// </value>
      /// <exception cref="System.ArgumentException">
      ///    Remarks.Length must not exceed: {Remarks}.Length;value
      /// </exception>
      public string Remarks
         {
         get { return this.remarks ; }
         set
            {
            // Null is allowed. Non-null text is limited to 127 characters.
            if ( value != null && value.Length > 127 ) { throw new ArgumentException( "Remarks.Length must not exceed: " + 127 ) ; }
            this.remarks = value ;
            }
         }

      /// <summary>
      ///    Application used to construct this panel
      /// </summary>
      public string Application
         {
         get { return this.application ; }
         protected set
            {
            // Null is allowed. Non-null text is limited to 16 characters, so a 17-character value
            // throws.
            if ( value != null && value.Length > 16 ) { throw new ArgumentException( "Application.Length must not exceed: " + 16 ) ; }
            this.application = value ;
            }
         }

      /// <summary>
      ///    Program used to render the current <see cref="IPanel" />.
      /// </summary>
      public string Program
         {
         get
            {
            return this.program ;
            }
         protected set
            {
            // Null is allowed. Non-null text is limited to 32 characters, one more than Name and
            // Substrate allow.
            if ( value != null && value.Length > 32 ) { throw new ArgumentException( "Program.Length must not exceed: " + 32 ) ; }
            this.program = value ;
            }
         }

      /// <summary>
      ///    Gets or sets the time stamp indicating when this sample surface was created.
      /// </summary>
      /// <value>
      ///    The applicated.
      /// </value>
      public DateTime? Applicated { get ; protected set ; }

      /// <summary>
      ///    Gets or sets the name of the operator responsible for creating the sample surface.
      /// </summary>
      /// <value>
      ///    The applicator.
      /// </value>
      /// <exception cref="System.ArgumentException">
      ///    Applicator.Length must not exceed: {Applicator}.Length;value
      /// </exception>
      public string Applicator
         {
         get { return this.applicator ; }
         protected set
            {
            // Null is allowed. Non-null text is limited to 253 characters, the same as Creator.
            if ( value != null && value.Length > 253 ) { throw new ArgumentException( "Applicator.Length must not exceed: " + 253 ) ; }
            this.applicator = value ;
            }
         }

      /// <summary>
      ///    Gets or sets the substrate, this instance was created upon.
      /// </summary>
      /// <value>
      ///    The substrate.
      /// </value>
      /// <exception cref="System.ArgumentException">
      ///    Substrate.Length must not exceed: {Substrate}.Length;value
      /// </exception>
      public string Substrate
         {
         get { return this.substrate ; }
         protected set
            {
            // Null is allowed. Non-null text is limited to 31 characters.
            if ( value != null && value.Length > 31 ) { throw new ArgumentException( "Substrate.Length must not exceed: " + 31 ) ; }
            this.substrate = value ;
            }
         }

      /// <summary>
      ///    Gets or sets the visual coarseness of the observed sample surface.
      /// </summary>
      /// <value>
      ///    The visual coarsenes.
      /// </value>
      public float? VisualCoarseness { get ; protected set ; }

      /// <summary>
      ///    Gets or sets the ambient temperature in °C.
      /// </summary>
      /// <value>
      ///    The temperature.
      /// </value>
      public float? Temperature { get ; protected set ; }

      /// <summary>
      ///    Gets or sets the ambient relative humidity in %.
      /// </summary>
      /// <value>
      ///    The humidity.
      /// </value>
      public float? Humidity { get ; protected set ; }
      #endregion

      #region ITagged Members
      /// <summary>
      ///    The unique ID of this instance. Not used if value is <c>-1</c>.
      /// </summary>
      [Browsable( false ), EditorBrowsable( EditorBrowsableState.Never )]
      [DebuggerBrowsable( DebuggerBrowsableState.Never )]
      public int ID { get ; protected set ; }

      /// <summary>
      ///    Gets or sets the <see cref="Tag" />'s associated with this instance
      /// </summary>
      /// <value>
      ///    The tags.
      /// </value>
      private List<Tag> tags = new List<Tag>();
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
      /// <summary>
      /// Converts any <see cref="IPanel"/> to either this type instance directly or constructs a default instance from <paramref name="panel" />.
      /// </summary>
      /// <param name="panel">The panel to convert.</param>
      /// <returns>A <see cref="Panel" /> instance.</returns>
      /// <remarks>
      /// <para>
      /// This method should be used instead of direct constructor calls to construct a new instance from <see cref="IPanel" />.
      /// </para>
      /// </remarks>
      public static Panel Convert( IPanel panel )
         {
         // An existing Panel is returned as the same instance. Only other IPanel implementations
         // are copied.
         return panel as Panel ?? new Panel( panel ) ;
         }

      #region ToString Override
      /// <summary>
      /// Returns a <see cref="System.String" /> that represents this instance.
      /// </summary>
      /// <returns>
      /// A <see cref="System.String" /> that represents this instance.
      /// </returns>
      public override string ToString()
         {
         // This may be null on instances built with the protected constructor, since Name is not
         // set there.
         return Name ;
         }
      #endregion
      }
   }
