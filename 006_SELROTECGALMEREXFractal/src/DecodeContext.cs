using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents the context of a stream open for reading.
	/// </summary>
	/// <remarks>
	/// Represents a buffered stream open for reading a reflection of a value,
	/// either structured or not structured, i.e. a tex, a memory stream, a file
	/// stream, a network stream or a composition of a Base64 stream and a crypto
	/// stream.
	/// </remarks>
	public class DecodeContext : BufferReader
	{
		/// <summary>
		/// Tracks the class instances in the order they were written to the stream.
		/// </summary>
		private readonly Dictionary<Int32, Object> dictionary;
		/// <summary>
		/// Caches the <see cref="MethodInfo"/> to <see cref="IStreamable"/>.Decode() methods  
		/// </summary>
		private static readonly Dictionary<Type, MethodInfo> decoders = new Dictionary<Type, MethodInfo>();
		/// <summary>
		/// A <see cref="BinaryFormatter"/> for <see cref="Serializable"/> objects.
		/// </summary>
#pragma warning disable SYSLIB0011 // the fallback for [Serializable] types that are not IStreamable, as written
		internal static readonly BinaryFormatter formatter = new BinaryFormatter();
#pragma warning restore SYSLIB0011
		/// <summary>
		/// Parameter array for <see cref="MethodInfo.Invoke()"/>. 
		/// </summary>
		private readonly object[] thisObject;
		/// <summary>
		/// Creates an instance of <see cref="DecodeContext"/> that allows the unstreaming
		/// of a stream, either structured or not structured.
		/// </summary>
		/// <param name="input">
		/// The <see cref="Stream"/> to decode, :cannot be <see langword="null"/> or closed.
		/// </param>
		public DecodeContext(Stream input)
			: base(input)
		{
			// Key 0 is reserved for null, so Add numbers objects from 1 in insertion order,
			// matching EncodeContext.
			this.dictionary = new Dictionary<Int32, Object>();
			this.dictionary.Add(0, null);
			// One argument array is reused for every reflective Decode(DecodeContext) call.
			this.thisObject = new Object[1] { this };
		}
		/// <summary>
		/// Adds a dictionary key for object unstreaming.
		/// </summary>
		/// <param name="item">An instance to track.</param>
		public void Add(Object item)
		{
			// Keys come from Count, so with 0 reserved the first object gets 1, the next 2.
			// Objects must be added in the same order the encoder added them.
			this.dictionary.Add(this.dictionary.Count, item);
		}
		/// <summary>
		/// Gets an object for a key, or <see langword="null"/>
		/// if the no object corresponds to that key.
		/// </summary>
		/// <param name="key">The dictionary key.</param>
		/// <returns>The object instance or null for the key.</returns>
		public Object this[Int32 key]
		{
			get
			{
				Object item;
				// An unknown key yields null, not an exception.
				this.dictionary.TryGetValue(key, out item);
				return item;
			}
		}
		/// <summary>
		/// Decodes a new instance of T with the data in the stream.
		/// </summary>
		/// <typeparam name="T">The object type for instance creation.</typeparam>
		/// <param name="item">Will be assigned the created instance.</param>
		/// <exception cref="StreamableException">
		/// an attempt was made to read an object type that was not <see cref="Streamable">
		/// registered</see> with a registered stream ID.
		/// </exception>
		public void Decode<T>(out T item)
		{
			item = this.Decode<T>();
		}
		/// <summary>
		/// Decodes a new instance of T with the data in the stream.
		/// </summary>
		/// <typeparam name="T">The object type for instance creation.</typeparam>
		/// <returns>The new instance of the object streamed.</returns>
		public T Decode<T>()
		{
			Type t = typeof(T);
			if (t.IsPrimitive)
			{
				switch (Type.GetTypeCode(t))
				{
					case TypeCode.Boolean: return (T)(Object)this.ReadBoolean();
					case TypeCode.Byte: return (T)(Object)this.ReadByte();
					case TypeCode.Char: return (T)(Object)this.ReadChar();
					case TypeCode.DateTime: return (T)(Object)new DateTime(this.ReadInt64());
					case TypeCode.DBNull: return (T)(Object)DBNull.Value;
					case TypeCode.Decimal: return (T)(Object)this.ReadDecimal();
					case TypeCode.Double: return (T)(Object)this.ReadDouble();
					case TypeCode.Empty: return (T)(Object)null;
					case TypeCode.Int16: return (T)(Object)this.ReadInt16();
					case TypeCode.Int32: return (T)(Object)this.ReadInt32();
					case TypeCode.Int64: return (T)(Object)this.ReadInt64();
					case TypeCode.Object: return (T)new Object();
					case TypeCode.SByte: return (T)(Object)this.ReadSByte();
					case TypeCode.Single: return (T)(Object)this.ReadSingle();
					case TypeCode.String: return (T)(Object)this.ReadString();
					case TypeCode.UInt16: return (T)(Object)this.ReadUInt16();
					case TypeCode.UInt32: return (T)(Object)this.ReadUInt32();
					case TypeCode.UInt64: return (T)(Object)this.ReadUInt64();
					default: throw new StreamableException("Can't decode a " + t);
				}
			}
			else
			{
				// Non-primitive values start with an Int16 type key. A negative key skips the
				// registry and keeps T; EncodeContext writes -1 for Product.
				Int16 typekey = this.ReadInt16();
				if (typekey >= 0 && !Streamable.TryGetStreamableType(typekey, out t))
				{
					throw new StreamableException(typekey);
				}

				try
				{
					MethodInfo decoder;
					// The cache of Decode methods found by reflection is static and shared by all
					// contexts.
					if (decoders.TryGetValue(t, out decoder))
					{
						return (T)decoder.Invoke(null, thisObject);
					}
					else
					{
						IStreamableSurrogate currentSurrogate;
						// Surrogates are consulted only for non-negative keys and before any
						// reflection lookup.
						if (typekey >= 0 && Streamable.Surrogates.TryGetValue(typekey, out currentSurrogate))
						{
							return (T)currentSurrogate.Decoder(this);
						}
						else
						{
							decoder = t.GetMethod("Decode", new Type[] { typeof(DecodeContext) });
							if (decoder != null)
							{
								decoders.Add(t, decoder);
								return (T)decoder.Invoke(null, thisObject);
							}
							else
							{
								// This mirrors the EncodeContext fallback. A negative key means a
								// BinaryFormatter payload follows in the base stream; any other
								// key refers back to an earlier object, and 0 gives null.
								var dictionaryKey = this.ReadInt32();
								if (dictionaryKey < 0)
								{
									var value = (T)formatter.Deserialize(GetSeekedBaseStream());
									// Added after deserializing, in the same order the encoder
									// adds, so later back-references resolve to this instance.
									this.Add(value);
									return value;
								}
								else
								{
									return (T)this[dictionaryKey];
								}
							}
						}
					}
				}
				catch (TargetInvocationException x)
				{
					// Unwraps the reflection wrapper so callers see the exception that the Decode
					// method threw.
					throw x.InnerException;
				}
			}
		}
	}
}
