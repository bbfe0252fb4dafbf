using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    /// <summary>
    /// The class that defines the IP command for setting the calibration LED of SelveRa spectrophotometers.
    /// </summary>
    /// <remarks>
    /// This command will block until the result has been received or an error is found.
    /// </remarks>
    public class SetCalibrationLEDCommand : SingleCommand, ICommandWithResult<bool>
    {
        /// <summary>
        /// Only GreenLED is tested; every other value lights the red LED.
        /// </summary>
        private readonly DC200CalibrationLED _led;

        /// <summary>
        /// Initializes a new SetCalibrationLEDCommand instance.
        /// </summary>
        /// <param name="connection">Connection containing details for connecting to the instrument.</param>
        /// <param name="led">LED color to set.</param>
        /// <param name="trials">The number of time to verify if the data is available.</param>
        public SetCalibrationLEDCommand(SelveRaConnection connection, DC200CalibrationLED led, int trials = 50)
            : base(connection, trials)
        {
            _led = led;
        }

        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public override string CommandDescription
        {
            get { return "This command will control the calibration LED on the DC200 device only!"; }
        }

        /// <summary>
        /// Gets the device command associated with the command object.
        /// </summary>
        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.SetCalibrationLED; }
        }

        /// <summary>
        /// Returns the text of the command object.
        /// </summary>
        /// <returns>The command text to send to the device.</returns>
        protected override string GetCommandObject()
        {
            // Any value other than GreenLED sends R, so new enum members would turn on red.
            string ledCode = _led == DC200CalibrationLED.Green ? "G" : "R";

            return string.Format("LC{0}", ledCode);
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
