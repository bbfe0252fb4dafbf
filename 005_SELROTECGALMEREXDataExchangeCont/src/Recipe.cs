using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents a recipe
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class Recipe
    {
        /// <summary>
        /// The product number of the product
        /// </summary>
        [DataMember]
        public int ProductNumber { get; set; }

        /// <summary>
        /// The base coat of the recipe
        /// </summary>
        [DataMember]
        public List<FormulaComponent> BaseCoatLayer { get; set; }

        /// <summary>
        /// The second coat of a recipe
        /// </summary>
        [DataMember]
        public List<FormulaComponent> SecondCoatLayer { get; set; }
    }
}
