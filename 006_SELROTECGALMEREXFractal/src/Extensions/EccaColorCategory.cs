/*
 * Lists five numbered color categories followed by an Unknown value.
 */
namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	public enum EccaColorCategory
	{
		Category1,
		Category2,
		Category3,
		Category4,
		Category5,
		Unknown
	}
}
