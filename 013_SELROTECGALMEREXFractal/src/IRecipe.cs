/*
 * A named recipe built from layers, exposing primer, basecoat and second coat separately beside a
 * coat list, plus sprayouts and predicted measurements.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  public interface IRecipe: ICreated, INamed {
    ILayer Primer { get; }

    ILayer Basecoat { get; }

    ILayer Secondcoat { get; }

    IEnumerable<ILayer> Coats { get; }

    IEnumerable<IPanel> Sprayouts { get; }

    IEnumerable<IMeasurement> Predictions { get; }

    string Remarks { get; }

    string Background { get; }
  }
}
