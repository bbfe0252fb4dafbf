/*
 * A named toner with its concentration within a layer.
 */
namespace SELROTEC.GALMEREX.Fractal {
  public interface IToner: INamed {
    double Concentration { get; }
  }
}
