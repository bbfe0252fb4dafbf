/*
 * Every message to or from the instrument carries a "cmd" name. Subclasses add fields, and the
 * static helpers use Json.NET to turn a JSON reply line back into a typed object.
 */
using System;
using AN.Drivers.Variable.Interfaces.Enums;
using Newtonsoft.Json;
using AN.Drivers.Variable.Interfaces;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class BaseCommandData
    {
        [JsonProperty(PropertyName = "cmd")]
        public virtual string Cmd { get; set; }
        /// <summary>
        /// Returns true here; DfuCommandData overrides it to return false.
        /// </summary>
        public virtual bool LogCommandTransmissionInformation() => true;

        public BaseCommandData(string cmd)
        {
            Cmd = cmd;
        }

        public BaseCommandData()
        {
        }

        public override string ToString()
        {
            return $"cmd: {Cmd}";
        }

        public static T DeserializeOneLine<T>(string[] response) where T : BaseCommandData
        {
            // Only a one-line reply is accepted; a longer one throws ArgumentException with every
            // line in the message. An empty array passes this check, and response[0] then throws
            // IndexOutOfRangeException.
            if (response.Length > 1)
            {
                throw new ArgumentException("Response from Instrument has more than 1 line:\n" + String.Join(Environment.NewLine, response), nameof(response));
            }

            return JsonConvert.DeserializeObject<T>(response[0]);
        }

        /// <summary>
        /// This overload does no line-count check, so the caller passes one JSON line at a time.
        /// </summary>
        public static T DeserializeOneLine<T>(string response) where T : BaseCommandData
        {
            return JsonConvert.DeserializeObject<T>(response);
        }
    }
}
