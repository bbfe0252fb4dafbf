using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using SELROTEC.GALMEREX.Fractal.Extensions;



namespace SELROTEC.GALMEREX.Fractal
{
	#region ScaleSpecification
	
		/// <summary>
		/// Stores an incremental scaling relationship.
		/// </summary>
		public struct Range : IComparable<Range>, IStreamable, IEnumerable<Int32>
		{
			#region Members
			
				/// <summary>
				/// The packed range specification.
				/// </summary>
				[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly UInt32 specification;
			
			#endregion
			#region Construction
			
				#region Initialize
					/// <summary>
					/// Takes an already packed value as is, with no range checks; used by Decode so
					/// encoded bits round-trip unchanged.
					/// </summary>
					internal Range(UInt32 specification)
					{
						this.specification = specification;
					}
				
				/// <summary>
				/// Initialize a range relationship.
				/// </summary>
				/// <param name="offset">The offset the range begins.  Must be more than 0 and less than 4096.</param>
				/// <param name="count">The number of members in the range.  Must be more than 0 and less than 2048.</param>
				/// <param name="step">The distance between range values.  Must be more than 0.</param>
				/// <param name="interpolated">Whether the range values are known or interpolated.</param>
				public Range(Int32 offset, Int32 count, Byte step, Boolean interpolated = false)
				{
					// Offset occupies bits 19-30, so 4095 is the largest value that fits below the
					// interpolation flag in bit 31.
					if ((offset < 0) || (offset > 4095))		throw new ArgumentOutOfRangeException("offset", offset, "Range offset must be positive but not exceed 4095.");
					if ((count <= 0) || (count > 2048))			throw new ArgumentOutOfRangeException("count", count, "Range element count must exceed zero but not exceed 2048.");
					if (step <= 0)								throw new ArgumentOutOfRangeException("step", step, "Range step must exceed zero.");
					
					//Construct:
					this.specification =	(UInt32)(offset << 19);						//12-Bits, high will be 0.
					// Count 2048 masks to zero here, so a range of 2048 elements packs as a count
					// of 0 and reads back as Count 0.
					this.specification |=	(UInt32)((count << 8) & 0x0007ff00);			//11-Bits, high bit will always be 0.
					this.specification |=	step;										// 8-Bits.
					
					//Indicator:
					if (interpolated)
					{
						// Bit 31 is the interpolation flag, so interpolated ranges sort after all
						// known ranges in CompareTo and give a negative Int32 cast.
						this.specification |= 0x80000000;
					}
				}
				#endregion
			
			#endregion
			#region Extraction
			
				public static explicit operator Int32(Range range)
				{
					// Returns the raw packed bits, so an interpolated range gives a negative
					// number.
					return (Int32)range.specification;
				}
				#region Parameters
				
					/// <summary>
					/// Whether the range is known or interpolated.
					/// </summary>
					public Boolean Interpolated
					{
						get
						{
							return (specification & 0x80000000) != 0;
						}
					}
					
					/// <summary>
					/// The first value in the sequence.
					/// </summary>
					public Int32 Offset
					{
						get
						{
							return (Int32)((specification & 0x7ff80000) >> 19);
						}
					}
					
					/// <summary>
					/// The number of array values in the sequence.
					/// </summary>
					public Int32 Count
					{
						get
						{
							return (Int32)((specification & 0x0007ff00) >> 8);
						}
					}
					
					/// <summary>
					/// The array space between values in the sequence.
					/// </summary>
					public Byte Step
					{
						get
						{
							return (Byte)(specification & 0x000000ff);
						}
					}
					
					/// <summary>
					/// The last value in the sequence.
					/// </summary>
					public Int32 End
					{
						get
						{
							// For example offset 10, count 4, step 3 gives 10 + 3 * 3 = 19.
							return this.Offset + ((this.Count - 1) * this.Step);
						}
					}
				#endregion
			
				#region Operators
				
					/// <summary>
					/// Get a specific range index.
					/// </summary>
					/// <param name="index">The index.</param>
					/// <returns>The array index.</returns>
					public Int32 this[Int32 index]
					{
						get
						{
							if ((index < 0) || (index >= this.Count))	throw new IndexOutOfRangeException("Index must be positive and not exceed the range maximum.");
							return checked(this.Offset + (index * this.Step));
						}
					}
				#endregion
			
				#region Collections
				
					/// <summary>
					/// Whether range matching is applicable.
					/// </summary>
					/// <param name="range">The range to test.</param>
					/// <returns>Whether matching is applicable.</returns>
					public static Boolean IsEmpty(Range range)
					{
						// A default Range packs to zero and reads as offset 0, count 0, step 0.
						return range.specification == 0;
					}
					
					/// <summary>
					/// Find a range that matches two.
					/// </summary>
					/// <param name="range1">The first range.</param>
					/// <param name="range2">The second range.</param>
					/// <remarks>CANNOT HANDLE RANGES ENCODED TO STEP#0.</remarks>
					public static Range MatchRanges(Range range1, Range range2)
					{
						// Equality compares the packed value, so identical ranges differing only
						// in the interpolation flag go to the general branch.
						if (range1 == range2)
						{
							return range1.Interpolated ? range1 : range2;
						}
						else
						{
							//Get Relative Span Step Minimum:
								Byte step = range1.Step.GCD(range2.Step);
							
							//Get Relative Start:
								Int32 offset = range1.Offset.GCD(range2.Offset), sOffset = ((Int32)step).GCD(offset);
								// The merged range starts at the lower offset and runs to the
								// higher End, stepping by the GCD of both steps and offsets.
								Int32 minOffset = Math.Min(range1.Offset, range2.Offset);
							
							//Get Count for Relative Endpoint:
								Int32 range;
								{
									Int32 end = range1.End > range2.End ? range1.End : range2.End;
									Int32 diff = (end - minOffset);
									
									Int32 rem = diff % sOffset;
									// Rounds the span up to a whole number of steps so the result
									// reaches or passes the furthest End. For example ends 0..10
									// with step 4: diff 10, rem 2, diff 12, range 3, giving 0, 4,
									// 8, 12.
									if (rem != 0) diff += sOffset - rem;
									
									range = diff / sOffset;
								}
							
							// The merged result is always flagged as interpolated.
							return new Range(minOffset, range + 1, (Byte)sOffset, true);
						}
					}
					
					/// <summary>
					/// Determines the spacing between points at the lowest common multiple.
					/// </summary>
					/// <param name="ranges">The ranges to calculate for.</param>
					/// <returns>The range relative to all inputs.</returns>
					/// <remarks>CANNOT HANDLE RANGES ENCODED TO STEP#0.</remarks>
					public static Range MatchRanges(params Range[] ranges)
					{
						try
						{
							Range offset = ranges[0];
							
							for (Int32 index = 1; index < ranges.Length; index++)
							{
								offset = MatchRanges(offset, ranges[index]);
							}
							
							return offset;
						}
						catch (Exception ex)
						{
							// Null or empty input is only recognised after the loop fails, so the
							// original exception is kept as the inner exception for null.
							if (ranges == null)				throw new ArgumentNullException("ranges", ex);
							if (ranges.Length == 0)			throw new ArgumentException("ranges must contain elements.");
							
							// Rethrowing with "throw ex" resets the stack trace to this method.
							throw ex;
						}
					}
				#endregion
			
				#region Equatable
				
					public static Boolean operator ==(Range a, Range b)
					{
						return a.specification == b.specification;
					}
					
					public static Boolean operator !=(Range a, Range b)
					{
						return a.specification != b.specification;
					}
					
					public override Int32 GetHashCode()
					{
						return (Int32)this.specification;
					}
					
					public override Boolean Equals(Object obj)
					{
						if (obj == null)					return false;
						// Only an exact Range boxes match; other types never compare equal.
						if (obj.GetType() != typeof(Range))	return false;
						
						return ((Range)obj).specification == this.specification;
					}
				#endregion
			
				#region Comparable
				
					public Int32 CompareTo(Range other)
					{
						return this.specification.CompareTo(other.specification);
					}
				#endregion
			
				#region Parsing
				
					/// <summary>
					/// Parses an array range from text.
					/// </summary>
					/// <param name="text">The componentized string in 'offset:step:end' format, optionally with an '*' suffix</param>
					/// <param name="range">The range.</param>
					/// <returns>Whether the conversion succeeded.</returns>
					public static Boolean TryParse(String text, out Range range)
					{
						if (!String.IsNullOrWhiteSpace(text))
						{
							Boolean interp = text.EndsWith("*", StringComparison.Ordinal);
							
							//Get the components:
							String[] fields = text.Split(new Char[]{':', '*'}, StringSplitOptions.RemoveEmptyEntries);
							
							Int32 offset, count, end;
							Byte step;
							
							if ((fields.Length == 3) &&
								(	Int32.TryParse(fields[0], out offset) &&
									Byte.TryParse(fields[1], out step) &&
									Int32.TryParse(fields[2], out end)))
							{
								//Check the range is valid.
								if ((0 < step) && (0 <= offset) && (offset < 4096))
								{
									// Count is derived from the end value, for example "2:3:11"
									// gives (11 - 2) / 3 + 1 = 4; an end not on a step boundary is
									// truncated down.
									Int32 c = (Int32)(end - offset) / step + 1;
									
									count = c;
									// Counts of 2048 and above are rejected here, although the
									// constructor accepts 2048.
									if (((c) < 2048) && (0 < count))
									{
										range = new Range(offset, count, step, interp);
										return true;
									}
								}
								
								// Well-formed numbers that give an invalid range return false, as
								// do missing or unparsable fields.
								range = new Range();
								return false;
							}
						}
						
						range = new Range();
						return false;
					}
				#endregion
			
			#endregion
			#region Enumeration & Encoding
							
				#region ToString
				
					public override String ToString()
					{
						// Output uses the same "offset:step:end" form that TryParse reads, with
						// "*" for interpolated ranges.
						return String.Format("{0}:{1}:{2}{3}", this.Offset, this.Step, this.End, this.Interpolated ? "*" : String.Empty);
					}
				#endregion
			
				#region IEnumerable
				
					public IEnumerator<Int32> GetEnumerator()
					{
						for (Int32 step = Step, count = Count, i = 0, value = Offset;
							 i < count;
							 i++, value += step)
						{
							yield return value;
						}
					}
					
					IEnumerator IEnumerable.GetEnumerator()
					{
						for (Int32 step = Step, count = Count, i = 0, value = Offset;
							 i < count;
							 i++, value += step)
						{
							yield return value;
						}
					}
				#endregion IEnumerable
			
				#region Encodable
					
					public static Range Decode(DecodeContext context)
					{
						try
						{
							return new Range(context.ReadUInt32());
						}
						catch (Exception ex)
						{
							if (context == null)		throw new ArgumentNullException("context", ex);
							throw ex;
						}
					}
					
					public Boolean Encode(EncodeContext context)
					{
						try
						{
							context.Write(specification);
							// Always reports false after writing the four packed bytes.
							return false;
						}
						catch (Exception ex)
						{
							if (context == null)		throw new ArgumentNullException("context", ex);
							
							throw ex;
						}
					}
				#endregion
		#endregion
		}
	#endregion
}
