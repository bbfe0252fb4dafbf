using Newtonsoft.Json;

namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class GetContactInfoCommandData : BaseCommandData
    {
        /// <summary>
        /// Shares the "dev_info" command name with the device info command.
        /// </summary>
        public override string Cmd { get; set; } = "dev_info";
        /// <summary>
        /// 0 = No contact; 1 = 4 Pin Contact(Ready to measure); 2 = CALLABEX Lite; 0xFF cannot read status.)
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public int Status { get; private set; }

        /// <summary>
        /// Only status 1 counts as ready; 2 and 0xFF both give false.
        /// </summary>
        public bool ArePinsPressed => Status == 1;

        public override string ToString()
        {
            return $"cmd: {Cmd}, Status: {Status}, ArePinsPressed: {ArePinsPressed}";
        }
    }
}
