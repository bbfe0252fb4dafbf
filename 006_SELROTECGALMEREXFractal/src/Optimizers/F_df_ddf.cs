/*
 * Delegate returning a U array from x, y and a precision.
 */
namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	public delegate U[] FunctionGradient<T, U>(T x, U y, double precision);
}
