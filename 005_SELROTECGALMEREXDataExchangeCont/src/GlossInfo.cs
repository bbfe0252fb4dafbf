/*
 * Pairs an integer angle with a double value and carries no serialization attributes.
 */
namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
    public class GlossInfo
    {
        public int Angle { get; set; }

        public double Value { get; set; }
    }
}
