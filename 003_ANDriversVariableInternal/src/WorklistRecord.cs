/*
 * Holds one worklist entry as plain settable properties behind IWorklistRecord, with a measurement
 * object next to the HasMeasurement flag; ToString prints the id, name, order and that flag, but
 * not the labels or the measurement.
 */
using AN.Drivers.Variable.Interfaces;
using AN.Serialization.Instruments.Variable;

namespace AN.Drivers.Variable.Internal
{
    internal class WorklistRecord : IWorklistRecord
    {
        public string Name { get; set; }
        public string Label1 { get; set; }
        public string Label2 { get; set; }
        public int Id { get; set; }
        public int Order { get; set; }
        public bool HasMeasurement { get; set; }
        public CallabexMeasurement Measurement { get; set; }

        public override string ToString()
        {
            return $"id: {Id}, name: {Name}, order: {Order}, has measurement: {HasMeasurement}";
        }
    }
}
