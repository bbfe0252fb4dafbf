namespace AN.Drivers.Variable.Internal
{
    /// <summary>
    /// Represents a histogram.
    /// </summary>
    internal struct Histogram
    {
        /// <summary>
        /// The number of bins.
        /// </summary>
        public uint num_binds;

        /// <summary>
        /// Represents an array of the histogram values.
        /// </summary>
        public uint[] vals;
    }
}
