/*
 * Gives tagged data an integer ID and a list of Tag entries.
 */
namespace SELROTEC.GALMEREX.Fractal.Data
{
	public interface ITaggedData
	{
		int ID { get; }
		System.Collections.Generic.List<Tag> Tags { get; }
	}
}
