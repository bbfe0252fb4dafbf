/*
 * Contract for a connectable, disposable device holding a work list that can be replaced, cleared,
 * counted and read by index.
 */
namespace SELROTEC.GALMEREX.Fractal {
  public interface ICanWorkList: ICanConnect, System.IDisposable {
    bool SetWorkList(IWorkList worklist);

    IWorkList GetWorkList();

    void ClearWorkList();

    void DeleteWorkListItem(IWorkListItem item);

    int GetWorkListCount();

    IWorkListItem GetWorkListItem(int index);
  }
}
