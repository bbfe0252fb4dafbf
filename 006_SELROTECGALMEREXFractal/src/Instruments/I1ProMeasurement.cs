using System;
using SELROTEC.GALMEREX.Fractal.Data;
using System.Linq;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Instruments {

using DTM = Data.Measurement;

/// <summary>
/// Represents a Xrite i1 Pro measurement.
/// </summary>
[Serializable]
public class I1ProMeasurement: DTM {

    /// <summary>
    /// This class is responsible for registration of the I1ProFactory at the type
    /// initialization time i.e. before any instance of this class is created.
    /// </summary>
    static I1ProMeasurement() {
        // Forces the factory's static constructor, and with it the registration, before any
        // measurement exists.
        I1ProFactory.Create(0);
    }

    /// <summary>
    /// Initializes a new instance of the I1ProMeasurement class.
    /// </summary>
    protected I1ProMeasurement() {
    }

    /// <summary>
    ///     Creates Xrite i1 Pro measurement.
    /// </summary>
    /// <param name="name">The measurement name.</param>
    /// <param name="instrumentID">The Instrument ID.</param>
    /// <param name="calibrated">If true than was calibrated.</param>
    /// <param name="geometries">The measurement data.</param>
    /// <param name="gloss">CIE Gloss.</param>
    /// <param name="info">The Instrument information.</param>
    /// <param name="creator">Who created this measurement. Should not be null and contain any non-whitespace characters.</param>
    /// <param name="created">When created. Should contain a valid value.</param>
    public I1ProMeasurement(
            string name, string instrumentID, bool calibrated, I1Pro<R> geometries,
            GeometriesBase<float> gloss = null, InstrumentInfo info = null,
            string creator = null, DateTime? created = null) : base(
                name, I1ProFactory.LongName, instrumentID, calibrated, geometries, gloss, info) {
        // A given creator must contain non-whitespace text; null keeps the base default.
        if (creator != null && string.IsNullOrWhiteSpace(creator)) {
            throw new ArgumentException(
                "Creator can be null, but should otherwise contain non-whitespace characters.",
                nameof(creator));
        }
        // Only supplied values override the base's Created and Creator.
        if (created != null) {           
            Created = created.Value;            
        }
        if (creator != null) {
            Creator = creator;
        }
    }
  
    /// <summary>
    /// Copies measurement but sets instrument type explicitly.
    /// </summary>
    /// <param name="source">The source measurement.</param>
    public I1ProMeasurement(IMeasurement source) : base(source) {
        // The base copy runs first; a null source is reported as ArgumentNullException.
        try {                
            if (source.InstrumentType != I1ProFactory.LongName) {
                throw new ArgumentException(
                    "Instrument type of source measurement is not " + I1ProFactory.LongName + ".",
                    nameof(source));
            }
        } catch (Exception e) {
            if (source == null) {
                throw new ArgumentNullException(nameof(source), e);
            }
            throw;
        }
    }

    /// <summary>
    /// Casts (via "cast and copy" semantics) or converts (via "convert constructor" semantics) Xrite i1 Pro responses into measurement.
    /// </summary>
    /// <param name="measurement">The measurement to cast or convert.</param>
    /// <returns>Initialized measurement or null reference if measurement is not convertible</returns>
    public static I1ProMeasurement ConvertOrNull(IMeasurement measurement) {
        var result = measurement as I1ProMeasurement;
        if (result == null) {
            // Another instrument type gives null; a matching one is copied into this class.
            if (measurement.InstrumentType != I1ProFactory.LongName) {
                return null;
            }
            result = new I1ProMeasurement(measurement);
        }
        return result;
    }

    /// <summary>
    /// Gets the responses as sequence of manually created key value pairs composed of wavelength value and response value.
    /// </summary>
    public IEnumerable<KeyValuePair<int, double>> Geo {
        get {
            // Throws unless exactly one geometry string matches this instrument's geometry.
            return ((IMeasurement)this).Geometries
                    .Single(g => g.Geometry == I1ProFactory.Geo.ToString(true))
                    .Values;
        }
    }
}

}
