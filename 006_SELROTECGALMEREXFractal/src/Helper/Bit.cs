using System;
using System.Runtime.InteropServices;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
    /// <summary>
    /// Contains utilites for working with bits
    /// </summary>
    public static partial class Bit
    {
        #region ToFloat

        /// <summary>
        /// Convert a UInt64 to a Double by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Double</returns>
        [CLSCompliant(false)]
        public static unsafe double ToFloat(ulong a)
        {
            // Pure bit copy with no numeric conversion: 0x3FF0000000000000 gives 1.0, and 0 gives
            // 0.0.
            return *(double*)&a;
        }

        /// <summary>
        /// Convert an Int64 to a Double by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Double</returns>
        public static unsafe double ToFloat(long a)
        {
            // Same bits as the ulong overload, so a negative long sets the sign bit. If the
            // exponent bits are all ones, it maps to an infinity or NaN.
            return *(double*)&a;
        }

        #endregion

        #region ToUnsigned

        /// <summary>
        /// Convert a Double to a UInt64 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Unsigned 64 bit integer</returns>
        [CLSCompliant(false)]
        public static unsafe ulong ToUnsigned(double a)
        {
            // The long-to-ulong cast keeps all 64 bits: 0.0 gives 0, and -0.0 gives
            // 0x8000000000000000.
            return (ulong)*(long*)&a;
        }

        /// <summary>
        /// Convert an Int64 to a UInt64 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Unsigned 64 bit integer</returns>
        [CLSCompliant(false)]
        public static unsafe ulong ToUnsigned(long a)
        {
            // The bits are kept as they are, so -1 gives ulong.MaxValue.
            return (ulong)*&a;
        }

        /// <summary>
        /// Convert 2 UInt32s to a UInt64 by putting the most significant 32 bits of a and then the least significant 32 bits of b
        /// </summary>
        /// <param name="a">Most significant 32 bits</param>
        /// <param name="b">Least significant 32 bits</param>
        /// <returns>Unsigned 64 bit integer</returns>
        [CLSCompliant(false)]
        public static ulong ToUnsigned(uint a, uint b)
        {
            // a must be widened to ulong before the shift, because C# masks a 32-bit shift count
            // to five bits and a uint shifted by 32 would stay unchanged. b widens without sign
            // extension and fills only the low half.
            return ((ulong)a << 32) | b;
        }

        /// <summary>
        /// Convert 4 UInt16s to a UInt64 by putting a, b, c, and d from most significant bit to least significant bit
        /// </summary>
        /// <param name="a">Most significant 16 bits</param>
        /// <param name="b">Second most significant 16 bits</param>
        /// <param name="c">Second least significant 16 bits</param>
        /// <param name="d">Least significant 16 bits</param>
        /// <returns>Unsigned 64 bit integer</returns>
        [CLSCompliant(false)]
        public static ulong ToUnsigned(ushort a, ushort b, ushort c, ushort d)
        {
            // Each ushort is widened before its shift. Left as int, shifts by 48 or 32 would be
            // masked to 16 or 0. Example: (1, 2, 3, 4) gives 0x0001000200030004.
            return ((ulong)a << 48) | ((ulong)b << 32) | ((ulong)c << 16) | d;
        }

        /// <summary>
        /// Convert 8 Bytes to a UInt64 by puting a, b, c, d, e, f, g, and h from most significant byte to least significant byte
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">2nd most significant byte</param>
        /// <param name="c">3rd most significant byte</param>
        /// <param name="d">4th most significant byte</param>
        /// <param name="e">4th least significant byte</param>
        /// <param name="f">3rd least significant byte</param>
        /// <param name="g">2nd least significant byte</param>
        /// <param name="h">Least significant byte</param>
        /// <returns>Unsigned 64 bit integer</returns>
        [CLSCompliant(false)]
        public static ulong ToUnsigned(byte a, byte b, byte c, byte d, byte e, byte f, byte g, byte h)
        {
            // Example: the bytes 0x01 to 0x08 in order give 0x0102030405060708.
            return ((ulong)a << 56) | ((ulong)b << 48) | ((ulong)c << 40) | ((ulong)d << 32) |
                ((ulong)e << 24) | ((ulong)f << 16) | ((ulong)g << 8) | h;
        }

        #endregion

        #region ToSigned

        /// <summary>
        /// Convert a Double to a Int64 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>64 bit signed integer</returns>
        public static unsafe long ToSigned(double a)
        {
            // Bit copy: 1.0 gives 0x3FF0000000000000, and every negative double gives a negative
            // long.
            return *(long*)&a;
        }

        /// <summary>
        /// Convert a UInt64 to a Int64 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>64 bit signed integer</returns>
        [CLSCompliant(false)]
        public static unsafe long ToSigned(ulong a)
        {
            // Bit copy: values above long.MaxValue come out negative, so ulong.MaxValue gives -1.
            return (long)(*&a);
        }

        /// <summary>
        /// Convert 2 UInt32s to a Int64 by putting the most significant 32 bits of a and then the least significant 32 bits of b
        /// </summary>
        /// <param name="a">Most significant 32 bits</param>
        /// <param name="b">Least significant 32 bits</param>
        /// <returns>64 bit signed integer</returns>
        [CLSCompliant(false)]
        public static unsafe long ToSigned(uint a, uint b)
        {
            // a is read as int, so its top bit becomes the sign of the result. b widens from uint
            // without sign extension and cannot touch the upper half. Example: (0xFFFFFFFF, 1)
            // gives -4294967295.
            return ((long)*(int*)&a << 32) | b;
        }

        /// <summary>
        /// Convert 32 bit signed integer and a 32 bit unsigned integer to 64 bit signed integer
        /// </summary>
        /// <param name="a">32 bit signed integer to most significant 32 bits, unchanged</param>
        /// <param name="b">32 bit unsigned integer for least significant 32 bits</param>
        /// <returns>64 bit signed integer</returns>
        [CLSCompliant(false)]
        public static long ToSigned(int a, uint b)
        {
            // a is sign-extended and b is zero-extended. Example: (-1, 0) gives -4294967296.
            return ((long)a << 32) | b;
        }

        /// <summary>
        /// Convert 4 UInt16s to a Int64 by putting a, b, c, and d from most significant bit to least significant bit
        /// </summary>
        /// <param name="a">Most significant 16 bits</param>
        /// <param name="b">Second most significant 16 bits</param>
        /// <param name="c">Second least significant 16 bits</param>
        /// <param name="d">Least significant 16 bits</param>
        /// <returns>64 bit signed integer</returns>
        [CLSCompliant(false)]
        public static unsafe long ToSigned(ushort a, ushort b, ushort c, ushort d)
        {
            // Only a is read as short, so only its top bit sets the sign; b, c and d widen as
            // unsigned. Example: (0x8000, 0, 0, 0) gives long.MinValue.
            return ((long)*(short*)&a << 48) | ((long)b << 32) | ((long)c << 16) | d;
        }

        /// <summary>
        /// Convert an Int16 and 3 UInt16s to a Int64 by putting a, b, c, and d from most significant bit to least significant bit
        /// </summary>
        /// <param name="a">Most significant 16 bits</param>
        /// <param name="b">Second most significant 16 bits</param>
        /// <param name="c">Second least significant 16 bits</param>
        /// <param name="d">Least significant 16 bits</param>
        /// <returns>64 bit signed integer</returns>
        [CLSCompliant(false)]
        public static long ToSigned(short a, ushort b, ushort c, ushort d)
        {
            // Example: (-1, 0xFFFF, 0xFFFF, 0xFFFF) gives -1.
            return ((long)a << 48) | ((long)b << 32) | ((long)c << 16) | d;
        }

        /// <summary>
        /// Convert 8 Bytes to a Int64 by puting a, b, c, d, e, f, g, and h from most significant byte to least significant byte
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">2nd most significant byte</param>
        /// <param name="c">3rd most significant byte</param>
        /// <param name="d">4th most significant byte</param>
        /// <param name="e">4th least significant byte</param>
        /// <param name="f">3rd least significant byte</param>
        /// <param name="g">2nd least significant byte</param>
        /// <param name="h">Least significant byte</param>
        /// <returns>64 bit signed integer</returns>
        public static unsafe long ToSigned(byte a, byte b, byte c, byte d, byte e, byte f, byte g, byte h)
        {
            // Only a is read as sbyte to carry the sign; the other bytes widen as unsigned.
            // Example: 0x80 followed by seven zero bytes gives long.MinValue.
            return ((long)*(sbyte*)&a << 56) | ((long)b << 48) | ((long)c << 40) | ((long)d << 32) |
                   ((long)e << 24) | ((long)f << 16) | ((long)g << 8) | h;
        }

        /// <summary>
        /// Convert a SByte and 7 Bytes to a Int64 by puting a, b, c, d, e, f, g, and h from most significant byte to least significant byte
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">2nd most significant byte</param>
        /// <param name="c">3rd most significant byte</param>
        /// <param name="d">4th most significant byte</param>
        /// <param name="e">4th least significant byte</param>
        /// <param name="f">3rd least significant byte</param>
        /// <param name="g">2nd least significant byte</param>
        /// <param name="h">Least significant byte</param>
        /// <returns>64 bit signed integer</returns>
        [CLSCompliant(false)]
        public static long ToSigned(sbyte a, byte b, byte c, byte d, byte e, byte f, byte g, byte h)
        {
            // Example: -1 followed by seven 0xFF bytes gives -1.
            return ((long)a << 56) | ((long)b << 48) | ((long)c << 40) | ((long)d << 32) |
                   ((long)e << 24) | ((long)f << 16) | ((long)g << 8) | h;
        }

        #endregion

        #region Boolean to Integer Conversions

        /// <summary>
        /// Convert a Boolean to an Int32, True is 1
        /// </summary>
        /// <param name="a">Boolean</param>
        /// <returns>Int32</returns>
        public static unsafe int @true(bool a)
        {
            return a ? 1 : 0;
        }

        /// <summary>
        /// Convert a Boolean to an Int32, False is 1
        /// </summary>
        /// <param name="a">Boolean</param>
        /// <returns>Int32</returns>
        public static unsafe int @false(bool a)
        {
            return a ? 0 : 1;
        }

        /// <summary>
        /// Convert a Boolean to an Int32
        /// </summary>
        /// <param name="a">Boolean</param>
        /// <returns>Int32</returns>
        public static unsafe int ToSigned(bool a)
        {
            return a ? 1 : 0;
        }

        /// <summary>
        /// Convert a Boolean to a UInt32, which doesn't account for the garbage upper 24 bits
        /// </summary>
        /// <param name="a">Boolean</param>
        /// <returns>UInt32</returns>
        [CLSCompliant(false)]
        public static unsafe uint ToUnsigned(bool a)
        {
            return *(uint*)&a;
        }
        #endregion

        #region CLS Compliant Members
        #region Int32

        /// <summary>
        /// Convert a UInt32 to a Single by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Single</returns>
        [CLSCompliant(false)]
        public static unsafe float ToFloat(uint a)
        {
            // Bit copy: 0x3F800000 gives 1.0f.
            return *(float*)&a;
        }

        /// <summary>
        /// Convert an Int32 to a Single by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Single</returns>
        public static unsafe float ToFloat(int a)
        {
            return *(float*)&a;
        }

        /// <summary>
        /// Convert a Single to a UInt32 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Unsigned 32 bit integer</returns>
        [CLSCompliant(false)]
        public static unsafe uint ToUnsigned(float a)
        {
            // Bit copy: 1.0f gives 0x3F800000, and -0.0f gives 0x80000000.
            return *(uint*)&a;
        }

        /// <summary>
        /// Convert an Int32 to a UInt32 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Unsigned 32 bit Integer</returns>
        [CLSCompliant(false)]
        public static unsafe uint ToUnsigned(int a)
        {
            // The bits are kept, so -1 gives uint.MaxValue.
            return (uint)*(int*)&a;
        }

        /// <summary>
        /// Convert 2 UInt16s to a UInt32 by putting the most significant 16 bits of a and then the least significant 16 bits of b
        /// </summary>
        /// <param name="a">Most significant 16 bits</param>
        /// <param name="b">Least significant 16 bits</param>
        /// <returns>Unsigned 32 bit integer</returns>
        [CLSCompliant(false)]
        public static uint ToUnsigned(ushort a, ushort b)
        {
            // Example: (0x1234, 0x5678) gives 0x12345678.
            return ((uint)a << 16) | b;
        }

        /// <summary>
        /// Convert 4 Bytes to a UInt32 by putting a, b, c, and d from most significant byte to least significant byte
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">Second most significant 8 bits</param>
        /// <param name="c">Second least significant 8 bits</param>
        /// <param name="d">Least significant 8 bits</param>
        /// <returns>Unsigned 32 bit integer</returns>
        [CLSCompliant(false)]
        public static uint ToUnsigned(byte a, byte b, byte c, byte d)
        {
            // Each byte is cast to uint before shifting, so the expression stays unsigned. As int,
            // 0x80 << 24 would be negative.
            return ((uint)a << 24) | ((uint)b << 16) | ((uint)c << 8) | d;
        }

        /// <summary>
        /// Convert a Single to a Int32 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>32 bit signed integer</returns>
        public static unsafe int ToSigned(float a)
        {
            // Bit copy: 1.0f gives 0x3F800000, which is 1065353216.
            return *(int*)&a;
        }

        /// <summary>
        /// Convert a UInt32 to a Int32 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>32 bit signed integer</returns>
        [CLSCompliant(false)]
        public static unsafe int ToSigned(uint a)
        {
            // Values above int.MaxValue come out negative, so uint.MaxValue gives -1.
            return *(int*)&a;
        }

        /// <summary>
        /// Convert a 2 UInt16s to a Int32 by putting a and b from most significant bit to least significant bit
        /// </summary>
        /// <param name="a">Most significant 16 bits</param>
        /// <param name="b">Least significant 16 bits</param>
        /// <returns>32 bit signed integer</returns>
        [CLSCompliant(false)]
        public static unsafe int ToSigned(ushort a, ushort b)
        {
            // a is read as short, so its top bit sets the sign; b widens as unsigned. Example:
            // (0xFFFF, 0xFFFF) gives -1, and (0x8000, 0) gives int.MinValue.
            return (*(short*)&a << 16) | b;
        }

        /// <summary>
        /// Convert an Int16 and a UInt16 to a Int32 by putting a and b from most significant bit to least significant bit
        /// </summary>
        /// <param name="a">Most significant 16 bits</param>
        /// <param name="b">Least significant 16 bits</param>
        /// <returns>32 bit signed integer</returns>
        [CLSCompliant(false)]
        public static int ToSigned(short a, ushort b)
        {
            // Example: (-2, 1) gives 0xFFFE0001, which is -131071.
            return (a << 16) | b;
        }

        /// <summary>
        /// Convert 4 Bytes to a Int32 by putting a, b, c, and d from most significant byte to least significant byte
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">Second most significant 8 bits</param>
        /// <param name="c">Second least significant 8 bits</param>
        /// <param name="d">Least significant 8 bits</param>
        /// <returns>32 bit signed integer</returns>
        public static unsafe int ToSigned(byte a, byte b, byte c, byte d)
        {
            // Only a is read as sbyte, so only the top byte carries the sign. Example: four 0xFF
            // bytes give -1.
            return (*(sbyte*)&a << 24) | (b << 16) | (c << 8) | d;
        }

        /// <summary>
        /// Convert a SByte and 3 Bytes to a Int32 by putting a, b, c, and d from most significant byte to least significant byte
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">Second most significant 8 bits</param>
        /// <param name="c">Second least significant 8 bits</param>
        /// <param name="d">Least significant 8 bits</param>
        /// <returns>32 bit signed integer</returns>
        [CLSCompliant(false)]
        public static int ToSigned(sbyte a, byte b, byte c, byte d)
        {
            // Example: (-128, 0, 0, 0) gives int.MinValue.
            return (a << 24) | (b << 16) | (c << 8) | d;
        }
        #endregion
        #region Int16

        /// <summary>
        /// Convert a Int16 to a UInt16 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Unsigned 16 bit integer</returns>
        [CLSCompliant(false)]
        public static unsafe ushort ToUnsigned(short a)
        {
            // Bit copy: -1 gives 65535.
            return *(ushort*)&a;
        }

        /// <summary>
        /// Convert a Char to a UInt16 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Unsigned 16 bit integer</returns>
        [CLSCompliant(false)]
        public static unsafe ushort ToUnsigned(char a)
        {
            // Gives the UTF-16 code unit, so 'A' gives 65.
            return *(ushort*)&a;
        }

        /// <summary>
        /// Convert 2 bytes to a UInt16 by putting a and then b
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">Least significant 8 bits</param>
        /// <returns>Unsigned 16 bit integer</returns>
        [CLSCompliant(false)]
        public static ushort ToUnsigned(byte a, byte b)
        {
            // Example: (0x12, 0x34) gives 0x1234.
            return (ushort)((a << 8) | b);
        }

        /// <summary>
        /// Convert a UInt16 to a Int16 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>16 bit signed integer</returns>
        [CLSCompliant(false)]
        public static unsafe short ToSigned(ushort a)
        {
            // Bit copy: 0xFFFF gives -1, and 0x8000 gives -32768.
            return *(short*)&a;
        }

        /// <summary>
        /// Convert a Char to a Int16 by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>16 bit signed integer</returns>
        public static unsafe short ToSigned(char a)
        {
            return *(short*)&a;
        }

        /// <summary>
        /// Convert 2 Bytes to a Int16 by putting a and then b
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">Least significant 8 bits</param>
        /// <returns>16 bit signed integer</returns>
        public static unsafe short ToSigned(byte a, byte b)
        {
            // For a of 0x80 or more, the sbyte read gives a negative int, and the short cast keeps
            // the low 16 bits. Example: (0x80, 0) gives -32768.
            return (short)((*(sbyte*)&a << 8) | b);
        }

        /// <summary>
        /// Convert a SByte and a Byte to a Int16 by putting a and then b
        /// </summary>
        /// <param name="a">Most significant 8 bits</param>
        /// <param name="b">Least significant 8 bits</param>
        /// <returns>16 bit signed integer</returns>
        [CLSCompliant(false)]
        public static short ToSigned(sbyte a, byte b)
        {
            // Example: (-1, 0xFF) gives -1.
            return (short)((a << 8) | b);
        }

        /// <summary>
        /// Convert a UInt16 to a Char by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>16 bit character</returns>
        [CLSCompliant(false)]
        public static unsafe char ToChar(ushort a)
        {
            return (char)*(ushort*)&a;
        }

        /// <summary>
        /// Convert a Int16 to a Char by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>16 bit character</returns>
        public static unsafe char ToChar(short a)
        {
            return (char)*(ushort*)&a;
        }
        #endregion
        #region Byte

        /// <summary>
        /// Convert a SByte to a Byte by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>Unsigned 8 bit integer</returns>
        [CLSCompliant(false)]
        public static unsafe byte ToUnsigned(sbyte a)
        {
            // Bit copy: -1 gives 255.
            return *(byte*)&a;
        }

        /// <summary>
        /// Convert a Byte to a SByte by resinterpreting the bits
        /// </summary>
        /// <param name="a">Bits</param>
        /// <returns>8 bit signed integer</returns>      
        [CLSCompliant(false)]
        public static unsafe sbyte ToSigned(byte a)
        {
            // Bit copy: 200 gives -56.
            return *(sbyte*)&a;
        }
        #endregion
        #region Generic Operations

        /// <summary>
        /// XOR Swap Byte Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(byte* a, byte* b)
        {
            *a = (byte)(*a ^ *b); *b = (byte)(*b ^ *a); *a = (byte)(*a ^ *b);
        }

        /// <summary>
        /// XOR Swap SByte Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(sbyte* a, sbyte* b)
        {
            *a = (sbyte)(*a ^ *b); *b = (sbyte)(*b ^ *a); *a = (sbyte)(*a ^ *b);
        }

        /// <summary>
        /// XOR Swap UInt16 Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(ushort* a, ushort* b)
        {
            *a = (ushort)(*a ^ *b); *b = (ushort)(*b ^ *a); *a = (ushort)(*a ^ *b);
        }

        /// <summary>
        /// XOR Swap Int16 Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(short* a, short* b)
        {
            *a = (short)(*a ^ *b); *b = (short)(*b ^ *a); *a = (short)(*a ^ *b);
        }

        /// <summary>
        /// XOR Swap UInt32 Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(uint* a, uint* b)
        {
            *a = *a ^ *b; *b = *b ^ *a; *a = *a ^ *b;
        }

        /// <summary>
        /// XOR Swap Int32 Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(int* a, int* b)
        {
            *a = *a ^ *b; *b = *b ^ *a; *a = *a ^ *b;
        }

        /// <summary>
        /// XOR Swap UInt64 Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(ulong* a, ulong* b)
        {
            *a = *a ^ *b; *b = *b ^ *a; *a = *a ^ *b;
        }

        /// <summary>
        /// XOR Swap Int64 Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(long* a, long* b)
        {
            *a = *a ^ *b; *b = *b ^ *a; *a = *a ^ *b;
        }

        /// <summary>
        /// XOR Swap Single Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(float* a, float* b)
        {
            // Swaps through the uint view so the XOR works on raw bits. a and b must point to
            // different locations, because XOR-swapping a location with itself sets it to zero.
            Swap((uint*)a, (uint*)b);
        }

        /// <summary>
        /// XOR Swap Double Pointers
        /// </summary>
        /// <param name="a">A-Input</param>
        /// <param name="b">B-Input</param>
        [CLSCompliant(false)]
        public static unsafe void Swap(double* a, double* b)
        {
            // Works like the Single overload on the 64-bit pattern, and a and b must likewise
            // differ.
            Swap((ulong*)a, (ulong*)b);
        }

        /// <summary>
        /// Swap the endianness of a Single
        /// </summary>
        /// <param name="a">Single</param>
        /// <returns>Single with its bytes in reverse order</returns>
        [CLSCompliant(false)]
        public static unsafe float SwapEndianness(float a)
        {
            return ToFloat(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(ToUnsigned(a)));
        }

        /// <summary>
        /// Swap the endianness of a Double
        /// </summary>
        /// <param name="a">Double</param>
        /// <returns>Double with its bytes in reverse order</returns>
        [CLSCompliant(false)]
        public static unsafe double SwapEndianness(double a)
        {
            return ToFloat(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(ToUnsigned(a)));
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// 64 bit value that can assume a double, 64-bit signed integer, or 64-bit unsigned integer without explicit casts
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Bit64
    {
        /// <summary>
        /// All fields at offset 0 overlay the same 8 bytes, so writing one member changes how every
        /// other member reads. On a little-endian machine, Bytes[0] is the least significant byte.
        /// </summary>
        [FieldOffset(0)]
        [CLSCompliant(false)]
        public unsafe fixed byte Bytes[8];

        [FieldOffset(0)]
        [CLSCompliant(false)]
        public unsafe fixed int Ints[2];

        [FieldOffset(0)]
        [CLSCompliant(false)]
        public unsafe fixed uint UInts[2];

        [FieldOffset(0)]
        public double Float;

        [FieldOffset(0)]
        [CLSCompliant(false)]
        public ulong Unsigned;

        [FieldOffset(0)]
        public long Signed;

        /// <summary>
        /// A32 covers bytes 0–3 and B32 covers bytes 4–7. On a little-endian machine, A32 is the
        /// low half of Signed and B32 the high half.
        /// </summary>
        [FieldOffset(0)]
        public Bit32 A32;

        [FieldOffset(4)]
        public Bit32 B32;

        /// <summary>
        /// Sets all 8 bytes from d as they are, with no numeric conversion.
        /// </summary>
        public static implicit operator Bit64(double d)
        {
            return new Bit64() { Float = d };
        }

        [CLSCompliant(false)]
        public static implicit operator Bit64(ulong u)
        {
            return new Bit64() { Unsigned = u };
        }

        public static implicit operator Bit64(long i)
        {
            return new Bit64() { Signed = i };
        }

        public static implicit operator double(Bit64 bits)
        {
            return bits.Float;
        }

        [CLSCompliant(false)]
        public static implicit operator ulong(Bit64 bits)
        {
            return bits.Unsigned;
        }

        public static implicit operator long(Bit64 bits)
        {
            return bits.Signed;
        }

        public double Ratio
        {
            get
            {
                // & binds tighter than |, so the 52 mantissa bits are kept and joined with the
                // exponent of 1.0. This gives a double in [1, 2), and subtracting 1 maps it to [0,
                // 1). Example: Unsigned = 1UL << 51 gives 1.5 - 1 = 0.5.
                return Bit.ToFloat(Unsigned & 0xFFFFFFFFFFFFF | 0x3FF0000000000000) - 1;
            }
        }
    }

    /// <summary>
    /// 32 bit value that can assume a single, 32-bit signed integer, or 32-bit unsigned integer without explicit casts
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Bit32
    {
        /// <summary>
        /// All fields at offset 0 overlay the same 4 bytes, so writing one member changes how the
        /// others read.
        /// </summary>
        [FieldOffset(0)]
        [CLSCompliant(false)]
        public unsafe fixed byte Bytes[4];

        [FieldOffset(0)]
        [CLSCompliant(false)]
        public unsafe fixed short Ints[2];

        [FieldOffset(0)]
        [CLSCompliant(false)]
        public unsafe fixed ushort UInts[2];

        [FieldOffset(0)]
        public bool Bool;

        [FieldOffset(0)]
        public float Float;

        [FieldOffset(0)]
        [CLSCompliant(false)]
        public uint Unsigned;

        [FieldOffset(0)]
        public int Signed;

        /// <summary>
        /// A16 covers bytes 0–1 and B16 covers bytes 2–3. On a little-endian machine, A16 is the
        /// low half of Signed.
        /// </summary>
        [FieldOffset(0)]
        public Bit16 A16;

        [FieldOffset(2)]
        public Bit16 B16;

        public static implicit operator Bit32(float f)
        {
            return new Bit32() { Float = f };
        }

        [CLSCompliant(false)]
        public static implicit operator Bit32(uint u)
        {
            return new Bit32() { Unsigned = u };
        }

        public static implicit operator Bit32(int i)
        {
            return new Bit32() { Signed = i };
        }

        /// <summary>
        /// Widens the Single value numerically to double; the bits are not read as a double.
        /// </summary>
        public static implicit operator double(Bit32 bits)
        {
            return bits.Float;
        }

        [CLSCompliant(false)]
        public static implicit operator uint(Bit32 bits)
        {
            return bits.Unsigned;
        }

        public static implicit operator int(Bit32 bits)
        {
            return bits.Signed;
        }

        public float Ratio
        {
            get
            {
                Bit32 b = new Bit32();
                // Keeps the 23 mantissa bits and sets the exponent of 1.0f, giving a value in [1,
                // 2); minus 1 maps it to [0, 1). Example: Unsigned = 0x400000 gives 0.5.
                b.Unsigned = (Unsigned & 0x7FFFFF) | 0x3F800000;
                return b.Float - 1;
            }
        }
    }

    /// <summary>
    /// 16 bit value that can assume a character, 16-bit signed integer, or 16-bit unsigned integer without explicit casts
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Bit16
    {
        /// <summary>
        /// All fields overlay two bytes. UnsignedA and SignedA are byte 0, UnsignedB and SignedB
        /// are byte 1. On a little-endian machine these are the low and high bytes.
        /// </summary>
        [FieldOffset(0)]
        [CLSCompliant(false)]
        public ushort Unsigned;

        [FieldOffset(0)]
        public short Signed;

        [FieldOffset(0)]
        public char Char;

        [FieldOffset(0)]
        public byte UnsignedA;

        [FieldOffset(0)]
        [CLSCompliant(false)]
        public sbyte SignedA;

        [FieldOffset(1)]
        public byte UnsignedB;

        [FieldOffset(1)]
        [CLSCompliant(false)]
        public sbyte SignedB;

        [CLSCompliant(false)]
        public static implicit operator Bit16(ushort u)
        {
            return new Bit16() { Unsigned = u };
        }

        public static implicit operator Bit16(short i)
        {
            return new Bit16() { Signed = i };
        }

        public static implicit operator Bit16(char c)
        {
            return new Bit16() { Char = c };
        }

        [CLSCompliant(false)]
        public static implicit operator ushort(Bit16 bits)
        {
            return bits.Unsigned;
        }

        public static implicit operator short(Bit16 bits)
        {
            return bits.Signed;
        }

        public static implicit operator char(Bit16 bits)
        {
            return bits.Char;
        }
    }
}
