/*
 * Reply holding a Result string. Cmd is not overridden here and comes from BaseCommandData.
 */
namespace AN.Drivers.Variable.Internal.Commands.CommandData
{
    internal class TestCommandData : BaseCommandData
    {
        public string Result { set; get; }

        public override string ToString()
        {
            return "cmd: " + Cmd + ", result: " + Result;
        }
    }
}
