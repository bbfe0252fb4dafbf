/*
 * A named sprayed panel with its measurements and application conditions; time, temperature,
 * humidity and coarseness are nullable so an unknown value stays null.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  public interface IPanel: ICreated, INamed {
    IEnumerable<IMeasurement> Measurements { get; }

    string Application { get; }

    string Program { get; }

    DateTime? Applicated { get; }

    string Applicator { get; }

    string Substrate { get; }

    float? Temperature { get; }

    float? Humidity { get; }

    float? VisualCoarseness { get; }

    string Remarks { get; }
  }
}
