/*
 * Declares surrogate encode and decode hooks for streaming items, plus a set of process outcome
 * codes.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	public partial interface IStreamable
	{
	}
	
	public interface IStreamableSurrogate
	{
		bool Encoder (EncodeContext context, object item);
		
		object Decoder (DecodeContext context);
	}
	
	public enum ProcessResult
	{
		None,
		Okay,
		Cancel,
		Abort,
		Retry,
		Ignore
	}
}
