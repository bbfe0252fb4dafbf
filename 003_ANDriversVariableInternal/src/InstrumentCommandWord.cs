using System.Collections.Generic;

namespace AN.Drivers.Variable.Internal
{
    internal static class InstrumentCommandWord
    {
        /// <summary>
        /// Commands whose reply may run over several lines, ended by a blank line.
        /// </summary>
        public static readonly IEnumerable<string> CommandsWithMultiLineResponse = new[] { "dev_info" };
    }
}
