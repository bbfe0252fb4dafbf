using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents the Reflection at a certain ResultingAngle
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class ReflectionInfo
    {
        /// <summary>
        /// a variable that represents the start value of the wavelength range
        /// </summary>
        [DataMember]
        public int RangeStart { get; set; } = 400;

        /// <summary>
        /// a variable that represents the step between values of the wavelength range
        /// </summary>
        [DataMember]
        public int RangeStep { get; set; } = 10;

        /// <summary>
        /// a variable that represents the amount of values that fit in the wavelength range
        /// </summary>
        [DataMember]
        public int RangeCount { get; set; } = 31;

        /// <summary>
        /// Parameterless constructor keeps the defaults of 400, step 10 and 31 values, which covers
        /// 400 to 700 nm (400 + 30×10). ReflectionValues stays null.
        /// </summary>
        public ReflectionInfo()
        {
        }

        /// <summary>
        /// The resulting angle
        /// </summary>
        [DataMember]
        public int ResultingAngle { get; set; }

        /// <summary>
        /// The reflection values of this angle
        /// </summary>
        [DataMember]
        public List<double> ReflectionValues { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReflectionInfo" /> class
        /// </summary>
        /// <param name="resultingAngle">The resulting angle</param>
        /// <param name="reflectionValues">The reflection values</param>
        /// <param name="range">Start, count and step of the wavelength range</param>
        public ReflectionInfo(int resultingAngle, List<double> reflectionValues = null, List<int> range = null)
        {
            // The range list is ordered start, count, step, which differs from the order of the
            // members above. For example, [380, 41] gives 380 to 780 nm with the default step of
            // 10. Missing entries keep their defaults.
            ResultingAngle = resultingAngle;
            if (range?.Count > 0)
            {
                RangeStart = range[0];
            }
            if (range?.Count > 1)
            {
                RangeCount = range[1];
            }
            if (range?.Count > 2)
            {
                RangeStep = range[2];
            }
            // A null reflectionValues becomes an empty list, so this constructor never leaves it
            // null.
            ReflectionValues = reflectionValues ?? new List<double>();
        }
    }
}
