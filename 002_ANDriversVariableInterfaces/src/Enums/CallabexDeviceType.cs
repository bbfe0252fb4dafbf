/*
 * Two device variants, passed to SetDeviceType and returned by GetDeviceType.
 */
namespace AN.Drivers.Variable.Interfaces.Enums {
  public enum CallabexDeviceType {
    Callabex = 0,
    CallabexLite = 1
  }
}
