using System;
using SELROTEC.GALMEREX.Fractal.Data;
using System.Linq;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Instruments {

using DTM = Data.Measurement;

/// <summary>
/// Represents a Xrite Exact Advanced measurement.
/// </summary>
[Serializable]
public class ExactAdvancedMeasurement: DTM {

    /// <summary>
    /// This class is responsible for registration of the ExactAdvancedFactory at the type
    /// initialization time i.e. before any instance of this class is created.
    /// </summary>
    static ExactAdvancedMeasurement() {
        // Touching the factory runs its static constructor, so the type is registered before any
        // measurement exists; the int value is a throwaway.
        ExactAdvancedFactory.Create(0);
    }

    /// <summary>
    /// Initializes a new instance of the ExactAdvancedMeasurement class.
    /// </summary>
    protected ExactAdvancedMeasurement() {
    }

    /// <summary>
    ///     Creates Xrite Exact Advanced measurement.
    /// </summary>
    /// <param name="name">The measurement name.</param>
    /// <param name="instrumentID">The Instrument ID.</param>
    /// <param name="calibrated">If true than was calibrated.</param>
    /// <param name="geometries">The measurement data.</param>
    /// <param name="gloss">CIE Gloss.</param>
    /// <param name="info">The Instrument information.</param>
    /// <param name="creator">Who created this measurement. Should not be null and contain any non-whitespace characters.</param>
    /// <param name="created">When created. Should contain a valid value.</param>
    public ExactAdvancedMeasurement(
            string name, string instrumentID, bool calibrated, ExactAdvanced<R> geometries,
            GeometriesBase<float> gloss = null, InstrumentInfo info = null,
            string creator = null, DateTime? created = null) : base(
                name, ExactAdvancedFactory.LongName, instrumentID, calibrated, geometries, gloss, info) {
        // Null keeps the base default, but a given creator must have non-whitespace text.
        if (creator != null && string.IsNullOrWhiteSpace(creator)) {
            throw new ArgumentException(
                "Creator can be null, but should otherwise contain non-whitespace characters.",
                nameof(creator));
        }
        // Created and Creator are overwritten only when supplied; otherwise the base values stay.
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
    public ExactAdvancedMeasurement(IMeasurement source) : base(source) {
        // The base copy runs first, so a null source throws there or here; either way it is
        // reported as ArgumentNullException.
        try {                
            if (source.InstrumentType != ExactAdvancedFactory.LongName) {
                throw new ArgumentException(
                    "Instrument type of source measurement is not " + ExactAdvancedFactory.LongName + ".",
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
    /// Casts (via "cast and copy" semantics) or converts (via "convert constructor" semantics) Xrite Exact Advanced responses into measurement.
    /// </summary>
    /// <param name="measurement">The measurement to cast or convert.</param>
    /// <returns>Initialized measurement or null reference if measurement is not convertible</returns>
    public static ExactAdvancedMeasurement ConvertOrNull(IMeasurement measurement) {
        var result = measurement as ExactAdvancedMeasurement;
        if (result == null) {
            // A measurement from another instrument gives null; a matching one that is not this
            // class is copied.
            if (measurement.InstrumentType != ExactAdvancedFactory.LongName) {
                return null;
            }
            result = new ExactAdvancedMeasurement(measurement);
        }
        return result;
    }

    /// <summary>
    /// Gets the responses as sequence of manually created key value pairs composed of wavelength value and response value.
    /// </summary>
    public IEnumerable<KeyValuePair<int, double>> Geo {
        get {
            // Single throws if the measurement lacks this geometry or has it more than once.
            return ((IMeasurement)this).Geometries
                    .Single(g => g.Geometry == ExactAdvancedFactory.Geo.ToString(true))
                    .Values;
        }
    }
}

}
