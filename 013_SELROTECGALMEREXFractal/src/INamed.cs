/*
 * Single read-only name shared by measurements, panels, recipes, toners and work items.
 */
namespace SELROTEC.GALMEREX.Fractal {
  public interface INamed {
    string Name { get; }
  }
}
