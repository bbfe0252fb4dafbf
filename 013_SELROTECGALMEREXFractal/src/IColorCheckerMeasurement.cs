/*
 * Obsolete contract exposing a visual coarseness value and three geometry series, each pairing an
 * integer key with a double reading.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  [System.Obsolete("Use the concrete class: SELROTEC.GALMEREX.Fractal.Instruments.ColorCheckerMeasurement")]
  public interface IColorCheckerMeasurement {
    int VisualCoarseness { get; }
    IEnumerable<KeyValuePair<int, double>> Geo25 { get; }
    IEnumerable<KeyValuePair<int, double>> Geo45 { get; }
    IEnumerable<KeyValuePair<int, double>> Geo110 { get; }
  }
}
