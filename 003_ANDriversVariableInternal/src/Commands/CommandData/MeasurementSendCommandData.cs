/*
 * Request to start a measurement, sending the measurement type as m_type and a worklist item id as
 * id.
 */
using System;
using AN.Drivers.Variable.Internal.Enums;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class MeasurementSendCommandData : BaseCommandData
    {
        /// <summary>
        /// Cmd has only a getter here, so the command name is always "measure".
        /// </summary>
        public override string Cmd => "measure";

        [JsonProperty(PropertyName = "m_type")]
        public MeasurementType MeasurementType { set; get; }
        /// <summary>
        /// Defaults to 0
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int WorklistItemId { set; get; }

        /// <summary>
        /// For example, new MeasurementSendCommandData(type) sends id 0; pass an id to tie the
        /// measurement to a worklist item.
        /// </summary>
        public MeasurementSendCommandData(MeasurementType measurementType) : this(measurementType, 0)
        {
        }
        public MeasurementSendCommandData(MeasurementType measurementType, int worklistItemId)
        {
            MeasurementType = measurementType;
            WorklistItemId = worklistItemId;
        }
        public override string ToString()
        {
            return $"cmd: {Cmd}, Type: {MeasurementType}, Id: {WorklistItemId}";
        }
    }
}
