/*
 * A list of worklist records that also carries the serial number of the instrument the list was
 * read from.
 */
using System.Collections.Generic;
using AN.Drivers.Variable.Interfaces;

namespace AN.Drivers.Variable.Internal
{
    internal class Worklist : List<IWorklistRecord>, IWorklist
    {
        public string InstrumentSerial { get; }

        public Worklist(string instrumentSerial, IEnumerable<IWorklistRecord> records) : base(records)
        {
            InstrumentSerial = instrumentSerial;
        }
    }
}
