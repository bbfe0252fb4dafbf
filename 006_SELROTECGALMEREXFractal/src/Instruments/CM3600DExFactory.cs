using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Instruments {

   /// <summary>
   /// Factory class for <see cref="CM3600DExMeasurement"/> and <see cref="CM3600DEx{T}"/>
   /// </summary>
   [Serializable]
   public class CM3600DExFactory: SpectrophotometerType {
      #region Static Factory

      public const string LongName = "Minolta CM3600D Ex";
      /// <summary>
      /// Shared by every factory instance and handed to the base class through both constructors.
      /// </summary>
      internal static readonly IDictionary<string, GeometriesBase<R>> references = new Dictionary<string, GeometriesBase<R>>();
      /// <summary>
      /// 31 bands of 10 from 400, so 400 to 700; Bogus below needs exactly 31 values to match.
      /// </summary>
      public static readonly Range Range = new Range(400, 31, 10);
      public override Range GetRange() => Range;

      /// <summary>
      /// Default geometry structure. Please note that gloss excluded setting is enabled.
      /// </summary>
      public static readonly Geometry Geo = new Geometry(0, 8, 0, 25, false, false);
      /// <summary>
      /// Read-only collection with the geometries available for this instrument
      /// </summary>
      public static readonly System.Collections.ObjectModel.ReadOnlyCollection<Geometry> Geometries = new System.Collections.ObjectModel.ReadOnlyCollection<Geometry>(
         new[] {
            Geo
         }
      );
      public static readonly Aperture DefaultAperture = Aperture.LAV;

      /// <summary>
      /// Weights are used for the one geometry of this instrument and are exposed under the
      /// "Wade(2008)" key.
      /// </summary>
      public static readonly GeometriesTyped<LCHweights> WadeCM3600DEx = Create(new LCHweights(1, 1.5, 1, 1));
      public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade { get => new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeCM3600DEx); }

      /// <summary>
      /// A flat 0.5 reflectance in every band, given out as the Background.
      /// </summary>
      private static readonly CM3600DEx<R> Bogus = Create(new R(R.DefaultGlossCorrection, Range, new[] { .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5, .5 }));
      public override GeometriesBase<R> Background  { get => Bogus; }

      #endregion Static Instance


      /// <summary>
      /// Registration runs once when the type is first touched; failing it throws, which surfaces
      /// as a type initialization error.
      /// </summary>
      static CM3600DExFactory() {

         if (!Register<CM3600DExFactory>(LongName)) {
            throw new Exceptions.FractalException("Could not register: " + LongName);
         }
      }

      /// <summary>
      /// Default constructor
      /// </summary>
      public CM3600DExFactory()
         : base(references, Create(Range)) {
      }

      /// <summary>
      /// Creates Minolta CM3600D Ex out from a geometry and its data.
      /// </summary>
      /// <typeparam name="T">Value type for the geometry</typeparam>
      /// <param name="Geo">Geometry</param>
      /// <returns>Minolta CM3600D Ex with given geometry and data.</returns>
      public static CM3600DEx<T> Create<T>(T Geo) => new CM3600DEx<T>(new Geometries<T>(3) {
         {CM3600DExFactory.Geo, Geo}
      });


      /// <summary>
      /// Measurement with the data and geometries for this instrument
      /// </summary>
      /// <param name="name">Name of the instrument</param>
      /// <param name="instrumentID">ID of the instrument that measured this</param>
      /// <param name="calibrated">Is it calibrated?</param>
      /// <param name="geometries">Instrument Geometries</param>
      /// <param name="gloss">Gloss geometry data</param>
      /// <param name="info">Instrument Info</param>
      /// <returns></returns>
      public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null) {
         // A null geometries only fails inside the constructor, so the null test is done in the
         // catch to report the actual cause.
         try {
            return new CM3600DExMeasurement(name, instrumentID, calibrated, new CM3600DEx<R>(geometries), DefaultAperture, gloss, info);
         }
         catch (Exception x) {
            if (geometries == null) {
               throw new ArgumentNullException(nameof(geometries), x);
            }
            throw;
         }
      }

      /// <summary>
      /// Creates an CM3600DEx using the geometries of this factory.
      /// </summary>
      /// <typeparam name="T">The new type of the data</typeparam>
      /// <param name="source">The source geometries</param>
      /// <returns>A new CM3600D geometries based on the geometries of this factory.</returns>
      public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source) {
         // Same geometry check as the constructor, but with a message naming this instrument.
         if (!source.Is(this)) {
            throw new ArgumentException("source is not an " + LongName);
         }
         return new CM3600DEx<T>(source);
      }

      /// <summary>
      /// Converts Minolta CM3600D Ex a linear geometries back to CM3600DEx
      /// </summary>
      /// <param name="measurement"></param>
      /// <param name="gloss"></param>
      /// <returns>null if it could not convert</returns>
      public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss) => measurement as CM3600DEx<R>;

      /// <summary>
      /// Returns a string that represents the current instrument.
      /// </summary>
      /// <returns>A string that represents the current instrument.</returns>
      public override string ToString() => LongName;

      #region Binary Serialization

      protected CM3600DExFactory(DecodeContext context)
         : base(context, references) {
      }


      /// <summary>
      /// Decoding
      /// </summary>
      /// <param name="context">The serialization stream</param>
      /// <returns></returns>
      public static new CM3600DExFactory Decode(DecodeContext context) {
         // A negative id means an inline object; otherwise the earlier decoded instance is taken
         // from the context.
         try {
            int id = context.ReadInt32();
            return id < 0 ? new CM3600DExFactory(context) : (CM3600DExFactory)context[id];
         }
         catch (Exception x) {
            if (context == null) {
               throw new ArgumentNullException(nameof(context), x);
            }
            throw;
         }
      }

      #endregion Binary Serialization


   } //CM3600DExFactory

} //SELROTEC.GALMEREX.Fractal.Instruments
