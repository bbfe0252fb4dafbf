/*
 * Worklist reply carrying a list of items. For each item, lbl1, lbl2 and has_msmt are mapped
 * explicitly. Name, Id and Order bind by property name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class WorklistGetCommandData : WorklistBaseCommandData
    {
        /// <summary>
        /// Stays null when the reply has no items field.
        /// </summary>
        public List<WorklistItem> Items { get; set; }

        public class WorklistItem
        {
            public string Name { get; set; }
            [JsonProperty(PropertyName = "lbl1")]
            public string Label1 { get; set; }
            [JsonProperty(PropertyName = "lbl2")]
            public string Label2 { get; set; }
            public int Id { get; set; }
            public int Order { get; set; }
            [JsonProperty(PropertyName = "has_msmt")]
            public int HasMeasurement { get; set; }

            public override string ToString()
            {
                return
                    $"id: {Id}, name: {Name}, order: {Order}, has measurement: {HasMeasurement}, label1: {Label1}, label2: {Label2}";
            }
        }

        public override string ToString()
        {
            // The null-conditional operator keeps ToString working when Items is null and prints
            // an empty count.
            return $"cmd: {Cmd}, count: {Items?.Count}";
        }
    }
}
