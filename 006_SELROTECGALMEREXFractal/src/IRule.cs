/*
 * Defines a rule that may replace the referenced Mixture and returns a Boolean.
 */
using System;
namespace SELROTEC.GALMEREX.Fractal
{
	public interface IRule
	{
		Boolean Apply(ref Mixture mix);
	}
}
