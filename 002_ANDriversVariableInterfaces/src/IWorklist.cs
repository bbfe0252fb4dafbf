/*
 * An ordered list of worklist records tagged with the instrument's serial number.
 */
using System.Collections.Generic;

namespace AN.Drivers.Variable.Interfaces {
  public interface IWorklist : IList<IWorklistRecord> {
    string InstrumentSerial { get; }
  }
}
