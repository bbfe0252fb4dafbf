/*
 * Creation time and creator, inherited by measurements, panels and recipes.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal {
  public interface ICreated {
    DateTime Created { get; }
    string Creator { get; }
  }
}
