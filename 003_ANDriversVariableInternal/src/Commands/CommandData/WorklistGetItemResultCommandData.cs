/*
 * Reply for one worklist item. Id and Order start at -1, so a reply that lacks either field leaves
 * -1 in place, which sets it apart from a real value of 0.
 */
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistGetItemResultCommandData : WorklistBaseCommandData
    {
        public string Name { get; set; }
        [JsonProperty(PropertyName = "lbl1")]
        public string Label1 { get; set; }
        [JsonProperty(PropertyName = "lbl2")]
        public string Label2 { get; set; }
        public int Id { get; set; } = -1;
        public int Order { get; set; } = -1;
        [JsonProperty(PropertyName = "has_msmt")]
        public int HasMeasurement { get; set; }

        public override string ToString()
        {
            return
                $"cmd: {Cmd}, Name: {Name}, lbl1: {Label1}, lbl2: {Label2}, Id: {Id}, Order: {Order}, HasMeasurement: {HasMeasurement}";
        }
    }
}
