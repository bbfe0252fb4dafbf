/*
 * One coat layer: optional thickness, a product name, settable product numbers, and its toners.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  public interface ILayer {
    float? LayerThickness { get; }

    string ProductName { get; }

    int? ProductFamilyNr { get; set; }

    int? ProductNr { get; set; }

    IEnumerable<IToner> Toners { get; }

  }
}
