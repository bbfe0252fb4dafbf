/*
 * Carries one angle's spectral reflectance values together with the range they cover, and exposes
 * that range as start, step and count for GetWeights.
 */
using System.Collections.Generic;
using System.Diagnostics;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.ColorCalculations
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class ReflectionInfo
    {
        public ReflectionInfo(int resultingAngle, List<double> reflectionValues, SelveRaRange range)
        {
            ResultingAngle = resultingAngle;
            Range = range;
            // A null list is replaced by an empty one, so ReflectionValues is non-null after
            // construction.
            ReflectionValues = reflectionValues ?? new List<double>();
        }

        public ReflectionInfo(int resultingAngle, List<double> reflectionValues, SelveRaRange range, object tag) : this(resultingAngle, reflectionValues, range)
        {
            Tag = tag;
        }
        /// <summary>
        /// The copy shares the same ReflectionValues list instance, so changing its elements
        /// affects both objects.
        /// </summary>
        public ReflectionInfo(ReflectionInfo r): this(r.ResultingAngle, r.ReflectionValues, r.Range) { this.Tag = r.Tag; }

        public object Tag { get; set; }
        public SelveRaRange Range { get; }
        public int RangeStart => Range.Start;
        /// <summary>
        /// Step is reduced to 10 or 20: a Step whose integer value is 0 gives 10, and any other
        /// value gives 20.
        /// </summary>
        public int RangeStep => (int)Range.Step == 0 ? 10 : 20;
        public int RangeCount => Range.Count;

        public int ResultingAngle { get; set; }
        public List<double> ReflectionValues { get; set; }
        private string DebuggerDisplay => $"{ResultingAngle}:\t{string.Join(",", ReflectionValues)}";
    }
}
