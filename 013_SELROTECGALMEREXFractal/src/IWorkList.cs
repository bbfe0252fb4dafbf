using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  /// <summary>
  /// A work list of named items that an instrument holds.
  /// </summary>
  public interface IWorkList: IList<IWorkListItem> {
  }
}
