using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Requests instrument capability and returns it in a more readable format.
    /// Returns <see cref="SelveRaCapabilities"/> class.
    /// </summary>
    /// <seealso cref="T:AN.Drivers.SelveRa.Commands.BaseCommands.SingleCommand" />
    /// <seealso cref="T:AN.Drivers.SelveRa.Commands.BaseCommands.ICommandWithResult{AN.Drivers.SelveRa.Info.SelveRaCapabilities}" />
    public class GetInstrumentCapabilities:SingleCommand, ICommandWithResult<SelveRaCapabilities>
    {
        /// <summary>
        /// Gets the command result.
        /// </summary>
        /// <value>
        /// The result of command, or null if the response was not valid.
        /// </value>
        public SelveRaCapabilities? Result { get; private set; }
        
        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="T:AN.Drivers.SelveRa.Commands.GetInstrumentCapabilities" /> class.
        /// </summary>
        /// <param name="connection">The connection to a connected SelveRa instrument.</param>
        public GetInstrumentCapabilities(SelveRaConnection connection) : base(connection)
        {
        }

        /// <inheritdoc />
        public override string CommandDescription => "This command returns the capabilities of the instrument.";

        /// <inheritdoc />
        public override DriverCommand DriverCommand => DriverCommand.GetInstrumentCapabilities;

        /// <inheritdoc />
        protected override string GetCommandObject() => "H   ";

        /// <inheritdoc />
        protected override void SetResult(string commandResult)
        {
            // A response shorter than 40 characters gives a null Result, not a padded object.
            var instrumentCapabilities = new SelveRaCapabilities(commandResult);
            Result = instrumentCapabilities.Valid ? instrumentCapabilities : null;
        }
    }
}
