/*
 * Generic one-argument delegate mapping a T value to a U.
 */
namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	public delegate U Function<T, U>(T x);
}
