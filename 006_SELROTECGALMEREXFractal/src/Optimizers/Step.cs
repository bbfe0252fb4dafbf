/*
 * Delegate that receives a T value and returns nothing.
 */
namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	public delegate void Step<T>(T x);
}
