using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Info;
using AN.Drivers.SelveRa.Enums;

namespace AN.Drivers.SelveRa.Commands
{
    /// <summary>
    /// The class that defines the IP command for setting the service LED of SelveRa spectrophotometers.
    /// </summary>
    /// <remarks>
    /// This command will block until the result has been received or an error is found.
    /// </remarks>
    public class SetServiceLEDCommand : SingleCommand, ICommandWithResult<bool>
    {
        /// <summary>
        /// Only GreenLED is tested; every other value lights the yellow LED.
        /// </summary>
        private readonly DC200ServiceLED _led;

        /// <summary>
        /// Initializes a new SetServiceLEDCommand instance.
        /// </summary>
        /// <param name="connection">Connection containing details for connecting to the instrument.</param>
        /// <param name="led">LED color to set.</param>
        /// <param name="trials">The number of time to verify if the data is available.</param>
        public SetServiceLEDCommand(SelveRaConnection connection, DC200ServiceLED led, int trials = 50)
            : base(connection, trials)
        {
            _led = led;
        }

        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public override string CommandDescription
        {
            get { return "This command will control the service LED on the DC200 device only!"; }
        }

        /// <summary>
        /// Gets the device command associated with the command object.
        /// </summary>
        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.SetServiceLED; }
        }

        /// <summary>
        /// Returns the text of the command object.
        /// </summary>
        /// <returns>The command text to send to the device.</returns>
        protected override string GetCommandObject()
        {
            // Any value other than GreenLED sends Y, so new enum members would turn on yellow.
            string ledCode = _led == DC200ServiceLED.Green ? "G" : "Y";

            return string.Format("LS{0}", ledCode);
        }

        /// <summary>
        /// Sets the specific command result data.
        /// </summary>
        /// <param name="commandResult">The resulting data from the command.</param>
        protected override void SetResult(string commandResult)
        {
            // The response is not examined; true only means a reply reached this method.
            Result = true;
        }

        /// <summary>
        /// Gets a value indicating whether the command was executed
        /// successfully
        /// </summary>
        public bool Result { get; private set; }
    }
}
