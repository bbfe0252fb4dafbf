/*
 * Checks whether measurements can be combined and averages them under a name.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	public interface ICanAverage
	{
		bool IsComparable(bool @throw, IMeasurement a, IMeasurement b);
		IMeasurement Average(bool @throw, string name, params IMeasurement[] measurements);
	}
}
