using System;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class InstrumentType
    {
        #region Instrument type constants

        /// <summary>
        /// Checks compare against these exact strings, so renaming a constant changes which
        /// instruments match.
        /// </summary>
        public const string Macbeth = "Macbeth";
        public const string BykMac = "BykMac";
        public const string BykMacI = "BYK-mac i";
        public const string SelveRa600 = "600";
        public const string SelveRa800 = "800";
        public const string SelveRa1000 = "1000";

        public const string TeleFlash = "TeleFlash";

        #endregion

        #region Instrument type check methods

        public static bool IsMacbethInstrument(string instrumentType)
        {
            // A null argument returns false, because string.Equals handles null without throwing.
            return string.Equals(instrumentType, Macbeth, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool IsBykMacInstrument(string instrumentType)
        {
            return string.Equals(instrumentType, BykMac, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool IsBykMaciInstrument(string instrumentType)
        {
            // Hyphens and spaces are dropped from both sides before comparing, so "BYK-mac i",
            // "BYKmaci" and "byk mac i" all match. A null argument returns false.
            return instrumentType != null && string.Equals(instrumentType.Replace("-", "").Replace(" ", ""),
                BykMacI.Replace("-", "").Replace(" ", ""), StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool IsSelveRaInstrument(string instrumentType)
        {
            // Trims the value and lowercases it. Null, empty or whitespace-only input returns
            // false.
            var val = instrumentType?.Trim().ToLower();
            // This is a substring match, so any type containing 600, 800, 1000 or "selvera"
            // qualifies. For example "DC 1000x" matches, and so does "1600", because it contains
            // "600".
            return !string.IsNullOrEmpty(val) && (val.Contains(SelveRa600.ToLower()) || val.Contains(SelveRa800.ToLower()) || val.Contains(SelveRa1000.ToLower()) || val.Contains("selvera"));
        }

        #endregion

        /// <summary>
        /// This InstrumentType's ID
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// This InstrumentType's Name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// This InstrumentType's Description
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// This InstrumentType's InstrumentTypeCode
        /// </summary>
        [DataMember]
        public int InstrumentTypeCode { get; set; }

        /// <summary>
        /// This InstrumentType's IntroductionDate
        /// </summary>
        [DataMember]
        public DateTime IntroductionDate { get; set; }

        /// <summary>
        /// This InstrumentType's Manufacturer
        /// </summary>
        [DataMember]
        public string Manufacturer { get; set; }

        /// <summary>
        /// This InstrumentType's Used by
        /// </summary>
        [DataMember]
        public string UsedBy { get; set; }

        /// <summary>
        /// This InstrumentType's State Status Code
        /// </summary>
        [DataMember]
        public string StateCodeName { get; set; }

        /// <summary>
        /// This InstrumentType's Status Code
        /// </summary>
        [DataMember]
        public string StatusCodeName { get; set; }
    }
}
