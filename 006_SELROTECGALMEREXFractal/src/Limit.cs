/*
 * Limit is an immutable interval of doubles whose bounds may be infinite. It offers
 * tolerance-aware containment and clamping, conversions between intervals, and streaming of its
 * two bounds. A conversion passes a value through an unbounded intermediate: the source side
 * leaves its interval by square root (half-open) or cotangent (closed), and the target side enters
 * by squaring or arctangent. A fully unlimited interval passes values through unchanged.
 * ConvertDomain picks these branches on each call, while CreateDomainConverter picks them once and
 * returns a delegate.
 */
namespace SELROTEC.GALMEREX.Fractal {
   using System;
   using System.Diagnostics;
   using System.Diagnostics.CodeAnalysis;

   [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "W/e.")]
   public struct Limit : IStreamable {

      public readonly double Lower;
      public readonly double Upper;
      public readonly double Range;

      public readonly RuleFlags RuleFlags;

      /// <summary>
      /// Equal bounds are allowed and give Range 0; NaN or lower &gt; upper throws, so a
      /// constructed Limit always has Lower &lt;= Upper.
      /// </summary>
      public Limit (double lower, double upper, RuleFlags ruleFlags = (RuleFlags)0) {
         if (double.IsNaN(lower) || double.IsNaN(upper)) throw new ArgumentException("Lower and upper cannot be double.NaN.");
         if (lower > upper) throw new ArgumentException("upper Must exceed lower.");
         this.Lower = lower;
         this.Upper = upper;
         this.Range = upper - lower;
         this.RuleFlags = ruleFlags;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsLimited {
         get {
            // True when either bound is finite, so a half-open interval counts as both limited and
            // open.
            return (!double.IsNegativeInfinity(this.Lower))
               || (!double.IsPositiveInfinity(this.Upper));
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsOpen {
         get {
            return double.IsNegativeInfinity(this.Lower)
               || double.IsPositiveInfinity(this.Upper);
         }
      }

      /// <summary>
      /// eps widens both ends, so [0, 1] with eps 0.01 encloses -0.005; a NaN value is never
      /// enclosed because comparisons with NaN are false.
      /// </summary>
      public bool IsEnclosed (double value, double eps = 0) {
         return (this.Lower <= value + eps) && (value - eps <= this.Upper);
      }

      /// <summary>
      /// A value outside the eps-widened interval is moved onto the exact bound it passed and true
      /// is returned; an enclosed value is left alone and gives false. A NaN value fails the first
      /// comparison and becomes Lower.
      /// </summary>
      public bool Bracket (ref double value, double eps) {
         if (this.Lower <= value + eps) {
            if (value - eps <= this.Upper) {
               return false;
            } else {
               value = this.Upper;
            }
         } else {
            value = this.Lower;
         }
         return true;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsUpperLimited {
         get {
            return !double.IsPositiveInfinity(this.Upper);
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool IsLowerLimited {
         get {
            return !double.IsNegativeInfinity(this.Lower);
         }
      }

      /// <summary>
      /// Example from source [0, 1] to target [10, 20] with v = 0.5: the cotangent of -π/2 is about
      /// 0, and 10 + 10 * (atan(0)/π + 0.5) = 15. From [0, ∞) with v = 1, sqrt gives 1, then 10 +
      /// 10 * 0.75 = 17.5. A v past the finite bound of a half-open source gives NaN.
      /// </summary>
      public static double ConvertDomain (Limit source, Limit target, double v) {
         if (double.IsNegativeInfinity(source.Lower)) {
            //Remap an right aligned open to a closed.
            if (!double.IsPositiveInfinity(source.Upper)) {
               v = Math.Sqrt(source.Upper - v);
            }
         } else {
            //Remap a left aligned open to a closed.
            if (double.IsPositiveInfinity(source.Upper)) {
               v = Math.Sqrt(v - source.Lower);
            } else {
               //Stretch a closed to another closed.
               v = 1d / Math.Tan(Math.PI * source.Lower / source.Range - Math.PI * v / source.Range);
            }
         }
         // Each target branch inverts the matching source branch, e.g. Upper - v * v undoes
         // sqrt(Upper - v) and the arctangent form undoes the cotangent.
         if (double.IsNegativeInfinity(target.Lower)) {
            if (double.IsPositiveInfinity(target.Upper)) {
               //No need to remap an unlimited target.
               return v;
            } else {
               //Remap an right aligned open to an closed.
               var q = target.Upper - v * v;
               return q;
            }
         } else {
            if (double.IsPositiveInfinity(target.Upper)) {
               //Remap a left aligned open to a closed.
               var q = target.Lower + v * v;
               return q;
            } else {
               //Stretch a closed to another closed.
               var q = target.Lower + target.Range * (Math.Atan(v)/Math.PI + 0.5);
               return q;
            }
         }
      }

      /// <summary>
      /// When S and T are the limits given here, the delegate returns what ConvertDomain would; its
      /// branches are fixed by source and target, but the bounds it uses come from S and T at call
      /// time. The ref x is mapped the other way: into the source interval by the inverse of the
      /// source mapping, then out of the target interval by the inverse of the target mapping, and
      /// unlimited limits leave it unchanged.
      /// </summary>
      public static Func<Limit, Limit, double, double> CreateDomainConverter (Limit source, Limit target, ref double x) {
         Func<Limit, double, double> backward = null;
         if (double.IsNegativeInfinity(source.Lower)) {
            if (double.IsPositiveInfinity(source.Upper)) {
               //No need to remap an unlimited source.
               backward = (S, v) => v;
            } else {
               //Remap an right aligned open to a closed.
               x = source.Upper - x*x;
               backward = (S, v) => Math.Sqrt(S.Upper - v);
            }
         } else {
            if (double.IsPositiveInfinity(source.Upper)) {
               //Remap a left aligned open to a closed.
               x = source.Lower + x*x;
               backward = (S, v) => Math.Sqrt(v - S.Lower);
            } else {
               //Stretch a closed to another closed.
               x = source.Lower + source.Range * (Math.Atan(x)/Math.PI + 0.5);
               backward = (S, v) => 1d / Math.Tan(Math.PI * S.Lower / S.Range - Math.PI * v / S.Range);
            }
         }
         if (double.IsNegativeInfinity(target.Lower)) {
            if (double.IsPositiveInfinity(target.Upper)) {
               //No conversion is necessary from target open to target open.
               return (S, T, v) => backward(S, v);
            } else {
               //Remap an right aligned open to an closed.
               x = Math.Sqrt(target.Upper - x);
               return (S, T, v) => {
                  v = backward(S, v);
                  return T.Upper - v * v;
               };
            }
         } else {
            if (double.IsPositiveInfinity(target.Upper)) {
               //Remap a left aligned open to a closed.
               x = Math.Sqrt(x - target.Lower);
               return (S, T, v) => {
                  v = backward(S, v);
                  return T.Lower + v * v;
               };
            } else {
               //Stretch a closed to another closed.
               x = -Math.Tan(Math.PI * ((target.Upper + target.Lower) / 2d - x) / target.Range);
               // The -tan assignment above inverts this mapping: for target [10, 20], x = 15
               // becomes 0, and 0 maps back to 15.
               return (S, T, v) => T.Lower + T.Range * (Math.Atan(backward(S, v)) / Math.PI + 0.5);
            }
         }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static readonly Limit RatioLimited = new Limit(0, 1);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static readonly Limit Unlimited = new Limit(double.NegativeInfinity, double.PositiveInfinity);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static readonly Limit Positive = new Limit(0, double.PositiveInfinity);
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public static readonly Limit Negative = new Limit(double.NegativeInfinity, 0);

      public override string ToString () {
         return string.Format("[{0} - {1}]", this.Lower, this.Upper);
      }

      /// <summary>
      /// RuleFlags is neither read nor written, so a decoded Limit has zero flags. A null context
      /// is rethrown as ArgumentNullException wrapping the original failure.
      /// </summary>
      public static Limit Decode (DecodeContext context) {
         try {
            var lower = context.ReadDouble();
            var upper = context.ReadDouble();
            if (double.IsNaN(lower) || double.IsNaN(upper) || lower > upper) throw new StreamableException("Stream contained invalid values!");
            return new Limit(lower, upper);
         } catch (Exception x) {
            if (context == null) throw new ArgumentNullException("context", x);
            throw;
         }
      }

      public bool Encode (EncodeContext context) {
         try {
            context.Write(this.Lower);
            context.Write(this.Upper);
            // False, as in Limits.Encode, means the value itself was written rather than a
            // back-reference.
            return false;
         } catch (Exception x) {
            if (context == null) throw new ArgumentNullException("context", x);
            throw;
         }
      }
   }
}
