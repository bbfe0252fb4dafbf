/*
 * Names an instrument and returns the devices found, each able to measure.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal {
  public interface IInstrumentManager {
    string InstrumentName { get; }
    IEnumerable<ICanMeasure<IMeasurement>> DetectDevices(bool rescan);
  }
}
