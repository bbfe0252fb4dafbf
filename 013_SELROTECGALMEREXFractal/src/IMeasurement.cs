/*
 * A named, dated reading from one instrument, carrying per-geometry value series, gloss by key,
 * instrument status, free-form extra data and picture references keyed by string.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  public interface IMeasurement: ICreated, INamed {
    string InstrumentType { get; }

    string InstrumentId { get; }

    bool Calibrated { get; }

    IInstrumentInfo InstrumentInfo { get; }

    IEnumerable<IMeasurementGeometry> Geometries { get; }

    IEnumerable<KeyValuePair<string, float>> Gloss { get; }

    IReadOnlyDictionary<string, object> SpecificData { get; }

    string PictureStorage { get; }

    IReadOnlyDictionary<string, string> Pictures { get; }
  }
}
