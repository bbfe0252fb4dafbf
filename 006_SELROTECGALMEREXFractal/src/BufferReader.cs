using System;
using System.IO;
using System.Text;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Represents a <see cref="Stream"/> opened for reading.
	/// </summary>
	/// <remarks>
	/// Represents a stream opened for reading a reflection of a value, either structured
	/// or not structured, i.e. a tex, a <see cref="MemoryStream"/>, a
	/// <see cref="FileStream"/>, a <see cref="NetworkStream"/> or a
	/// composition of a Base64 stream and a <see cref="CryptoStream"/>.
	/// </remarks>
	public class BufferReader
	{
		/// <summary>
		/// The amount of lookahead cached in memory when decoding a stream.
		/// </summary>
		private const Int32 Lookahead = 1024;
		/// <summary>
		/// A cache of bytes of a decoded stream for efficient operation.
		/// </summary>
		private Byte[] b;
		/// <summary>
		/// The actual position in the byte cache of the decoded stream.
		/// </summary>
		private Int32 pos;
		/// <summary>
		/// The binary stream encoded for reflection.
		/// </summary>
		private readonly Stream input;
		/// <summary>
		/// The internal encoding converter.
		/// </summary>
		private static readonly Char[] char1 = new Char[1];
		/// <summary>
		/// The encoding applied to the stream buffer.
		/// </summary>
		private readonly Encoding encoding = Encoding.Unicode;
		/// <summary>
		/// Decodes the stream as a reflection of a structured or non-structured value.
		/// </summary>
		/// <param name="input">
		/// The <see cref="Stream"/> to decode, cannot be
		/// <see langword="null"/> or closed.
		/// </param>
		protected BufferReader(Stream input)
		{
			// The header is read straight from the stream before any caching, so the cache begins
			// at the first payload byte.
			try
			{
				if (!input.CanRead)
				{
					throw new ArgumentException("Input stream must be readable.", "input");
				}
				// The first byte identifies the stream format; any other value rejects the stream
				// before any payload is buffered.
				if (input.ReadByte() != 0x1A)
				{
					throw new StreamableException("Not a valid Fractal Streamable stream.");
				}
				// ReadByte returns -1 at end of stream, so a truncated header also fails the
				// version check.
				int streamableVersion = input.ReadByte();
				if (streamableVersion != 0)
				{
					throw new StreamableException(string.Format(
						"Streamable stream version {0} not supported.", streamableVersion));
				}
				this.input = input;
				// Invariant from here on: b holds only valid cached bytes and pos is the next
				// unread one, 0 <= pos <= b.Length.
				b = new Byte[Lookahead];
				int k = input.Read(b, 0, Lookahead);
				// Read may return fewer bytes than asked, so the cache is shrunk to what arrived;
				// a 300-byte payload leaves b with 300 bytes.
				Array.Resize<byte>(ref b, k);
				pos = 0;
			}
			catch (Exception x)
			{
				// A null input makes input.CanRead throw NullReferenceException, which is rethrown
				// here as ArgumentNullException with the original as inner exception.
				if (input == null)
				{
					throw new ArgumentNullException("input", x);
				}
				throw x;
			}
		}
		/// <summary>
		/// Gets a usable version of the <see cref="Stream"/> for <see cref="BinaryFormatter"/>.
		/// </summary>
		/// <remarks>
		/// <see cref="BinaryFormatter"/> expects the seek position to be on the last character read.
		/// </remarks>
		/// <returns>The base stream.</returns>
		internal Stream GetSeekedBaseStream()
		{
			// The stream has been read ahead by the unconsumed part of the cache; seeking back by
			// it puts the stream on the next unread byte. With b.Length 1024 and pos 100 this
			// seeks -924. The stream must support seeking.
			input.Seek(this.pos - this.b.Length, SeekOrigin.Current);
			// Marks the cache as fully consumed, so the next read refills from wherever the
			// formatter leaves the stream.
			this.pos = this.b.Length;
			return this.input;
		}
		/// <summary>
		/// Ensures that the request number of bytes is present in the buffer,
		/// throws one of a number of exceptions if it is not.
		/// </summary>
		/// <param name="request">The number of bytes to ensure.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <para>A request for a negative amount of bytes was made.</para>
		/// </exception>
		/// <exception cref="EndOfStreamException">
		/// A number of bytes requested was too large to ensure and could not be read.
		/// </exception>
		private void ensureAvailable(int request)
		{
			if (request < 0)
			{
				throw new ArgumentOutOfRangeException("request", request, "Requested count of bytes must be positive.");
			}
			// When the cache is short, the unread tail moves to the front of a new buffer sized
			// for the request plus another Lookahead. With b.Length 1024, pos 1020 and request 8:
			// available 4, new buffer 4 + 8 + 1024 = 1036.
			if (pos + request > b.Length)
			{
				var available = b.Length - pos;
				var bufferCopy = new byte[available + request + Lookahead];
				Buffer.BlockCopy(b, pos, bufferCopy, 0, available);
				pos = 0;
				var actual = input.Read(bufferCopy, available, bufferCopy.Length - available);
				// Read may return less than asked; keep reading until at least request - available
				// new bytes are in, and throw EndOfStreamException if the stream ends first.
				while (actual < request - available)
				{
					var more = input.Read(bufferCopy, available + actual, bufferCopy.Length - available - actual);
					if (more <= 0)
					{
						throw new EndOfStreamException();
					}
					actual += more;
				}
				// Trim to the bytes actually read so b.Length keeps counting only valid bytes.
				if (available + actual != bufferCopy.Length)
				{
					b = new byte[available + actual];
					Buffer.BlockCopy(bufferCopy, 0, b, 0, b.Length);
				}
				else
				{
					b = bufferCopy;
				}
			}
		}
		/// <summary>
		/// Copies a block of bytes into an array of a pointed structure.
		/// </summary>
		/// <param name="p">The address of the pointed structure.</param>
		/// <param name="request">The amount of bytes to read, must be positive.</param>
		private unsafe void read(byte* p, int request)
		{
			// After ensureAvailable returns, exactly request bytes are cached, so the loop copies
			// all of them.
			ensureAvailable(request);
			int i = 0;
			while (i < request && pos < b.Length)
			{
				*p = b[pos++];
				++i;
				++p;
			}
		}
		/// <summary>
		/// Reads a <see cref="Boolean"/> value from the stream and advances
		/// the cache by <c>1</c> byte.
		/// </summary>
		/// <returns>The <see cref="Boolean"/> value read.</returns>
		public bool ReadBoolean()
		{
			ensureAvailable(1);
			return b[pos++] != 0;
		}
		/// <summary>
		/// Reads a <see cref="Byte"/> value from the stream and advances
		/// the cache by <c>1</c> byte.
		/// </summary>
		/// <returns>The <see cref="Byte"/> value read.</returns>
		public byte ReadByte()
		{
			ensureAvailable(1);
			return b[pos++];
		}
		/// <summary>
		/// Reads a <see cref="Char"/> value from the stream and advances
		/// the cache by the length of the character read in bytes.
		/// </summary>
		/// <returns>The <see cref="Char"/> value read.</returns>
		public char ReadChar()
		{
			// With Encoding.Unicode a single char measures 2 bytes, so each char consumes 2 bytes
			// of the cache.
			var bytelen = this.encoding.GetByteCount(char1, 0, 1);
			ensureAvailable(bytelen);
			var chars = encoding.GetChars(b, pos, bytelen);
			if (chars == null || chars.Length == 0)
			{
				throw new StreamableException("Could not unstream a char.");
			}
			var ch = chars[0];
			pos += bytelen;
			return ch;
		}
		/// <summary>
		/// Reads a <see cref="Decimal"/> value from the stream and advances
		/// the cache by <c>16</c> bytes.
		/// </summary>
		/// <returns>The <see cref="Decimal"/> value read.</returns>
		public unsafe decimal ReadDecimal()
		{
			decimal val;
			read((byte*)&val, 16);
			return val;
		}
		/// <summary>
		/// Reads a <see cref="Double"/> value from the stream and advances
		/// the cache by <c>8</c> bytes.
		/// </summary>
		/// <returns>The <see cref="Double"/> value read.</returns>
		public unsafe double ReadDouble()
		{
			double val;
			read((byte*)&val, 8);
			return val;
		}
		/// <summary>
		/// Reads a <see cref="Int16"/> value from the stream and advances
		/// the cache by <c>2</c> bytes.
		/// </summary>
		/// <returns>The <see cref="Int16"/> value read.</returns>
		public unsafe short ReadInt16()
		{
			short val;
			read((byte*)&val, 2);
			return val;
		}
		/// <summary>
		/// Reads a <see cref="Int32"/> value from the stream and advances
		/// the cache by <c>4</c> bytes.
		/// </summary>
		/// <returns>The <see cref="Int32"/> value read.</returns>
		public unsafe int ReadInt32()
		{
			int val;
			read((byte*)&val, 4);
			return val;
		}
		/// <summary>
		/// Reads a <see cref="Int64"/> value from the stream and advances
		/// the cache by <c>8</c> bytes.
		/// </summary>
		/// <returns>The <see cref="Int64"/> value read.</returns>
		public unsafe long ReadInt64()
		{
			long val;
			read((byte*)&val, 8);
			return val;
		}
		/// <summary>
		/// Reads a <see cref="DateTime"/> value from the stream and advances
		/// the cache by <c>8</c> bytes.
		/// </summary>
		/// <returns>The <see cref="DateTime"/> value read.</returns>
		public unsafe DateTime ReadDateTime()
		{
			long dt;
			read((byte*)&dt, 8);
			return fromBinary(dt);
		}
		/// <summary>
		/// Converts encoded ticks to a <see cref="DateTime"/>; negative ticks
		/// denote a local time.
		/// </summary>
		/// <param name="dt">The encoded time.</param>
		/// <returns>The <see cref="DateTime"/> decoded.</returns>
		private DateTime fromBinary(long dt)
		{
			// A negative value carries UTC ticks negated for a local time; they are restored to
			// UTC and converted back to local time.
			if (dt < 0)
			{
				return new DateTime(-dt, DateTimeKind.Utc).ToLocalTime();
			}
			else
			{
				return new DateTime(dt, DateTimeKind.Utc);
			}
		}
		/// <summary>
		/// Reads a <see cref="SByte"/> value from the stream and advances
		/// the cache by <c>1</c> byte.
		/// </summary>
		/// <returns>The <see cref="SByte"/> value read.</returns>
		[CLSCompliant(false)]
		public sbyte ReadSByte()
		{
			ensureAvailable(1);
			// The unchecked cast reinterprets the byte, so 200 becomes -56.
			return unchecked((sbyte)(b[pos++] & 0xFF));
		}
		/// <summary>
		/// Reads a <see cref="Single"/> value from the stream and advances
		/// the cache by <c>4</c> bytes.
		/// </summary>
		/// <returns>The <see cref="Single"/> value read.</returns>
		public unsafe float ReadSingle()
		{
			float val;
			read((byte*)&val, 4);
			return val;
		}
		/// <summary>
		/// Reads a <see cref="String"/> value from the stream.
		/// </summary>
		/// <remarks>
		/// Reads a <see cref="Boolean"/> <c>length</c>, then if the
		/// <c>length</c> is <see langword="true"/> advances the cache
		/// by the number of bytes representing the string object.
		/// </remarks>
		public string ReadString()
		{
			// A leading false stands for null, so null and "" stay distinct: "" is true followed
			// by length 0.
			if (!ReadBoolean())
			{
				return null;
			}
			// The length counts bytes, not chars: "abc" in UTF-16 is 6 bytes.
			var usedbytelen = ReadInt32();
			if (usedbytelen < 0)
			{
				throw new StreamableException("String stream stings.");
			}
			this.ensureAvailable(usedbytelen);
			var ret = encoding.GetString(b, pos, usedbytelen);
			pos += usedbytelen;
			return ret;
		}
		/// <summary>
		/// Reads a <see cref="UInt16"/> value from the stream and advances
		/// the cache by <c>2</c> bytes.
		/// </summary>
		/// <returns>The <see cref="UInt16"/> value read.</returns>
		[CLSCompliant(false)]
		public unsafe UInt16 ReadUInt16()
		{
			ushort val;
			read((byte*)&val, 2);
			return val;
		}
		/// <summary>
		/// Reads a <see cref="UInt32"/> value from the stream and advances
		/// the cache by <c>4</c> bytes.
		/// </summary>
		/// <returns>The <see cref="UInt32"/> value read.</returns>
		[CLSCompliant(false)]
		public unsafe UInt32 ReadUInt32()
		{
			uint val;
			read((byte*)&val, 4);
			return val;
		}
		/// <summary>
		/// Reads a <see cref="UInt64"/> value from the stream and advances
		/// the cache by <c>8</c> bytes.
		/// </summary>
		/// <returns>The <see cref="UInt64"/> value read.</returns>
		[CLSCompliant(false)]
		public unsafe UInt64 ReadUInt64()
		{
			UInt64 val;
			read((byte*)&val, 8);
			return val;
		}
	}
}
