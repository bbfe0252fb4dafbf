using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a <see cref="Stream"/> opened for writing.
	/// </summary>
	/// <remarks>
	/// Represents a stream opened for writing a reflection of a value,
	/// either structured or not structured, i.e. a tex, a <see cref="MemoryStream"/>,
	/// a <see cref="FileStream"/>, a <see cref="NetworkStream"/>
	/// or a composition of a Base64 stream and a <see cref="CryptoStream"/>.
	/// </remarks>
	public class EncodeContext : BufferWriter
	{
		/// <summary>
		/// Tracks the class instances in the order they were written to the stream.
		/// </summary>
		private readonly Dictionary<Object, Int32> dictionary;

		/// <summary>
		/// Creates an instance of <see cref="EncodeContext"/> that allows the streaming
		/// of a value as a stream, either structured or not structured.
		/// </summary>
		/// <param name="output">
		/// The destination <see cref="Stream"/>, cannot be <see langword="null"/> or closed.
		/// </param>
		public EncodeContext(Stream output)
			: base(output)
		{
			this.dictionary = new Dictionary<Object, Int32>();
			// The boxed 0 entry makes Count start at 1, so the first added object gets key 1, as
			// in DecodeContext; null itself is answered by the indexer before any lookup.
			this.dictionary.Add(0, 0);
		}

		/// <remarks>
		/// Duplicate objects ideally should change the ID's above 0 but by the time
		/// the duplicate is detected a number may have already been written to the 
		/// stream and it would be too late to seek back and change the number.
		/// </remarks>
		/// <summary>
		/// Adds a dictionary key for object unstreaming.
		/// </summary>
		/// <param name="item">An instance to track.</param>
		public void Add(Object item)
		{
			// Adding the same instance twice throws ArgumentException for the duplicate key.
			this.dictionary.Add(item, this.dictionary.Count);
		}

		/// <summary>
		/// Gets a key corresponding to the object in this stream,
		/// <c>0</c> is returned if the object is <see langword="null"/>,
		/// <c>-1</c> is returned if the object was not added.
		/// </summary>
		/// <param name="item">The object in the stream.</param>
		/// <returns>The key for the object or -1 if the object was not in the stream.</returns>
		public Int32 this[Object item]
		{
			get
			{
				if (item == null)
				{
					return 0;
				}
				Int32 item2;
				if (this.dictionary.TryGetValue(item, out item2))
				{
					return item2;
				}
				// -1 tells Encode that a full payload has to follow.
				return -1;
			}
		}

		/// <summary>
		/// Encodes the given item.
		/// </summary>
		/// <typeparam name="T">The type of the item to encode.</typeparam>
		/// <param name="item">Object copied to the stream.</param>
		/// <returns>A boolean value indicating a previously written instance.</returns>
		/// <exception cref="StreamableException">
		/// An attempt was made to write a <see cref="Type"/> that has not
		/// been <see cref="Streamable.Register(Type, Int16)">registered</see>
		/// with a Streamable ID key, or the objects <see cref="Streamable.Encode"/>
		/// method does not write the Streamable ID key.
		/// </exception>
		public bool Encode<T>(T item)
		{
			Type t = typeof(T);
			var ret = false;
			if (t.IsPrimitive)
			{
				switch (Type.GetTypeCode(t))
				{
					case TypeCode.Empty:
					case TypeCode.Object:
					case TypeCode.DBNull:
						break;
					case TypeCode.Boolean: this.Write((Boolean)(Object)item); break;
					case TypeCode.Byte: this.Write((Byte)(Object)item); break;
					case TypeCode.Char: this.Write((Char)(Object)item); break;
					case TypeCode.DateTime: this.Write(((DateTime)(Object)item).Ticks); break;
					case TypeCode.Decimal: this.Write((Decimal)(Object)item); break;
					case TypeCode.Double: this.Write((Double)(Object)item); break;
					case TypeCode.Int16: this.Write((Int16)(Object)item); break;
					case TypeCode.Int32: this.Write((Int32)(Object)item); break;
					case TypeCode.Int64: this.Write((Int64)(Object)item); break;
					case TypeCode.SByte: this.Write((SByte)(Object)item); break;
					case TypeCode.Single: this.Write((Single)(Object)item); break;
					case TypeCode.String: this.Write((String)(Object)item); break;
					case TypeCode.UInt16: this.Write((UInt16)(Object)item); break;
					case TypeCode.UInt32: this.Write((UInt32)(Object)item); break;
					case TypeCode.UInt64: this.Write((UInt64)(Object)item); break;
					default: throw new StreamableException("Can't encode a " + t);
				}
			}
			else
			{
				if (item != null)
				{
					// Non-null items use their runtime type, so a derived type is keyed by its own
					// registration; null keeps T.
					t = item.GetType();
				}
				Int16 typekey;
				if (t == typeof(Product))
				{
					// Product always gets -1, bypassing the registry and surrogates.
					typekey = -1;
				}
				else
				{
					var type = Streamable.Types.IndexOfValue(t);
					// A type not in Types gives a negative index, and that index is written as the
					// key.
					typekey = type >= 0 ? Streamable.Types.Keys[type] : (Int16)type;
				}
				// The type key always comes first; the decoder reads it before choosing how to
				// decode.
				this.Write(typekey);
				IStreamable strm = item as IStreamable;
				if (strm != null)
				{
					ret = strm.Encode(this);
				}
				else
				{
					IStreamableSurrogate currentSurrogate;
					if (typekey >= 0 && Streamable.Surrogates.TryGetValue(typekey, out currentSurrogate))
					{
						ret = currentSurrogate.Encoder(this, item);
					}
					else
					{
						// Writes 0 for null, a positive key for an instance already written, or -1
						// when a BinaryFormatter payload follows.
						var key = this[item];
						Write(key);
						ret = key >= 0;
						if (!ret)
						{
							// The flushed base stream puts buffered bytes ahead of the formatter
							// output. The item is added only afterwards, which keeps the numbering
							// aligned with the decoder.
							DecodeContext.formatter.Serialize(this.GetFlushedBaseStream(), item);
							this.Add(item);
						}
					}
				}
			}
			// true means the item was written only as a reference to an earlier instance.
			return ret;
		}
	}
}
