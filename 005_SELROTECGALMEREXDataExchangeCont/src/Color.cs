using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a Color
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class Color
    {
        /// <summary>
        /// Parameterless constructor leaves Measurements and Cell null, so callers must check
        /// before reading them.
        /// </summary>
        public Color()
        {
        }
        /// <summary>
        /// A null measurements sequence leaves Measurements null rather than empty. Otherwise the
        /// sequence is copied into a new list, so later changes to the source do not show here.
        /// </summary>
        public Color(string name, System.Guid colorID, IEnumerable<Measurement> measurements)
        {
            Name = name;
            ColorID = colorID;
            if (measurements != null)
            {
                Measurements = measurements.ToList();
            }
        }

        /// <summary>
        /// This Color's name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// This Color's ID
        /// </summary>
        [DataMember]
        public System.Guid ColorID { get; set; }

        /// <summary>
        /// The measurements related to this Color.
        /// </summary>
        [DataMember]
        public List<Measurement> Measurements { get; set; }

        /// <summary>
        /// The cell related to this Color.
        /// </summary>
        [DataMember]
        public Cell Cell { get; set; }
    }
}
