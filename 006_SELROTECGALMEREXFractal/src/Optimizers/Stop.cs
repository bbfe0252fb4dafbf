/*
 * Delegate taking an iteration count, x and y, returning a bool.
 */
namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	public delegate bool Stop<T,U>(int iter, T x, U y);
}
