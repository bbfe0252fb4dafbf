/*
 * Represents one reading tagged with the instrument type "Spectro 1". It is built either from raw
 * values with an optional creator and creation time, or by copying another measurement of the same
 * type. ConvertOrNull chooses between reusing, copying and returning null, and Geo reads back the
 * values of the single geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    [Serializable]
    public class Spectro1Measurement : Measurement
    {
        /// <summary>
        /// Calling Create touches Spectro1Factory, which runs its static constructor; the
        /// Spectro1&lt;int&gt; built from 0 is discarded.
        /// </summary>
        static Spectro1Measurement()
        {
            // Make sure the factory is registered
            Spectro1Factory.Create(0);
        }

        protected Spectro1Measurement()
            : base()
        { }

        public Spectro1Measurement(string name, string instrumentID, bool calibrated, Spectro1<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
            : base(name, "Spectro 1", instrumentID, calibrated, geometries, gloss, info)
        {
            // A null creator keeps the base value, but an empty or whitespace-only creator is
            // rejected.
            if (creator != null && String.IsNullOrWhiteSpace(creator))
                throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");
            if (created != null)
                Created = (DateTime)created;
            if (creator != null)
                Creator = creator;
        }

        public Spectro1Measurement(IMeasurement source)
            : base(source)
        {
            try
            {
                // A null source fails on this property access, and that failure is rethrown as
                // ArgumentNullException with the original as its inner exception.
                if (source.InstrumentType != "Spectro 1")
                    throw new ArgumentException("Instrument type of source measurement is not Spectro 1.", "source");
            }
            catch(Exception ex)
            {
                if (source == null)
                    throw new ArgumentNullException("source", ex);
                throw;
            }
        }

        public static Spectro1Measurement ConvertOrNull(IMeasurement measurement)
        {
            // An existing Spectro1Measurement is returned as is. Another measurement whose type is
            // "Spectro 1" is copied, and any other type gives null.
            var result = measurement as Spectro1Measurement;
            if (result == null)
                if (measurement.InstrumentType != "Spectro 1")
                    return null;
                else
                    result = new Spectro1Measurement(measurement);
            return result;
        }

        public IEnumerable<KeyValuePair<int, double>> Geo
        {
            get
            {
                // Single throws unless exactly one geometry name equals the text form of
                // Spectro1Factory.Geo.
                return ((IMeasurement)this).Geometries.Single(g => g.Geometry == Spectro1Factory.Geo.ToString(true)).Values;
            }
        }
    }
}
