/*
 * Implements a dense vector of doubles as a struct that wraps one array, with construction from
 * lists and arrays, element access, tolerance-based comparison, in-place arithmetic, copying
 * transforms, norms and statistics, generalized cross products and a length-prefixed binary
 * encoding. The struct holds only a reference to its array, so assigning a Vector copies that
 * reference and the copies share elements. In-place members such as Add, Negate, Set or Normalize
 * therefore change every copy, while the operators, Take, Replace, Reverse, Sort and similar
 * members first build a new array and leave the operand untouched. The static Cross checks that
 * its inputs share a length and dispatches on their count to private cross overloads, or to
 * Matrix.Wedge for more than five inputs. Encode writes the element count and then each element,
 * and Decode reads them back in that same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using SELROTEC.GALMEREX.Fractal.Interfaces;
using SELROTEC.GALMEREX.Fractal.Helper;
using System.Text;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// Vector class.
    /// </summary>
    public struct Vector : IEnumerable<double>, IStreamable
    {
        /// <summary>
        /// An empty <see cref="Vector"/>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static readonly Vector Empty = new Vector(0);

        /// <summary>
        /// Internal array storing the vector values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private readonly double[] data;

        /// <summary>
        /// Initializes a new instance of the Vector class with the specified number of values.
        /// </summary>
        /// <param name="count">The number of values to store.</param>
        public Vector(int count)
            : this()
        {
            // Rejects negative counts before allocating; zero is allowed and yields an empty
            // vector such as Empty. The chained this() call zero-initializes the struct's fields
            // before this body runs.
            if (count < 0)
                throw new ArgumentOutOfRangeException("count", count, "Count of values must be positive.");

            // Allocates a fresh array owned by this vector; new double arrays start at 0.0, so
            // Vector(3) is [0, 0, 0], and count 0 gives a zero-length array rather than null, so
            // Length and IsEmpty both work on it.
            data = new double[count];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Vector"/> class from another vector.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="values"/> is null.</exception>
        public Vector(IList<double> values)
        {
            // Copies the list into a new array, so later changes to the source list do not reach
            // this vector. A null list makes the values.Count access throw; the catch below turns
            // only that case into ArgumentNullException, with the first failure as inner
            // exception, and rethrows any other failure, such as one raised by the list's own
            // CopyTo.
            try
            {
                data = new double[values.Count];
                values.CopyTo(data, 0);
            }
            catch (Exception e)
            {
                // Null is tested only after something has failed, so the successful path pays for
                // no extra check; the parameter name is passed so callers see which argument was
                // null.
                if (values == null)
                    throw new ArgumentNullException("values", e);

                throw e;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Vector class by copying the elements 
        /// from another IList&lt;float&gt; object into the new instance.
        /// </summary>
        /// <param name="values">The values to copy into the new instance.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="values"/> is null.</exception>
        public Vector(IList<float> values)
        {
            // Widens each float to double one element at a time. Every float is exactly
            // representable as a double, so 0.1f arrives as 0.100000001490116..., not as 0.1.
            try
            {
                data = new double[values.Count];
                for (int i = 0; i < data.Length; i++)
                    data[i] = values[i];
            }
            catch (Exception e)
            {
                if (values == null)
                    throw new ArgumentNullException("values", e);

                throw e;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Vector class by copying the elements 
        /// from another Double[] object into the new instance.
        /// </summary>
        /// <param name="values">The values to copy into the new instance.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="values"/> is null.</exception>
        public Vector(params double[] values)
            : this()
        {
            // Clone gives this vector its own copy, so the caller's array stays independent
            // whether it was passed directly or built by params from a call such as new
            // Vector(1.0, 2.0, 3.0). A null array fails at Clone and is reported as
            // ArgumentNullException.
            try
            {
                data = (double[])values.Clone();
            }
            catch (Exception e)
            {
                if (values == null)
                    throw new ArgumentNullException("values", e);

                throw e;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Vector class by copying the elements 
        /// from another Single[] object into the new instance.
        /// </summary>
        /// <param name="values">The values to copy into the new instance.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="values"/> is null.</exception>
        public Vector(params float[] values)
            : this()
        {
            // Same widening copy as the IList<float> constructor, but driven by the array's
            // Length; float arguments such as new Vector(1f, 2f) bind to this overload because
            // float[] is the closer match.
            try
            {
                data = new double[values.Length];
                for (int i = 0; i < data.Length; i++)
                    data[i] = values[i];
            }
            catch (Exception e)
            {
                if (values == null)
                    throw new ArgumentNullException("values", e);

                throw e;
            }
        }

        /// <summary>
        /// Creates a uniform vector, a vector whose values are the same.
        /// </summary>
        /// <param name="elements">The number of elements in the vector.</param>
        /// <param name="value">The value that will be replicated throughout the whole vector.</param>
        /// <returns>A uniform vector of length <paramref name="elements"/> composed by 
        /// the replication of the given <paramref name="value"/>.</returns>
        public Vector CreateUniform(int elements, double value)
        {
            // CreateUniform is an instance method that never reads the vector it is called on; it
            // uses only its arguments. new Vector(elements) rejects a negative count, then each
            // slot is overwritten, so CreateUniform(3, 2.5) returns [2.5, 2.5, 2.5] and
            // CreateUniform(0, x) returns an empty vector.
            var r = new Vector(elements);
            for (int i = 0; i < r.Length; i++)
                r.data[i] = value;
            return r;
        }

        /// <summary>
        /// Creates a random vector, a vector whose values are uniformly distributed between min and <paramref name="min"/> + <paramref name="range"/>.
        /// </summary>
        /// <param name="elements">The number of elements in the random vector.</param>
        /// <param name="min">The smallest number in <paramref name="min"/> + <paramref name="range"/>.</param>
        /// <param name="range">The interval between minimum and maximum values possible for this random vector.</param>
        /// <returns>A vector of the given <paramref name="elements"/> composed of random values 
        /// uniformly distributed between <paramref name="min"/> and <paramref name="min"/> + <paramref name="range"/>.</returns>
        public Vector CreateRandom(int elements, double min, double range)
        {
            // Like CreateUniform, this ignores the current vector. Each element is min plus range
            // times one draw from Randomizer.Default.NextDouble, taken in index order; with min =
            // -1 and range = 4, a draw of 0.25 gives 0. A negative range places the values below
            // min. The draws come from the shared Randomizer.Default, so its sequence advances
            // with every call.
            var r = new Vector(elements);
            for (int i = 0; i < r.data.Length; i++)
                r.data[i] = min + range * Randomizer.Default.NextDouble();
            return r;
        }

        /// <summary>
        /// Gets or sets a value in a specific position of the vector.
        /// </summary>
        /// <param name="index">The vector position at which the element should be accessed or changed.</param>
        /// <returns>The value stored in the given position.</returns>
        public double this[int index]
        {
            // The indexer reads straight from the backing array with no check of its own; an index
            // below 0 or at or beyond Length throws IndexOutOfRangeException from the array
            // access.
            get { return this.data[index]; }
            // Writing through the indexer changes the shared array, so every copy of this struct
            // sees the new value even though Vector is a value type.
            set { this.data[index] = value; }
        }

        /// <summary>
        /// Gets the length (number of elements) in the vector.
        /// </summary>
        public int Length { get { return this.data.Length; } }

        /// <summary>
        /// Checks whether the given vector is equal to this one with a given tolerance.
        /// </summary>
        /// <param name="b">The vector to check.</param>
        /// <param name="eps">The tolerance value.</param>
        /// <returns>True if the two vectors are equal; false otherwise.</returns>
        public bool IsEqual(Vector b, double eps)
        {
            // A length mismatch is never equal, whatever eps is. Two copies of the same struct
            // share one array, and the reference check below returns true for them at once, even
            // when their elements are NaN.
            if (data.Length != b.Length)
                return false;

            if (data == b.data)
                return true;

            // The sign of eps is dropped, so IsEqual(b, -0.01) behaves like IsEqual(b, 0.01).
            eps = Math.Abs(eps);
            for (int i = 0; i < data.Length; i++)
            {
                // Elements that compare equal skip the tolerance test, including matching
                // infinities whose difference would be NaN; only differing pairs are examined
                // further.
                if (data[i] != b.data[i])
                {
                    // A NaN on either side makes the vectors unequal here, since NaN never
                    // compares equal to anything; IsEqualWithNaNs relaxes exactly this step.
                    if (Double.IsNaN(data[i]) || Double.IsNaN(b.data[i]))
                        return false;

                    // The tolerance is inclusive: with eps = 0.01, elements 1.0 and 1.005 differ
                    // by 0.005 and pass, while 1.0 and 1.02 fail and end the scan at once. An
                    // infinity against a finite value gives an infinite difference and fails.
                    if (Math.Abs(data[i] - b.data[i]) > eps)
                        return false;
                }
            }
            // Reached only when every position matched exactly or within eps; two empty vectors
            // are therefore equal.
            return true;
        }

        /// <summary>
        /// Checks whether the given vector is equal to this one with a given tolerance.
        /// NaN elements are considered equal if both vectors have NaNs in the same positions.
        /// </summary>
        /// <param name="b">The vector to check.</param>
        /// <param name="eps">The tolerance value.</param>
        /// <returns>True if the two vectors are equal; false otherwise.</returns>
        public bool IsEqualWithNaNs(Vector b, double eps)
        {
            // Same shape as IsEqual: length check, shared-array shortcut, then a per-element scan
            // with eps made non-negative.
            if (data.Length != b.Length)
                return false;

            if (data == b.data)
                return true;

            eps = Math.Abs(eps);
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != b.data[i])
                {
                    // Exclusive or fails the comparison only when exactly one side is NaN. When
                    // both are NaN, NaN != NaN brings them here, the xor is false, and the
                    // difference below is NaN; NaN > eps is false, so the pair is accepted and the
                    // scan continues. [1, NaN] therefore equals [1, NaN] but not [1, 0].
                    if (Double.IsNaN(data[i]) ^ Double.IsNaN(b.data[i]))
                        return false;

                    if (Math.Abs(data[i] - b.data[i]) > eps)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this vector is an empty vector.
        /// </summary>
        /// <value><c>true</c> if this vector is empty; otherwise, <c>false</c>.</value>
        /// <remarks>An empty vector is a vector with <see cref="Length"/> = 0.</remarks>
        public bool IsEmpty { get { return data == null || data.Length == 0; } }

        /// <summary>
        /// Checks whether this vector is an zero vector with a given tolerance.
        /// </summary>
        /// <param name="eps">The tolerance value.</param>
        /// <returns>True if all elements of this vector are zero; false otherwise.</returns>
        public bool IsZero(double eps)
        {
            // eps is made non-negative, then any element whose magnitude exceeds it decides false.
            // Elements exactly eps in magnitude pass, an empty vector counts as zero, and a NaN
            // element also passes because Math.Abs(NaN) > eps is false.
            eps = Math.Abs(eps);

            for (int i = 0; i < data.Length; i++)
                if (Math.Abs(data[i]) > eps)
                    return false;

            return true;
        }

        /// <summary>
        /// Checks whether this vector is an zero vector.
        /// </summary>
        /// <returns>True if all elements of this vector are equal to zero; false otherwise.</returns>
        /// <seealso cref="Double.Epsilon"/>
        public bool IsZero()
        {
            // The fixed threshold is double.Epsilon, the smallest positive subnormal double, so
            // only 0.0, -0.0 and plus or minus double.Epsilon count as zero; an element such as
            // 1e-300 makes the result false. NaN elements do not make the result false, for the
            // same reason as in the overload with eps.
            for (int i = 0; i < data.Length; i++)
                if (Math.Abs(data[i]) > double.Epsilon)
                    return false;

            return true;
        }

        /// <summary>
        /// Negates this vector (in-place).
        /// </summary>
        public void Negate()
        {
            // Flips every sign in the shared array; 0.0 becomes -0.0 and NaN stays NaN. The unary
            // minus operator gives a negated copy instead.
            for (int i = 0; i < data.Length; i++)
                data[i] = -data[i];
        }

        /// <summary>
        /// Subtracts each element of a specified vector from its corresponding element in this vector.
        /// </summary>
        /// <param name="b">The vector to subtract from this vector.</param>
        /// <exception cref="ArgumentException">If b isn't of the same length as this vector.</exception>
        public void Subtract(Vector b)
        {
            // Lengths must match exactly; a shorter vector is not broadcast. A default Vector
            // holds a null array, so reading b.Length on it throws NullReferenceException before
            // the loop.
            if (data.Length != b.Length)
                throw new ArgumentException("b Must be as long as this vector is.", "b");

            // Each element is replaced by its difference in place. If b is a copy of this same
            // vector, both sides read and write one array and the result is all zeros, or NaN
            // where an element was infinite or NaN.
            for (int i = 0; i < data.Length; i++) 
                data[i] = data[i] - b.data[i];
        }

        /// <summary>
        /// Adds a specified vector to this vector, element by element.
        /// </summary>
        /// <param name="b">The vector to add to this vector.</param>
        /// <exception cref="ArgumentException">If b isn't of the same length as this vector.</exception>
        public void Add(Vector b)
        {
            // Element-wise sum written into this vector's array while b is only read; [1, 2] plus
            // [10, 20] leaves this vector as [11, 22].
            if (data.Length != b.Length)
                throw new ArgumentException("b Must be as long as this vector is.", "b");

            for (int i = 0; i < data.Length; i++)
                data[i] = data[i] + b.data[i]; 
        }

        /// <summary>
        /// Subtracts a specified double value from each entry of this vector.
        /// </summary>
        /// <param name="b">The value to subtract.</param>
        public void Subtract(double b)
        {
            // Shifts every element by the same scalar; b = NaN turns every element into NaN.
            for (int i = 0; i < data.Length; i++)
                data[i] = data[i] - b;
        }

        /// <summary>
        /// Adds a specified double value to each entry of this vector.
        /// </summary>
        /// <param name="b">The value to add.</param>
        public void Add(double b)
        {
            // Adds the scalar to each element in place; [1, 2] with b = 0.5 becomes [1.5, 2.5].
            for (int i = 0; i < data.Length; i++)
                data[i] = data[i] + b;
        }

        /// <summary>
        /// Multiplies a specified double value in each entry of this vector.
        /// </summary>
        /// <param name="b">The value to multiply.</param>
        public void Multiply(double b)
        {
            // Scales in place; multiplying by 0 turns infinite and NaN elements into NaN rather
            // than 0.
            for (int i = 0; i < data.Length; i++)
                data[i] *= b;
        }

        /// <summary>
        /// Divides each element of this vector by a specified double value.
        /// </summary>
        /// <param name="b">The value to divide.</param>
        public void Divide(double b)
        {
            // The reciprocal is computed once and then multiplied in, so Divide(4) scales by 0.25;
            // for a divisor whose reciprocal is inexact, such as 3, results can differ from x / 3
            // in the last bit. b = 0 gives positive infinity (negative for -0.0), so nonzero
            // elements become infinities and zero elements become NaN.
            b = 1 / b;

            for (int i = 0; i < data.Length; i++)
                data[i] *= b;
        }

        /// <summary>
        /// Divides a specified double value by each element in this vector.
        /// </summary>
        /// <param name="b">The value to be divided.</param>
        public void Dividing(double b)
        {
            // Opposite direction to Divide: each element becomes b divided by it, so Dividing(1)
            // on [2, 4] yields [0.5, 0.25]. A zero element gives an infinity, or NaN when b is
            // also zero.
            for (int i = 0; i < data.Length; i++)
                data[i] = b / data[i];
        }

        /// <summary>
        /// Calculates the dot product this vector and a specified vector.
        /// </summary>
        /// <param name="b">The vector to multiply.</param>
        /// <returns>The dot product.</returns>
        public double Multiply(Vector b)
        {
            // The dot product requires equal lengths and throws ArgumentException otherwise; two
            // empty vectors give 0.
            if (data.Length != b.Length)
                throw new ArgumentException("Vector inner dimensions must agree.");

            // The sum starts at 0 and accumulates in index order: [1, 2, 3] · [4, 5, 6] = 4 + 10 +
            // 18 = 32.
            double r = 0;

            // Inner product
            for (int j = 0; j < data.Length; j++)
                r += data[j] * b.data[j];

            return r;
        }

        /// <summary>
        /// Premultiplies this vector with a specified matrix.
        /// </summary>
        /// <param name="b">The matrix used as multiplier.</param>
        /// <returns>The multiplication result.</returns>
        public Vector Multiply(Matrix b)
        {
            // Treats this vector as a 1-by-Rows row and multiplies it by the matrix, producing one
            // element per column: result[j] is the sum over i of this[i] * b[i, j].
            var rows = b.Rows;
            var cols = b.Columns;

            // The vector length must equal the matrix row count; a mismatch throws before any work
            // is done.
            if (rows != data.Length) throw new ArgumentException("this.Length and b.Rows must match.");

            // The accumulator starts at zero because new double arrays are zero-filled. For [1, 2]
            // and the matrix with rows [1, 0, 2] and [0, 1, 3], the result is [1, 2, 8].
            var r = new double[cols];

            // This loop order walks each matrix row once, adding that row scaled by this[i] into
            // every result column.
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < cols; j++)
                    r[j] += this.data[i] * b[i, j];

            // new Vector(r) clones r, so the result holds its own array.
            return new Vector(r);
        }

        /// <summary>
        /// Returns the transpose of this vector.
        /// </summary>
        public Matrix Transposed()
        {
            // Builds a 1-by-Length two-dimensional array and converts it to Matrix, giving a
            // single row; the explicit conversion to Matrix further down gives the Length-by-1
            // column instead.
            var transpose = new double[1, data.Length];

            for (int i = 0; i < data.Length; i++)
                transpose[0, i] = data[i];

            return (Matrix)transpose;
        }

        /// <summary>
        /// Returns a subset of this vector.
        /// </summary>
        /// <param name="start">Starting element.</param>
        /// <param name="count">Number of elements.</param>
        public Vector Take(int start, int count)
        {
            // No argument checks are made here: a negative count makes the allocation throw
            // OverflowException, and positions start to start + count - 1 must exist or the loop
            // throws IndexOutOfRangeException. Take(1, 2) on [a, b, c, d] returns [b, c]; count 0
            // returns an empty vector for any start.
            var r = new double[count];

            for (int i = 0, j = start; i < count; i++, j++)
                r[i] = data[j];

            return new Vector(r);
        }

        /// <summary>
        /// Returns a subset of this vector.
        /// </summary>
        /// <param name="indices">Indices of elements.</param>
        public Vector Take(int[] indices)
        {
            try
            {
                // Gathers elements in the order the indices give, and indices may repeat, so
                // Take(new[] { 2, 0, 2 }) on [a, b, c] returns [c, a, c]. An index outside the
                // vector throws IndexOutOfRangeException, which the catch rethrows; a null indices
                // array is reported as ArgumentNullException.
                var r = new double[indices.Length];

                for (int i = 0; i < indices.Length; i++)
                    r[i] = data[indices[i]];

                return new Vector(r);
            }
            catch (Exception e)
            {
                if (indices == null)
                    throw new ArgumentNullException("indices", e);

                throw e;
            }
        }

        /// <summary>
        /// Sets a subset of this vector.
        /// </summary>
        /// <param name="start">Starting element.</param>
        /// <param name="values">Values to write.</param>
        public void Set(int start, Vector values)
        {
            // Passes the other vector's backing array straight to the array overload, which copies
            // element by element, so no array is shared afterwards. A default Vector argument
            // holds a null array and is rejected by the null check there.
            Set(start, values.data);
        }

        /// <summary>
        /// Sets a subset of this vector.
        /// </summary>
        /// <param name="start">Starting element.</param>
        /// <param name="values">Values to write.</param>
        public void Set(int start, double[] values)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            // Only the end of the range is checked: with Length 5 and start 3, two values fit in
            // positions 3 and 4, but three values give 3 + 3 = 6 > 5 and throw ArgumentException.
            if (start + values.Length > Length)
                throw new ArgumentException(
                    "The number of elements in the source array is greater than " +
                    "the available space from index to the end of this vector.");

            // i walks the source and j the destination in lockstep; elements outside start to
            // start + values.Length - 1 keep their old values.
            for (int i = 0, j = start; i < values.Length; i++, j++)
                data[j] = values[i];
        }

        /// <summary>
        /// Sets a subset of this vector.
        /// </summary>
        /// <param name="indices">Indices of elements.</param>
        /// <param name="values">Values to write.</param>
        public void Set(int[] indices, Vector values)
        {
            Set(indices, values.data);
        }

        /// <summary>
        /// Sets a subset of this vector.
        /// </summary>
        /// <param name="indices">Indices of elements.</param>
        /// <param name="values">Values to write.</param>
        public void Set(int[] indices, double[] values)
        {
            // Scatters values into the listed positions, data[indices[i]] = values[i]; both arrays
            // must be non-null and of equal length, and each check throws before anything is
            // written.
            if (indices == null)
                throw new ArgumentNullException("indices");

            if (values == null)
                throw new ArgumentNullException("values");

            if (indices.Length != values.Length)
                throw new ArgumentException("Count of indices and values should match.");

            // Writes happen in array order, so a repeated index keeps the last value: indices [1,
            // 1] with values [7, 9] leaves 9 at position 1. An out-of-range index throws
            // IndexOutOfRangeException after the earlier writes have already been applied.
            for (int i = 0; i < indices.Length; i++)
                data[indices[i]] = values[i];
        }

        /// <summary>
        /// Sets a subset of this vector.
        /// </summary>
        /// <param name="values">Values to write.</param>
        /// <param name="indices">Indices of elements.</param>
        public void Set(Vector values, int[] indices)
        {
            Set(values.data, indices);
        }

        /// <summary>
        /// Sets a subset of this vector.
        /// </summary>
        /// <param name="values">Values to write.</param>
        /// <param name="indices">Indices of elements.</param>
        public void Set(double[] values, int[] indices)
        {
            // This overload differs from Set(int[], double[]) by argument order and by direction:
            // it reads values at the given indices and writes them to positions 0, 1, 2 and onward
            // of this vector.
            if (indices == null)
                throw new ArgumentNullException("indices");

            if (values == null)
                throw new ArgumentNullException("values");

            // For values [10, 20, 30] and indices [2, 0], this vector's first two elements become
            // 30 and 10 and the rest keep their values. indices.Length is not compared with
            // Length, so more indices than elements, or an index outside values, throws
            // IndexOutOfRangeException partway through.
            for (int i = 0; i < indices.Length; i++)
                data[i] = values[indices[i]];
        }

        /// <summary>
        /// Replaces a value in the vector by a new one.
        /// </summary>
        /// <param name="query">The value to be replaced.</param>
        /// <param name="replacement">The new value.</param>
        /// <param name="count">The number of substitutions performed.</param>
        /// <returns>The vector with substitutions performed.</returns>
        public Vector Replace(double query, double replacement, out int count)
        {
            // count is reset first so the out parameter is assigned even for an empty vector.
            count = 0;
            var r = new double[this.data.Length];

            for (int i = 0; i < this.data.Length; i++)
            {
                // The test uses != on doubles, so a NaN query matches nothing and the result is an
                // unchanged copy with count 0, while 0.0 and -0.0 match each other. [1, 2, 1] with
                // query 1 and replacement 9 gives [9, 2, 9] and count 2; this vector itself is not
                // modified.
                if (data[i] != query)
                {
                    r[i] = data[i];
                }
                else
                {
                    r[i] = replacement;
                    count++;
                }
            }

            return new Vector(r);
        }

        /// <summary>
        /// Replaces a value in the vector by a new one.
        /// </summary>
        /// <param name="query">The value to be replaced.</param>
        /// <param name="replacement">The new value.</param>
        /// <returns>The vector with substitutions performed.</returns>
        public Vector Replace(double query, double replacement)
        {
            // Same substitution as the overload above without counting; the result always has its
            // own array and this vector is left as it was.
            var r = new double[this.data.Length];

            for (int i = 0; i < this.data.Length; i++)
                r[i] = (data[i] != query) ? data[i] : replacement;

            return new Vector(r);
        }

        /// <summary>
        /// Reverse the order of vector elements.
        /// </summary>
        /// <returns>A reversed vector.</returns>
        public Vector Reverse()
        {
            // Reversing a clone keeps this vector in its original order; [1, 2, 3] yields [3, 2,
            // 1].
            var reverse = (double[])data.Clone();
            Array.Reverse(reverse);
            return new Vector(reverse);
        }

        /// <summary>
        /// Randomize the order of vector elements.
        /// </summary>
        /// <returns>A randomized vector.</returns>
        public Vector Randomize()
        {
            // Shuffles a clone with Randomizer.Default, so the result holds the same elements in
            // an order taken from that shared generator, and this vector keeps its order.
            var shuffle = (double[])data.Clone();
            Randomizer.Default.Shuffle(shuffle);
            return new Vector(shuffle);
        }

        /// <summary>
        /// Sorts the vector in ascending order.
        /// </summary>
        /// <returns>A sorted vector.</returns>
        public Vector Sort()
        {
            // Array.Sort on doubles places NaN before every other value and treats -0.0 and 0.0 as
            // equal; sorting a clone leaves this vector unsorted.
            var sorted = (double[])data.Clone();
            Array.Sort(sorted);
            return new Vector(sorted);
        }

        /// <summary>
        /// Checks whether this vector contains a specified value.
        /// </summary>
        /// <param name="query">The value to check.</param>
        /// <returns>True if the specified value is contained in this vector; false otherwise.</returns>
        public bool Any(double query)
        {
            // A NaN query returns false up front, which the == test would also give. Otherwise the
            // scan stops at the first exact match, and an empty vector never contains anything.
            if (double.IsNaN(query)) return false;

            for (int i = 0; i < data.Length; i++)
                if (data[i] == query) return true;

            return false;
        }

        /// <summary>
        /// Checks whether this vector contains a specified value.
        /// </summary>
        /// <param name="query">The value to check.</param>
        /// <param name="eps">The epsilon used to search for similar elements.</param>
        /// <returns>True if the specified value is contained in this vector; false otherwise.</returns>
        public bool Any(double query, double eps)
        {
            if (double.IsNaN(query)) return false;

            // An element matches on exact equality, which covers infinities whose difference is
            // NaN, or on a difference strictly below eps. With query 1 and eps 0.1, an element
            // 1.05 matches and 1.2 does not; eps = 0 leaves only exact matches. NaN elements are
            // excluded explicitly.
            eps = Math.Abs(eps);

            for (int i = 0; i < data.Length; i++)
                if (data[i] == query || (!double.IsNaN(data[i]) && Math.Abs(data[i] - query) < eps))
                    return true;

            return false;
        }

        /// <summary>
        /// Counts the number of elements inside this vector that match the specified condition.
        /// </summary>
        /// <param name="query">The value to count.</param>
        /// <returns>
        /// The number of elements equal to the specified value. 
        /// If query is <see cref="Double.NaN"/>, returns zero.
        /// </returns>
        public int Count(double query)
        {
            // Counts exact matches; a NaN query yields 0 because no comparison with NaN is true.
            // [2, 5, 2] with query 2 gives 2.
            if (double.IsNaN(query)) return 0;

            int s = 0;
            for (int i = 0; i < data.Length; i++)
                if (data[i] == query) s++;

            return s;
        }

        /// <summary>
        /// Counts the number of elements inside this vector that match the specified condition.
        /// </summary>
        /// <param name="query">The value to count.</param>
        /// <param name="eps">The epsilon used to search for similar elements.</param>
        /// <returns>
        /// The number of elements similar to the specified value.
        /// If query is <see cref="Double.NaN"/>, returns zero.
        /// </returns>
        public int Count(double query, double eps)
        {
            if (double.IsNaN(query)) return 0;

            // Applies the same test as Any(query, eps) to every element; the window is open, so an
            // element exactly eps away is not counted.
            eps = Math.Abs(eps);

            int s = 0;
            for (int i = 0; i < data.Length; i++)
                if (data[i] == query || (!double.IsNaN(data[i]) && Math.Abs(data[i] - query) < eps))
                    s++;

            return s;
        }

        /// <summary>
        /// Copies the entire vector to a compatible one-dimensional <see cref="Array"/>, 
        /// starting at the specified index of the target array.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the vector.</param>
        /// <param name="index">The index in <paramref name="array"/> at which copying begins.</param>
        public void CopyTo(Array array, int index)
        {
            // Delegates to Array.CopyTo on the backing array, which throws when the target is too
            // short from index onward or has an element type that cannot hold doubles.
            data.CopyTo(array, index);
        }


        /// <summary>
        /// Calculates the Frobenius norm of a given vector.
        /// </summary>
        /// <returns>The vector's Frobenius norm.</returns>
        /// <see cref="NormF()"/>
        public double NormF()
        {
            // Folds each element into a running value with Matrix.Hypot, starting from 0, and
            // returns that value; an empty vector gives 0. Normalize and Normalized use the same
            // fold.
            double r = 0;

            for (int i = 0; i < data.Length; i++)
                r = Matrix.Hypot(r, data[i]);

            return r;
        }

        /// <summary>
        /// Calculates the 1-norm of a given vector.
        /// </summary>
        /// <returns>The vector's 1-norm.</returns>
        /// <see cref="Norm1()"/>
        public double Norm1()
        {
            // Sums absolute values through a running mean: after each element r is the mean of the
            // magnitudes seen so far, and r * s recovers their sum. For [3, -1]: s = 1 gives r =
            // 3, s = 2 gives r = 3 + (1 - 3) / 2 = 2, and the result is 2 * 2 = 4. An empty vector
            // returns 0 * 0 = 0.
            int s = 0;
            double r = 0;

            for (int i = 0; i < data.Length; i++)
                r += (Math.Abs(data[i]) - r) / (++s);

            return r * s;
        }

        /// <summary>
        /// Calculates the infinity-norm of a given vector.
        /// </summary>
        /// <returns>The vector's infinity norm.</returns>
        /// <see cref="NormInf()"/>
        public double NormInf()
        {
            // Largest magnitude, starting from 0, so an empty vector returns 0 and [3, -7, 2]
            // gives 7.
            double r = 0;

            for (int i = 0; i < data.Length; i++)
                r = Math.Max(r, Math.Abs(data[i]));

            return r;
        }

        /// <summary>
        /// Calculates the p-norm of a given vector.
        /// </summary>
        /// <param name="p">The norm p.</param>
        /// <returns>The vector's p-norm.</returns>
        public double NormP(int p)
        {
            // p must be at least 1; 0 and negative values throw ArgumentOutOfRangeException. The
            // cases 1 and 2 are routed to Norm1 and NormF.
            if (1 > p)
                throw new ArgumentOutOfRangeException("p", p, "p In p-norm Must exceed zero.");

            if (1 == p) return Norm1();
            if (2 == p) return NormF();

            // From p = 3 onward, each term is Faster.Pow applied to the element's magnitude with p
            // as an unsigned exponent. The terms are averaged with the running-mean update used by
            // Norm1, and r * s turns the mean back into their sum before Math.Pow takes the root
            // with exponent 1 / p.
            var pu = (uint)p;
            int s = 0;
            double r = 0.0;

            for (int i = 0; i < data.Length; i++)
                r += (Faster.Pow(Math.Abs(data[i]), pu) - r) / (++s);

            // If Faster.Pow yields 1 and 8 for the elements of [1, 2] with p = 3, the mean is 4.5,
            // r * s is 9, and the result is 9 to the power 1/3, about 2.08.
            return Math.Pow(r * s, 1.0 / pu);
        }

        /// <summary>
        /// Calculates the product of all elements of the vector.
        /// </summary>
        /// <returns>The product of all elements in the vector.</returns>
        public double Product()
        {
            // An empty vector returns 0 here, not 1. A default Vector with a null array also takes
            // this branch, since IsEmpty treats null as empty.
            if (IsEmpty)
                return 0;

            // Multiplies inside a clone, so this vector is unchanged.
            double[] r = (double[])data.Clone();

            // Pairwise tree reduction: in the pass of width i, r[j] *= r[j + i] for j = 0, 2i, 4i
            // and so on. The j += i inside the brackets moves j to the partner slot after the
            // left-hand r[j] has been chosen, and the for-step adds i again, giving the 2i stride.
            // For [a, b, c, d, e]: width 1 makes r0 = ab and r2 = cd, width 2 makes r0 = abcd,
            // width 4 makes r0 = abcde, which is returned.
            for (int i = 1; i < r.Length; i *= 2)
                for (int j = 0; j < r.Length - i; j += i)
                    r[j] *= r[j += i];

            return r[0];
        }

        /// <summary>
        /// Calculates the sum of all elements of the vector.
        /// </summary>
        /// <returns>The sum of all elements in the vector.</returns>
        public double Sum()
        {
            // Applies the running-mean update of Norm1 to the signed values and multiplies the
            // mean by the count: for [1, 2, 6] the mean steps through 1, 1.5 and 3, and the sum is
            // 3 * 3 = 9. An empty vector returns 0.
            int n = 0;
            double s = 0;

            for (int i = 0; i < data.Length; i++)
                s += (data[i] - s) / (++n);

            return s * n;
        }

        /// <summary>
        /// Calculates the average of all elements of the vector.
        /// </summary>
        /// <returns>The mean of all elements in the vector.</returns>
        public double Mean()
        {
            // Running mean: each element moves s toward itself by 1/n of the gap, so the raw sum
            // is never formed. An empty vector returns 0 rather than NaN.
            int n = 0;
            double s = 0;

            for (int i = 0; i < data.Length; i++)
                s += (data[i] - s) / (++n);

            return s;
        }

        /// <summary>
        /// Returns the smallest element of this vector.
        /// </summary>
        /// <returns>The smallest element of this vector.</returns>
        public double Min()
        {
            // Starts at positive infinity, so an empty vector returns positive infinity. NaN
            // elements never satisfy min > data[i] and are skipped, so a vector holding only NaNs
            // also returns positive infinity.
            double min = Double.PositiveInfinity;

            for (int i = 0; i < data.Length; i++)
                if (min > data[i]) min = data[i];

            return min;
        }

        /// <summary>
        /// Returns the largest element of this vector.
        /// </summary>
        /// <returns>The largest element of this vector.</returns>
        public double Max()
        {
            // Mirror of Min: starts at negative infinity, returns it when the vector is empty, and
            // skips NaN elements; [3, -2, 5] gives 5.
            double max = Double.NegativeInfinity;

            for (int i = 0; i < data.Length; i++)
                if (max < data[i]) max = data[i];

            return max;
        }

        /// <summary>
        /// Calculates the covariance matrix of the given vectors.
        /// </summary>
        /// <param name="v">The array of vectors from which to calculate the covariance.</param>
        /// <returns>The covariance matrix between all the given vectors.</returns>
        public static Matrix Covariance(IList<Vector> v)
        {
            // Each vector's mean is taken over its whole length before any pairs are formed.
            var mean = new double[v.Count];
            for (int i = 0; i < v.Count; i++)
                mean[i] = v[i].Mean();

            // Fills a Count-by-Count matrix; z starts at j, so each unordered pair is computed
            // once and written to both symmetric cells.
            var r = new Matrix(v.Count, v.Count);
            for (int j = 0; j < v.Count; j++)
            {
                for (int z = j; z < v.Count; z++)
                {
                    double sum = 0; int n = 0;
                    // The covariance of vectors j and z is the running mean of the products of
                    // their deviations over the first min(length) positions, so it divides by that
                    // count, not by count minus one. For v0 = [1, 3] and v1 = [2, 6], means 2 and
                    // 4 give products 2 and 2, so cov = 2, var(v0) = 1, var(v1) = 4. If either
                    // vector is empty, n stays 0 and the cell is 0.
                    while (n < v[j].Length && n < v[z].Length)
                        sum += ((v[j][n] - mean[j]) * (v[z][n] - mean[z]) - sum) / (++n);

                    r[j, z] = r[z, j] = sum;
                }
            }

            return r;
        }

        /// <summary>
        /// Calculates the correlation matrix of the given vectors.
        /// </summary>
        /// <param name="v">The array of vectors from which to calculate the correlation.</param>
        /// <returns>The correlation matrix between all the given vectors.</returns>
        public static Matrix Correlation(IList<Vector> v)
        {
            // Starts from the covariance matrix and rescales it in place.
            Matrix r = Covariance(v);

            // den[i] is the standard deviation of vector i, the square root of its variance on the
            // diagonal.
            var den = new Vector(v.Count);
            for (int i = 0; i < v.Count; i++)
                den[i] = Math.Sqrt(r[i, i]);

            // Divides each cell by den[i] * den[j]. Because j starts at i, the chained assignment
            // divides r[j, i] once and copies the quotient into r[i, j]; running j over every
            // column would divide each off-diagonal pair twice. With the covariance example above,
            // 2 / (1 * 2) = 1 and each diagonal cell becomes about 1. A vector with zero variance
            // gives 0 / 0 = NaN across its row and column.
            for (int i = 0; i < v.Count; i++)
                for (int j = i; j < v.Count; j++)
                    r[i, j] = r[j, i] /= (den[i] * den[j]);

            return r;
        }



        /// <summary>
        /// Returns the cross product of a n-1 set of n-dimensional vectors.
        /// </summary>
        /// <param name="a">A set of n-1 n-dimensional vectors.</param>
        /// <returns>The cross product of the given vectors.</returns>
        public static Vector Cross(params Vector[] a)
        {
            // A null array makes a.Length throw inside the try; the catch reports that case as
            // ArgumentNullException.
            try
            {
                // Every input must share the first input's length; this is checked before any
                // dispatch.
                for (int i = 1; i < a.Length; i++)
                    if (a[i].Length != a[0].Length)
                        throw new ArgumentException("Vectors in must be of equal length.", "a");

                // Dispatches on the number of vectors n: n = 1 to 5 go to the cross overloads,
                // which each require length n + 1 and throw ArgumentException otherwise, and n
                // above 5 converts the array to Matrix and calls its Wedge. With one input,
                // Cross(new Vector(1.0, 0.0)) returns [0, -1].
                switch (a.Length)
                {
                    case 0: throw new ArgumentException("a Should hold at least 1 vector.", "a");
                    case 1: return cross(a[0].data);
                    case 2: return cross(a[0].data, a[1].data);
                    case 3: return cross(a[0].data, a[1].data, a[2].data);
                    case 4: return cross(a[0].data, a[1].data, a[2].data, a[3].data);
                    case 5: return cross(a[0].data, a[1].data, a[2].data, a[3].data, a[4].data);
                    default: return ((Matrix)a).Wedge();
                }
            }
            catch (Exception e)
            {
                if (a == null)
                    throw new ArgumentNullException("a", e);

                throw e;
            }
        }

        /// <summary>
        /// Five length-6 inputs give a length-6 result. Component k is a sum of 120 signed products
        /// with one factor from each of v0 to v4, and no product in component k reads coordinate k,
        /// while each of the other five coordinates appears exactly once per product.
        /// </summary>
        private static Vector cross(double[] v0, double[] v1, double[] v2, double[] v3, double[] v4)
        {
            // All five inputs are checked before any element is read, so a wrong length never
            // reaches the index expressions below.
            if (v0.Length != 6 || v1.Length != 6 || v2.Length != 6 || v3.Length != 6 || v4.Length != 6)
                throw new ArgumentException(
                    "v0, v1, v2, v3 And v4 must be of length 6.");

            // The six components are written out term by term: the first never reads index 0, the
            // second never reads index 1, and so on to the sixth, which never reads index 5.
            return new Vector(new double[]{
               
            +  v0[5] * v1[4] * v2[3] * v3[2] * v4[1]
            -  v0[4] * v1[5] * v2[3] * v3[2] * v4[1]
            -  v0[5] * v1[3] * v2[4] * v3[2] * v4[1]
            +  v0[3] * v1[5] * v2[4] * v3[2] * v4[1]
            +  v0[4] * v1[3] * v2[5] * v3[2] * v4[1]
            -  v0[3] * v1[4] * v2[5] * v3[2] * v4[1]
            -  v0[5] * v1[4] * v2[2] * v3[3] * v4[1]
            +  v0[4] * v1[5] * v2[2] * v3[3] * v4[1]
            +  v0[5] * v1[2] * v2[4] * v3[3] * v4[1]
            -  v0[2] * v1[5] * v2[4] * v3[3] * v4[1]
            -  v0[4] * v1[2] * v2[5] * v3[3] * v4[1]
            +  v0[2] * v1[4] * v2[5] * v3[3] * v4[1]
            +  v0[5] * v1[3] * v2[2] * v3[4] * v4[1]
            -  v0[3] * v1[5] * v2[2] * v3[4] * v4[1]
            -  v0[5] * v1[2] * v2[3] * v3[4] * v4[1]
            +  v0[2] * v1[5] * v2[3] * v3[4] * v4[1]
            +  v0[3] * v1[2] * v2[5] * v3[4] * v4[1]
            -  v0[2] * v1[3] * v2[5] * v3[4] * v4[1]
            -  v0[4] * v1[3] * v2[2] * v3[5] * v4[1]
            +  v0[3] * v1[4] * v2[2] * v3[5] * v4[1]
            +  v0[4] * v1[2] * v2[3] * v3[5] * v4[1]
            -  v0[2] * v1[4] * v2[3] * v3[5] * v4[1]
            -  v0[3] * v1[2] * v2[4] * v3[5] * v4[1]
            +  v0[2] * v1[3] * v2[4] * v3[5] * v4[1]
            -  v0[5] * v1[4] * v2[3] * v3[1] * v4[2]
            +  v0[4] * v1[5] * v2[3] * v3[1] * v4[2]
            +  v0[5] * v1[3] * v2[4] * v3[1] * v4[2]
            -  v0[3] * v1[5] * v2[4] * v3[1] * v4[2]
            -  v0[4] * v1[3] * v2[5] * v3[1] * v4[2]
            +  v0[3] * v1[4] * v2[5] * v3[1] * v4[2]
            +  v0[5] * v1[4] * v2[1] * v3[3] * v4[2]
            -  v0[4] * v1[5] * v2[1] * v3[3] * v4[2]
            -  v0[5] * v1[1] * v2[4] * v3[3] * v4[2]
            +  v0[1] * v1[5] * v2[4] * v3[3] * v4[2]
            +  v0[4] * v1[1] * v2[5] * v3[3] * v4[2]
            -  v0[1] * v1[4] * v2[5] * v3[3] * v4[2]
            -  v0[5] * v1[3] * v2[1] * v3[4] * v4[2]
            +  v0[3] * v1[5] * v2[1] * v3[4] * v4[2]
            +  v0[5] * v1[1] * v2[3] * v3[4] * v4[2]
            -  v0[1] * v1[5] * v2[3] * v3[4] * v4[2]
            -  v0[3] * v1[1] * v2[5] * v3[4] * v4[2]
            +  v0[1] * v1[3] * v2[5] * v3[4] * v4[2]
            +  v0[4] * v1[3] * v2[1] * v3[5] * v4[2]
            -  v0[3] * v1[4] * v2[1] * v3[5] * v4[2]
            -  v0[4] * v1[1] * v2[3] * v3[5] * v4[2]
            +  v0[1] * v1[4] * v2[3] * v3[5] * v4[2]
            +  v0[3] * v1[1] * v2[4] * v3[5] * v4[2]
            -  v0[1] * v1[3] * v2[4] * v3[5] * v4[2]
            +  v0[5] * v1[4] * v2[2] * v3[1] * v4[3]
            -  v0[4] * v1[5] * v2[2] * v3[1] * v4[3]
            -  v0[5] * v1[2] * v2[4] * v3[1] * v4[3]
            +  v0[2] * v1[5] * v2[4] * v3[1] * v4[3]
            +  v0[4] * v1[2] * v2[5] * v3[1] * v4[3]
            -  v0[2] * v1[4] * v2[5] * v3[1] * v4[3]
            -  v0[5] * v1[4] * v2[1] * v3[2] * v4[3]
            +  v0[4] * v1[5] * v2[1] * v3[2] * v4[3]
            +  v0[5] * v1[1] * v2[4] * v3[2] * v4[3]
            -  v0[1] * v1[5] * v2[4] * v3[2] * v4[3]
            -  v0[4] * v1[1] * v2[5] * v3[2] * v4[3]
            +  v0[1] * v1[4] * v2[5] * v3[2] * v4[3]
            +  v0[5] * v1[2] * v2[1] * v3[4] * v4[3]
            -  v0[2] * v1[5] * v2[1] * v3[4] * v4[3]
            -  v0[5] * v1[1] * v2[2] * v3[4] * v4[3]
            +  v0[1] * v1[5] * v2[2] * v3[4] * v4[3]
            +  v0[2] * v1[1] * v2[5] * v3[4] * v4[3]
            -  v0[1] * v1[2] * v2[5] * v3[4] * v4[3]
            -  v0[4] * v1[2] * v2[1] * v3[5] * v4[3]
            +  v0[2] * v1[4] * v2[1] * v3[5] * v4[3]
            +  v0[4] * v1[1] * v2[2] * v3[5] * v4[3]
            -  v0[1] * v1[4] * v2[2] * v3[5] * v4[3]
            -  v0[2] * v1[1] * v2[4] * v3[5] * v4[3]
            +  v0[1] * v1[2] * v2[4] * v3[5] * v4[3]
            -  v0[5] * v1[3] * v2[2] * v3[1] * v4[4]
            +  v0[3] * v1[5] * v2[2] * v3[1] * v4[4]
            +  v0[5] * v1[2] * v2[3] * v3[1] * v4[4]
            -  v0[2] * v1[5] * v2[3] * v3[1] * v4[4]
            -  v0[3] * v1[2] * v2[5] * v3[1] * v4[4]
            +  v0[2] * v1[3] * v2[5] * v3[1] * v4[4]
            +  v0[5] * v1[3] * v2[1] * v3[2] * v4[4]
            -  v0[3] * v1[5] * v2[1] * v3[2] * v4[4]
            -  v0[5] * v1[1] * v2[3] * v3[2] * v4[4]
            +  v0[1] * v1[5] * v2[3] * v3[2] * v4[4]
            +  v0[3] * v1[1] * v2[5] * v3[2] * v4[4]
            -  v0[1] * v1[3] * v2[5] * v3[2] * v4[4]
            -  v0[5] * v1[2] * v2[1] * v3[3] * v4[4]
            +  v0[2] * v1[5] * v2[1] * v3[3] * v4[4]
            +  v0[5] * v1[1] * v2[2] * v3[3] * v4[4]
            -  v0[1] * v1[5] * v2[2] * v3[3] * v4[4]
            -  v0[2] * v1[1] * v2[5] * v3[3] * v4[4]
            +  v0[1] * v1[2] * v2[5] * v3[3] * v4[4]
            +  v0[3] * v1[2] * v2[1] * v3[5] * v4[4]
            -  v0[2] * v1[3] * v2[1] * v3[5] * v4[4]
            -  v0[3] * v1[1] * v2[2] * v3[5] * v4[4]
            +  v0[1] * v1[3] * v2[2] * v3[5] * v4[4]
            +  v0[2] * v1[1] * v2[3] * v3[5] * v4[4]
            -  v0[1] * v1[2] * v2[3] * v3[5] * v4[4]
            +  v0[4] * v1[3] * v2[2] * v3[1] * v4[5]
            -  v0[3] * v1[4] * v2[2] * v3[1] * v4[5]
            -  v0[4] * v1[2] * v2[3] * v3[1] * v4[5]
            +  v0[2] * v1[4] * v2[3] * v3[1] * v4[5]
            +  v0[3] * v1[2] * v2[4] * v3[1] * v4[5]
            -  v0[2] * v1[3] * v2[4] * v3[1] * v4[5]
            -  v0[4] * v1[3] * v2[1] * v3[2] * v4[5]
            +  v0[3] * v1[4] * v2[1] * v3[2] * v4[5]
            +  v0[4] * v1[1] * v2[3] * v3[2] * v4[5]
            -  v0[1] * v1[4] * v2[3] * v3[2] * v4[5]
            -  v0[3] * v1[1] * v2[4] * v3[2] * v4[5]
            +  v0[1] * v1[3] * v2[4] * v3[2] * v4[5]
            +  v0[4] * v1[2] * v2[1] * v3[3] * v4[5]
            -  v0[2] * v1[4] * v2[1] * v3[3] * v4[5]
            -  v0[4] * v1[1] * v2[2] * v3[3] * v4[5]
            +  v0[1] * v1[4] * v2[2] * v3[3] * v4[5]
            +  v0[2] * v1[1] * v2[4] * v3[3] * v4[5]
            -  v0[1] * v1[2] * v2[4] * v3[3] * v4[5]
            -  v0[3] * v1[2] * v2[1] * v3[4] * v4[5]
            +  v0[2] * v1[3] * v2[1] * v3[4] * v4[5]
            +  v0[3] * v1[1] * v2[2] * v3[4] * v4[5]
            -  v0[1] * v1[3] * v2[2] * v3[4] * v4[5]
            -  v0[2] * v1[1] * v2[3] * v3[4] * v4[5]
            +  v0[1] * v1[2] * v2[3] * v3[4] * v4[5],




            - v0[5] * v1[4] * v2[3] * v3[2] * v4[0]
            + v0[4] * v1[5] * v2[3] * v3[2] * v4[0]
            + v0[5] * v1[3] * v2[4] * v3[2] * v4[0]
            - v0[3] * v1[5] * v2[4] * v3[2] * v4[0]
            - v0[4] * v1[3] * v2[5] * v3[2] * v4[0]
            + v0[3] * v1[4] * v2[5] * v3[2] * v4[0]
            + v0[5] * v1[4] * v2[2] * v3[3] * v4[0]
            - v0[4] * v1[5] * v2[2] * v3[3] * v4[0]
            - v0[5] * v1[2] * v2[4] * v3[3] * v4[0]
            + v0[2] * v1[5] * v2[4] * v3[3] * v4[0]
            + v0[4] * v1[2] * v2[5] * v3[3] * v4[0]
            - v0[2] * v1[4] * v2[5] * v3[3] * v4[0]
            - v0[5] * v1[3] * v2[2] * v3[4] * v4[0]
            + v0[3] * v1[5] * v2[2] * v3[4] * v4[0]
            + v0[5] * v1[2] * v2[3] * v3[4] * v4[0]
            - v0[2] * v1[5] * v2[3] * v3[4] * v4[0]
            - v0[3] * v1[2] * v2[5] * v3[4] * v4[0]
            + v0[2] * v1[3] * v2[5] * v3[4] * v4[0]
            + v0[4] * v1[3] * v2[2] * v3[5] * v4[0]
            - v0[3] * v1[4] * v2[2] * v3[5] * v4[0]
            - v0[4] * v1[2] * v2[3] * v3[5] * v4[0]
            + v0[2] * v1[4] * v2[3] * v3[5] * v4[0]
            + v0[3] * v1[2] * v2[4] * v3[5] * v4[0]
            - v0[2] * v1[3] * v2[4] * v3[5] * v4[0]
            + v0[5] * v1[4] * v2[3] * v3[0] * v4[2]
            - v0[4] * v1[5] * v2[3] * v3[0] * v4[2]
            - v0[5] * v1[3] * v2[4] * v3[0] * v4[2]
            + v0[3] * v1[5] * v2[4] * v3[0] * v4[2]
            + v0[4] * v1[3] * v2[5] * v3[0] * v4[2]
            - v0[3] * v1[4] * v2[5] * v3[0] * v4[2]
            - v0[5] * v1[4] * v2[0] * v3[3] * v4[2]
            + v0[4] * v1[5] * v2[0] * v3[3] * v4[2]
            + v0[5] * v1[0] * v2[4] * v3[3] * v4[2]
            - v0[0] * v1[5] * v2[4] * v3[3] * v4[2]
            - v0[4] * v1[0] * v2[5] * v3[3] * v4[2]
            + v0[0] * v1[4] * v2[5] * v3[3] * v4[2]
            + v0[5] * v1[3] * v2[0] * v3[4] * v4[2]
            - v0[3] * v1[5] * v2[0] * v3[4] * v4[2]
            - v0[5] * v1[0] * v2[3] * v3[4] * v4[2]
            + v0[0] * v1[5] * v2[3] * v3[4] * v4[2]
            + v0[3] * v1[0] * v2[5] * v3[4] * v4[2]
            - v0[0] * v1[3] * v2[5] * v3[4] * v4[2]
            - v0[4] * v1[3] * v2[0] * v3[5] * v4[2]
            + v0[3] * v1[4] * v2[0] * v3[5] * v4[2]
            + v0[4] * v1[0] * v2[3] * v3[5] * v4[2]
            - v0[0] * v1[4] * v2[3] * v3[5] * v4[2]
            - v0[3] * v1[0] * v2[4] * v3[5] * v4[2]
            + v0[0] * v1[3] * v2[4] * v3[5] * v4[2]
            - v0[5] * v1[4] * v2[2] * v3[0] * v4[3]
            + v0[4] * v1[5] * v2[2] * v3[0] * v4[3]
            + v0[5] * v1[2] * v2[4] * v3[0] * v4[3]
            - v0[2] * v1[5] * v2[4] * v3[0] * v4[3]
            - v0[4] * v1[2] * v2[5] * v3[0] * v4[3]
            + v0[2] * v1[4] * v2[5] * v3[0] * v4[3]
            + v0[5] * v1[4] * v2[0] * v3[2] * v4[3]
            - v0[4] * v1[5] * v2[0] * v3[2] * v4[3]
            - v0[5] * v1[0] * v2[4] * v3[2] * v4[3]
            + v0[0] * v1[5] * v2[4] * v3[2] * v4[3]
            + v0[4] * v1[0] * v2[5] * v3[2] * v4[3]
            - v0[0] * v1[4] * v2[5] * v3[2] * v4[3]
            - v0[5] * v1[2] * v2[0] * v3[4] * v4[3]
            + v0[2] * v1[5] * v2[0] * v3[4] * v4[3]
            + v0[5] * v1[0] * v2[2] * v3[4] * v4[3]
            - v0[0] * v1[5] * v2[2] * v3[4] * v4[3]
            - v0[2] * v1[0] * v2[5] * v3[4] * v4[3]
            + v0[0] * v1[2] * v2[5] * v3[4] * v4[3]
            + v0[4] * v1[2] * v2[0] * v3[5] * v4[3]
            - v0[2] * v1[4] * v2[0] * v3[5] * v4[3]
            - v0[4] * v1[0] * v2[2] * v3[5] * v4[3]
            + v0[0] * v1[4] * v2[2] * v3[5] * v4[3]
            + v0[2] * v1[0] * v2[4] * v3[5] * v4[3]
            - v0[0] * v1[2] * v2[4] * v3[5] * v4[3]
            + v0[5] * v1[3] * v2[2] * v3[0] * v4[4]
            - v0[3] * v1[5] * v2[2] * v3[0] * v4[4]
            - v0[5] * v1[2] * v2[3] * v3[0] * v4[4]
            + v0[2] * v1[5] * v2[3] * v3[0] * v4[4]
            + v0[3] * v1[2] * v2[5] * v3[0] * v4[4]
            - v0[2] * v1[3] * v2[5] * v3[0] * v4[4]
            - v0[5] * v1[3] * v2[0] * v3[2] * v4[4]
            + v0[3] * v1[5] * v2[0] * v3[2] * v4[4]
            + v0[5] * v1[0] * v2[3] * v3[2] * v4[4]
            - v0[0] * v1[5] * v2[3] * v3[2] * v4[4]
            - v0[3] * v1[0] * v2[5] * v3[2] * v4[4]
            + v0[0] * v1[3] * v2[5] * v3[2] * v4[4]
            + v0[5] * v1[2] * v2[0] * v3[3] * v4[4]
            - v0[2] * v1[5] * v2[0] * v3[3] * v4[4]
            - v0[5] * v1[0] * v2[2] * v3[3] * v4[4]
            + v0[0] * v1[5] * v2[2] * v3[3] * v4[4]
            + v0[2] * v1[0] * v2[5] * v3[3] * v4[4]
            - v0[0] * v1[2] * v2[5] * v3[3] * v4[4]
            - v0[3] * v1[2] * v2[0] * v3[5] * v4[4]
            + v0[2] * v1[3] * v2[0] * v3[5] * v4[4]
            + v0[3] * v1[0] * v2[2] * v3[5] * v4[4]
            - v0[0] * v1[3] * v2[2] * v3[5] * v4[4]
            - v0[2] * v1[0] * v2[3] * v3[5] * v4[4]
            + v0[0] * v1[2] * v2[3] * v3[5] * v4[4]
            - v0[4] * v1[3] * v2[2] * v3[0] * v4[5]
            + v0[3] * v1[4] * v2[2] * v3[0] * v4[5]
            + v0[4] * v1[2] * v2[3] * v3[0] * v4[5]
            - v0[2] * v1[4] * v2[3] * v3[0] * v4[5]
            - v0[3] * v1[2] * v2[4] * v3[0] * v4[5]
            + v0[2] * v1[3] * v2[4] * v3[0] * v4[5]
            + v0[4] * v1[3] * v2[0] * v3[2] * v4[5]
            - v0[3] * v1[4] * v2[0] * v3[2] * v4[5]
            - v0[4] * v1[0] * v2[3] * v3[2] * v4[5]
            + v0[0] * v1[4] * v2[3] * v3[2] * v4[5]
            + v0[3] * v1[0] * v2[4] * v3[2] * v4[5]
            - v0[0] * v1[3] * v2[4] * v3[2] * v4[5]
            - v0[4] * v1[2] * v2[0] * v3[3] * v4[5]
            + v0[2] * v1[4] * v2[0] * v3[3] * v4[5]
            + v0[4] * v1[0] * v2[2] * v3[3] * v4[5]
            - v0[0] * v1[4] * v2[2] * v3[3] * v4[5]
            - v0[2] * v1[0] * v2[4] * v3[3] * v4[5]
            + v0[0] * v1[2] * v2[4] * v3[3] * v4[5]
            + v0[3] * v1[2] * v2[0] * v3[4] * v4[5]
            - v0[2] * v1[3] * v2[0] * v3[4] * v4[5]
            - v0[3] * v1[0] * v2[2] * v3[4] * v4[5]
            + v0[0] * v1[3] * v2[2] * v3[4] * v4[5]
            + v0[2] * v1[0] * v2[3] * v3[4] * v4[5]
            - v0[0] * v1[2] * v2[3] * v3[4] * v4[5],




              v0[5] * v1[4] * v2[3] * v3[1] * v4[0]
            - v0[4] * v1[5] * v2[3] * v3[1] * v4[0]
            - v0[5] * v1[3] * v2[4] * v3[1] * v4[0]
            + v0[3] * v1[5] * v2[4] * v3[1] * v4[0]
            + v0[4] * v1[3] * v2[5] * v3[1] * v4[0]
            - v0[3] * v1[4] * v2[5] * v3[1] * v4[0]
            - v0[5] * v1[4] * v2[1] * v3[3] * v4[0]
            + v0[4] * v1[5] * v2[1] * v3[3] * v4[0]
            + v0[5] * v1[1] * v2[4] * v3[3] * v4[0]
            - v0[1] * v1[5] * v2[4] * v3[3] * v4[0]
            - v0[4] * v1[1] * v2[5] * v3[3] * v4[0]
            + v0[1] * v1[4] * v2[5] * v3[3] * v4[0]
            + v0[5] * v1[3] * v2[1] * v3[4] * v4[0]
            - v0[3] * v1[5] * v2[1] * v3[4] * v4[0]
            - v0[5] * v1[1] * v2[3] * v3[4] * v4[0]
            + v0[1] * v1[5] * v2[3] * v3[4] * v4[0]
            + v0[3] * v1[1] * v2[5] * v3[4] * v4[0]
            - v0[1] * v1[3] * v2[5] * v3[4] * v4[0]
            - v0[4] * v1[3] * v2[1] * v3[5] * v4[0]
            + v0[3] * v1[4] * v2[1] * v3[5] * v4[0]
            + v0[4] * v1[1] * v2[3] * v3[5] * v4[0]
            - v0[1] * v1[4] * v2[3] * v3[5] * v4[0]
            - v0[3] * v1[1] * v2[4] * v3[5] * v4[0]
            + v0[1] * v1[3] * v2[4] * v3[5] * v4[0]
            - v0[5] * v1[4] * v2[3] * v3[0] * v4[1]
            + v0[4] * v1[5] * v2[3] * v3[0] * v4[1]
            + v0[5] * v1[3] * v2[4] * v3[0] * v4[1]
            - v0[3] * v1[5] * v2[4] * v3[0] * v4[1]
            - v0[4] * v1[3] * v2[5] * v3[0] * v4[1]
            + v0[3] * v1[4] * v2[5] * v3[0] * v4[1]
            + v0[5] * v1[4] * v2[0] * v3[3] * v4[1]
            - v0[4] * v1[5] * v2[0] * v3[3] * v4[1]
            - v0[5] * v1[0] * v2[4] * v3[3] * v4[1]
            + v0[0] * v1[5] * v2[4] * v3[3] * v4[1]
            + v0[4] * v1[0] * v2[5] * v3[3] * v4[1]
            - v0[0] * v1[4] * v2[5] * v3[3] * v4[1]
            - v0[5] * v1[3] * v2[0] * v3[4] * v4[1]
            + v0[3] * v1[5] * v2[0] * v3[4] * v4[1]
            + v0[5] * v1[0] * v2[3] * v3[4] * v4[1]
            - v0[0] * v1[5] * v2[3] * v3[4] * v4[1]
            - v0[3] * v1[0] * v2[5] * v3[4] * v4[1]
            + v0[0] * v1[3] * v2[5] * v3[4] * v4[1]
            + v0[4] * v1[3] * v2[0] * v3[5] * v4[1]
            - v0[3] * v1[4] * v2[0] * v3[5] * v4[1]
            - v0[4] * v1[0] * v2[3] * v3[5] * v4[1]
            + v0[0] * v1[4] * v2[3] * v3[5] * v4[1]
            + v0[3] * v1[0] * v2[4] * v3[5] * v4[1]
            - v0[0] * v1[3] * v2[4] * v3[5] * v4[1]
            + v0[5] * v1[4] * v2[1] * v3[0] * v4[3]
            - v0[4] * v1[5] * v2[1] * v3[0] * v4[3]
            - v0[5] * v1[1] * v2[4] * v3[0] * v4[3]
            + v0[1] * v1[5] * v2[4] * v3[0] * v4[3]
            + v0[4] * v1[1] * v2[5] * v3[0] * v4[3]
            - v0[1] * v1[4] * v2[5] * v3[0] * v4[3]
            - v0[5] * v1[4] * v2[0] * v3[1] * v4[3]
            + v0[4] * v1[5] * v2[0] * v3[1] * v4[3]
            + v0[5] * v1[0] * v2[4] * v3[1] * v4[3]
            - v0[0] * v1[5] * v2[4] * v3[1] * v4[3]
            - v0[4] * v1[0] * v2[5] * v3[1] * v4[3]
            + v0[0] * v1[4] * v2[5] * v3[1] * v4[3]
            + v0[5] * v1[1] * v2[0] * v3[4] * v4[3]
            - v0[1] * v1[5] * v2[0] * v3[4] * v4[3]
            - v0[5] * v1[0] * v2[1] * v3[4] * v4[3]
            + v0[0] * v1[5] * v2[1] * v3[4] * v4[3]
            + v0[1] * v1[0] * v2[5] * v3[4] * v4[3]
            - v0[0] * v1[1] * v2[5] * v3[4] * v4[3]
            - v0[4] * v1[1] * v2[0] * v3[5] * v4[3]
            + v0[1] * v1[4] * v2[0] * v3[5] * v4[3]
            + v0[4] * v1[0] * v2[1] * v3[5] * v4[3]
            - v0[0] * v1[4] * v2[1] * v3[5] * v4[3]
            - v0[1] * v1[0] * v2[4] * v3[5] * v4[3]
            + v0[0] * v1[1] * v2[4] * v3[5] * v4[3]
            - v0[5] * v1[3] * v2[1] * v3[0] * v4[4]
            + v0[3] * v1[5] * v2[1] * v3[0] * v4[4]
            + v0[5] * v1[1] * v2[3] * v3[0] * v4[4]
            - v0[1] * v1[5] * v2[3] * v3[0] * v4[4]
            - v0[3] * v1[1] * v2[5] * v3[0] * v4[4]
            + v0[1] * v1[3] * v2[5] * v3[0] * v4[4]
            + v0[5] * v1[3] * v2[0] * v3[1] * v4[4]
            - v0[3] * v1[5] * v2[0] * v3[1] * v4[4]
            - v0[5] * v1[0] * v2[3] * v3[1] * v4[4]
            + v0[0] * v1[5] * v2[3] * v3[1] * v4[4]
            + v0[3] * v1[0] * v2[5] * v3[1] * v4[4]
            - v0[0] * v1[3] * v2[5] * v3[1] * v4[4]
            - v0[5] * v1[1] * v2[0] * v3[3] * v4[4]
            + v0[1] * v1[5] * v2[0] * v3[3] * v4[4]
            + v0[5] * v1[0] * v2[1] * v3[3] * v4[4]
            - v0[0] * v1[5] * v2[1] * v3[3] * v4[4]
            - v0[1] * v1[0] * v2[5] * v3[3] * v4[4]
            + v0[0] * v1[1] * v2[5] * v3[3] * v4[4]
            + v0[3] * v1[1] * v2[0] * v3[5] * v4[4]
            - v0[1] * v1[3] * v2[0] * v3[5] * v4[4]
            - v0[3] * v1[0] * v2[1] * v3[5] * v4[4]
            + v0[0] * v1[3] * v2[1] * v3[5] * v4[4]
            + v0[1] * v1[0] * v2[3] * v3[5] * v4[4]
            - v0[0] * v1[1] * v2[3] * v3[5] * v4[4]
            + v0[4] * v1[3] * v2[1] * v3[0] * v4[5]
            - v0[3] * v1[4] * v2[1] * v3[0] * v4[5]
            - v0[4] * v1[1] * v2[3] * v3[0] * v4[5]
            + v0[1] * v1[4] * v2[3] * v3[0] * v4[5]
            + v0[3] * v1[1] * v2[4] * v3[0] * v4[5]
            - v0[1] * v1[3] * v2[4] * v3[0] * v4[5]
            - v0[4] * v1[3] * v2[0] * v3[1] * v4[5]
            + v0[3] * v1[4] * v2[0] * v3[1] * v4[5]
            + v0[4] * v1[0] * v2[3] * v3[1] * v4[5]
            - v0[0] * v1[4] * v2[3] * v3[1] * v4[5]
            - v0[3] * v1[0] * v2[4] * v3[1] * v4[5]
            + v0[0] * v1[3] * v2[4] * v3[1] * v4[5]
            + v0[4] * v1[1] * v2[0] * v3[3] * v4[5]
            - v0[1] * v1[4] * v2[0] * v3[3] * v4[5]
            - v0[4] * v1[0] * v2[1] * v3[3] * v4[5]
            + v0[0] * v1[4] * v2[1] * v3[3] * v4[5]
            + v0[1] * v1[0] * v2[4] * v3[3] * v4[5]
            - v0[0] * v1[1] * v2[4] * v3[3] * v4[5]
            - v0[3] * v1[1] * v2[0] * v3[4] * v4[5]
            + v0[1] * v1[3] * v2[0] * v3[4] * v4[5]
            + v0[3] * v1[0] * v2[1] * v3[4] * v4[5]
            - v0[0] * v1[3] * v2[1] * v3[4] * v4[5]
            - v0[1] * v1[0] * v2[3] * v3[4] * v4[5]
            + v0[0] * v1[1] * v2[3] * v3[4] * v4[5],




            - v0[5] * v1[4] * v2[2] * v3[1] * v4[0]
            + v0[4] * v1[5] * v2[2] * v3[1] * v4[0]
            + v0[5] * v1[2] * v2[4] * v3[1] * v4[0]
            - v0[2] * v1[5] * v2[4] * v3[1] * v4[0]
            - v0[4] * v1[2] * v2[5] * v3[1] * v4[0]
            + v0[2] * v1[4] * v2[5] * v3[1] * v4[0]
            + v0[5] * v1[4] * v2[1] * v3[2] * v4[0]
            - v0[4] * v1[5] * v2[1] * v3[2] * v4[0]
            - v0[5] * v1[1] * v2[4] * v3[2] * v4[0]
            + v0[1] * v1[5] * v2[4] * v3[2] * v4[0]
            + v0[4] * v1[1] * v2[5] * v3[2] * v4[0]
            - v0[1] * v1[4] * v2[5] * v3[2] * v4[0]
            - v0[5] * v1[2] * v2[1] * v3[4] * v4[0]
            + v0[2] * v1[5] * v2[1] * v3[4] * v4[0]
            + v0[5] * v1[1] * v2[2] * v3[4] * v4[0]
            - v0[1] * v1[5] * v2[2] * v3[4] * v4[0]
            - v0[2] * v1[1] * v2[5] * v3[4] * v4[0]
            + v0[1] * v1[2] * v2[5] * v3[4] * v4[0]
            + v0[4] * v1[2] * v2[1] * v3[5] * v4[0]
            - v0[2] * v1[4] * v2[1] * v3[5] * v4[0]
            - v0[4] * v1[1] * v2[2] * v3[5] * v4[0]
            + v0[1] * v1[4] * v2[2] * v3[5] * v4[0]
            + v0[2] * v1[1] * v2[4] * v3[5] * v4[0]
            - v0[1] * v1[2] * v2[4] * v3[5] * v4[0]
            + v0[5] * v1[4] * v2[2] * v3[0] * v4[1]
            - v0[4] * v1[5] * v2[2] * v3[0] * v4[1]
            - v0[5] * v1[2] * v2[4] * v3[0] * v4[1]
            + v0[2] * v1[5] * v2[4] * v3[0] * v4[1]
            + v0[4] * v1[2] * v2[5] * v3[0] * v4[1]
            - v0[2] * v1[4] * v2[5] * v3[0] * v4[1]
            - v0[5] * v1[4] * v2[0] * v3[2] * v4[1]
            + v0[4] * v1[5] * v2[0] * v3[2] * v4[1]
            + v0[5] * v1[0] * v2[4] * v3[2] * v4[1]
            - v0[0] * v1[5] * v2[4] * v3[2] * v4[1]
            - v0[4] * v1[0] * v2[5] * v3[2] * v4[1]
            + v0[0] * v1[4] * v2[5] * v3[2] * v4[1]
            + v0[5] * v1[2] * v2[0] * v3[4] * v4[1]
            - v0[2] * v1[5] * v2[0] * v3[4] * v4[1]
            - v0[5] * v1[0] * v2[2] * v3[4] * v4[1]
            + v0[0] * v1[5] * v2[2] * v3[4] * v4[1]
            + v0[2] * v1[0] * v2[5] * v3[4] * v4[1]
            - v0[0] * v1[2] * v2[5] * v3[4] * v4[1]
            - v0[4] * v1[2] * v2[0] * v3[5] * v4[1]
            + v0[2] * v1[4] * v2[0] * v3[5] * v4[1]
            + v0[4] * v1[0] * v2[2] * v3[5] * v4[1]
            - v0[0] * v1[4] * v2[2] * v3[5] * v4[1]
            - v0[2] * v1[0] * v2[4] * v3[5] * v4[1]
            + v0[0] * v1[2] * v2[4] * v3[5] * v4[1]
            - v0[5] * v1[4] * v2[1] * v3[0] * v4[2]
            + v0[4] * v1[5] * v2[1] * v3[0] * v4[2]
            + v0[5] * v1[1] * v2[4] * v3[0] * v4[2]
            - v0[1] * v1[5] * v2[4] * v3[0] * v4[2]
            - v0[4] * v1[1] * v2[5] * v3[0] * v4[2]
            + v0[1] * v1[4] * v2[5] * v3[0] * v4[2]
            + v0[5] * v1[4] * v2[0] * v3[1] * v4[2]
            - v0[4] * v1[5] * v2[0] * v3[1] * v4[2]
            - v0[5] * v1[0] * v2[4] * v3[1] * v4[2]
            + v0[0] * v1[5] * v2[4] * v3[1] * v4[2]
            + v0[4] * v1[0] * v2[5] * v3[1] * v4[2]
            - v0[0] * v1[4] * v2[5] * v3[1] * v4[2]
            - v0[5] * v1[1] * v2[0] * v3[4] * v4[2]
            + v0[1] * v1[5] * v2[0] * v3[4] * v4[2]
            + v0[5] * v1[0] * v2[1] * v3[4] * v4[2]
            - v0[0] * v1[5] * v2[1] * v3[4] * v4[2]
            - v0[1] * v1[0] * v2[5] * v3[4] * v4[2]
            + v0[0] * v1[1] * v2[5] * v3[4] * v4[2]
            + v0[4] * v1[1] * v2[0] * v3[5] * v4[2]
            - v0[1] * v1[4] * v2[0] * v3[5] * v4[2]
            - v0[4] * v1[0] * v2[1] * v3[5] * v4[2]
            + v0[0] * v1[4] * v2[1] * v3[5] * v4[2]
            + v0[1] * v1[0] * v2[4] * v3[5] * v4[2]
            - v0[0] * v1[1] * v2[4] * v3[5] * v4[2]
            + v0[5] * v1[2] * v2[1] * v3[0] * v4[4]
            - v0[2] * v1[5] * v2[1] * v3[0] * v4[4]
            - v0[5] * v1[1] * v2[2] * v3[0] * v4[4]
            + v0[1] * v1[5] * v2[2] * v3[0] * v4[4]
            + v0[2] * v1[1] * v2[5] * v3[0] * v4[4]
            - v0[1] * v1[2] * v2[5] * v3[0] * v4[4]
            - v0[5] * v1[2] * v2[0] * v3[1] * v4[4]
            + v0[2] * v1[5] * v2[0] * v3[1] * v4[4]
            + v0[5] * v1[0] * v2[2] * v3[1] * v4[4]
            - v0[0] * v1[5] * v2[2] * v3[1] * v4[4]
            - v0[2] * v1[0] * v2[5] * v3[1] * v4[4]
            + v0[0] * v1[2] * v2[5] * v3[1] * v4[4]
            + v0[5] * v1[1] * v2[0] * v3[2] * v4[4]
            - v0[1] * v1[5] * v2[0] * v3[2] * v4[4]
            - v0[5] * v1[0] * v2[1] * v3[2] * v4[4]
            + v0[0] * v1[5] * v2[1] * v3[2] * v4[4]
            + v0[1] * v1[0] * v2[5] * v3[2] * v4[4]
            - v0[0] * v1[1] * v2[5] * v3[2] * v4[4]
            - v0[2] * v1[1] * v2[0] * v3[5] * v4[4]
            + v0[1] * v1[2] * v2[0] * v3[5] * v4[4]
            + v0[2] * v1[0] * v2[1] * v3[5] * v4[4]
            - v0[0] * v1[2] * v2[1] * v3[5] * v4[4]
            - v0[1] * v1[0] * v2[2] * v3[5] * v4[4]
            + v0[0] * v1[1] * v2[2] * v3[5] * v4[4]
            - v0[4] * v1[2] * v2[1] * v3[0] * v4[5]
            + v0[2] * v1[4] * v2[1] * v3[0] * v4[5]
            + v0[4] * v1[1] * v2[2] * v3[0] * v4[5]
            - v0[1] * v1[4] * v2[2] * v3[0] * v4[5]
            - v0[2] * v1[1] * v2[4] * v3[0] * v4[5]
            + v0[1] * v1[2] * v2[4] * v3[0] * v4[5]
            + v0[4] * v1[2] * v2[0] * v3[1] * v4[5]
            - v0[2] * v1[4] * v2[0] * v3[1] * v4[5]
            - v0[4] * v1[0] * v2[2] * v3[1] * v4[5]
            + v0[0] * v1[4] * v2[2] * v3[1] * v4[5]
            + v0[2] * v1[0] * v2[4] * v3[1] * v4[5]
            - v0[0] * v1[2] * v2[4] * v3[1] * v4[5]
            - v0[4] * v1[1] * v2[0] * v3[2] * v4[5]
            + v0[1] * v1[4] * v2[0] * v3[2] * v4[5]
            + v0[4] * v1[0] * v2[1] * v3[2] * v4[5]
            - v0[0] * v1[4] * v2[1] * v3[2] * v4[5]
            - v0[1] * v1[0] * v2[4] * v3[2] * v4[5]
            + v0[0] * v1[1] * v2[4] * v3[2] * v4[5]
            + v0[2] * v1[1] * v2[0] * v3[4] * v4[5]
            - v0[1] * v1[2] * v2[0] * v3[4] * v4[5]
            - v0[2] * v1[0] * v2[1] * v3[4] * v4[5]
            + v0[0] * v1[2] * v2[1] * v3[4] * v4[5]
            + v0[1] * v1[0] * v2[2] * v3[4] * v4[5]
            - v0[0] * v1[1] * v2[2] * v3[4] * v4[5],




              v0[5] * v1[3] * v2[2] * v3[1] * v4[0]
            - v0[3] * v1[5] * v2[2] * v3[1] * v4[0]
            - v0[5] * v1[2] * v2[3] * v3[1] * v4[0]
            + v0[2] * v1[5] * v2[3] * v3[1] * v4[0]
            + v0[3] * v1[2] * v2[5] * v3[1] * v4[0]
            - v0[2] * v1[3] * v2[5] * v3[1] * v4[0]
            - v0[5] * v1[3] * v2[1] * v3[2] * v4[0]
            + v0[3] * v1[5] * v2[1] * v3[2] * v4[0]
            + v0[5] * v1[1] * v2[3] * v3[2] * v4[0]
            - v0[1] * v1[5] * v2[3] * v3[2] * v4[0]
            - v0[3] * v1[1] * v2[5] * v3[2] * v4[0]
            + v0[1] * v1[3] * v2[5] * v3[2] * v4[0]
            + v0[5] * v1[2] * v2[1] * v3[3] * v4[0]
            - v0[2] * v1[5] * v2[1] * v3[3] * v4[0]
            - v0[5] * v1[1] * v2[2] * v3[3] * v4[0]
            + v0[1] * v1[5] * v2[2] * v3[3] * v4[0]
            + v0[2] * v1[1] * v2[5] * v3[3] * v4[0]
            - v0[1] * v1[2] * v2[5] * v3[3] * v4[0]
            - v0[3] * v1[2] * v2[1] * v3[5] * v4[0]
            + v0[2] * v1[3] * v2[1] * v3[5] * v4[0]
            + v0[3] * v1[1] * v2[2] * v3[5] * v4[0]
            - v0[1] * v1[3] * v2[2] * v3[5] * v4[0]
            - v0[2] * v1[1] * v2[3] * v3[5] * v4[0]
            + v0[1] * v1[2] * v2[3] * v3[5] * v4[0]
            - v0[5] * v1[3] * v2[2] * v3[0] * v4[1]
            + v0[3] * v1[5] * v2[2] * v3[0] * v4[1]
            + v0[5] * v1[2] * v2[3] * v3[0] * v4[1]
            - v0[2] * v1[5] * v2[3] * v3[0] * v4[1]
            - v0[3] * v1[2] * v2[5] * v3[0] * v4[1]
            + v0[2] * v1[3] * v2[5] * v3[0] * v4[1]
            + v0[5] * v1[3] * v2[0] * v3[2] * v4[1]
            - v0[3] * v1[5] * v2[0] * v3[2] * v4[1]
            - v0[5] * v1[0] * v2[3] * v3[2] * v4[1]
            + v0[0] * v1[5] * v2[3] * v3[2] * v4[1]
            + v0[3] * v1[0] * v2[5] * v3[2] * v4[1]
            - v0[0] * v1[3] * v2[5] * v3[2] * v4[1]
            - v0[5] * v1[2] * v2[0] * v3[3] * v4[1]
            + v0[2] * v1[5] * v2[0] * v3[3] * v4[1]
            + v0[5] * v1[0] * v2[2] * v3[3] * v4[1]
            - v0[0] * v1[5] * v2[2] * v3[3] * v4[1]
            - v0[2] * v1[0] * v2[5] * v3[3] * v4[1]
            + v0[0] * v1[2] * v2[5] * v3[3] * v4[1]
            + v0[3] * v1[2] * v2[0] * v3[5] * v4[1]
            - v0[2] * v1[3] * v2[0] * v3[5] * v4[1]
            - v0[3] * v1[0] * v2[2] * v3[5] * v4[1]
            + v0[0] * v1[3] * v2[2] * v3[5] * v4[1]
            + v0[2] * v1[0] * v2[3] * v3[5] * v4[1]
            - v0[0] * v1[2] * v2[3] * v3[5] * v4[1]
            + v0[5] * v1[3] * v2[1] * v3[0] * v4[2]
            - v0[3] * v1[5] * v2[1] * v3[0] * v4[2]
            - v0[5] * v1[1] * v2[3] * v3[0] * v4[2]
            + v0[1] * v1[5] * v2[3] * v3[0] * v4[2]
            + v0[3] * v1[1] * v2[5] * v3[0] * v4[2]
            - v0[1] * v1[3] * v2[5] * v3[0] * v4[2]
            - v0[5] * v1[3] * v2[0] * v3[1] * v4[2]
            + v0[3] * v1[5] * v2[0] * v3[1] * v4[2]
            + v0[5] * v1[0] * v2[3] * v3[1] * v4[2]
            - v0[0] * v1[5] * v2[3] * v3[1] * v4[2]
            - v0[3] * v1[0] * v2[5] * v3[1] * v4[2]
            + v0[0] * v1[3] * v2[5] * v3[1] * v4[2]
            + v0[5] * v1[1] * v2[0] * v3[3] * v4[2]
            - v0[1] * v1[5] * v2[0] * v3[3] * v4[2]
            - v0[5] * v1[0] * v2[1] * v3[3] * v4[2]
            + v0[0] * v1[5] * v2[1] * v3[3] * v4[2]
            + v0[1] * v1[0] * v2[5] * v3[3] * v4[2]
            - v0[0] * v1[1] * v2[5] * v3[3] * v4[2]
            - v0[3] * v1[1] * v2[0] * v3[5] * v4[2]
            + v0[1] * v1[3] * v2[0] * v3[5] * v4[2]
            + v0[3] * v1[0] * v2[1] * v3[5] * v4[2]
            - v0[0] * v1[3] * v2[1] * v3[5] * v4[2]
            - v0[1] * v1[0] * v2[3] * v3[5] * v4[2]
            + v0[0] * v1[1] * v2[3] * v3[5] * v4[2]
            - v0[5] * v1[2] * v2[1] * v3[0] * v4[3]
            + v0[2] * v1[5] * v2[1] * v3[0] * v4[3]
            + v0[5] * v1[1] * v2[2] * v3[0] * v4[3]
            - v0[1] * v1[5] * v2[2] * v3[0] * v4[3]
            - v0[2] * v1[1] * v2[5] * v3[0] * v4[3]
            + v0[1] * v1[2] * v2[5] * v3[0] * v4[3]
            + v0[5] * v1[2] * v2[0] * v3[1] * v4[3]
            - v0[2] * v1[5] * v2[0] * v3[1] * v4[3]
            - v0[5] * v1[0] * v2[2] * v3[1] * v4[3]
            + v0[0] * v1[5] * v2[2] * v3[1] * v4[3]
            + v0[2] * v1[0] * v2[5] * v3[1] * v4[3]
            - v0[0] * v1[2] * v2[5] * v3[1] * v4[3]
            - v0[5] * v1[1] * v2[0] * v3[2] * v4[3]
            + v0[1] * v1[5] * v2[0] * v3[2] * v4[3]
            + v0[5] * v1[0] * v2[1] * v3[2] * v4[3]
            - v0[0] * v1[5] * v2[1] * v3[2] * v4[3]
            - v0[1] * v1[0] * v2[5] * v3[2] * v4[3]
            + v0[0] * v1[1] * v2[5] * v3[2] * v4[3]
            + v0[2] * v1[1] * v2[0] * v3[5] * v4[3]
            - v0[1] * v1[2] * v2[0] * v3[5] * v4[3]
            - v0[2] * v1[0] * v2[1] * v3[5] * v4[3]
            + v0[0] * v1[2] * v2[1] * v3[5] * v4[3]
            + v0[1] * v1[0] * v2[2] * v3[5] * v4[3]
            - v0[0] * v1[1] * v2[2] * v3[5] * v4[3]
            + v0[3] * v1[2] * v2[1] * v3[0] * v4[5]
            - v0[2] * v1[3] * v2[1] * v3[0] * v4[5]
            - v0[3] * v1[1] * v2[2] * v3[0] * v4[5]
            + v0[1] * v1[3] * v2[2] * v3[0] * v4[5]
            + v0[2] * v1[1] * v2[3] * v3[0] * v4[5]
            - v0[1] * v1[2] * v2[3] * v3[0] * v4[5]
            - v0[3] * v1[2] * v2[0] * v3[1] * v4[5]
            + v0[2] * v1[3] * v2[0] * v3[1] * v4[5]
            + v0[3] * v1[0] * v2[2] * v3[1] * v4[5]
            - v0[0] * v1[3] * v2[2] * v3[1] * v4[5]
            - v0[2] * v1[0] * v2[3] * v3[1] * v4[5]
            + v0[0] * v1[2] * v2[3] * v3[1] * v4[5]
            + v0[3] * v1[1] * v2[0] * v3[2] * v4[5]
            - v0[1] * v1[3] * v2[0] * v3[2] * v4[5]
            - v0[3] * v1[0] * v2[1] * v3[2] * v4[5]
            + v0[0] * v1[3] * v2[1] * v3[2] * v4[5]
            + v0[1] * v1[0] * v2[3] * v3[2] * v4[5]
            - v0[0] * v1[1] * v2[3] * v3[2] * v4[5]
            - v0[2] * v1[1] * v2[0] * v3[3] * v4[5]
            + v0[1] * v1[2] * v2[0] * v3[3] * v4[5]
            + v0[2] * v1[0] * v2[1] * v3[3] * v4[5]
            - v0[0] * v1[2] * v2[1] * v3[3] * v4[5]
            - v0[1] * v1[0] * v2[2] * v3[3] * v4[5]
            + v0[0] * v1[1] * v2[2] * v3[3] * v4[5],




            - v0[4] * v1[3] * v2[2] * v3[1] * v4[0]
            + v0[3] * v1[4] * v2[2] * v3[1] * v4[0]
            + v0[4] * v1[2] * v2[3] * v3[1] * v4[0]
            - v0[2] * v1[4] * v2[3] * v3[1] * v4[0]
            - v0[3] * v1[2] * v2[4] * v3[1] * v4[0]
            + v0[2] * v1[3] * v2[4] * v3[1] * v4[0]
            + v0[4] * v1[3] * v2[1] * v3[2] * v4[0]
            - v0[3] * v1[4] * v2[1] * v3[2] * v4[0]
            - v0[4] * v1[1] * v2[3] * v3[2] * v4[0]
            + v0[1] * v1[4] * v2[3] * v3[2] * v4[0]
            + v0[3] * v1[1] * v2[4] * v3[2] * v4[0]
            - v0[1] * v1[3] * v2[4] * v3[2] * v4[0]
            - v0[4] * v1[2] * v2[1] * v3[3] * v4[0]
            + v0[2] * v1[4] * v2[1] * v3[3] * v4[0]
            + v0[4] * v1[1] * v2[2] * v3[3] * v4[0]
            - v0[1] * v1[4] * v2[2] * v3[3] * v4[0]
            - v0[2] * v1[1] * v2[4] * v3[3] * v4[0]
            + v0[1] * v1[2] * v2[4] * v3[3] * v4[0]
            + v0[3] * v1[2] * v2[1] * v3[4] * v4[0]
            - v0[2] * v1[3] * v2[1] * v3[4] * v4[0]
            - v0[3] * v1[1] * v2[2] * v3[4] * v4[0]
            + v0[1] * v1[3] * v2[2] * v3[4] * v4[0]
            + v0[2] * v1[1] * v2[3] * v3[4] * v4[0]
            - v0[1] * v1[2] * v2[3] * v3[4] * v4[0]
            + v0[4] * v1[3] * v2[2] * v3[0] * v4[1]
            - v0[3] * v1[4] * v2[2] * v3[0] * v4[1]
            - v0[4] * v1[2] * v2[3] * v3[0] * v4[1]
            + v0[2] * v1[4] * v2[3] * v3[0] * v4[1]
            + v0[3] * v1[2] * v2[4] * v3[0] * v4[1]
            - v0[2] * v1[3] * v2[4] * v3[0] * v4[1]
            - v0[4] * v1[3] * v2[0] * v3[2] * v4[1]
            + v0[3] * v1[4] * v2[0] * v3[2] * v4[1]
            + v0[4] * v1[0] * v2[3] * v3[2] * v4[1]
            - v0[0] * v1[4] * v2[3] * v3[2] * v4[1]
            - v0[3] * v1[0] * v2[4] * v3[2] * v4[1]
            + v0[0] * v1[3] * v2[4] * v3[2] * v4[1]
            + v0[4] * v1[2] * v2[0] * v3[3] * v4[1]
            - v0[2] * v1[4] * v2[0] * v3[3] * v4[1]
            - v0[4] * v1[0] * v2[2] * v3[3] * v4[1]
            + v0[0] * v1[4] * v2[2] * v3[3] * v4[1]
            + v0[2] * v1[0] * v2[4] * v3[3] * v4[1]
            - v0[0] * v1[2] * v2[4] * v3[3] * v4[1]
            - v0[3] * v1[2] * v2[0] * v3[4] * v4[1]
            + v0[2] * v1[3] * v2[0] * v3[4] * v4[1]
            + v0[3] * v1[0] * v2[2] * v3[4] * v4[1]
            - v0[0] * v1[3] * v2[2] * v3[4] * v4[1]
            - v0[2] * v1[0] * v2[3] * v3[4] * v4[1]
            + v0[0] * v1[2] * v2[3] * v3[4] * v4[1]
            - v0[4] * v1[3] * v2[1] * v3[0] * v4[2]
            + v0[3] * v1[4] * v2[1] * v3[0] * v4[2]
            + v0[4] * v1[1] * v2[3] * v3[0] * v4[2]
            - v0[1] * v1[4] * v2[3] * v3[0] * v4[2]
            - v0[3] * v1[1] * v2[4] * v3[0] * v4[2]
            + v0[1] * v1[3] * v2[4] * v3[0] * v4[2]
            + v0[4] * v1[3] * v2[0] * v3[1] * v4[2]
            - v0[3] * v1[4] * v2[0] * v3[1] * v4[2]
            - v0[4] * v1[0] * v2[3] * v3[1] * v4[2]
            + v0[0] * v1[4] * v2[3] * v3[1] * v4[2]
            + v0[3] * v1[0] * v2[4] * v3[1] * v4[2]
            - v0[0] * v1[3] * v2[4] * v3[1] * v4[2]
            - v0[4] * v1[1] * v2[0] * v3[3] * v4[2]
            + v0[1] * v1[4] * v2[0] * v3[3] * v4[2]
            + v0[4] * v1[0] * v2[1] * v3[3] * v4[2]
            - v0[0] * v1[4] * v2[1] * v3[3] * v4[2]
            - v0[1] * v1[0] * v2[4] * v3[3] * v4[2]
            + v0[0] * v1[1] * v2[4] * v3[3] * v4[2]
            + v0[3] * v1[1] * v2[0] * v3[4] * v4[2]
            - v0[1] * v1[3] * v2[0] * v3[4] * v4[2]
            - v0[3] * v1[0] * v2[1] * v3[4] * v4[2]
            + v0[0] * v1[3] * v2[1] * v3[4] * v4[2]
            + v0[1] * v1[0] * v2[3] * v3[4] * v4[2]
            - v0[0] * v1[1] * v2[3] * v3[4] * v4[2]
            + v0[4] * v1[2] * v2[1] * v3[0] * v4[3]
            - v0[2] * v1[4] * v2[1] * v3[0] * v4[3]
            - v0[4] * v1[1] * v2[2] * v3[0] * v4[3]
            + v0[1] * v1[4] * v2[2] * v3[0] * v4[3]
            + v0[2] * v1[1] * v2[4] * v3[0] * v4[3]
            - v0[1] * v1[2] * v2[4] * v3[0] * v4[3]
            - v0[4] * v1[2] * v2[0] * v3[1] * v4[3]
            + v0[2] * v1[4] * v2[0] * v3[1] * v4[3]
            + v0[4] * v1[0] * v2[2] * v3[1] * v4[3]
            - v0[0] * v1[4] * v2[2] * v3[1] * v4[3]
            - v0[2] * v1[0] * v2[4] * v3[1] * v4[3]
            + v0[0] * v1[2] * v2[4] * v3[1] * v4[3]
            + v0[4] * v1[1] * v2[0] * v3[2] * v4[3]
            - v0[1] * v1[4] * v2[0] * v3[2] * v4[3]
            - v0[4] * v1[0] * v2[1] * v3[2] * v4[3]
            + v0[0] * v1[4] * v2[1] * v3[2] * v4[3]
            + v0[1] * v1[0] * v2[4] * v3[2] * v4[3]
            - v0[0] * v1[1] * v2[4] * v3[2] * v4[3]
            - v0[2] * v1[1] * v2[0] * v3[4] * v4[3]
            + v0[1] * v1[2] * v2[0] * v3[4] * v4[3]
            + v0[2] * v1[0] * v2[1] * v3[4] * v4[3]
            - v0[0] * v1[2] * v2[1] * v3[4] * v4[3]
            - v0[1] * v1[0] * v2[2] * v3[4] * v4[3]
            + v0[0] * v1[1] * v2[2] * v3[4] * v4[3]
            - v0[3] * v1[2] * v2[1] * v3[0] * v4[4]
            + v0[2] * v1[3] * v2[1] * v3[0] * v4[4]
            + v0[3] * v1[1] * v2[2] * v3[0] * v4[4]
            - v0[1] * v1[3] * v2[2] * v3[0] * v4[4]
            - v0[2] * v1[1] * v2[3] * v3[0] * v4[4]
            + v0[1] * v1[2] * v2[3] * v3[0] * v4[4]
            + v0[3] * v1[2] * v2[0] * v3[1] * v4[4]
            - v0[2] * v1[3] * v2[0] * v3[1] * v4[4]
            - v0[3] * v1[0] * v2[2] * v3[1] * v4[4]
            + v0[0] * v1[3] * v2[2] * v3[1] * v4[4]
            + v0[2] * v1[0] * v2[3] * v3[1] * v4[4]
            - v0[0] * v1[2] * v2[3] * v3[1] * v4[4]
            - v0[3] * v1[1] * v2[0] * v3[2] * v4[4]
            + v0[1] * v1[3] * v2[0] * v3[2] * v4[4]
            + v0[3] * v1[0] * v2[1] * v3[2] * v4[4]
            - v0[0] * v1[3] * v2[1] * v3[2] * v4[4]
            - v0[1] * v1[0] * v2[3] * v3[2] * v4[4]
            + v0[0] * v1[1] * v2[3] * v3[2] * v4[4]
            + v0[2] * v1[1] * v2[0] * v3[3] * v4[4]
            - v0[1] * v1[2] * v2[0] * v3[3] * v4[4]
            - v0[2] * v1[0] * v2[1] * v3[3] * v4[4]
            + v0[0] * v1[2] * v2[1] * v3[3] * v4[4]
            + v0[1] * v1[0] * v2[2] * v3[3] * v4[4]
            - v0[0] * v1[1] * v2[2] * v3[3] * v4[4]});
        }

        /// <summary>
        /// Four length-5 inputs give a length-5 result. Each component is a sum of 24 signed
        /// products with one factor per input, and component k never reads coordinate k.
        /// </summary>
        private static Vector cross(double[] v0, double[] v1, double[] v2, double[] v3)
        {
            if (v0.Length != 5 || v1.Length != 5 || v2.Length != 5 || v3.Length != 5)
                throw new ArgumentException(
                    "v0, v1, v2 And v3 must be of length 5.");

            // The sums are literal, so no determinant routine or temporary matrix is needed; the
            // first component reads only indices 1 to 4, the last only indices 0 to 3.
            return new Vector(new double[]{
               
            +  v0[4] * v1[3] * v2[2] * v3[1]
            -  v0[3] * v1[4] * v2[2] * v3[1]
            -  v0[4] * v1[2] * v2[3] * v3[1]
            +  v0[2] * v1[4] * v2[3] * v3[1]
            +  v0[3] * v1[2] * v2[4] * v3[1]
            -  v0[2] * v1[3] * v2[4] * v3[1]
            -  v0[4] * v1[3] * v2[1] * v3[2]
            +  v0[3] * v1[4] * v2[1] * v3[2]
            +  v0[4] * v1[1] * v2[3] * v3[2]
            -  v0[1] * v1[4] * v2[3] * v3[2]
            -  v0[3] * v1[1] * v2[4] * v3[2]
            +  v0[1] * v1[3] * v2[4] * v3[2]
            +  v0[4] * v1[2] * v2[1] * v3[3]
            -  v0[2] * v1[4] * v2[1] * v3[3]
            -  v0[4] * v1[1] * v2[2] * v3[3]
            +  v0[1] * v1[4] * v2[2] * v3[3]
            +  v0[2] * v1[1] * v2[4] * v3[3]
            -  v0[1] * v1[2] * v2[4] * v3[3]
            -  v0[3] * v1[2] * v2[1] * v3[4]
            +  v0[2] * v1[3] * v2[1] * v3[4]
            +  v0[3] * v1[1] * v2[2] * v3[4]
            -  v0[1] * v1[3] * v2[2] * v3[4]
            -  v0[2] * v1[1] * v2[3] * v3[4]
            +  v0[1] * v1[2] * v2[3] * v3[4],




             -  v0[4] * v1[3] * v2[2] * v3[0] 
            +  v0[3] * v1[4] * v2[2] * v3[0] 
            +  v0[4] * v1[2] * v2[3] * v3[0] 
            -  v0[2] * v1[4] * v2[3] * v3[0] 
            -  v0[3] * v1[2] * v2[4] * v3[0] 
            +  v0[2] * v1[3] * v2[4] * v3[0] 
            +  v0[4] * v1[3] * v2[0] * v3[2] 
            -  v0[3] * v1[4] * v2[0] * v3[2] 
            -  v0[4] * v1[0] * v2[3] * v3[2] 
            +  v0[0] * v1[4] * v2[3] * v3[2] 
            +  v0[3] * v1[0] * v2[4] * v3[2] 
            -  v0[0] * v1[3] * v2[4] * v3[2] 
            -  v0[4] * v1[2] * v2[0] * v3[3] 
            +  v0[2] * v1[4] * v2[0] * v3[3] 
            +  v0[4] * v1[0] * v2[2] * v3[3] 
            -  v0[0] * v1[4] * v2[2] * v3[3] 
            -  v0[2] * v1[0] * v2[4] * v3[3] 
            +  v0[0] * v1[2] * v2[4] * v3[3] 
            +  v0[3] * v1[2] * v2[0] * v3[4] 
            -  v0[2] * v1[3] * v2[0] * v3[4] 
            -  v0[3] * v1[0] * v2[2] * v3[4] 
            +  v0[0] * v1[3] * v2[2] * v3[4] 
            +  v0[2] * v1[0] * v2[3] * v3[4] 
            -  v0[0] * v1[2] * v2[3] * v3[4] ,




            +  v0[4] * v1[3] * v2[1] * v3[0] 
            -  v0[3] * v1[4] * v2[1] * v3[0] 
            -  v0[4] * v1[1] * v2[3] * v3[0] 
            +  v0[1] * v1[4] * v2[3] * v3[0] 
            +  v0[3] * v1[1] * v2[4] * v3[0] 
            -  v0[1] * v1[3] * v2[4] * v3[0] 
            -  v0[4] * v1[3] * v2[0] * v3[1] 
            +  v0[3] * v1[4] * v2[0] * v3[1] 
            +  v0[4] * v1[0] * v2[3] * v3[1] 
            -  v0[0] * v1[4] * v2[3] * v3[1] 
            -  v0[3] * v1[0] * v2[4] * v3[1] 
            +  v0[0] * v1[3] * v2[4] * v3[1] 
            +  v0[4] * v1[1] * v2[0] * v3[3] 
            -  v0[1] * v1[4] * v2[0] * v3[3] 
            -  v0[4] * v1[0] * v2[1] * v3[3] 
            +  v0[0] * v1[4] * v2[1] * v3[3] 
            +  v0[1] * v1[0] * v2[4] * v3[3] 
            -  v0[0] * v1[1] * v2[4] * v3[3] 
            -  v0[3] * v1[1] * v2[0] * v3[4] 
            +  v0[1] * v1[3] * v2[0] * v3[4] 
            +  v0[3] * v1[0] * v2[1] * v3[4] 
            -  v0[0] * v1[3] * v2[1] * v3[4] 
            -  v0[1] * v1[0] * v2[3] * v3[4] 
            +  v0[0] * v1[1] * v2[3] * v3[4] ,




            -  v0[4] * v1[2] * v2[1] * v3[0] 
            +  v0[2] * v1[4] * v2[1] * v3[0] 
            +  v0[4] * v1[1] * v2[2] * v3[0] 
            -  v0[1] * v1[4] * v2[2] * v3[0] 
            -  v0[2] * v1[1] * v2[4] * v3[0] 
            +  v0[1] * v1[2] * v2[4] * v3[0] 
            +  v0[4] * v1[2] * v2[0] * v3[1] 
            -  v0[2] * v1[4] * v2[0] * v3[1] 
            -  v0[4] * v1[0] * v2[2] * v3[1] 
            +  v0[0] * v1[4] * v2[2] * v3[1] 
            +  v0[2] * v1[0] * v2[4] * v3[1] 
            -  v0[0] * v1[2] * v2[4] * v3[1] 
            -  v0[4] * v1[1] * v2[0] * v3[2] 
            +  v0[1] * v1[4] * v2[0] * v3[2] 
            +  v0[4] * v1[0] * v2[1] * v3[2] 
            -  v0[0] * v1[4] * v2[1] * v3[2] 
            -  v0[1] * v1[0] * v2[4] * v3[2] 
            +  v0[0] * v1[1] * v2[4] * v3[2] 
            +  v0[2] * v1[1] * v2[0] * v3[4] 
            -  v0[1] * v1[2] * v2[0] * v3[4] 
            -  v0[2] * v1[0] * v2[1] * v3[4] 
            +  v0[0] * v1[2] * v2[1] * v3[4] 
            +  v0[1] * v1[0] * v2[2] * v3[4] 
            -  v0[0] * v1[1] * v2[2] * v3[4] ,




            +  v0[3] * v1[2] * v2[1] * v3[0] 
            -  v0[2] * v1[3] * v2[1] * v3[0] 
            -  v0[3] * v1[1] * v2[2] * v3[0] 
            +  v0[1] * v1[3] * v2[2] * v3[0] 
            +  v0[2] * v1[1] * v2[3] * v3[0] 
            -  v0[1] * v1[2] * v2[3] * v3[0] 
            -  v0[3] * v1[2] * v2[0] * v3[1] 
            +  v0[2] * v1[3] * v2[0] * v3[1] 
            +  v0[3] * v1[0] * v2[2] * v3[1] 
            -  v0[0] * v1[3] * v2[2] * v3[1] 
            -  v0[2] * v1[0] * v2[3] * v3[1] 
            +  v0[0] * v1[2] * v2[3] * v3[1] 
            +  v0[3] * v1[1] * v2[0] * v3[2] 
            -  v0[1] * v1[3] * v2[0] * v3[2] 
            -  v0[3] * v1[0] * v2[1] * v3[2] 
            +  v0[0] * v1[3] * v2[1] * v3[2] 
            +  v0[1] * v1[0] * v2[3] * v3[2] 
            -  v0[0] * v1[1] * v2[3] * v3[2] 
            -  v0[2] * v1[1] * v2[0] * v3[3] 
            +  v0[1] * v1[2] * v2[0] * v3[3] 
            +  v0[2] * v1[0] * v2[1] * v3[3] 
            -  v0[0] * v1[2] * v2[1] * v3[3] 
            -  v0[1] * v1[0] * v2[2] * v3[3] 
            +  v0[0] * v1[1] * v2[2] * v3[3] });
        }

        private static Vector cross(double[] v0, double[] v1, double[] v2)
        {
            // Three length-4 inputs. Component k is the 3-by-3 determinant of the rows v0, v1, v2
            // with column k removed, signed +, -, +, - for k = 0 to 3. Dotting the result with any
            // 4-vector w thus expands the 4-by-4 determinant of w, v0, v1, v2 along its first row,
            // which is 0 when w equals an input, so the result is orthogonal to all three.
            if (v0.Length != 4 || v1.Length != 4 || v2.Length != 4)
                throw new ArgumentException("v0, v1 And v2 must be of length 4.");

            // For v0, v1 and v2 equal to the unit vectors along axes 0, 1 and 2, only the last
            // term of component 3 is nonzero, -v0[0]*v1[1]*v2[2] = -1, giving [0, 0, 0, -1].
            return new Vector(new double[] {
                                                -v0[3]*v1[2]*v2[1] + v0[2]*v1[3]*v2[1] + v0[3]*v1[1]*v2[2] - v0[1]*v1[3]*v2[2] - v0[2]*v1[1]*v2[3] + v0[1]*v1[2]*v2[3],
                                                 v0[3]*v1[2]*v2[0] - v0[2]*v1[3]*v2[0] - v0[3]*v1[0]*v2[2] + v0[0]*v1[3]*v2[2] + v0[2]*v1[0]*v2[3] - v0[0]*v1[2]*v2[3],
                                                -v0[3]*v1[1]*v2[0] + v0[1]*v1[3]*v2[0] + v0[3]*v1[0]*v2[1] - v0[0]*v1[3]*v2[1] - v0[1]*v1[0]*v2[3] + v0[0]*v1[1]*v2[3],
                                                 v0[2]*v1[1]*v2[0] - v0[1]*v1[2]*v2[0] - v0[2]*v1[0]*v2[1] + v0[0]*v1[2]*v2[1] + v0[1]*v1[0]*v2[2] - v0[0]*v1[1]*v2[2],
                                             });
        }

        private static Vector cross(double[] v0, double[] v1)
        {
            // The three-dimensional cross product: [1, 0, 0] × [0, 1, 0] gives [0, 0, 1], and
            // swapping the arguments flips every sign.
            if (v0.Length != 3 || v1.Length != 3)
                throw new ArgumentException("v0 And v1 must be of length 3.");

            return new Vector(new double[] {
                                                v0[1] * v1[2] - v0[2] * v1[1],
                                                v0[2] * v1[0] - v0[0] * v1[2],
                                                v0[0] * v1[1] - v0[1] * v1[0],
                                            });
        }

        private static Vector cross(double[] v)
        {
            // For one length-2 input the result is the input turned a quarter turn clockwise: [x,
            // y] becomes [y, -x], so [1, 0] becomes [0, -1], perpendicular and of equal length.
            if (v.Length != 2)
                throw new ArgumentException("v Must be of length 2", "v");

            return new Vector(new double[] { v[1], -v[0] });
        }


        /// <summary>
        /// Normalizes this vector (in-place).
        /// </summary>
        public void Normalize()
        {
            // In-place normalization: the Hypot fold gives the same value as NormF, and its
            // reciprocal scales every element, changing all copies that share this array.
            double s = 0;

            for (int i = 0; i < data.Length; i++)
                s = Matrix.Hypot(s, data[i]);

            // One division then n multiplications, as in Divide. If the fold yields 0, as it does
            // for an empty vector, 1 / 0 is positive infinity, and any zero elements would become
            // NaN.
            s = 1 / s;

            for (int i = 0; i < data.Length; i++)
                data[i] *= s;
        }

        /// <summary>
        /// Returns a normalized version of this vector.
        /// </summary>
        /// <returns>A normalized version of this vector.</returns>
        public Vector Normalized
        {
            get
            {
                // Normalized computes the same scaling as Normalize into a new array, so reading
                // the property leaves this vector as it was; every read recomputes the length.
                double len = 0;
                double[] u = new double[data.Length];

                for (int i = 0; i < data.Length; i++)
                    len = Matrix.Hypot(len, data[i]);

                // Same reciprocal step as Normalize, with the same infinity and NaN outcome when
                // the folded length is 0.
                len = 1 / len;

                for (int i = 0; i < data.Length; i++)
                    u[i] = data[i] * len;

                return new Vector(u);
            }
        }


        public static explicit operator double[](Vector a)
        {
            // Returns a clone, so changes to the returned array do not reach the vector; a default
            // Vector with a null array throws NullReferenceException here.
            return (double[])a.data.Clone();
        }

        public static explicit operator Matrix(Vector a)
        {
            // Produces a Length-by-1 column matrix, the counterpart to the 1-by-Length row from
            // Transposed.
            Matrix r = new Matrix(a.Length, 1);

            for (int i = 0; i < a.Length; i++)
                r[i, 0] = a[i];

            return r;
        }


        public static Vector operator -(Vector a)
        {
            // new Vector(a.data) clones the shared array before the in-place call. Without that
            // copy, -v would negate v itself and every other copy holding the same array, because
            // assigning a Vector copies only the array reference.
            a = new Vector(a.data);
            a.Negate();
            return a;
        }
        public static Vector operator +(Vector a, Vector b)
        {
            // Copy-then-mutate again: a + b leaves both operands untouched, and Add throws
            // ArgumentException when their lengths differ.
            a = new Vector(a.data);
            a.Add(b);
            return a;
        }
        public static Vector operator -(Vector a, Vector b)
        {
            // a - b works on a copy of a; b is only read, and lengths must match.
            a = new Vector(a.data);
            a.Subtract(b);
            return a;
        }
        /// <summary>
        /// Vector * Vector returns the scalar dot product, not an element-wise product; lengths
        /// must match.
        /// </summary>
        public static double operator *(Vector a, Vector b)
        {
            return a.Multiply(b);
        }
        public static Vector operator +(Vector a, double b)
        {
            // Adds the scalar to a copy; [1, 2] + 0.5 gives [1.5, 2.5] while the operand keeps [1,
            // 2].
            a = new Vector(a.data);
            a.Add(b);
            return a;
        }
        public static Vector operator -(Vector a, double b)
        {
            a = new Vector(a.data);
            a.Subtract(b);
            return a;
        }
        public static Vector operator *(Vector a, double b)
        {
            // Scales a copy; [1, -3] * 2 gives [2, -6].
            a = new Vector(a.data);
            a.Multiply(b);
            return a;
        }
        public static Vector operator /(Vector a, double b)
        {
            // Scalar division on a copy through Divide's multiply-by-reciprocal, so v / 0 yields
            // infinities and NaNs rather than an exception.
            a = new Vector(a.data);
            a.Divide(b);
            return a;
        }
        public static Vector operator /(double a, Vector b)
        {
            // Scalar over vector on a copy of b: 1 / [2, 4] gives [0.5, 0.25].
            b = new Vector(b.data);
            b.Dividing(a);
            return b;
        }
        public static Vector operator *(Vector a, Matrix b)
        {
            // Row vector times matrix, delegating to Multiply(Matrix); the vector length must
            // equal b.Rows.
            return a.Multiply(b);
        }

        /// <summary>
        /// Returns a System.String that represents the current System.Object.
        /// </summary>
        public override string ToString()
        {
            // An empty vector prints the word Empty rather than an empty string.
            if (data.Length == 0)
                return "Empty";

            StringBuilder s = new StringBuilder();

            // Elements are formatted by StringBuilder.Append(double), which uses the current
            // culture, and joined with the current culture's list separator plus a space; where
            // that separator is a comma, [1, 2.5] prints as "1, 2.5". The text therefore depends
            // on the culture of the calling thread.
            s.Append(data[0]);
            for (int i = 1; i < data.Length; i++)
                s.Append(CultureInfo.CurrentCulture.TextInfo.ListSeparator).Append(' ').Append(data[i]);

            return s.ToString();
        }


        public IEnumerator<double> GetEnumerator()
        {
            // The iterator reads data[i] at each step, so writes to the vector during enumeration
            // show up in later items; nothing runs until MoveNext is first called.
            for (int i = 0; i < this.data.Length; i++)
                yield return this.data[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path uses the array's own enumerator, which yields boxed doubles.
            return this.data.GetEnumerator();
        }
        
        public static Vector Decode(DecodeContext context)
        {
            try
            {
                // Reads a 32-bit length followed by that many doubles, the same order Encode
                // writes. A negative length is rejected by the Vector(int) constructor with
                // ArgumentOutOfRangeException, and a failing read propagates through the catch, so
                // no partly filled vector is returned.
                var length = context.ReadInt32();
                
                var v = new Vector(length);

                for (int i = 0; i < v.data.Length; i++)
                    v.data[i] = context.ReadDouble();

                return v;
            }
            catch (Exception e)
            {
                // A null context fails at the first ReadInt32 and is reported as
                // ArgumentNullException with that failure as inner exception.
                if (context == null)
                    throw new ArgumentNullException("context", e);

                throw e;
            }
        }
        
        public bool Encode(EncodeContext context)
        {
            try
            {
                // Writes the element count first so Decode knows how many doubles follow, then
                // each element in index order.
                context.Write(data.Length);

                for (int i = 0; i < data.Length; i++)
                    context.Write(data[i]);

                // Returns false once everything has been written; failures surface as exceptions,
                // not through the return value.
                return false;
            }
            catch (Exception e)
            {
                if (context == null)
                    throw new ArgumentNullException("context", e);

                throw e;
            }
        }
    }
}
