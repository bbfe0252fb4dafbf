/*
 * Sends an aperture-change command and turns the instrument's status reply into the result.
 * GetCommandObject builds a four-character command whose second letter encodes the aperture, and
 * adds a 'Z' prefix when the connection reports an extended status. SetResult checks the reply,
 * throws on any reported aperture error, and polls the status until the requested aperture appears
 * or five attempts pass.
 */
using System;
using AN.Drivers.SelveRa.Commands.BaseCommands;
using AN.Drivers.SelveRa.Driver;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Exceptions;
using AN.Drivers.SelveRa.Info;

namespace AN.Drivers.SelveRa.Commands
{
    public class SetApertureSizeCommand : SingleCommand, ICommandWithResult<ISelveRaStatus>
    {
        private readonly ApertureSetting _apertureSize;
        public ISelveRaStatus Result { get; private set; }
        /// <summary>
        /// Holds the most recently built command string; GetCommandObject rebuilds it on each call.
        /// </summary>
        private string _command;

        public SetApertureSizeCommand(SelveRaConnection connection, ApertureSetting apertureSize) : base(connection)
        {
            _apertureSize = apertureSize;
        }

        public override string CommandDescription => "This command sets the aperture size.";

        public override DriverCommand DriverCommand => DriverCommand.SetApertureSize;

        protected override string GetCommandObject()
        {
            // An aperture not listed below leaves the template 'AN  ' unchanged.
            _command = "AN  ";
            switch (_apertureSize)
            {
                case ApertureSetting.USAV:
                    _command = _command.Replace('N', 'U');
                    break;
                case ApertureSetting.SAV:
                    _command = _command.Replace('N', 'S');
                    break;
                case ApertureSetting.XLAV:
                    _command = _command.Replace('N', 'X');
                    break;
                case ApertureSetting.MAV:
                    _command = _command.Replace('N', 'M');
                    break;
                case ApertureSetting.XUSAV:
                    _command = _command.Replace('N', 'A');
                    break;
            }

            if (InstrumentConnection.InstrumentSetupInformation.InstrumentStatus is ISelveRaStatusExtended)
                return "Z" + _command;
            return _command;
        }
        protected override void SetResult(string commandResult)
        {
            // Replies shorter than 20 characters are rejected before SelveRaStatusFactory parses
            // them.
            if (string.IsNullOrEmpty(commandResult) || commandResult.Length < 20)
                throw new SelveRaException($"The resulting data of command <{DriverCommand}> did not contain the expected data.");
            var status = SelveRaStatusFactory.GetStatus(commandResult);

            if (status.ApertureError != ApertureErrorCode.NoError)
            {
                switch (status.ApertureError)
                {
                    case ApertureErrorCode.SizeNotSupprted:
                        throw new SelveRaException($"Aperture size '{_apertureSize}' is not supported");
                    case ApertureErrorCode.TimeOut:
                        throw new SelveRaException("Timeout occured while setting the aperture size.");
                    default:
                        throw new SelveRaException($"Set Aperture '{_apertureSize}' failed: reason {status.ApertureError}");
                }
            }
            if (status.Aperture != _apertureSize) //if we cant see the set aperture in the current instrument state then read status again
            {
                // Each poll waits 3 seconds and sends 'S   ' through SerialDeviceDriver.Instance
                // rather than this command's connection, so a mismatch can delay the result by up
                // to 15 seconds. If no poll matches, the last status is still stored and no error
                // is raised.
                for (var i = 0; i < 5; i++)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));
                    status = SelveRaStatusFactory.GetStatus(SerialDeviceDriver.Instance.ExecuteCommand("S   "));
                    if (status.Aperture == _apertureSize)
                        break;
                }
            }
            Result = status;
        }
    }
}
