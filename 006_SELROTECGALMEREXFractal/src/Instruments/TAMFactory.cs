/*
 * Describes a total appearance measurement instrument type and registers it with
 * SpectrophotometerType when the class is first used. Static fields define its range, its one
 * 45-degree geometry, a Wade weighting and two fixed reference reflectance sets, Byko Black and
 * Byko White. The static constructor gathers the two reference sets into the dictionary that every
 * instance hands to its base class. Instances build TotalAppearanceMeasurement objects, re-wrap
 * geometry data as TAM objects, and are read back from a DecodeContext by index or by fresh
 * decoding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;

using SELROTEC.GALMEREX.Fractal.Exceptions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class TAMFactory : SpectrophotometerType
    {
        public const string LongName = "TotalAppearanceMeasurement";

        public const string IsFluorescentKey = "IsFluorescent";

        public const string MeanPeakDistanceKey = "MeanPeakDistance";

        public const string MeanLocalAmplitudeKey = "MeanLocalAmplitude";

        public const string MeanCellSizeKey = "MeanCellSize";

        public const string MeanCellAmplitudeKey = "MeanCellAmplitude";

        public const string CameraFactor = "CameraFactor";

        public const string ReflectivityDataLink = "ReflectivityDataLink";

        public const string TopographyDataLink = "TopographyDataLink";

        public const string ZheightKey = "Zheight";

        public const string MeasureMethodKey = "MeasureMethod";

        /// <summary>
        /// Filled in the static constructor, which runs after all static field initializers, so
        /// BykoBlack and BykoWhite are already built when they are added. Every instance passes
        /// this same dictionary to its base class.
        /// </summary>
        internal readonly static IDictionary<string, GeometriesBase<R>> references;

        public static readonly Range Range = new Range(400, 31, 10);

        public static readonly Geometry Geo45 = new Geometry(45, 0, 0x00, 20);

        public static readonly Geometry GeoGloss60 = new Geometry(60, 60, 0x00, 20);

        /// <summary>
        /// Holds only Geo45, so GeoGloss60 is not part of this list.
        /// </summary>
        public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new Geometry[] { Geo45 });

        /// <summary>
        /// Static initializers run in textual order. This one needs Geo45 to be assigned already,
        /// and BykoBlack and BykoWhite need Range, so moving these fields above those they use
        /// would pass null values.
        /// </summary>
        public static readonly TAM<LCHweights> WadeTAM = Create(LCHweights.Paint);

        /// <summary>
        /// Wraps one value under the single Geo45 geometry. For example, Create(Range) pairs Geo45
        /// with the instrument's range.
        /// </summary>
        public static TAM<T> Create<T>(T geo45)
        {
            return new TAM<T>(new Geometries<T>() { { Geo45, geo45 } });
        }

        /// <summary>
        /// A fixed reflectance set with 31 values and the default gloss correction. It is
        /// registered as "Byko Black".
        /// </summary>
        public static readonly TAM<R> BykoBlack = Create(new R(R.DefaultGlossCorrection, Range, new double[] { 0.00667829632759094, 0.00692317783832550,
                                                                                                                0.00758997619152069, 0.00749978005886078, 0.00739572286605835, 0.00719927847385407,
                                                                                                                0.00703613817691803, 0.00717125475406647, 0.00703797876834869, 0.00687245786190033,
                                                                                                                0.00687666714191437, 0.00697650790214539, 0.00678891897201538, 0.00684064149856567,
                                                                                                                0.00683567643165588, 0.00655420541763306, 0.00676860213279724, 0.00639412283897400,
                                                                                                                0.00664583921432495, 0.00636649489402771, 0.00626022100448608, 0.00631678402423859,
                                                                                                                0.00611124098300934, 0.00616102993488312, 0.00600226521492004, 0.00582145988941193,
                                                                                                                0.00575984477996826, 0.00576671838760376, 0.00569860816001892, 0.00597892045974731,
                                                                                                                0.00568041026592255
                                                                                                            }));

        public static readonly TAM<R> BykoWhite = Create(new R(R.DefaultGlossCorrection, Range, new double[] { 0.659601287841797, 0.688025894165039,
                                                                                                                0.715129241943359, 0.740293579101562, 0.758460769653320, 0.773422088623047,
                                                                                                                0.792673034667969, 0.807175292968750, 0.817061233520508, 0.828026123046875,
                                                                                                                0.838200836181641, 0.843435668945313, 0.845890808105469, 0.851535644531250,
                                                                                                                0.853312683105469, 0.854389343261719, 0.851009521484375, 0.848819808959961,
                                                                                                                0.854136123657227, 0.860745544433594, 0.865441131591797, 0.867172470092773,
                                                                                                                0.869205093383789, 0.877252655029297, 0.886383361816406, 0.891182327270508,
                                                                                                                0.897239227294922, 0.899886627197266, 0.899705047607422, 0.898452224731445,
                                                                                                                0.898932647705078
                                                                                                            }));

        /// <summary>
        /// If registration fails, the exception makes the type initializer fail, so every later use
        /// of TAMFactory in the process throws.
        /// </summary>
        static TAMFactory()
        {
            references = new Dictionary<string, GeometriesBase<R>>
            {
                {"Byko Black", BykoBlack},
                {"Byko White", BykoWhite},
            };

            if (!SpectrophotometerType.Register<TAMFactory>(TAMFactory.LongName))
                throw new FractalException("Could not register: TotalAppearanceMeasurement");
        }

        public override Range GetRange()
        {
            return Range;
        }

        /// <summary>
        /// Each read builds a new pair named "Wade" around the one shared WadeTAM instance.
        /// </summary>
        public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade
        {
            get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade", WadeTAM); }
        }

        public override GeometriesBase<R> Background
        {
            // Returns the same instance stored under "Byko White" in references.
            get { return BykoWhite; }
        }

        /// <summary>
        /// Passes the shared reference set and a TAM that holds Range under Geo45.
        /// </summary>
        public TAMFactory()
            : base(references, Create(Range))
        {

        }

        /// <summary>
        /// TAM&lt;R&gt; wraps the given geometries. If construction fails while geometries is null,
        /// the failure is reported as ArgumentNullException with the original as inner exception.
        /// Any other failure is rethrown unchanged with its stack trace kept.
        /// </summary>
        public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, Data.InstrumentInfo info = null)
        {
            try { return new TotalAppearanceMeasurement(name, instrumentID, calibrated, new TAM<R>(geometries), gloss, info); }
            catch (Exception e) { if (geometries == null) throw new ArgumentNullException("geometries", e); throw; }
        }

        public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source)
        {
            // Rejects any source for which Is<Range>(this) returns false, before it is wrapped.
            if (!source.Is<Range>(this))
                throw new ArgumentException("source is not an TotalAppearanceMeasurement");

            return new TAM<T>(source);
        }

        /// <summary>
        /// Ignores gloss and returns the measurement only when it is already a TAM&lt;R&gt;. For
        /// any other type, the as cast yields null.
        /// </summary>
        public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss)
        {
            return measurement as TAM<R>;
        }

        public override string ToString()
        {
            return TAMFactory.LongName;
        }

        protected TAMFactory(DecodeContext context)
            : base(context, references)
        {
        }

        /// <summary>
        /// Hides the base Decode. A negative index means a new factory follows in the context and
        /// is decoded there. Zero or more selects an object already held by the context at that
        /// index and casts it to TAMFactory. A null context surfaces as ArgumentNullException
        /// wrapping the original error.
        /// </summary>
        public new static TAMFactory Decode(DecodeContext context)
        {
            try
            {
                int index = context.ReadInt32();
                return (index < 0) ? new TAMFactory(context) : (TAMFactory)context[index];
            }
            catch(Exception e) { if (context == null) throw new ArgumentNullException("context", e); throw; }
        }
    }
}
