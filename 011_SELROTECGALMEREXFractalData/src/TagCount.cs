namespace SELROTEC.GALMEREX.Fractal.Data
{
    /// <summary>
    /// A class representing a tag and it's count
    /// </summary>
    public class TagCount
    {
        /// <summary>
        /// Holds a tag name together with a count of how often it occurs.
        /// </summary>
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
