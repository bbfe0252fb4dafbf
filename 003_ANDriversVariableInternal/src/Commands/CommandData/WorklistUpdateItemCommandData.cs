/*
 * Request to update a worklist item chosen by Id, which is always sent. Name and labels are left
 * out when null. Order has no null-ignore setting, so a null Order is written as "order": null.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistUpdateItemCommandData : WorklistBaseCommandData
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "lbl1", NullValueHandling = NullValueHandling.Ignore)]
        public string Label1 { get; set; }
        [JsonProperty(PropertyName = "lbl2", NullValueHandling = NullValueHandling.Ignore)]
        public string Label2 { get; set; }
        [JsonProperty(PropertyName = "order")]
        public int? Order { get; set; }

        public override string ToString()
        {
            return $"cmd: {Cmd}, Id: {Id}, Name: {Name}, Label1: {Label1}, Label2: {Label2}";
        }
    }
}
