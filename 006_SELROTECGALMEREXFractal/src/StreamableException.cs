using System;
using System.IO;
using System.Runtime.Serialization;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Exception raised in Streamable exceptional circumstances.
	/// </summary>
	[Serializable]
	public sealed class StreamableException
		: Exception
	{
		#region Constructors

		/// <summary>
		/// Creates a <see cref="StreamableException"/> instance.
		/// </summary>
		public StreamableException()
			: base()
		{
		}

		/// <summary>
		/// Creates a <see cref="StreamableException"/> instance for an unstreaming
		/// exception (stream corruption, decoding a different type than encoded).
		/// </summary>
		/// <param name="key">ID of the Type that that corrupted the stream.</param>
		public StreamableException(int key)
			: base("Stream contains unregistered key: " + key)
		{
			// The key is kept both as a property and in Data under "Streamable Key", so code that
			// only walks Data still sees it.
			this.Data.Add("Streamable Key", this.Key = key);
		}

		/// <summary>
		/// Creates a <see cref="StreamableException"/> instance for an unstreaming
		/// exception that has no appropriate Streamable id key.
		/// </summary>
		/// <param name="message">An exception message.</param>
		public StreamableException(string message)
			: base(message)
		{
			// -1 marks a message-only exception with no key; the parameterless constructor leaves
			// Key at 0.
			this.Key = -1;
		}

		#endregion

		/// <summary>
		/// Gets the Streamable ID key (if any) that could be the
		/// cause of an unstreaming exception.
		/// </summary>
		public int Key
		{
			get;
			private set;
		}

		/// <summary>
		/// Writes the <see cref="StreamableException"/> instance data
		/// into serialization info.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Destination context for serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Key is added after the base data, so it travels with the serialized exception.
			info.AddValue("Key", this.Key);
		}

	}
}
