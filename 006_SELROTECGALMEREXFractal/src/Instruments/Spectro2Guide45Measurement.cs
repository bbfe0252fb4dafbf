/*
 * A Spectro2Guide45 reading that, besides the base data, carries VisualCoarseness, IsFluorescent,
 * DeltaFl and Lab. These four values travel as XML in the InstrumentSpecificData text.
 * GetInstrumentSpecificData writes them in the Spectro2GuideSpecificData format.
 * SetInstrumentSpecificData reads that format or, failing that, an older format holding only the
 * coarseness. The static constructor forces factory registration and adds Geo to
 * MeasurementGeometry.Geometries under the name "Spectro2Guide45 45°".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
  [Serializable]
  public class Spectro2Guide45Measurement : Measurement
  {
    /// <summary> Used to deserialize obsolete Visual Coarseness data.</summary>
    private static readonly XmlSerializer ObsoleteSerializer = new XmlSerializer(typeof(VisualCoarsenessData));
    /// <summary>
    /// Reads and writes the current format, which holds all four extra values.
    /// </summary>
    private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Spectro2GuideSpecificData));


    static Spectro2Guide45Measurement()
    {
      // Make sure the factory is registered
      Spectro2Guide45Factory.Create(0);

      MeasurementGeometry.Geometries.Add("Spectro2Guide45 45°", Spectro2Guide45Factory.Geo);
    }

    protected Spectro2Guide45Measurement()
        : base()
    { }

    /// <summary>
    /// When no visualCoarseness is given it is -1. Lab keeps the array passed in, not a copy.
    /// </summary>
    public Spectro2Guide45Measurement(string name, string instrumentID, bool calibrated, Spectro2Guide45<R> geometries,
      GeometriesBase<float> gloss,
      bool isFluorescent, float deltaFl, float[] lab,
      InstrumentInfo info=null, string creator=null, DateTime? created=null, int visualCoarseness=-1)
      : base(name, "Spectro2Guide45", instrumentID, calibrated, geometries, gloss, info)
    {
      if (creator!=null && String.IsNullOrWhiteSpace(creator))              
        throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");              
      if (created!=null)              
        Created = (DateTime)created;              
      if (creator!=null)              
        Creator = creator;              
      VisualCoarseness = visualCoarseness;      
      IsFluorescent=isFluorescent;
      DeltaFl=deltaFl;
      Lab=lab;
    }

    /// <summary>
    /// Leaves IsFluorescent false, DeltaFl 0 and Lab null, which are the property defaults.
    /// </summary>
    public Spectro2Guide45Measurement(string name, string instrumentID, bool calibrated, Spectro2Guide45<R> geometries,
                                      GeometriesBase<float> gloss=null,
                                      InstrumentInfo info=null, string creator=null, DateTime? created=null, int visualCoarseness=-1)
          : base(name, "Spectro2Guide45", instrumentID, calibrated, geometries, gloss, info)
    {
      if (creator!=null && String.IsNullOrWhiteSpace(creator))              
        throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");              
      if (created!=null)              
        Created = (DateTime)created;              
      if (creator!=null)              
        Creator = creator;              
      VisualCoarseness = visualCoarseness;

    }

    public Spectro2Guide45Measurement(IMeasurement source)
      : base(source)
    {
        try
        {
            // A null source fails here and is reported as ArgumentNullException, with that failure
            // as its inner exception.
            if (source.InstrumentType != "Spectro2Guide45")
                throw new ArgumentException("Instrument type of source measurement is not Spectro2Guide45.", "source");
        }
        catch(Exception ex)
        {
            if (source == null)
                throw new ArgumentNullException("source", ex);
            throw;
        }
    }

    public static Spectro2Guide45Measurement ConvertOrNull(IMeasurement measurement)
    {
      // Returns the same instance if it is already this type, a copy if the type string matches,
      // and null otherwise.
      var result = measurement as Spectro2Guide45Measurement;
      if (result == null)
        if (measurement.InstrumentType != "Spectro2Guide45")
          return null;
        else
          result = new Spectro2Guide45Measurement(measurement);
      return result;
    }

    /// <summary>
    /// Set only by the constructors and by SetInstrumentSpecificData.
    /// </summary>
    public int VisualCoarseness { get; private set; }

    public Boolean IsFluorescent { get; set; }
    public float DeltaFl { get; set; }
    public float[] Lab { get; set; }

        internal override void SetInstrumentSpecificData()
        {
            // DTDs are ignored and no resolver is set, so reading fetches no external entities or
            // resources.
            XmlTextReader textReader = new XmlTextReader(new StringReader(InstrumentSpecificData));
            textReader.DtdProcessing = DtdProcessing.Ignore;
            textReader.XmlResolver = null;
            // CanDeserialize compares the root element with the serializer's type. On a match all
            // four values are taken and the older format is not tried.
            if (Serializer.CanDeserialize(textReader))
            {
                Spectro2GuideSpecificData specificSpectro2Guide = Serializer.Deserialize(textReader) as Spectro2GuideSpecificData;
                if (specificSpectro2Guide != null)
                {
                    VisualCoarseness = specificSpectro2Guide.VisualCoarseness;
                    IsFluorescent = specificSpectro2Guide.IsFluorescent;
                    DeltaFl = specificSpectro2Guide.DeltaFl;
                    Lab = specificSpectro2Guide.Lab;

                    return;
                }
            }

            // Fallback for older data: the same reader is tested against VisualCoarsenessData, and
            // only VisualCoarseness is updated. If neither format matches, every property keeps
            // its current value.
            if (ObsoleteSerializer.CanDeserialize(textReader))
            {
                VisualCoarsenessData specificObsolete = ObsoleteSerializer.Deserialize(textReader) as VisualCoarsenessData;
                if (specificObsolete != null)
                    VisualCoarseness = specificObsolete.VisualCoarseness;
            }
        }
      
    internal override string GetInstrumentSpecificData()
    {

      StringBuilder writer = new StringBuilder();
      XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
      // Mapping an empty prefix to an empty namespace stops XmlSerializer from adding the default
      // xsi and xsd declarations to the root element.
      xsn.Add("", "");
      Serializer.Serialize(new StringWriter(writer),
                            new Spectro2GuideSpecificData {
                                VisualCoarseness = VisualCoarseness,
                                IsFluorescent=IsFluorescent,
                                DeltaFl = DeltaFl,
                                Lab = Lab
                            },xsn);
      return writer.ToString();
    }

    public override IReadOnlyDictionary<string, object> SpecificData
    {
      get
      {
        // Builds a new dictionary on each call, so later assignments to the properties do not show
        // in a dictionary already returned.
        return new ReadOnlyDictionary<string, object>(new Dictionary<string, object>() {
          { "VisualCoarseness", VisualCoarseness },
          { "IsFluorescent", IsFluorescent },
          { "DeltaFl", DeltaFl },
          { "Lab", Lab }
        });
      }
    }
  }
}
