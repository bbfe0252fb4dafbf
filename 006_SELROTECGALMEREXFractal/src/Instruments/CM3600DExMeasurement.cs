/*
 * Represents a measurement from the specular-excluded instrument and adds an aperture setting to
 * the base measurement. It can be built from its parts, copied from any IMeasurement whose
 * instrument type name matches, or obtained through ConvertOrNull. The aperture is persisted as
 * XML text of a Diffuse8SpecificData object: GetInstrumentSpecificData produces that text and
 * SetInstrumentSpecificData reads it back from InstrumentSpecificData.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace SELROTEC.GALMEREX.Fractal.Instruments {
   [Serializable]
   public class CM3600DExMeasurement: Measurement {

      #region Static

      private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Diffuse8SpecificData));

      static CM3600DExMeasurement() {
         // Calling any static member of CM3600DExFactory runs its static constructor, which
         // registers the factory under LongName or throws FractalException. The created value is
         // discarded.
         CM3600DExFactory.Create(0); //Temporarily instantiate to allow deserialization.
      }

      #endregion Static


      protected CM3600DExMeasurement() { }

      /// <summary>
      /// A creator that is empty or whitespace throws ArgumentException, while a null creator keeps
      /// whatever the base constructor set. Likewise, a null created leaves Created untouched.
      /// </summary>
      public CM3600DExMeasurement(string name
         , string instrumentID
         , bool calibrated
         , CM3600DEx<R> geometries
         , Aperture aperture
         , GeometriesBase<float> gloss = null
         , InstrumentInfo info = null
         , string creator = null
         , DateTime? created = null
      )
         : base(name, CM3600DExFactory.LongName, instrumentID, calibrated, geometries, gloss, info) {
         Aperture = aperture;
         if(creator!=null && string.IsNullOrWhiteSpace(creator)) {
            throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", nameof(creator));
         }
         if(created!=null) {
            Created = created.Value;
         }
         if(creator!=null) { 
            Creator = creator;
         }

      }

      public CM3600DExMeasurement(IMeasurement source)
         : base(source) {
         // Only a failure in this check is rewrapped: for a null source the dereference fails and
         // becomes an ArgumentNullException with that exception inside.
         try {
            if (source.InstrumentType != CM3600DExFactory.LongName) {
               throw new ArgumentException($"Instrument type of source measurement is not {CM3600DExFactory.LongName}.", nameof(source));
            }
         }
         catch (Exception x) {
            if (source == null) {
               throw new ArgumentNullException(nameof(source), x);
            }
            throw;
         }
      }

      /// <summary>
      /// Returns the same instance when it already has this type, null when the instrument type
      /// name differs, and a copy otherwise.
      /// </summary>
      public static CM3600DExMeasurement ConvertOrNull(IMeasurement measurement) {
         if (measurement is CM3600DExMeasurement result) {
            return result;
         }
         if (measurement.InstrumentType != CM3600DExFactory.LongName) {
            return null;
         }
         return new CM3600DExMeasurement(measurement);
      }

      /// <summary>
      /// Single throws InvalidOperationException unless exactly one geometry's name equals the
      /// string form of the factory geometry.
      /// </summary>
      public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int, double>> Geo => ((IMeasurement)this).Geometries.Single(g => g.Geometry == CM3600DExFactory.Geo.ToString(true)).Values;

      public override bool HasDefaultSettings() => Aperture == CM3600DExFactory.DefaultAperture;

      public Aperture Aperture { get; protected set; }

      /// <summary>
      /// Additional attributes specific for this instrument.
      /// </summary>
      public override IReadOnlyDictionary<string, object> SpecificData => new ReadOnlyDictionary<string, object>(new Dictionary<string, object>(1) {
           { nameof(Aperture), Aperture }
      });


      /// <summary>
      /// <see cref="Measurement.SetInstrumentSpecificData"/>
      /// </summary>
      internal override void SetInstrumentSpecificData() {
         // When the deserialized object is not a Diffuse8SpecificData, Aperture keeps its current
         // value.
         if (!(Serializer.Deserialize(new StringReader(InstrumentSpecificData)) is Diffuse8SpecificData deserialized)) {
            return;
         }
         Aperture = deserialized.Aperture;
      }

      /// <summary>
      /// <see cref="Measurement.GetInstrumentSpecificData"/>
      /// </summary>
      internal override string GetInstrumentSpecificData() {
         var builder = new StringBuilder();
         Serializer.Serialize(new StringWriter(builder), new Diffuse8SpecificData() { Aperture = Aperture });
         return builder.ToString();
      }

   }

} //SELROTEC.GALMEREX.Fractal.Instruments
