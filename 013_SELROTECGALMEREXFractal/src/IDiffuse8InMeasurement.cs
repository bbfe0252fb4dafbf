/*
 * Obsolete contract giving a single series of integer-keyed double values for one geometry.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  [System.Obsolete("Use the concrete class: SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8InMeasurement")]
  public interface IDiffuse8InMeasurement {
    IEnumerable<KeyValuePair<int, double>> GeoD8In { get; }
  }
}
