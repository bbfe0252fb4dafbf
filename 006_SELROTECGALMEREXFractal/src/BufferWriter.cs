/*
 * Accumulates values as their raw in-memory bytes in a growable array and passes them to a
 * writable stream. The constructor writes two header bytes to the stream and allocates a 64-byte
 * buffer. Each Write overload appends at pos, calling EnsureCapacity or dump first when the bytes
 * would not fit. doStream moves pending bytes to the stream and resets pos; Flush, Dispose, Close
 * and GetFlushedBaseStream all go through it. Strings are written as a presence flag, then a byte
 * length, then UTF-16 bytes.
 */
using System;
using System.IO;
using System.Text;

namespace SELROTEC.GALMEREX.Fractal
{
  public class BufferWriter: IDisposable
  {
    private readonly System.Text.Encoding encoding;
    private byte[] b;
    private int pos;
    private const uint MinimumGrow = 64;
    private readonly Stream output;
    private const int VeryBig = 4194304;

    /// <summary>
    /// A null stream makes the CanWrite check throw; the catch turns that into
    /// ArgumentNullException, keeping the original as the inner exception.
    /// </summary>
    protected BufferWriter(Stream output)
    {
      try
      {
        if (!output.CanWrite) throw new ArgumentException("Output stream must be writable.", "output");
        output.WriteByte(BufferWriter.v26b0);
        output.WriteByte(BufferWriter.v0b0);
        encoding = System.Text.Encoding.Unicode;
        this.output = output;
        b = new byte[MinimumGrow];
        pos = 0;
      }
      catch (Exception ex)
      {
        throw output == null ? new ArgumentNullException("output", ex) : ex;
      }
    }
    #region XSFlags
    private const byte v26b0 = (byte)26;
    private const byte v0b0 = (byte)0;
    #endregion
    #region Dispose
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
      Flush();
    }
    #endregion
    public void Flush()
    {
      doStream();
      if (output != null) output.Flush();
    }
    public virtual void Close()
    {
      Dispose(true);
    }
    /// <summary>
    /// Flushing first means the returned stream already holds every byte written so far.
    /// </summary>
    internal Stream GetFlushedBaseStream()
    {
      Flush();
      return output;
    }
    /// <summary>
    /// writes the pending bytes to the underlying stream.
    /// </summary>
    private void doStream()
    {
      if (output == null) throw new StreamableException("Internal stream was already disposed by calling Dispose().");
      if (pos > 0)
      {
        output.Write(b, 0, pos);
        pos = 0;
      }
    }
    /// <summary>
    /// The new size is the larger of the needed size and the current length plus
    /// Helper.Faster.ISqrt(b.Length), the second value capped at VeryBig. For example, with length
    /// 64, pos 60 and increment 10, the new size is at least 70.
    /// </summary>
    private void EnsureCapacity(int increment)
    {
      #region Contract
      if (increment < 0) throw new ArgumentOutOfRangeException("increment", increment, "Ensured increment in capacity must be positive.");
      #endregion // Contract
      int doing = pos + increment;
      if (doing > b.Length)
      {
        // either bail out to stream or increase capacity
        if (doing > VeryBig)
        {
          // Pending bytes go to the stream first, so pos becomes 0 and the needed size shrinks to
          // just the increment. An increment above VeryBig still grows the array past that limit.
          doStream();
          doing = pos + increment;
        }
        int discrepancy1 = Helper.Faster.ISqrt(b.Length);
        doing = Math.Max(doing, Math.Min(b.Length + discrepancy1, VeryBig));
        if (doing != b.Length) Array.Resize(ref b, doing);
      }
    }
    private unsafe void dump(byte* p, int bytes)
    {
      #region Contract
      if (0 > bytes) throw new ArgumentOutOfRangeException("bytes", bytes, "Count of bytes to write must be positive.");
      #endregion //Contract
      if (pos + bytes > b.Length) EnsureCapacity(bytes);
      // The pos bound stops the copy at the array end, so it cannot overrun the buffer.
      for (int i = 0; i < bytes && pos < b.Length; i++) b[pos++] = *p++;
    }
    #region Write(...)
    public void Write(bool value)
    {
      if (pos + 1 > b.Length) EnsureCapacity(1);
      b[pos++] = value ? ((byte)1) : (byte)0;
    }
    public void Write(byte value)
    {
      if (pos + 1 > b.Length) EnsureCapacity(1);
      b[pos++] = value;
    }
    /// <summary>
    /// The byte count that the encoding reports for this single char decides how many of the char's
    /// raw bytes are copied.
    /// </summary>
    public unsafe void Write(char value)
    {
      int doing = encoding.GetByteCount(&value, 1);
      if (0 < doing) dump((byte*)&value, doing);
    }
    public unsafe void Write(decimal value)
    {
      dump((byte*)&value, 0x10);
    }
    public unsafe void Write(double value)
    {
      dump((byte*)&value, 8);
    }
    public unsafe void Write(short value)
    {
      dump((byte*)&value, 2);
    }
    public unsafe void Write(int value)
    {
      dump((byte*)&value, 4);
    }
    public unsafe void Write(long value)
    {
      dump((byte*)&value, 8);
    }
    public unsafe void Write(DateTime value)
    {
      long x = toBinary(value);
      dump((byte*)&x, 8);
    }
    /// <summary>
    /// Local times are stored as negated UTC ticks, so the sign tells them apart from other kinds,
    /// which keep their own ticks.
    /// </summary>
    private static long toBinary(DateTime dt)
    {
      if (dt.Kind != DateTimeKind.Local) return dt.Ticks;
      return -dt.ToUniversalTime().Ticks;
    }
    [CLSCompliant(false)]
    public void Write(sbyte value)
    {
      if (pos + 1 > b.Length) EnsureCapacity(1);
      b[pos++] = (byte)(value & 0xFF);
    }
    public unsafe void Write(float value)
    {
      dump((byte*)&value, 4);
    }
    /// <summary>
    /// A null string is written as a single false byte. Otherwise a true byte comes first, then the
    /// encoded byte count as an int, then the bytes.
    /// </summary>
    public void Write(string value)
    {
      if (value == null) 
      {
        Write(false);
        return;
      }
      Write(true);
      byte[] bytes = encoding.GetBytes(value);
      Write(bytes.Length);
      Write(bytes);
    }
    [CLSCompliant(false)]
    public unsafe void Write(ushort value)
    {
      dump((byte*)&value, 2);
    }
    [CLSCompliant(false)]
    public unsafe void Write(uint value)
    {
      dump((byte*)&value, 4);
    }
    [CLSCompliant(false)]
    public unsafe void Write(ulong value)
    {
      dump((byte*)&value, 8);
    }
    /// <summary>
    /// A null buffer fails when Length is read, and the catch rethrows that as
    /// ArgumentNullException.
    /// </summary>
    public void Write(byte[] buffer)
    {
      try
      {
        if (pos + buffer.Length > b.Length) EnsureCapacity(buffer.Length);
        Buffer.BlockCopy(buffer, 0, b, pos, buffer.Length);
        pos += buffer.Length;
      }
      catch (Exception ex)
      {
        throw buffer == null ? new ArgumentNullException("buffer", ex) : ex;
      }
    }
    #endregion Write(...)
  }
}
