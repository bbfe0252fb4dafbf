/*
 * One geometry's label with its integer-keyed series of double values.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  public interface IMeasurementGeometry {
    string Geometry { get; }
    IEnumerable<KeyValuePair<int, double>> Values { get; }
  }
}
