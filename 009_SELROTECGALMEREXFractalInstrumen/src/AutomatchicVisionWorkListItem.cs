/*
 * Names an entry in an AutomatchicVision work list, with an optional identifier and measurement.
 * All values are fixed at construction, and Measurement exposes the stored measurement, which may
 * be null, as IMeasurement.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class AutomatchicVisionWorkListItem : IWorkListItem
    {
        private readonly AutomatchicVisionMeasurement _measurement;
        
        public AutomatchicVisionWorkListItem(string name, int? identifier = null, AutomatchicVisionMeasurement measurement = null)
        {
            Name = name;
            _measurement = measurement;
            Identifier = identifier;
        }

        public IMeasurement Measurement
        {
            get { return _measurement; }
        }

        public string Name { get; private set; }

        public int? Identifier { get; private set; }  
    }
}
