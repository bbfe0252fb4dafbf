using System;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Event data for when the resolution of an unknown Streamable type is requested.
	/// </summary>
	/// <remarks>
	/// By setting <see cref="Succeeded"/> to <see langword="false"/> the
	/// <see cref="StreamableException"/> used to resolve an alternate type.
	/// </remarks>
	public sealed class ResolveAlternateStreamableTypeEventArgs
		: EventArgs
	{
		internal ResolveAlternateStreamableTypeEventArgs(Int16 streamableId)
		{
			this.StreamableId = streamableId;
			// Succeeded starts false and becomes true only through SetStreamableType with a
			// non-null type; outside code cannot set it directly.
			this.Succeeded = false;
		}

		/// <summary>
		/// Gets the ID of the Streamable type that is unknown.
		/// </summary>
		public Int16 StreamableId
		{
			get;
			private set;
		}

		/// <summary>
		/// Rather than throwing an exception, this results in the decoding
		/// of the next <see cref="IStreamable"/> created from the type that
		/// was sent, setting the <see cref="FoundStreamableType"/> directly
		/// sets the type of the streamable as well, otherwise decoding throws
		/// the exception.
		/// </summary>
		/// <param name="streamableType">The foreign runtime type that is not registered with this process.</param>
		public void SetStreamableType(Type streamableType)
		{
			// A null type is ignored and leaves any earlier result in place.
			if (streamableType != null)
			{
				this.FoundStreamableType = streamableType;
				this.Succeeded = true;
			}
		}

		/// <summary>
		/// Only the library reads the resolved type; handlers set it through SetStreamableType.
		/// </summary>
		internal Type FoundStreamableType
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the result of the resolution request. This should be set
		/// to true by the method that do the resolving.
		/// </summary>
		public bool Succeeded
		{
			get;
			private set;
		}
	}
}
