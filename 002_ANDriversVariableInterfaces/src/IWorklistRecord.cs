/*
 * One worklist entry: a name, two labels, an id, its position in the order, and a measurement
 * flagged by HasMeasurement.
 */
using AN.Serialization.Instruments.Variable;

namespace AN.Drivers.Variable.Interfaces {
  public interface IWorklistRecord {
    string                Name { get; }
    string                Label1 { get; }
    string                Label2 { get; }
    int                   Id { get; }
    int                   Order { get; }
    bool                  HasMeasurement { get; }
    CallabexMeasurement Measurement { get; }
  }
}
