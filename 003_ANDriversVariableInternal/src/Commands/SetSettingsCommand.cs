/*
 * Sends a settings update to the device and checks the settings it echoes back. The constructor
 * stores only what the caller supplies, and GetCommandData packs those values into a
 * SettingsCommandData request. SetResult reads the one-line reply and succeeds only if every
 * supplied value matches the device's value. A setting left null is never compared, so the check
 * covers just the requested changes.
 */
using System;
using Newtonsoft.Json;
using AN.Drivers.Variable.Interfaces;
using AN.Drivers.Variable.Interfaces.Exceptions;
using AN.Drivers.Variable.Interfaces.Enums;
using AN.Drivers.Variable.Internal.Commands.BaseCommands;
using AN.Drivers.Variable.Internal.Commands.CommandData;

namespace AN.Drivers.Variable.Internal.Commands
{
    internal class SetSettingsCommand : SingleCommand<bool>
    {
        /// <summary>
        /// Each of these fields is null when the caller did not pass that setting. Null means
        /// SetResult skips the matching comparison.
        /// </summary>
        private readonly string _wliKey1;
        private readonly string _wliKey2;
        private readonly int? _userCalibrationLimit;
        private readonly int? _userVerificationLimit;
        private readonly bool? _silentMode;
        private readonly bool? _forceNoStrict;
        private readonly bool? _scanOnContact;

        public override bool HasMultilineResponse => false;
        public override string CommandDescription => "This command updates settings on the device";
        public override DriverCommand DriverCommand => DriverCommand.SetSettings;

        protected override BaseCommandData GetCommandData()
        {
            // The worklist item keys come from the constructor parameters named worklistItemLabel1
            // and worklistItemLabel2.
            return new SettingsCommandData
            {
                WorklistItemKey1 = _wliKey1,
                WorklistItemKey2 = _wliKey2,
                UserCalibrationLimit = _userCalibrationLimit,
                UserVerificationLimit = _userVerificationLimit,
                SilentMode = _silentMode,
                ForceNoStrict = _forceNoStrict,
                ScanOnContact = _scanOnContact
            };
        }

        /// <summary>
        /// Every setting is optional. A command built with only a connection has nothing to
        /// compare, so SetResult returns true for any well-formed single-line reply.
        /// </summary>
        public SetSettingsCommand(
            IVariableConnection connection,
            string worklistItemLabel1 = null,
            string worklistItemLabel2 = null,
            int? userCalibrationLimit = default(int?),
            int? userVerificationLimit = default(int?),
            bool? silentMode = default(bool?),
            bool? forceNoStrict = default(bool?),
            bool? scanOnContact = null) : base(connection)
        {
            _wliKey1 = worklistItemLabel1;
            _wliKey2 = worklistItemLabel2;
            _userCalibrationLimit = userCalibrationLimit;
            _userVerificationLimit = userVerificationLimit;
            _silentMode = silentMode;
            _forceNoStrict = forceNoStrict;
            _scanOnContact = scanOnContact;
        }
        protected override bool SetResult(string[] jsonResponse)
        {
            ThrowIfErrorResponse(jsonResponse);

            // Throws ArgumentException if the device sent more than one line.
            var response = BaseCommandData.DeserializeOneLine<SettingsCommandData>(jsonResponse);

            // Every requested setting must match the device's reply.
            Result = true;
            if (_wliKey1 != null)
            {
                // string.Equals is ordinal and false against null, so a reply that omits the key
                // counts as a mismatch.
                Result &= string.Equals(_wliKey1, response.WorklistItemKey1);
            }

            if (_wliKey2 != null)
            {
                Result &= string.Equals(_wliKey2, response.WorklistItemKey2);
            }

            if (_userCalibrationLimit != null)
            {
                // This is a lifted nullable comparison, so a reply missing the field gives 5 ==
                // null, which is false.
                Result &= _userCalibrationLimit == response.UserCalibrationLimit;
            }

            if (_userVerificationLimit != null)
            {
                Result &= _userVerificationLimit == response.UserVerificationLimit;
            }

            if (_silentMode != null)
            {
                Result &= _silentMode == response.SilentMode;
            }

            if (_forceNoStrict != null)
            {
                Result &= _forceNoStrict == response.ForceNoStrict;
            }

            if (_scanOnContact != null)
            {
                Result &= _scanOnContact == response.ScanOnContact;
            }

            return Result;
        }
    }
}
