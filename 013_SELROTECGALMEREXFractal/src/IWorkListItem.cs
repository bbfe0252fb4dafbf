/*
 * A named work list entry holding the measurement it refers to.
 */
namespace SELROTEC.GALMEREX.Fractal {
  public interface IWorkListItem: INamed {
    IMeasurement Measurement { get; }
  }
}
