// Stand-in for the contracts of the host program that loads the scale plug-ins (its libraries
// AN.MM.Scale.Shared and AN.InstrumentManager.Common): only the members the PMA7500 and Mettler
// plug-ins use. Plain types, no behaviour of their own.
using System;

namespace AN.InstrumentManager.Common.Enums
{
    public enum InstrumentType
    {
        Scale
    }
}

namespace AN.MM.Scale.Shared.Model
{
    using AN.InstrumentManager.Common.Enums;

    public class ScaleInfo
    {
        public string ConnectionType { get; set; }
        public string FirmwareVersion { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public InstrumentType InstrumentType { get; set; }
    }

    public enum CommandType
    {
        SetWeight,
        Tare,
        Disconnect
    }

    public class ScaleCommand
    {
        public ScaleCommand(CommandType commandType)
        {
            CommandType = commandType;
        }

        public CommandType CommandType { get; }

        public double Value { get; set; }
    }
}

namespace AN.MM.Scale.Shared.EventArgs
{
    public class WeightReceivedEventArgs : System.EventArgs
    {
        public WeightReceivedEventArgs(double weight)
        {
            Weight = weight;
        }

        public double Weight { get; }
    }
}

namespace AN.MM.Scale.Shared
{
    using AN.MM.Scale.Shared.EventArgs;
    using AN.MM.Scale.Shared.Model;

    public interface IScalePlugin
    {
        ScaleInfo Info { get; }
        bool Connected { get; }
        bool Connect();
        void Disconnect();
        void SetWeight(double value);
        void Tare();
        event EventHandler<WeightReceivedEventArgs> WeightReceived;
    }
}
