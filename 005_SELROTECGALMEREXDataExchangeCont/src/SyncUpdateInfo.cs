using System;
using System.Runtime.Serialization;


namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    /// <summary>
    /// A class that represents updateInfo with a CRM measurement that was grabbed by its name.
    /// </summary>
    [DataContract(Namespace = "http://schemas.GALMEREX.JaltaVan.example/DataExchange/")]
    public class SyncUpdateInfo
    {
        /// <summary>
        /// Parameterless constructor leaves ExternalId as Guid.Empty.
        /// </summary>
        public SyncUpdateInfo()
        {
        }
        /// <summary>
        /// The name is sent for display only; lookups use ExternalId.
        /// </summary>
        public SyncUpdateInfo(string action, string originalMeasurementName, Guid externalId)
        {
            ExternalId = externalId;
            Action = action;
            MeasurementName = originalMeasurementName;
        }

        /// <summary>
        /// External ID with which the (CRM) measurement can be found
        /// </summary>
        [DataMember]
        public Guid ExternalId { get; set; }

        /// <summary>
        /// The name of the measurement to update, will be overwritten in CRM. Use the ExternalId for lookup!
        /// </summary>
        [DataMember]
        public string MeasurementName { get; set; }

        /// <summary>
        /// Action that defines what to do
        /// </summary>
        [DataMember]
        public string Action { get; set; }
    }
}
