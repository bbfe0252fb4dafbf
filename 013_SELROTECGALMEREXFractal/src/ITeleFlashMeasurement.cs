/*
 * Obsolete contract giving a single series of integer-keyed double values for one geometry.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  [System.Obsolete("Use the concrete class: SELROTEC.GALMEREX.Fractal.Instruments.TeleFlashMeasurement")]
  public interface ITeleFlashMeasurement {
    IEnumerable<KeyValuePair<int, double>> Geo { get; }
  }
}
