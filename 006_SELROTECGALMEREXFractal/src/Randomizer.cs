using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using A = SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal {
  /**
   * <summary>
   *   The MWC Pseudo-Random Number Generator.
   * </summary>
   * <remarks>
   * <para>   
   *   Multiply With Carry (MWC) random number generator,
   *   containing huge generation <c>period</c>, good <c>performance</c>,
   *   and many overloads, including 32,- and 64-bit numbers.
   * </para>
   * </remarks>
   */
  public class Randomizer {
    /// <summary>
    /// Generator state for a lag-3 multiply-with-carry scheme. Each step computes t = 916905990 * x
    /// + c from the oldest word x and the carry c. It then shifts x &lt;- y &lt;- z, stores t in z
    /// and keeps the high 32 bits of t as the new carry.
    /// </summary>
    ulong x; ulong y; ulong z; ulong c;
    
    /**
     * <summary>
     *   Provides a threadsafe Randomizer instance using the singleton pattern.
     * </summary>
     */
    public static readonly Threadsafe Default = new Threadsafe(A.Bit.ToUnsigned(Environment.TickCount));  
    
    public class Threadsafe : Randomizer {
      readonly object locker = new object();
      
      /// <summary>
      /// This constructor goes through the base parameterless constructor, which seeds itself from
      /// Default.
      /// </summary>
      public Threadsafe() : base() { }
      
      /// <summary>
      /// Only x is seeded; y, z and c take the base class default seeds.
      /// </summary>
      [CLSCompliant(false)] public Threadsafe(uint seed) : base(seed, 362436069, 77465321, 13579) { }

      /// <summary>
      /// Each draw locks the shared instance so that concurrent callers cannot interleave the x, y,
      /// z, c updates. A public method that draws several times is not atomic as a whole; only each
      /// single draw is.
      /// </summary>
      protected override int pick32abs() { lock (locker) return base.pick32abs(); }
      [CLSCompliant(false)] protected override uint pick32() { lock (locker) return base.pick32(); }
      protected override long pick64abs() { lock (locker) return base.pick64abs(); }
      [CLSCompliant(false)] protected override ulong pick64() { lock (locker) return base.pick64(); }
    }
    #region Operators
    
    /**
     * <summary>
     *   Randomizes a <c>bool</c> result.
     * </summary>
     */
    public static bool operator true (Randomizer rand) { return rand.pick32() % 2 == 0; }
    
    /**
     * <summary>
     *   Randomizes a <c>bool</c> result.
     * </summary>
     */
    public static bool operator false (Randomizer rand) { return rand.pick32() % 2 == 1; }

    #endregion
    #region Int32
    /**
     * <summary>
     *   Generates a non-negative <c>Int32</c> less than <see cref="Int32.MaxValue">Int32.MaxValue</see>.
     * </summary>
     */
    public int Next() { return pick32abs(); }

    /**
     * <summary>
     *   Generates a non-negative <c>Int32</c> less than <paramref name="maxValue">maxValue</paramref>.
     * </summary>
     * <param name="maxValue">
     *   Must be a non-negative <c>Int32</c>
     *   that is less than <see cref="Int32.MaxValue">Int32.MaxValue</see>.
     * </param>
     */
    public int Next(int maxValue) {
      if (maxValue <= 0) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must exceed zero and fit in Int32.");
      // Rejection sampling removes modulo bias. upperLimit is the largest multiple of maxValue not
      // above Int32.MaxValue. For maxValue = 10, upperLimit = 2147483640, and only draws below it
      // are kept, so every remainder occurs equally often.
      for (int upperLimit = ((Int32.MaxValue / maxValue) * maxValue), q; ; ) if ((q = pick32abs()) < upperLimit) return q % maxValue;
    }
    
    /**
     * <summary>
     *   Generates a non-negative <c>Int32</c> within the indicated range.
     * </summary>
     * <param name="minValue">
     *   Must be a non-negative <c>Int32</c>
     *   that is less than <paramref name="maxValue">maxValue</paramref>.
     * </param>
     * <param name="maxValue">
     *   Must be a non-negative <c>Int32</c>
     *   that is greater than <paramref name="minValue">minValue</paramref>.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="maxValue">maxValue</paramref> is less than
     *   <paramref name="minValue">minValue</paramref> or their range is too large to
     *   call <see cref="Next(Int32)">Next(Int32)</see>.</exception>
     */
    public int Next(int minValue, int maxValue) {
      if (minValue >= maxValue) throw new ArgumentException("Maximum values must exceed minimum value.");
      if (maxValue - minValue > Int32.MaxValue) throw new ArgumentException("Range must fit in Int32");
      // The same rejection scheme applies to the span maxValue - minValue. The result lies in
      // [minValue, maxValue).
      int range = maxValue - minValue, b, q, upperLimit = ((Int32.MaxValue / range) * range);
      while ((q = pick32abs()) >= upperLimit);
      return minValue + (b = q % range);
    }

    /**
     * <summary>
     *   Generates a non-negative <c>Int32</c> <paramref name="count">count</paramref> times
     *   within the indicated range.
     * </summary>
     * <param name="minValue">
     *   Must be a non-negative <c>Int32</c>
     *   that is less than <paramref name="maxValue">maxValue</paramref>.
     * </param>
     * <param name="maxValue">
     *   Must be a non-negative <c>Int32</c>
     *   that is greater than <paramref name="minValue">minValue</paramref>.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="maxValue">maxValue</paramref> is less than
     *   <paramref name="minValue">minValue</paramref> or their range is too large to
     *   call <see cref="Next(Int32)">Next(Int32)</see>.</exception>
     */
    public IEnumerable<int> Next(int count, int minValue, int maxValue) {
      // This is an iterator, so both the argument check and all draws run only when enumeration
      // starts, not at the call.
      if (minValue >= maxValue) throw new ArgumentException("maxValue Must exceed minValue");
      int range = maxValue - minValue, q, upperLimit = ((Int32.MaxValue / range) * range);
      // A count of zero or less yields an empty sequence.
      if(count > 0) for (int item = 0; item < count; item++) {
        while((q = pick32abs())>=upperLimit);
        yield return minValue + q % range; 
      }
    }
    
    /**
     * <summary>
     *   Generates an array of non-negative <c>Int32</c>s less than <paramref name="maxValue">maxValue</paramref>.
     * </summary>
     * <param name="maxValue">
     *   Optional maximum value. Must be a non-negative <see cref="Int32">Int32</see>;
     *   default is <see cref="Int32.MaxValue">Int32.MaxValue</see>
     * </param>
     */
    public void Next(ref int[] b, int maxValue = Int32.MaxValue) {
      if (maxValue <= 0) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must exceed zero.");
      // Plain modulo without rejection, so small remainders are slightly favoured when maxValue
      // does not divide 2^31. A null array is ignored.
      if(b!=null) for (int i = 0; i < b.Length; i++) b[i] = pick32abs() % maxValue; 
    }

    /**
     * <summary>
     *   Generates a random integral value contained in the specified <paramref name="enumType">enumType</paramref>.
     * </summary>
     */
    public int NextEnum(Type enumType) {
      // The cast to int[] needs an enum whose underlying type is Int32. An enum with no members
      // returns -1. Duplicate numeric values among members raise their chance of selection.
      int[] items = (int[])Enum.GetValues(enumType);
      if (items.Length == 0) return -1;
      return items[pick32abs() % items.Length];
    }

    #endregion Int32
    #region Unique
    
    /**
     * <summary>
     *   Returns a simple, seemingly randomized <c>IEnumerable{Int32}</c>.
     * </summary>
     */
    public IEnumerable<int> Unique(int count) {
      // This is not an iterator, so the method runs at once. It returns a random permutation of
      // 0..count-1.
      try {
        int[] ints = new int[count];
        if (count > 0) {
          for (int i = 0; i < ints.Length; i++) ints[i] = i;
          Shuffle(ints);
        }
        return ints;
      } catch (Exception e) {
        // A negative count makes the array allocation throw; here that is reported as an
        // out-of-range count instead.
        if(count<0) throw new ArgumentOutOfRangeException("count", count, "Count of unique values must be positive.");
        throw e;
      }
    }

    /**
     * <summary>
     *   Returns unique random values.
     * </summary>
     */
    public IEnumerable<int> Unique(int count, int maxValue) {
      // Iterator: these checks run only once enumeration begins. count may not exceed maxValue,
      // since that many distinct values below maxValue would not exist.
      if (count > maxValue) throw new ArgumentException("Count must not exceed maximum value.", "count");
      if (0 >= maxValue || maxValue > Int32.MaxValue) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must be positive and fit in Int32.");
      Dictionary<int, int> dict = new Dictionary<int,int>(count);
      for (int q, qualifies = 0; qualifies < count; ++qualifies) {
        while (dict.ContainsKey(q = pick32abs() % maxValue)) ;
        dict.Add(q, q);
        yield return q;
      }
    }
    #endregion Unique
    #region Int64

    /**
     * <summary>
     *   Generates a non-negative <c>Int64</c> less than <see cref="Int64.MaxValue">Int64.MaxValue</see>.
     * </summary>
     */
    public long NextLong() { return pick64abs(); }

    /**
     * <summary>
     *   Generates a non-negative <c>Int64</c> less than <paramref name="maxValue">maxValue</paramref>.
     * </summary>
     * <param name="maxValue">
     *   Must be a non-negative <c>Int64</c>
     *   that is less than <see cref="Int64.MaxValue">Int64.MaxValue</see>.
     * </param>
     */
    public long NextLong(long maxValue) {
      if (maxValue <= 0) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must exceed zero and fit in Int32.");
      // Plain modulo without rejection, so the distribution is slightly uneven unless maxValue
      // divides 2^63.
      return pick64abs() % maxValue;
    }

    /**
     * <summary>
     *   Generates a non-negative <c>Int64</c> within the indicated range.
     * </summary>
     * <param name="minValue">
     *   Must be a non-negative <c>Int64</c>
     *   that is less than <paramref name="maxValue">maxValue</paramref>.
     * </param>
     * <param name="maxValue">
     *   Must be a non-negative <c>Int64</c>
     *   that is greater than <paramref name="minValue">minValue</paramref>.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="maxValue">maxValue</paramref> is less than
     *   <paramref name="minValue">minValue</paramref> or their range is too large to
     *   call <see cref="Next(Int32)">Next(Int32)</see>.</exception>
     */
    public long NextLong(long minValue, long maxValue) {
      if (minValue >= maxValue) throw new ArgumentException("Maximum value must exceed minimum value.");
      if (maxValue - minValue > Int64.MaxValue) throw new ArgumentException("Range must fit in Int64.");
      // The result lies in [minValue, maxValue) and uses plain modulo without rejection.
      return minValue + (pick64abs() % (maxValue - minValue));
    }
    
    /**
     * <summary>
     *   Generates a non-negative <c>Int64</c> <paramref name="count">count</paramref> times
     *   within the indicated range.
     * </summary>
     * <param name="minValue">
     *   Must be a non-negative <c>Int64</c>
     *   that is less than <paramref name="maxValue">maxValue</paramref>.
     * </param>
     * <param name="maxValue">
     *   Must be a non-negative <c>Int64</c>
     *   that is greater than <paramref name="minValue">minValue</paramref>.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="maxValue">maxValue</paramref> is less than
     *   <paramref name="minValue">minValue</paramref> or their range is too large to
     *   call <see cref="Next(Int32)">Next(Int32)</see>.</exception>
     */
    public System.Collections.Generic.IEnumerable<long> NextLong(long count, long minValue, long maxValue) {
      if (minValue >= maxValue) throw new ArgumentException("Maximum value must exceed minimum value.");
      if (maxValue - minValue > Int64.MaxValue) throw new ArgumentException("Range must fit in Int32.");
      long range = maxValue - minValue;
      // Unlike the Int32 overload, a count of zero or less still yields exactly one value.
      if(count > 0) for (long item = 0; item < count; item++) yield return minValue + pick64abs() % range;
      else yield return minValue + pick64abs() % range;
    }

    #endregion Int64
    #region Double

    /**
     * <summary>
     *   Generates a non-negative <c>Double</c> between [0, 1).
     * </summary>
     */
    public double NextDouble() {
      // The mantissa bits are random and the exponent is forced to 0x3FF, which gives a double in
      // [1, 2). Subtracting 1 maps it to [0, 1) with 52 bits of resolution.
      var du = new u64 { ui = pick64() & 0x000FFFFFFFFFFFFFul | 0x3FF0000000000000ul };
      return du.f - 1.0;
    }

    /**
     * <summary>
     *   Generates a <c>Double</c> between [-1, 1).
     * </summary>
     */
    public double NextSignedDouble() {
      // Exponent 0x400 gives a double in [2, 4), and subtracting 3 shifts it to [-1, 1).
      var du = new u64 { ui = pick64() & 0x000FFFFFFFFFFFFFul | 0x4000000000000000ul };
      return du.f - 3.0;
    }
    

    /**
     * <summary>
     *   Generates a non-negative <c>Double</c> between [0, <paramref name="maxValue">maxValue</paramref>).
     * </summary>
     * <param name="maxValue">
     *   Must be a non-negative <c>Double</c>
     *   that is less than or equal to <see cref="Double.MaxValue">Double.MaxValue</see>.
     * </param>
     */
    public double NextDouble(double maxValue) {
      if (0.0 >= maxValue) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must exceed zero.");
      if (Double.IsPositiveInfinity(maxValue)) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must be finite.");
      return NextDouble() * maxValue;
    }

    /**
     * <summary>
     *   Generates a non-negative <c>Double</c> within the indicated range.
     * </summary>
     * <param name="minValue">
     *   Must be a non-negative <c>Double</c>
     *   that is less than <paramref name="maxValue">maxValue</paramref>.
     * </param>
     * <param name="maxValue">
     *   Must be a non-negative <c>Double</c>
     *   that is less than or equal to <see cref="Double.MaxValue">Double.MaxValue</see>.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="maxValue">maxValue</paramref> is less than
     *   <paramref name="minValue">minValue</paramref>.</exception>
     */
    public double NextDouble(double minValue, double maxValue) {
      if (minValue >= maxValue) throw new ArgumentOutOfRangeException("minValue", minValue, "Maximum value must exceed minimum value.");
      if (Double.IsPositiveInfinity(maxValue)) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must be finite.");
      return minValue + (NextDouble() * (maxValue - minValue));
    }

    /**
     * <summary>
     *   Generates a non-negative <c>Double</c> within the specified <paramref name="limit">range</paramref>.
     * </summary>
     * <param name="limit">
     *   Must be a <see cref="Limit">Double Limit</see> range at which
     *   <see cref="Limit.Lower">minValue</see> is less than <see cref="Limit.RangeUpper">maxValue</see>.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="limit">range.maxValue</paramref> is less than
     *   <paramref name="limit">range.minValue</paramref>.</exception>
     */
    public double NextDouble(Limit limit) {
      if (limit.IsOpen) throw new ArgumentOutOfRangeException("limit", limit, "limit.Lower and limit.Upper must be finite.");
      return limit.Lower + (NextDouble() * limit.Range);
    }

    /**
     * <summary>
     *   Generates a set number of non-negative <c>Double</c>s between [0, 1).
     * </summary>
     */
    public void NextDoubles(ref double[] b) {
      if(b!=null) for (int i = 0; i < b.Length; i++) b[i] = NextDouble();
    }
    
    /**
     * <summary>
     *   Generates non-negative <c>Double</c>s between [0, 1).
     * </summary>
     */
    public IEnumerable<double> NextDoubles(int count) {
      for (int i = 0; i < count; i++) yield return NextDouble();
    }

    #endregion Double
    #region Distribution

    /// <summary>
    /// Polar method: points outside the unit circle are rejected, so about pi/4 of the attempts
    /// succeed. Only u is used, and the v coordinate is discarded.
    /// </summary>
    public double NextNormal() {
      double u, v, len;
      do {
        u = (2 * NextFloat() - 1);
        v = (2 * NextFloat() - 1);
        len = u * u + v * v;
      } 
      while (len > 1);
      return Math.Sqrt(-2 * Math.Log(len) / len) * u;
    }
    
    /// <summary>
    /// One accepted point yields two independent standard normal values, so this overload wastes no
    /// draws.
    /// </summary>
    public void NextNormal(out double u, out double v) {
      double qU, qV, len;
      do {
        qU = (2 * NextFloat() - 1);
        qV = (2 * NextFloat() - 1);
        len = qU * qU + qV * qV;
      } 
      while (len > 1);
      double scale = Math.Sqrt(-2 * Math.Log(len) / len);
      u = qU * scale;
      v = qV * scale;
    }

    /// <summary>
    /// Inverse-CDF sampling of a rate-1 exponential distribution from a uniform in [0, 1).
    /// </summary>
    public double NextExponential() {
      return -Math.Log(1 - NextFloat());
    }

    /// <summary>
    /// The fractional part of shape is sampled by rejection between the power branch, taken with
    /// probability e / (e + frac), and the exponential-tail branch.
    /// </summary>
    public double NextGamma(double shape, double scale) {
      double x, v;
      double frac = shape - Math.Floor(shape);
      double ee = Math.E / (Math.E + frac);
      double u, qU;
      do {
        u = 1 - NextFloat();
        qU = 1 - NextFloat();
        if (u <= ee) {
          x = Math.Pow(u / ee, 1.0 / frac);
          v = qU * Math.Pow(x, frac - 1);
        } else {
          x = 1 - Math.Log((u - ee) / (1 - ee));
          v = qU * Math.Pow(Math.E, -x);
        }
      } while (v > Math.Pow(x, frac - 1) * Math.Pow(Math.E, -x));
      // The integer part of shape is added as a sum of unit exponentials. For example, shape 2.5
      // adds two exponential terms to a frac = 0.5 sample.
      for (int qShape = 1; qShape <= shape; qShape++) x -= Math.Log(1 - NextFloat());
      // The result is rounded to single precision before being returned as a double.
      return (float)(x * scale);
    }

    /**
     * <returns>the next inverse gamma-distributed random value.</returns>
     */
    public double NextInverseGamma(double shape, double scale) {
      // If X ~ Gamma(shape, 1/scale), then 1/X follows an inverse gamma distribution with the
      // given shape and scale.
      return 1.0 / NextGamma(shape, 1.0 / scale);
    }

    /// <summary>
    /// The result is a sum of dof squared standard normals. Each loop pass uses both values of one
    /// polar pair. For dof = 5 the loop runs twice (dof becomes 3, then 1), leaves dof at -1, and
    /// one extra normal is added. An even dof ends at -2 and adds nothing.
    /// </summary>
    public double NextChiSquare(int dof) {
      double x = 0;
      while ((dof -= 2) >= 0) {
        double u, v;
        NextNormal(out u, out v);
        x += u * u; x += v * v;
      }
      if (dof == -1) x += Math.Pow(NextNormal(), 2);
      // The sum is rounded to single precision.
      return (float)x;
    }

    public double NextWeibull(double shape, double scale) {
      if (!(shape > 0 && scale > 0)) throw new
        ArgumentOutOfRangeException("Shape and scale parameters must be positive. " +
        "Received shape " + shape + " and scale" + scale + ".");
      // Inverse-CDF sampling: scale * (-ln(1 - U))^(1/shape).
      return scale * Math.Pow(-Math.Log(1 - NextFloat()), 1.0 / shape);
    }

    public double NextCauchy() {
      // tan(pi * (q - 0.5)) maps the uniform q onto the standard Cauchy distribution. The bound
      // checks keep q at the tangent's poles from producing a value.
      double q = NextDouble();
      if (q <= 0) return Double.NegativeInfinity;
      if (q >= 1) return Double.PositiveInfinity;
      return Math.Tan(Math.PI * (q - 0.5));
    }
    
    public double NextStudentT(int dof) {
      if (dof <= 0) throw new
        ArgumentException("Degrees of freedom must be positive. Received " + dof + ".");
      // Student's t with dof degrees of freedom is a standard normal divided by sqrt(chi-square /
      // dof).
      return NextNormal() / Math.Sqrt(NextChiSquare(dof) / dof);
    }

    public double NextLaplace(double mean, double scale) {
      float f;
      // Inverse-CDF sampling of the Laplace distribution. The sign of f picks the side of the
      // mean, and the result is rounded to single precision.
      while ((f = 0.5f - NextFloat()) == 0) ;
      return (float)(mean - Math.Sign(f) * scale * Math.Log(2 * Math.Abs(f)));
    } // http://en.wikipedia.org/wiki/Laplace_distribution
    
    public double NextLogNormal(double mean, double sigma) {
      // exp of a normal with the given mean and sigma. These are the parameters of the underlying
      // normal, not of the result.
      return Math.Exp(mean + sigma * NextNormal());
    } // http://en.wikipedia.org/wiki/Log-normal_distribution
    
    public double NextLogNormal() {
      return Math.Exp(NextNormal());
    } // http://en.wikipedia.org/wiki/Log-normal_distribution
    
    public double NextBeta(double a, double b) {
      if (!(a > 0 && b > 0)) throw new
        ArgumentOutOfRangeException("Beta parameters must be positive. " + "Received "
        + a + " and " + b + ".");
      double ga = NextGamma(a, 1);
      // If Ga ~ Gamma(a, 1) and Gb ~ Gamma(b, 1), then Ga / (Ga + Gb) ~ Beta(a, b).
      return ga / (ga + NextGamma(b, 1));
    }

    #endregion Distribution
    #region Float

    /// <summary>
    /// The float and the uint share the same four bytes, so writing ui and reading f reinterprets
    /// the bit pattern without any numeric conversion.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct u32 {
      [FieldOffset(0)] public float f;
      [FieldOffset(0)] public uint ui;
    }

    /**
     * <summary>
     *   Generates a non-negative <c>Single</c> between [0, 1).
     * </summary>
     */
    public float NextFloat() {
      // The same bit trick in single precision: exponent 0x7F gives [1, 2), minus 1 gives [0, 1)
      // with 23 random mantissa bits.
      var du = new u32 { ui = pick32() & 0x007FFFFFu | 0x3F800000u };
      return du.f - 1.0f;
    }

    /**
     * <summary>
     *   Generates a <c>Single</c> between [-1, 1).
     * </summary>
     */
    public float NextSignedFloat() {
      // Exponent 0x80 gives [2, 4), and subtracting 3 maps the result to [-1, 1).
      var du = new u32 { ui = pick32() & 0x007FFFFFu | 0x40000000u };
      return du.f - 3.0f;
    }
    

    /**
     * <summary>
     *   Generates a non-negative <c>Single</c> between [0, <paramref name="maxValue">maxValue</paramref>).
     * </summary>
     * <param name="maxValue">
     *   Must be a non-negative <c>Single</c>
     *   that is less than or equal to <see cref="Single.MaxValue">Single.MaxValue</see>.
     * </param>
     */
    public float NextFloat(float maxValue) {
      if (0f >= maxValue) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must exceed zero.");
      if (Single.IsPositiveInfinity(maxValue)) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must be finite.");
      return NextFloat() * maxValue;
    }

    /**
     * <summary>
     *   Generates a non-negative <c>Single</c> within the indicated range.
     * </summary>
     * <param name="minValue">
     *   Must be a non-negative <c>Single</c>
     *   that is less than <paramref name="maxValue">maxValue</paramref>.
     * </param>
     * <param name="maxValue">
     *   Must be a non-negative <c>Single</c>
     *   that is less than or equal to <see cref="Single.MaxValue">Single.MaxValue</see>.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="maxValue">maxValue</paramref> is less than
     *   <paramref name="minValue">minValue</paramref>.</exception>
     */
    public float NextFloat(float minValue, float maxValue) {
      if (minValue >= maxValue) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must exceed minimum value.");
      if (Single.IsPositiveInfinity(maxValue)) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Maximum value must be finite.");
      return minValue + (NextFloat() * (maxValue - minValue));
    }

    /**
     * <summary>
     *   Generates a set number of non-negative <c>Single</c>s between [0, 1).
     * </summary>
     */
    public void NextFloats(ref float[] b) {
      if (b != null) for (int i = 0; i < b.Length; i++) b[i] = NextFloat();
    }
    
    /**
     * <summary>
     *   Generates non-negative <c>Single</c>s between [0, 1).
     * </summary>
     */
    public IEnumerable<float> NextFloats(int count) {
      for (int i = 0; i < count; i++) yield return NextFloat();
    }
    #endregion Float

    #region Constraints

    /**
     * <summary>
     *   Generates a value that may occur 1:<paramref name="per">per</paramref>, where
     *   <paramref name="per">per</paramref> must not exceed <see cref="Int32.MaxValue">Int32.MaxValue</see>.
     * </summary>
     * <param name="per">
     *   Must be a non-negative <c>Int32</c>
     *   that is less than or equal to <see cref="Int32.MaxValue">Int32.MaxValue</see>.
     *   This indicates there is a 1:<paramref name="per">per</paramref> chance of returning <c>true</c>.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="per">per</paramref> is less than one.</exception>
     */
    public bool Chance(int per) {
      // pick32 is a uint and per is an int, so the modulo is computed in long. A zero per throws
      // DivideByZeroException, which is reported here as an out-of-range argument.
      try { return pick32() % per == 0; } catch (Exception e) {
        if (per <= 1) throw new ArgumentOutOfRangeException("per", per, "1:per must not exceed one.");
        throw e;
      }
    }

    /**
     * <summary>
     *   Generates a value that may occur
     *   <paramref name="numerator">numerator</paramref>:<paramref name="denominator">denominator</paramref>.
     * </summary>
     * <exception cref="ArgumentException">If <paramref name="denominator">denominator</paramref>
     *   is less than <paramref name="numerator">numerator</paramref>.</exception>
     */
    public bool Chance(int numerator, int denominator) {
      if (numerator > denominator) throw new ArgumentOutOfRangeException("numerator", numerator, "numerator must not exceed denominator.");
      if (numerator < 1) throw new ArgumentOutOfRangeException("numerator", numerator, "numerator must exceed zero.");
      // True for remainders 0..numerator-1, so the probability is roughly numerator/denominator.
      return pick32() % denominator < numerator;
    }

    public IEnumerable<bool> Chances() { 
      uint value;
      for(;;) { 
        value = pick32();
        // An endless stream in which each draw supplies 32 results, lowest bit first. The caller
        // must limit enumeration.
        for(int i = 0; i < 32; i++, value >>= 1) yield return (value & 1) == 0;
      }
    }

    public IEnumerable<bool> Chances(int count) { 
      if (count <= 0) throw new ArgumentOutOfRangeException("count", count, "count Must exceed zero.");
      uint value;
      // The first batch uses count % 32 bits and later batches use 32 bits each. For count = 70
      // that is 6, then 32, then 32. When count is a multiple of 32, the first pass draws one
      // value and yields nothing from it.
      int _count = count % 32;
      do {
        count -= _count;
        value = pick32();
        for (; _count > 0; _count--, value >>= 1) yield return (value & 1) == 0;
        _count = 32;
      } while (count > 0);
    }
    
    public IEnumerable<bool> Chances(int count, int numerator, int denominator) { 
      if (numerator > denominator) throw new ArgumentOutOfRangeException("numerator", numerator, "numerator must not exceed denominator.");
      if (numerator <= 0) throw new ArgumentOutOfRangeException("numerator", numerator, "numerator must exceed zero.");
      // Iterator: the argument checks are deferred to enumeration. A count of zero or less still
      // yields one result.
      if (count > 0) for (int i = 0; i < count; i++) yield return pick32() % denominator < numerator;
      else yield return pick32() % denominator < numerator;
    }

    #endregion Constraints
    #region Generic

    /**
     * <summary>
     *   Randomizes an element of the provided <paramref name="items">list</paramref>.
     * </summary>
     * <param name="items">
     *   Must contain at least one element, or else an exception
     *   will be thrown when attempting to divide by a zero constant.
     * </param>
     * <exception cref="ArgumentException">If <paramref name="items">items</paramref> lacks any elements.</exception>
     */
    public T Next<T>(IList<T> items) {
      // An empty list makes the modulo divide by zero, which is reported as an ArgumentException.
      try { return items[pick32abs() % items.Count]; } catch (Exception e) {
        if (items.Count == 0) throw new ArgumentException("list must contain elements.");
        throw e;
      }
    }

    /**
     * <summary>
     *   Randomizes an element of the provided <paramref name="items">list</paramref> using a ratio.
     * </summary>
     * <param name="items">Must contain at least one element.</param>
     * <param name="numerator">
     *   Must be a non-negative <see cref="Int32">Int32</see>
     *   that speficies the number of times an element from the list can return
     *   based upon its position in the list.
     * </param>
     * <param name="denominator"> 
     *   Must be a greater than zero but never less than numerator, and must specify
     *   the total number of items, or threshold, from which the listed items can return.
     * </param>
     * <exception cref="ArgumentException">
     *   If <paramref name="items">items</paramref> is <c>null</c>,
     *   or if <paramref name="numerator">numerator</paramref> is zero or its value
     *   exceeds <paramref name="denominator">denominator</paramref>.
     * </exception>
     */
    public IEnumerable<T> Select<T>(IEnumerable<T> items, int numerator, int denominator) {
      if (numerator > denominator) throw new ArgumentOutOfRangeException("numerator", numerator, "numerator must not exceed denominator.");
      if (numerator <= 0) throw new ArgumentOutOfRangeException("numerator", numerator, "numerator must exceed zero.");
      // Each item is kept independently with probability about numerator/denominator, so the
      // output size varies from run to run. The checks run only when enumeration begins.
      foreach (T item in items) if ((pick32() % denominator) < numerator) yield return item;
    }

    /**
     * <summary>
     *   Randomizes the order of the provided <paramref name="items">list</paramref>.
     * </summary>
     * <param name="items">Must contain at least one element.</param>
     * <exception cref="ArgumentException">
     *   If <paramref name="items">items</paramref> is <c>null</c>.
     * </exception>
     */
    public void Shuffle<T>(IList<T> items) { Shuffle(items, 0, items.Count, null); }

    /// <summary>
    /// co receives each swapped index pair, so a caller can mirror the same permutation in a
    /// parallel list.
    /// </summary>
    public void Shuffle<T>(IList<T> items, Action<int, int> co = null) { Shuffle(items, 0, items.Count, co); }
    /**
     * <summary>
     *   Randomizes the order of the provided <paramref name="items">list</paramref>.
     * </summary>
     * <param name="items">Must contain at least one element.</param>
     * <exception cref="ArgumentException">
     *   If <paramref name="items">items</paramref> is <c>null</c>.
     * </exception>
     */
    public void Shuffle<T>(IList<T> items, int index, int length, Action<int,int> co = null) {
      // Fisher-Yates over the slice [index, index + length). A null list or a length below 2
      // leaves the items untouched.
      if (co == null) co = (i, j) => {};
      if (items != null && length > 1) {
        length += index;
        int qCount = length - index;
        for (int q; index < length; ++index, --qCount) {
          // q is drawn from the not-yet-fixed tail [index, length), so every ordering of the slice
          // is reachable.
          q = index + pick32abs() % qCount;
          T store = items[index];
          items[index] = items[q];
          items[q] = store;
          co(index, q);
        }
      }
    }
    

    /**
     * <summary>
     *   Randomizes the order of the provided <paramref name="items">list</paramref>.
     * </summary>
     * <param name="items">Must contain at least one element.</param>
     * <exception cref="ArgumentException">
     *   If <paramref name="items">items</paramref> is <c>null</c>.
     * </exception>
     */
    public IEnumerable<T> Shuffled<T>(IList<T> items) { return Shuffled(items, 0, items.Count); }

    /**
     * <summary>
     *   Randomizes the order of the provided <paramref name="items">list</paramref>.
     * </summary>
     * <param name="items">Must contain at least one element.</param>
     * <exception cref="ArgumentException">
     *   If <paramref name="items">items</paramref> is <c>null</c>.
     * </exception>
     */
    public IEnumerable<T> Shuffled<T>(IList<T> items, int index, int length) {
      // The slice is copied, so the source list is never modified. Items are yielded lazily; each
      // picked slot is refilled with the current front element, as in an inside-out Fisher-Yates.
      // An empty list yields nothing.
      if (items != null && items.Count > 0) {
        T[] restore = new T[length];
        for (int i = 0, q = index; i < length; ++i, ++q) restore[i] = items[q];
        for (int qIndex = 0, qCount = length, i; qIndex < restore.Length; ++qIndex, --qCount) {
          i = qIndex + pick32abs() % qCount;
          yield return restore[i];
          restore[i] = restore[qIndex];
        }
      }
    }

    public T[] Unique<T>(IList<T> items, int count) {
      if (items == null) throw new ArgumentNullException("items");
      if (count < 0 || count > items.Count) throw new ArgumentOutOfRangeException("count", count, "Count of unique values must exceed zero but not items.Count.");
      // Reservoir sampling: the first count items fill the result, and each later item i replaces
      // a random slot when its draw from [0, i] falls below count.
      T[] res = new T[count];
      if (count > 0) {
        for (int i = 0; i < count; i++) res[i] = items[i];
        for (int i = count; i < items.Count; i++) {
          int qSwap = pick32abs() % (i + 1);
          if (qSwap < count) res[qSwap] = items[i];
        }
      }
      return res;
    }

    public T[] Unique<T>(IEnumerable<T> items, int count) {
      if (items == null) throw new ArgumentNullException("items");
      T[] res = new T[count];
      if (count > 0) {
        int i = 0;
        var qEnum = items.GetEnumerator();
        for (; i < count && qEnum.MoveNext(); i++) res[i] = qEnum.Current;
        // When the sequence has fewer than count items, the result shrinks to the number actually
        // read.
        if (i < count) Array.Resize(ref res, i);
        else while (qEnum.MoveNext()) {
          int qSwap = pick32abs() % (i + 1);
          if(qSwap < count) res[qSwap] = qEnum.Current;
          ++i;
        }
      }
      return res;
    }
    #endregion Generic
    #region Enum & String
    
    /**
     * <summary>
     *   Generates a random date.
     * </summary>
     */
    public DateTime Next(DateTime minValue, DateTime maxValue) {
      // The result lies in [minValue, maxValue) by ticks, which requires minValue < maxValue.
      if (maxValue.Ticks > 3155378975999991807L) throw new ArgumentOutOfRangeException("maxValue", maxValue, "Phew, it's been " + maxValue + " already!");
      return new DateTime(minValue.Ticks + pick64abs() % (maxValue.Ticks - minValue.Ticks));
    }
    #endregion
    #region Bitwise
    #region pick

    /**
     * <summary>
     *   Picks a non-negative number between <c>0</c> and <see cref="Int32.MaxValue">Int32.MaxValue</see>.
     * </summary>
     */
    protected virtual int pick32abs() {
      // The mask parses as uint.MaxValue >> 1 = 0x7FFFFFFF because & binds looser than >>. The
      // result therefore always lies in 0..Int32.MaxValue.
      var t = 916905990 * x + c; x = y; y = z; c = t >> 32;
      return (int)((z = t) & uint.MaxValue >> 1);
    }

    /**
     * <summary>
     *   Picks a non-negative number between <c>0</c> and <see cref="UInt32.MaxValue">UInt32.MaxValue</see>.
     * </summary>
     */
    protected virtual uint pick32() {
      // This advances the state exactly like pick32abs but keeps all low 32 bits, so the result
      // covers the full UInt32 range.
      var t = 916905990 * x + c; x = y; y = z; c = t >> 32;
      return (uint)(z = t);
    }

    /**
     * <summary>
     *   Picks a non-negative number between <c>0</c> and <see cref="Int64.MaxValue">Int64.MaxValue</see>.
     * </summary>
     */
    protected virtual long pick64abs() {
      // Two generator steps feed each 64-bit result. The low half comes from the low 32 bits of
      // the first step. The high half comes from the low 31 bits of the second step, so the sign
      // bit is always clear.
      var t = 916905990 * x + c; x = y; y = z; c = t >> 32; ulong s = (z = t) & 0xFFFFFFFF;
      t = 916905990 * x + c; x = y; y = z; c = t >> 32;
      return (((long)(z = t)) & Int32.MaxValue) << 32 | (long)s;
    }

    /**
     * <summary>
     *   Picks a non-negative number between <c>0</c> and <see cref="UInt64.MaxValue">UInt64.MaxValue</see>.
     * </summary>
     */
     protected virtual ulong pick64() {
      // Like pick64abs, but the second step supplies a full 32-bit high half, so every UInt64
      // value is reachable.
      var t = 916905990 * x + c; x = y; y = z; c = t >> 32; ulong s = (z = t) & 0xFFFFFFFF;
      t = 916905990 * x + c; x = y; y = z; c = t >> 32;
      return (z = t) << 32 | s;
    }

    #endregion pick

    /// <summary>
    /// The double and the ulong overlay the same eight bytes, which is what the NextDouble bit
    /// tricks depend on.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    struct u64 {
      [FieldOffset(0)] public double f;
      [FieldOffset(0)] public ulong ui;
    }
    #endregion Bitwise
    #region Constructors

    /**
     * <summary>
     *   Sets the internal seed with a random <c>UInt32</c> number.
     * </summary>
     */
    public Randomizer() : this(Math.Max(1u, Default.pick32())) { }

    /**
     * <summary>
     *   Initializes a new instance of the <see cref="Randomizer">Randomizer Class</see> with a <see cref="DateTime">DateTime</see>.
     * </summary>
     */
    public Randomizer(DateTime dt) {
      // Only the low 32 bits of the ticks are used, and they seed y. x stays zero.
      var l = dt.Ticks; uint q2 = (uint)(l % 0x100000000);
      y = q2 != 0 ? q2 : 362436069; z = 77465321; c = 13579;
    }

    /**
     * <summary>
     *   Initializes a new instance of the <see cref="Randomizer">Randomizer Class</see> with <see cref="UInt32">UInt32</see> seeds.
     * </summary>
     */
    [CLSCompliant(false)] public Randomizer(uint seedX = 123456789, uint seedY = 362436069, uint seedZ = 77465321, uint seedC = 13579) {
      // With every word and the carry at zero, t stays zero forever, so all-zero seeds are
      // rejected.
      if(seedX == 0 && seedY == 0 && seedZ == 0 && seedC == 0) throw new ArgumentException("At least one seed must exceed zero.");
      // This specific seed combination is rejected as well.
      if(seedX == uint.MaxValue && seedY == uint.MaxValue && seedZ == uint.MaxValue && seedC == 916905989) throw new ArgumentException("Choose any other set of seeds!");
      x = seedX; y = seedY; z = seedZ; c = seedC;
    }

	#endregion Constructors
  }
}
