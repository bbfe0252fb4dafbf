/*
 * Callback that may clear proceed by reference, given y and x.
 */
namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	internal delegate void AdditionalStoppingCriterion (ref bool proceed,
		double[] y, double[] x);
}
