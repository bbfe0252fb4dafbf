using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    /// <summary>
    /// The class that defines the IP command for extracting white reference data from the spectrophotometers.
    /// </summary>
    /// <remarks>
    /// This command will block until the result has been received or an error is found.
    /// </remarks>
	public class ExtractWhiteReferenceCommand : SingleCommand, ICommandWithResult<SelveRaMeasurement>
	{
        #region Private members
        /// <summary>
        /// Passed on when the stored reference is parsed; the command text sent to the device does
        /// not depend on it.
        /// </summary>
        private readonly SpecularComponent _specularComponent;
        #endregion Private members

        #region Constructor
        /// <summary>
        /// Initializes a new ExtractWhiteReferenceCommand instance.
        /// </summary>
        /// <param name="connection">The connection the command will operate on.</param>
        /// <param name="specularComponent">The specular settings for the reference to extract.</param>
        /// <param name="trials">The number of time to verify if the data is available.</param>
        public ExtractWhiteReferenceCommand(SelveRaConnection connection, SpecularComponent specularComponent, int trials = 50)
            : base(connection, trials)
        {
            // Trials defaults to 50 and is passed unchanged to the SingleCommand base.
            _specularComponent = specularComponent;
        }
        #endregion Constructor

        #region Public properties
        /// <summary>
        /// Gets the description of the command.
        /// </summary>
        public override string CommandDescription
        {
            get { return "This command will extract the reference data from the device"; }
        }

        /// <summary>
        /// Gets the device command associated with the command object.
        /// </summary>
        public override DriverCommand DriverCommand
        {
            get { return DriverCommand.ExtractWhiteReference; }
        }

        /// <summary>
        /// Returns the text of the command object.
        /// </summary>
        /// <returns>The command text to send to the device.</returns>
        protected override string GetCommandObject()
        {
            // A fixed four-character command; the specular setting is applied only while the reply
            // is parsed.
            return "X   ";
        }
        #endregion Public properties

        #region Public methods
        /// <summary>
        /// Sets the specific command result data.
        /// </summary>
        /// <param name="commandResult">The resulting data from the command.</param>
        protected override void SetResult(string commandResult)
        {
            // No length or status check is done here, so how empty or malformed data is handled
            // depends on LoadReferenceData.
            Result = SelveRaMeasurement.LoadReferenceData(commandResult, _specularComponent);
        }

        /// <summary>
        /// Gets the resulting data of the command.
        /// </summary>
        public SelveRaMeasurement Result { get; private set; }
        #endregion Public methods
    }
}
