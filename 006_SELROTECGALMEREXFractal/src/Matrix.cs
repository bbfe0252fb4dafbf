using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// Matrix structure with common matrix operations. 
    /// </summary>
    public struct Matrix : IEnumerable<double[]>, IStreamable, ICloneable
    {
        /// <summary>
        /// An empty 0x0 matrix.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static readonly Matrix Empty = new Matrix(0, 0);

        /// <summary>
        /// Matrix values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private readonly double[,] a;

        /// <summary>
        /// Computes sqrt(a ^ 2 + b ^ 2) without underflow or overflow.
        /// </summary>
        internal static double Hypot(double a, double b)
        {
            double r;
            double A = Math.Abs(a);
            double B = Math.Abs(b);
            // Dividing by the larger magnitude keeps c within [-1, 1], so c·c cannot overflow or
            // underflow. When both inputs are zero the last branch returns 0 instead of evaluating
            // 0/0. Example: (3, 4) gives c = 0.75 and 4·sqrt(1.5625) = 5.
            if (A > B)
            {
                double c = b / a;
                r = A * Math.Sqrt(1 + c * c);
            }
            else if (b != 0)
            {
                double c = a / b;
                r = B * Math.Sqrt(1 + c * c);
            }
            else
                r = 0;

            return r;
        }

        /// <summary>
        /// Number of rows in this matrix
        /// </summary>
        public int Rows { get; private set; }

        /// <summary>
        /// Number of columns in this matrix
        /// </summary>
        public int Columns { get; private set; }

        /// <summary>
        /// Number of elements in this matrix.
        /// </summary>
        public int Count { get { return Rows * Columns; } }

        /// <summary>
        /// Matrix items indexer.
        /// </summary>
        /// <param name="row">Row.</param>
        /// <param name="column">Column.</param>
        /// <returns>The element.</returns>
        public double this[int row, int column]
        {
            get { return a[row, column]; }
            set { a[row, column] = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> class.
        /// </summary>
        /// <param name="rows">Rows.</param>
        /// <param name="columns">Columns.</param>
        public Matrix(int rows, int columns)
            : this()
        {
            // Zero rows or columns are accepted and give an empty matrix; only negative sizes
            // throw.
            if (rows < 0)
                throw new ArgumentOutOfRangeException("rows", rows, "Number of rows must be positive.");
            if (columns < 0)
                throw new ArgumentOutOfRangeException("columns", columns, "Number of columns must be positive.");
            // Every Matrix value holds a reference to this array, so copying the struct copies
            // only the reference. In-place methods such as Add, Subtract, Multiply, Divide and Set
            // therefore act on every copy. default(Matrix) never runs this line and keeps a null
            // array with zero Rows and Columns.
            this.a = new double[Rows = rows, Columns = columns];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> class.
        /// </summary>
        /// <param name="rows">Rows.</param>
        /// <param name="columns">Columns.</param>
        /// <param name="value">Value.</param>
        public Matrix(int rows, int columns, double value)
            : this(rows, columns)
        {
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    this.a[i, j] = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> class.
        /// </summary>
        /// <param name="rows">Rows.</param>
        /// <param name="columns">Columns.</param>
        /// <param name="minValue">Minimum random value.</param>
        /// <param name="maxValue">Maximum random value.</param>
        public Matrix(int rows, int columns, double minValue, double maxValue)
            : this(rows, columns)
        {
            // range is the width of the interval: each element is minValue plus range times one
            // draw from Randomizer.Default.
            double range = maxValue - minValue;
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    this.a[i, j] = minValue + range * Randomizer.Default.NextDouble();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix"/> class.
        /// </summary>
        /// <param name="rows">Rows.</param>
        public Matrix(params double[][] rows)
            : this(rows.Length, rows[0].Length)
        {
            // Columns came from rows[0] in the initializer, so an empty array fails there. Every
            // row must have that same length.
            for (int i = 0; i < Rows; i++)
            {
                if (rows[i].Length != Columns)
                    throw new ArgumentException("Length differs between rows.");

                for (int j = 0; j < Columns; j++)
                    this.a[i, j] = rows[i][j];
            }
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="Vector[]"/> to <see cref="Matrix"/>.
        /// </summary>
        /// <returns>The result of the conversion.</returns>
        /// <param name="rows">Rows.</param>
        public static explicit operator Matrix(Vector[] rows)
        {
            // rows[0] sets the column count, so the array must hold at least one row.
            // RandomizeRows rebuilds its result through this conversion.
            Matrix m = new Matrix(rows.Length, rows[0].Length);
            for (int i = 0; i < m.Rows; i++)
            {
                if (rows[i].Length != m.Columns)
                    throw new ArgumentException("Length differs between rows.");

                for (int j = 0; j < m.Columns; j++)
                    m.a[i, j] = rows[i][j];
            }
            return m;
        }

        /// <summary>
        /// Performs an explicit conversion from <see cref="double[,]"/> to <see cref="Matrix"/>.
        /// </summary>
        /// <returns>The result of the conversion.</returns>
        /// <param name="values">Values.</param>
        public static explicit operator Matrix(double[,] values)
        {
            // The values are copied, so later changes to the array do not reach the matrix.
            Matrix m = new Matrix(values.GetLength(0), values.GetLength(1));
            for (int i = 0; i < m.Rows; i++)
                for (int j = 0; j < m.Columns; j++)
                    m.a[i, j] = values[i, j];
            return m;
        }

        /// <summary>
        /// Creates and returns an <em>m</em>-by-<em>n</em> diagonal matrix with
        /// its diagonal elements set to the given <paramref name="value"/>.
        /// </summary>
        public static Matrix CreateI(int rows, int columns, double value)
        {
            // For rectangular shapes the diagonal stops at min(rows, columns).
            Matrix x = new Matrix(rows, columns);
            for (int i = 0; i < rows; i++)
                if (i < columns)
                    x.a[i, i] = value;
            return x;
        }


        /// <summary>
        /// Creates and returns an <em>m</em>-by-<em>n</em> lower triangular matrix with
        /// its elements set to the given <paramref name="value"/>.
        /// </summary>
        public static Matrix CreateL(int rows, int columns, double value, int shift)
        {
            Matrix x = new Matrix(rows, columns);
            // Row i is filled from column 0 through i + shift. Example: on a 3x3 matrix, shift 0
            // gives the lower triangle with the diagonal, shift -1 leaves the diagonal empty, and
            // shift 1 also fills the first superdiagonal.
            for (int i = 0; i < rows; i++)
                for (int j = 0, until = Math.Min(i + shift, columns - 1); j <= until; j++)
                    x.a[i, j] = value;
            return x;
        }

        /// <summary>
        /// Creates and returns an <em>m</em>-by-<em>n</em> upper triangular matrix with
        /// its elements set to the given <paramref name="value"/>.
        /// </summary>
        public static Matrix CreateU(int rows, int columns, double value, int shift)
        {
            Matrix x = new Matrix(rows, columns);
            // Row i is filled from column i + shift to the end. Shift 0 includes the diagonal, and
            // shift 1 gives the strictly upper part.
            for (int i = 0; i < rows; i++)
                for (int j = Math.Max(0, i + shift); j < columns; j++)
                    x.a[i, j] = value;
            return x;
        }

        /// <summary>
        /// Creates and returns an <em>m</em>-by-<em>n</em> diagonal matrix with
        /// its diagonal values set to the column <paramref name="vector"/>.
        /// </summary>
        /// <param name="rows">The <em>m</em> rows.</param>
        /// <param name="columns">The <em>n</em> columns.</param>
        /// <param name="vector">The column vector.</param>
        /// <returns>
        /// An <em>m</em>-by-<em>n</em> diagonal matrix with
        /// its diagonal elements set to the given <paramref name="vector"/>.
        /// </returns>
        public static Matrix CreateDiagonal(int rows, int columns, Vector vector)
        {
            // The vector may be shorter than the diagonal; the remaining diagonal entries stay
            // zero.
            if (Math.Min(rows, columns) < vector.Length)
                throw new ArgumentException("rows And columns must equal or exceed vector.Length");
            Matrix d = new Matrix(rows, columns);
            for (int i = 0; i < rows; i++)
                if (i < vector.Length)
                    d.a[i, i] = vector[i];
            return d;
        }

        /// <summary>
        /// Creates and returns a square matrix with
        /// its diagonal values set to the column <paramref name="vector"/>.
        /// </summary>
        /// <param name="vector">The column vector.</param>
        /// <returns>
        /// A square <em>m</em>-by-<em>m</em> diagonal matrix with
        /// its diagonal values set to the given <paramref name="vector"/>.
        /// </returns>
        public static Matrix CreateDiagonal(Vector vector)
        {
            Matrix d = new Matrix(vector.Length, vector.Length);
            for (int i = 0; i < vector.Length; i++)
                d.a[i, i] = vector[i];
            return d;
        }

        /// <summary>
        /// Creates and returns a square matrix with
        /// its diagonal values set to the given <paramref name="values"/>.
        /// </summary>
        /// <param name="values">The diagonal values.</param>
        /// <returns>
        /// A square <em>m</em>-by-<em>m</em> diagonal matrix with
        /// its diagonal values set to the given <paramref name="values"/>.
        /// </returns>
        public static Matrix CreateDiagonal(params double[] values)
        {
            Matrix d = new Matrix(values.Length, values.Length);
            for (int i = 0; i < values.Length; i++)
                d.a[i, i] = values[i];
            return d;
        }

        /// <summary>
        /// Creates and returns an <em>m</em>-by-<em>n</em> matrix with
        /// its values pseudo-randomly taken from an uniform distribution
        /// between <paramref name="min"/> and <paramref name="min"/> + <paramref name="range"/>.
        /// </summary>
        /// <returns>
        /// An <em>m</em>-by-<em>n</em> random matrix with values 
        /// taken from a uniform distribution.
        /// </returns>
        /// <param name="rows">The <em>m</em> number of rows.</param>
        /// <param name="columns">The <em>n</em> number of columns.</param>
        /// <param name="min">The minimum possible value.</param>
        /// <param name="range">The maximum possible value.</param>
        public static Matrix CreateRandom(int rows, int columns, double min, double range)
        {
            var m = new Matrix(rows, columns);

            // All rows·columns draws are requested at once and consumed row by row. range is the
            // width of the interval, not its upper end.
            var rand = Randomizer.Default.NextDoubles(columns * rows).GetEnumerator();

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    rand.MoveNext();
                    m.a[i, j] = min + range * rand.Current;
                }
            }

            return m;
        }

        /// <summary>
        /// Creates a square diagonal matrix with its diagonal elements pseudo-randomly 
        /// taken from an uniform distribution between <paramref name="min"/> and 
        /// <paramref name="min"/> + <paramref name="range"/>.
        /// </summary>
        /// <param name="size">The <em>m</em> number of rows.</param>
        /// <param name="min">The minimum possible value.</param>
        /// <param name="range">The maximum possible value.</param>
        public static Matrix CreateRandomDiagonal(int size, double min, double range)
        {
            var m = new Matrix(size, size);

            // One draw per diagonal entry; everything off the diagonal stays zero.
            var rand = Randomizer.Default.NextDoubles(size).GetEnumerator();

            int i = 0;
            while (i < size)
            {
                rand.MoveNext();
                m.a[i, i] = min + range * rand.Current;
                i++;
            }
            return m;
        }

        /// <summary>
        /// Creates and returns an a Hilbert matrix with an <em>m</em>-by-<em>n</em> dimension, with 
        /// values equal to the reciprocal of index, 1 / (i + j - 1).
        /// </summary>
        /// <param name="rows">The <em>m</em> number of rows.</param>
        /// <param name="columns">The <em>n</em> number of columns.</param>
        /// <returns>
        /// A Hilbert matrix with an <em>m</em>-by-<em>n</em> dimension, i.e.,
        /// with values equal to the reciprocal of index, 1 / (i + j - 1).
        /// </returns>
        public static Matrix CreateHilbert(int rows, int columns)
        {
            // Indices are 0-based, so a[i,j] = 1/(i + j + 1), which matches 1/(i + j - 1) with
            // 1-based indices. Example: a[0,0] = 1 and a[1,2] = 1/4.
            var m = new Matrix(rows, columns);
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    m.a[i, j] = 1.0 / (i + j + 1.0);
            return m;
        }

        /// <summary>
        /// Creates and returns a Pascal triangle. The Pascal triangle is an arrangement of
        /// binomial coefficients in a triangle, with ones on the diagonal in the first columns
        /// of the triangle and the remaining coefficients calculated as the sum of the two coefficients 
        /// above.
        /// </summary>
        /// <param name="size">The size of the matrix.</param>
        /// <returns>A Pascal triangle.</returns>
        public static Matrix CreatePascal(int size)
        {
            var m = new Matrix(size, size);

            // Needs size >= 1. Row and column 0 are ones, and every other entry is the one above
            // plus the one to its left. Example: for size 4 the last row is 1, 4, 10, 20.
            m.a[0, 0] = 1;
            for (int i = 1; i < size; i++)
                m.a[0, i] = m.a[i, 0] = 1;

            for (int i = 1; i < size; i++)
                for (int j = 1; j < size; j++)
                    m.a[i, j] = m.a[i - 1, j] + m.a[i, j - 1];

            return m;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Matrix"/> is a square matrix.
        /// </summary>
        /// <value><c>true</c> if this instance is square; otherwise, <c>false</c>.</value>
        public bool IsSquare { get { return Rows == Columns; } }

        /// <summary>
        /// Determines whether the specified matrix has the same dimension (size) as this matrix.
        /// </summary>
        /// <param name="b">The matrix to compare.</param>
        /// <returns>
        ///   <c>true</c> if the matrices are the same order (dimension); otherwise, <c>false</c>.
        /// </returns>
        public bool IsSame(Matrix b)
        {
            return Rows == b.Rows && Columns == b.Columns;
        }

        /// <summary>
        /// Gets a value indicating if this matrix is a vector. A vector in this class is defined
        /// as an <em>n</em>-by-<strong>1</strong> matrix, i.e. a matrix with only one column.
        /// </summary>
        /// <value><c>true</c> if this instance is vector; otherwise, <c>false</c>.</value>
        public bool IsVector 
        { 
            // A single row (1-by-n) is not a vector here.
            get { return Rows > 0 && Columns == 1; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Matrix"/> is a <strong>1</strong>-by-<strong>1</strong>
        /// matrix with only one element.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is scalar; otherwise, <c>false</c>.
        /// </value>
        public bool IsScalar 
        { 
            get { return Rows == 1 && Columns == 1; }
        }

        /// <summary>
        /// Determines whether this matrix is symmetric.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this instance is symmetric; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSymmetric(double eps)
        {
            // Empty matrices count as not symmetric. A pair passes only when its difference is
            // strictly below eps, so eps = 0 rejects any matrix that has an off-diagonal pair.
            if (Rows == 0 || Rows != Columns)
                return false;

            for (int i = 0; i < Rows; i++)
                for (int j = i + 1; j < Columns; j++)
                    if (Math.Abs(a[j, i] - a[i, j]) >= eps)
                        return false;

            return true;
        }

        /// <summary>
        /// Determines if this matrix is a diagonal matrix.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this instance is diagonal; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDiagonal(double eps)
        {
            return IsLower(eps) && IsUpper(eps);
        }

        /// <summary>
        /// Determines whether this matrix is in upper triangular form.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this matrix is in upper triangular form; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUpper(double eps)
        {
            // Also works for rectangular shapes; only entries left of the diagonal are inspected.
            for (int i = 1; i < Rows; i++)
                for (int j = 0; j < i && j < Columns; j++)
                    if (Math.Abs(a[i, j]) >= eps)
                        return false;
            return true;
        }

        /// <summary>
        /// Determines whether this matrix is in lower triangular form.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this matrix is in lower triangular form; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLower(double eps)
        {
            // Also works for rectangular shapes; only entries right of the diagonal are inspected.
            for (int i = 0; i < Rows; i++)
                for (int j = i + 1; j < Columns; j++)
                    if (Math.Abs(a[i, j]) >= eps)
                        return false;
            return true;
        }

        /// <summary>
        /// Determines if this matrix is upper Hessenberg form, that is, it is zero below the first subdiagonal.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this instance is Hessenberg matrix; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUpperHessenberg(double eps)
        {
            // Only entries with j < i - 1, below the first subdiagonal, must vanish.
            for (int i = 1; i < Rows; i++)
                for (int j = 0; j < i - 1 && j < Columns; j++)
                    if (Math.Abs(a[i, j]) >= eps)
                        return false;
            return true;
        }

        /// <summary>
        /// Determines if this matrix is lower Hessenberg form, that is, it is zero above the first superdiagonal.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this instance is Hessenberg matrix; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLowerHessenberg(double eps)
        {
            // Only entries with j > i + 1, above the first superdiagonal, must vanish.
            for (int i = 0; i < Rows; i++)
                for (int j = i + 2; j < Columns; j++)
                    if (Math.Abs(a[i, j]) >= eps)
                        return false;
            return true;
        }

        /// <summary>
        /// Determines if this matrix is a Hessenberg matrix, that is, 
        /// it is either upper or lower Hessenberg matrix.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this instance is a Hessenberg matrix; otherwise, <c>false</c>.
        /// </returns>
        public bool IsHessenberg(double eps)
        {
            return IsLowerHessenberg(eps) || IsUpperHessenberg(eps);
        }

        /// <summary>
        /// Gets a value indicating whether all elements in the diagonal of this matrix are positive.
        /// </summary>
        /// <value>
        /// <c>true</c> if all diagonal elements are positive; otherwise, <c>false</c>.
        /// </value>
        public bool IsPositiveDiagonal
        {
            get
            {
                for (int i = 0; i < Rows && i < Columns; i++)
                    if (a[i, i] < 0)
                        return false;
                return true;
            }
        }

        /// <summary>
        /// Determines if the specified matrix is orthogonal.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if the matrix is orthogonal; otherwise, <c>false</c>.
        /// </returns>
        public bool IsOrthogonal(double eps)
        {
            // A non-square matrix throws here instead of returning false.
            if (!IsSquare)
                throw new ArithmeticException("Non-square matrices cannot be orthogonal.");

            // Checks A·A' = I: off-diagonal entries through IsDiagonal, then each diagonal entry
            // against 1.
            Matrix product = this * Transposed();
            if (!product.IsDiagonal(eps))
                return false;

            for (int i = 0; i < Rows; i++)
                if (Math.Abs(product.a[i, i] - 1) > eps)
                    return false;
            return true;
        }

        /// <summary>
        /// Determines if the specified matrix is a proper orthogonal matrix.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this matrix is a proper orthogonal matrix; otherwise, <c>false</c>.
        /// </returns>
        public bool IsOrthogonalProper(double eps)
        {
            // The determinant of an orthogonal matrix is +1 or -1; the sign separates proper from
            // improper.
            return IsOrthogonal(eps) && Determinant() > 0;
        }

        /// <summary>
        /// Determines if the specified matrix is a improper orthogonal matrix.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if this matrix is a improper orthogonal matrix; otherwise, <c>false</c>.
        /// </returns>
        public bool IsOrthogonalImproper(double eps)
        {
            return IsOrthogonal(eps) && Determinant() < 0;
        }

        /// <summary>
        /// Determines whether this matrix equals another matrix.
        /// </summary>
        /// <param name="b">The other matrix.</param>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if both matrices are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEqual(Matrix b, double eps)
        {
            // A shared backing array means identical values, so this returns true even when NaNs
            // are present.
            if (a == b.a)
                return true;

            if (Rows != b.Rows || Columns != b.Columns)
                return false;


            // A negative tolerance is treated as its absolute value.
            eps = Math.Abs(eps);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                {
                    // Any NaN makes the matrices unequal here. IsEqualWithNaNs treats NaN at the
                    // same position as equal.
                    if (double.IsNaN(a[i, j]) || double.IsNaN(b.a[i, j]))
                        return false;

                    if (Math.Abs(a[i, j] - b.a[i, j]) >= eps)
                        return false;
                }

            return true;
        }

        /// <summary>
        /// Determines whether this matrix equals another matrix.
        /// </summary>
        /// <param name="b">The other matrix.</param>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if both matrices are equal; otherwise, <c>false</c>.
        /// </returns>
        public bool IsEqualWithNaNs(Matrix b, double eps)
        {
            if (a == b.a)
                return true;

            if (Rows != b.Rows || Columns != b.Columns)
                return false;

            eps = Math.Abs(eps);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                {
                    // NaN in exactly one of the pair fails. NaN in both also passes the next test,
                    // because any comparison with NaN is false.
                    if (double.IsNaN(a[i, j]) ^ double.IsNaN(b.a[i, j]))
                        return false;

                    // This uses > where IsEqual uses >=, so a difference of exactly eps passes
                    // here but not there.
                    if (Math.Abs(a[i, j] - b.a[i, j]) > eps)
                        return false;
                }

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this matrix is empty, that is, it has no elements.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty { get { return Rows * Columns == 0; } }

        /// <summary>
        /// Determines whether all elements in the matrix are numerically zero, with the given tolerance <paramref name="eps"/>.
        /// </summary>
        /// <param name="eps">The tolerance value to check against.</param>
        /// <returns>
        ///   <c>true</c> if all elements are numerically zero; otherwise, <c>false</c>.
        /// </returns>
        public bool IsZero(double eps)
        {
            // The comparison is strict, so eps = 0 passes only an empty matrix.
            eps = Math.Abs(eps);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (Math.Abs(a[i, j]) >= eps)
                        return false;
            return true;
        }

        /// <summary>
        /// Determines whether all elements in the matrix are numerically zero, with an absolute tolerance of <see cref="double.Epsilon"/>.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if all elements are numerically zero; otherwise, <c>false</c>.
        /// </returns>
        public bool IsZero()
        {
            // With double.Epsilon as the bound, only exact zeros pass.
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (Math.Abs(a[i, j]) >= double.Epsilon)
                        return false;
            return true;
        }

        /// <summary>
        /// Element-by-element subtraction of the given matrix.
        /// </summary>
        /// <param name="b">The other matrix.</param>
        public void Subtract(Matrix b)
        {
            // Works in place, so every Matrix sharing this array sees the change. The operators
            // copy first.
            if (!IsSame(b))
                throw new ArgumentException("This matrix and b must be of equal dimensions.");

            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    a[i, j] -= b.a[i, j];
        }

        /// <summary>
        /// Element-by-element addition of the given matrix.
        /// </summary>
        /// <param name="b">The other matrix.</param>
        public void Add(Matrix b)
        {
            // Works in place, so every Matrix sharing this array sees the change. The operators
            // copy first.
            if (!IsSame(b))
                throw new ArgumentException("This matrix and b must be of equal dimensions.");

            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    a[i, j] += b.a[i, j];
        }

        /// <summary>
        /// Element-by-element subtraction of the given constant value.
        /// </summary>
        /// <param name="b">The constant value.</param>
        public void Subtract(double b)
        {
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    a[i, j] -= b;
        }

        /// <summary>
        /// Element-by-element addition of the given constant value.
        /// </summary>
        /// <param name="b">The constant value.</param>
        public void Add(double b)
        {
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    a[i, j] += b;
        }

        /// <summary>
        /// Element-by-element multiplication by a given constant value.
        /// </summary>
        /// <param name="b">The constant value.</param>
        public void Multiply(double b)
        {
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    a[i, j] *= b;
        }

        /// <summary>
        /// Element-by-element division by a given constant value.
        /// </summary>
        /// <param name="b">The constant value.</param>
        public void Divide(double b)
        {
            // Multiplies by the reciprocal, so a result can differ from true division in the last
            // bit. b = 0 turns nonzero elements into infinities and zeros into NaN.
            b = 1 / b;
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    a[i, j] *= b;
        }

        /// <summary>
        /// Product between a <em>m</em>-by-<em>n</em> matrix with a
        /// column <em>n</em>-vector.
        /// </summary>
        /// <param name="b">The second <em>n</em>-vector.</param>
        /// <returns>
        /// The result of the product.
        /// </returns>
        public Vector Multiply(Vector b)
        {
            int m = Rows;
            int n = Columns;

            if (n != b.Length)
                throw new ArithmeticException("Matrix inner dimensions must agree.");


            // X starts at zero, and the products are summed into it.
            double[] X = new double[Rows];
            for (int i = 0; i < m; i++)
                for (int k = 0; k < n; k++)
                    X[i] += this.a[i, k] * b[k];

            return new Vector(X);
        }

        /// <summary>
        /// Matrix multiplication.
        /// </summary>
        /// <param name="mat">The other matrix for the multiplication.</param>
        /// <returns>The multiplication result.</returns>
        public Matrix Multiply(Matrix mat)
        {
            int m = Rows;
            int p = mat.Rows;
            int n = mat.Columns;

            if (p != Columns)
                throw new ArithmeticException("Matrix inner dimensions must agree.");

            // C starts zeroed by the constructor, and the += accumulation below depends on that.
            Matrix X = new Matrix(m, n);

            double[,] A = this.a;
            double[,] B = mat.a;
            double[,] C = X.a;

            // Computes one row of the result per call. Each call writes only C[i, *], so rows can
            // run in parallel without locking.
            Action<int> workerAction = (i) =>
            {
                int k = 0;
                int j;
                // Unrolled by 4 in both k and j. The bounds are strict (k < p - 4), so even
                // exactly four leftover items go to the clean-up loops. Example: p = 10 runs k = 0
                // and 4 here and k = 8, 9 in the clean-up; p = 8 runs only k = 0 here.
                for (; k < p - 4; k += 4)
                {
                    for (j = 0; j < n - 4; j += 4)
                    {
                        C[i, j + 0] += A[i, k + 0] * B[k + 0, j + 0] + A[i, k + 1] * B[k + 1, j + 0]
                                     + A[i, k + 2] * B[k + 2, j + 0] + A[i, k + 3] * B[k + 3, j + 0];
                        C[i, j + 1] += A[i, k + 0] * B[k + 0, j + 1] + A[i, k + 1] * B[k + 1, j + 1]
                                     + A[i, k + 2] * B[k + 2, j + 1] + A[i, k + 3] * B[k + 3, j + 1];
                        C[i, j + 2] += A[i, k + 0] * B[k + 0, j + 2] + A[i, k + 1] * B[k + 1, j + 2]
                                     + A[i, k + 2] * B[k + 2, j + 2] + A[i, k + 3] * B[k + 3, j + 2];
                        C[i, j + 3] += A[i, k + 0] * B[k + 0, j + 3] + A[i, k + 1] * B[k + 1, j + 3]
                                     + A[i, k + 2] * B[k + 2, j + 3] + A[i, k + 3] * B[k + 3, j + 3];
                    }

                    for (; j < n; j++) // clean-up loop
                        C[i, j] += A[i, k + 0] * B[k + 0, j] + A[i, k + 1] * B[k + 1, j]
                                 + A[i, k + 2] * B[k + 2, j] + A[i, k + 3] * B[k + 3, j];
                }

                for (; k < p; k++) // clean-up loop
                {
                    for (j = 0; j < n - 4; j += 4)
                    {
                        C[i, j + 0] += A[i, k] * B[k, j + 0];
                        C[i, j + 1] += A[i, k] * B[k, j + 1];
                        C[i, j + 2] += A[i, k] * B[k, j + 2];
                        C[i, j + 3] += A[i, k] * B[k, j + 3];
                    }

                    for (; j < n; j++) // clean-up loop
                        C[i, j] += A[i, k] * B[k, j];
                }
            };


            // Small products stay on the calling thread. The size m·p·n is compared with
            // Manifest.MatrixMultiplyParallelLimit.
            if (m * p * n < Manifest.MatrixMultiplyParallelLimit)
                for (int i = 0; i < m; i++)
                    workerAction(i);
            else
                Parallel.For(0, m, workerAction);


            return X;
        }

        /// <summary>
        /// Raises a matrix to an integer power.
        /// </summary>
        /// <param name="pow">The desired power, as a positive or negative integer.</param>
        /// <returns>The result of the exponentiation.</returns>
        public Matrix Power(int pow)
        {
            // A power of 0 gives the m-by-n matrix from CreateI, with ones on its diagonal, even
            // when the matrix is not square.
            if (pow == 0)
                return Matrix.CreateI(Rows, Columns, 1);

            if (pow == 1)
                return (Matrix)Clone();


            // -1 returns the pseudo-inverse, which equals the inverse when one exists.
            if (pow == -1) //Pseudo inverse if inverse does not exist
                return PseudoInverse();


            //Decomposition by Exponentiation by Squaring
            Matrix X = pow < 0 ? PseudoInverse() : (Matrix)Clone();
            // Math.Abs throws OverflowException for int.MinValue.
            pow = Math.Abs(pow);

            // Exponentiation by squaring: each set bit b of pow multiplies in X^(2^b). Example:
            // pow = 5 (binary 101) ends with result = X·X^4 after three rounds.
            var result = Matrix.CreateI(Rows, Columns, 1);
            while (pow != 0)
            {
                if ((pow & 1) == 1)
                    result = result.Multiply(X);

                X = X.Multiply(X);
                pow >>= 1;
            }

            return result;
        }

        /// <summary>
        /// Calculates the determinant of this square matrix. If the matrix is not square,
        /// an exception is thrown.
        /// </summary>
        /// <returns>The determinant of the matrix.</returns>
        public double Determinant()
        {
            if (!IsSquare)
                throw new ArgumentException("This matrix must be square.");

            int n = Rows;

            switch (n)
            {
                // A 0x0 matrix yields 0 here.
                case 0:
                    return 0;
                case 1:
                    return a[0, 0];
                case 2:
                    return a[0, 0] * a[1, 1] - a[0, 1] * a[1, 0];
                // Cofactor expansion along row 0. The minus sign of the middle term is folded in
                // by writing its 2x2 minor with the products swapped.
                case 3:
                    return a[0, 0] * (a[1, 1] * a[2, 2] - a[1, 2] * a[2, 1])
                         + a[0, 1] * (a[1, 2] * a[2, 0] - a[1, 0] * a[2, 2])
                         + a[0, 2] * (a[1, 0] * a[2, 1] - a[1, 1] * a[2, 0]);
                // The same expansion for 4x4, with each 3x3 minor expanded again along its first
                // row.
                case 4:
                    return a[0, 0] * (a[1, 1] * (a[2, 2] * a[3, 3] - a[2, 3] * a[3, 2]) + a[1, 2] * (a[2, 3] * a[3, 1] - a[2, 1] * a[3, 3]) + a[1, 3] * (a[2, 1] * a[3, 2] - a[2, 2] * a[3, 1]))
                         + a[0, 1] * (a[1, 0] * (a[2, 3] * a[3, 2] - a[2, 2] * a[3, 3]) + a[1, 2] * (a[2, 0] * a[3, 3] - a[2, 3] * a[3, 0]) + a[1, 3] * (a[2, 2] * a[3, 0] - a[2, 0] * a[3, 2]))
                         + a[0, 2] * (a[1, 0] * (a[2, 1] * a[3, 3] - a[2, 3] * a[3, 1]) + a[1, 1] * (a[2, 3] * a[3, 0] - a[2, 0] * a[3, 3]) + a[1, 3] * (a[2, 0] * a[3, 1] - a[2, 1] * a[3, 0]))
                         + a[0, 3] * (a[1, 0] * (a[2, 2] * a[3, 1] - a[2, 1] * a[3, 2]) + a[1, 1] * (a[2, 0] * a[3, 2] - a[2, 2] * a[3, 0]) + a[1, 2] * (a[2, 1] * a[3, 0] - a[2, 0] * a[3, 1]));
                case 5:
                    {
                        // m[j] is the cofactor of a[0,j] with its sign already folded in, so the
                        // result is the plain dot product of row 0 with m.
                        double[] m = new double[n];

                        m[0] = a[1, 1] * (a[2, 2] * (a[3, 3] * a[4, 4] - a[3, 4] * a[4, 3]) + a[2, 3] * (a[3, 4] * a[4, 2] - a[3, 2] * a[4, 4]) + a[2, 4] * (a[3, 2] * a[4, 3] - a[3, 3] * a[4, 2]))
                             + a[1, 2] * (a[2, 1] * (a[3, 4] * a[4, 3] - a[3, 3] * a[4, 4]) + a[2, 3] * (a[3, 1] * a[4, 4] - a[3, 4] * a[4, 1]) + a[2, 4] * (a[3, 3] * a[4, 1] - a[3, 1] * a[4, 3]))
                             + a[1, 3] * (a[2, 1] * (a[3, 2] * a[4, 4] - a[3, 4] * a[4, 2]) + a[2, 2] * (a[3, 4] * a[4, 1] - a[3, 1] * a[4, 4]) + a[2, 4] * (a[3, 1] * a[4, 2] - a[3, 2] * a[4, 1]))
                             + a[1, 4] * (a[2, 1] * (a[3, 3] * a[4, 2] - a[3, 2] * a[4, 3]) + a[2, 2] * (a[3, 1] * a[4, 3] - a[3, 3] * a[4, 1]) + a[2, 3] * (a[3, 2] * a[4, 1] - a[3, 1] * a[4, 2]));

                        m[1] = a[1, 0] * (a[2, 2] * (a[3, 4] * a[4, 3] - a[3, 3] * a[4, 4]) + a[2, 3] * (a[3, 2] * a[4, 4] - a[3, 4] * a[4, 2]) + a[2, 4] * (a[3, 3] * a[4, 2] - a[3, 2] * a[4, 3]))
                             + a[1, 2] * (a[2, 0] * (a[3, 3] * a[4, 4] - a[3, 4] * a[4, 3]) + a[2, 3] * (a[3, 4] * a[4, 0] - a[3, 0] * a[4, 4]) + a[2, 4] * (a[3, 0] * a[4, 3] - a[3, 3] * a[4, 0]))
                             + a[1, 3] * (a[2, 0] * (a[3, 4] * a[4, 2] - a[3, 2] * a[4, 4]) + a[2, 2] * (a[3, 0] * a[4, 4] - a[3, 4] * a[4, 0]) + a[2, 4] * (a[3, 2] * a[4, 0] - a[3, 0] * a[4, 2]))
                             + a[1, 4] * (a[2, 0] * (a[3, 2] * a[4, 3] - a[3, 3] * a[4, 2]) + a[2, 2] * (a[3, 3] * a[4, 0] - a[3, 0] * a[4, 3]) + a[2, 3] * (a[3, 0] * a[4, 2] - a[3, 2] * a[4, 0]));

                        m[2] = a[1, 0] * (a[2, 1] * (a[3, 3] * a[4, 4] - a[3, 4] * a[4, 3]) + a[2, 3] * (a[3, 4] * a[4, 1] - a[3, 1] * a[4, 4]) + a[2, 4] * (a[3, 1] * a[4, 3] - a[3, 3] * a[4, 1]))
                             + a[1, 1] * (a[2, 0] * (a[3, 4] * a[4, 3] - a[3, 3] * a[4, 4]) + a[2, 3] * (a[3, 0] * a[4, 4] - a[3, 4] * a[4, 0]) + a[2, 4] * (a[3, 3] * a[4, 0] - a[3, 0] * a[4, 3]))
                             + a[1, 3] * (a[2, 0] * (a[3, 1] * a[4, 4] - a[3, 4] * a[4, 1]) + a[2, 1] * (a[3, 4] * a[4, 0] - a[3, 0] * a[4, 4]) + a[2, 4] * (a[3, 0] * a[4, 1] - a[3, 1] * a[4, 0]))
                             + a[1, 4] * (a[2, 0] * (a[3, 3] * a[4, 1] - a[3, 1] * a[4, 3]) + a[2, 1] * (a[3, 0] * a[4, 3] - a[3, 3] * a[4, 0]) + a[2, 3] * (a[3, 1] * a[4, 0] - a[3, 0] * a[4, 1]));

                        m[3] = a[1, 0] * (a[2, 1] * (a[3, 4] * a[4, 2] - a[3, 2] * a[4, 4]) + a[2, 2] * (a[3, 1] * a[4, 4] - a[3, 4] * a[4, 1]) + a[2, 4] * (a[3, 2] * a[4, 1] - a[3, 1] * a[4, 2]))
                             + a[1, 1] * (a[2, 0] * (a[3, 2] * a[4, 4] - a[3, 4] * a[4, 2]) + a[2, 2] * (a[3, 4] * a[4, 0] - a[3, 0] * a[4, 4]) + a[2, 4] * (a[3, 0] * a[4, 2] - a[3, 2] * a[4, 0]))
                             + a[1, 2] * (a[2, 0] * (a[3, 4] * a[4, 1] - a[3, 1] * a[4, 4]) + a[2, 1] * (a[3, 0] * a[4, 4] - a[3, 4] * a[4, 0]) + a[2, 4] * (a[3, 1] * a[4, 0] - a[3, 0] * a[4, 1]))
                             + a[1, 4] * (a[2, 0] * (a[3, 1] * a[4, 2] - a[3, 2] * a[4, 1]) + a[2, 1] * (a[3, 2] * a[4, 0] - a[3, 0] * a[4, 2]) + a[2, 2] * (a[3, 0] * a[4, 1] - a[3, 1] * a[4, 0]));

                        m[4] = a[1, 0] * (a[2, 1] * (a[3, 2] * a[4, 3] - a[3, 3] * a[4, 2]) + a[2, 2] * (a[3, 3] * a[4, 1] - a[3, 1] * a[4, 3]) + a[2, 3] * (a[3, 1] * a[4, 2] - a[3, 2] * a[4, 1]))
                             + a[1, 1] * (a[2, 0] * (a[3, 3] * a[4, 2] - a[3, 2] * a[4, 3]) + a[2, 2] * (a[3, 0] * a[4, 3] - a[3, 3] * a[4, 0]) + a[2, 3] * (a[3, 2] * a[4, 0] - a[3, 0] * a[4, 2]))
                             + a[1, 2] * (a[2, 0] * (a[3, 1] * a[4, 3] - a[3, 3] * a[4, 1]) + a[2, 1] * (a[3, 3] * a[4, 0] - a[3, 0] * a[4, 3]) + a[2, 3] * (a[3, 0] * a[4, 1] - a[3, 1] * a[4, 0]))
                             + a[1, 3] * (a[2, 0] * (a[3, 2] * a[4, 1] - a[3, 1] * a[4, 2]) + a[2, 1] * (a[3, 0] * a[4, 2] - a[3, 2] * a[4, 0]) + a[2, 2] * (a[3, 1] * a[4, 0] - a[3, 0] * a[4, 1]));

                        return a[0, 0] * m[0] + a[0, 1] * m[1] + a[0, 2] * m[2] + a[0, 3] * m[3] + a[0, 4] * m[4];
                    }

                default:

                    // Larger sizes use the LU factors: det = pivsign times the product of U's
                    // diagonal. Example: one row swap and a diagonal of {2, 3, 4} give -24. A
                    // singular matrix has a zero on that diagonal, so the result is 0 and the bool
                    // result can be ignored.
                    int[] pivot;
                    Matrix LU;
                    int pivotSign;
                    this.LUDecomposition(out LU, out pivot, out pivotSign);
                    double d = pivotSign;
                    for (int j = 0; j < LU.Rows; j++)
                        d *= LU[j, j];
                    return d;
            }
        }

        /// <summary>
        /// Calculates the wedge product of a n - 1 matrix of n column Vectors.
        /// </summary>
        public Vector Wedge()
        {
            // Needs n rows and n + 1 columns. The result is orthogonal to every row, generalising
            // the 2D perpendicular and the 3D cross product.
            if (Rows != Columns - 1)
                throw new ArithmeticException("Rows != Columns - 1");

            int n = Rows;

            switch (n)
            {
                // For a single row (x, y), the result (y, -x) is perpendicular to it.
                case 1:
                    return new Vector(new double[] { +a[0, 1], -a[0, 0] });

                // Two rows in 3D give the ordinary cross product.
                case 2:
                    return new Vector(new double[]
					{
						+a[0, 1] * a[1, 2] - a[0, 2] * a[1, 1],
						+a[0, 2] * a[1, 0] - a[0, 0] * a[1, 2],
						+a[0, 0] * a[1, 1] - a[0, 1] * a[1, 0]
					});

                case 3:
                    return new Vector(new double[]
					{
						-a[0, 3] * a[1, 2] * a[2, 1] + a[0, 2] * a[1, 3] * a[2, 1] + a[0, 3] * a[1, 1] * a[2, 2]
						- a[0, 1] * a[1, 3] * a[2, 2] - a[0, 2] * a[1, 1] * a[2, 3] + a[0, 1] * a[1, 2] * a[2, 3],

						+ a[0, 3] * a[1, 2] * a[2, 0] - a[0, 2] * a[1, 3] * a[2, 0] - a[0, 3] * a[1, 0] * a[2, 2]
						+ a[0, 0] * a[1, 3] * a[2, 2] + a[0, 2] * a[1, 0] * a[2, 3] - a[0, 0] * a[1, 2] * a[2, 3],

						-a[0, 3] * a[1, 1] * a[2, 0] + a[0, 1] * a[1, 3] * a[2, 0] + a[0, 3] * a[1, 0] * a[2, 1]
						- a[0, 0] * a[1, 3] * a[2, 1] - a[0, 1] * a[1, 0] * a[2, 3] + a[0, 0] * a[1, 1] * a[2, 3],

						+a[0, 2] * a[1, 1] * a[2, 0] - a[0, 1] * a[1, 2] * a[2, 0] - a[0, 2] * a[1, 0] * a[2, 1]
						+ a[0, 0] * a[1, 2] * a[2, 1] + a[0, 1] * a[1, 0] * a[2, 2] - a[0, 0] * a[1, 1] * a[2, 2]
					});

                case 4:
                    return new Vector(new double[]
					{
						+a[0, 4] * a[1, 3] * a[2, 2] * a[3, 1] - a[0, 3] * a[1, 4] * a[2, 2] * a[3, 1] - a[0, 4] * a[1, 2] * a[2, 3] * a[3, 1]
						+a[0, 2] * a[1, 4] * a[2, 3] * a[3, 1] + a[0, 3] * a[1, 2] * a[2, 4] * a[3, 1] - a[0, 2] * a[1, 3] * a[2, 4] * a[3, 1]
						-a[0, 4] * a[1, 3] * a[2, 1] * a[3, 2] + a[0, 3] * a[1, 4] * a[2, 1] * a[3, 2] + a[0, 4] * a[1, 1] * a[2, 3] * a[3, 2]
						-a[0, 1] * a[1, 4] * a[2, 3] * a[3, 2] - a[0, 3] * a[1, 1] * a[2, 4] * a[3, 2] + a[0, 1] * a[1, 3] * a[2, 4] * a[3, 2]
						+a[0, 4] * a[1, 2] * a[2, 1] * a[3, 3] - a[0, 2] * a[1, 4] * a[2, 1] * a[3, 3] - a[0, 4] * a[1, 1] * a[2, 2] * a[3, 3]
						+a[0, 1] * a[1, 4] * a[2, 2] * a[3, 3] + a[0, 2] * a[1, 1] * a[2, 4] * a[3, 3] - a[0, 1] * a[1, 2] * a[2, 4] * a[3, 3]
						-a[0, 3] * a[1, 2] * a[2, 1] * a[3, 4] + a[0, 2] * a[1, 3] * a[2, 1] * a[3, 4] + a[0, 3] * a[1, 1] * a[2, 2] * a[3, 4]
						-a[0, 1] * a[1, 3] * a[2, 2] * a[3, 4] - a[0, 2] * a[1, 1] * a[2, 3] * a[3, 4] + a[0, 1] * a[1, 2] * a[2, 3] * a[3, 4],

						-a[0, 4] * a[1, 3] * a[2, 2] * a[3, 0] + a[0, 3] * a[1, 4] * a[2, 2] * a[3, 0] + a[0, 4] * a[1, 2] * a[2, 3] * a[3, 0]
						-a[0, 2] * a[1, 4] * a[2, 3] * a[3, 0] - a[0, 3] * a[1, 2] * a[2, 4] * a[3, 0] + a[0, 2] * a[1, 3] * a[2, 4] * a[3, 0]
						+a[0, 4] * a[1, 3] * a[2, 0] * a[3, 2] - a[0, 3] * a[1, 4] * a[2, 0] * a[3, 2] - a[0, 4] * a[1, 0] * a[2, 3] * a[3, 2]
						+a[0, 0] * a[1, 4] * a[2, 3] * a[3, 2] + a[0, 3] * a[1, 0] * a[2, 4] * a[3, 2] - a[0, 0] * a[1, 3] * a[2, 4] * a[3, 2]
						-a[0, 4] * a[1, 2] * a[2, 0] * a[3, 3] + a[0, 2] * a[1, 4] * a[2, 0] * a[3, 3] + a[0, 4] * a[1, 0] * a[2, 2] * a[3, 3]
						-a[0, 0] * a[1, 4] * a[2, 2] * a[3, 3] - a[0, 2] * a[1, 0] * a[2, 4] * a[3, 3] + a[0, 0] * a[1, 2] * a[2, 4] * a[3, 3]
						+a[0, 3] * a[1, 2] * a[2, 0] * a[3, 4] - a[0, 2] * a[1, 3] * a[2, 0] * a[3, 4] - a[0, 3] * a[1, 0] * a[2, 2] * a[3, 4]
						+a[0, 0] * a[1, 3] * a[2, 2] * a[3, 4] + a[0, 2] * a[1, 0] * a[2, 3] * a[3, 4] - a[0, 0] * a[1, 2] * a[2, 3] * a[3, 4],

						+a[0, 4] * a[1, 3] * a[2, 1] * a[3, 0] - a[0, 3] * a[1, 4] * a[2, 1] * a[3, 0] - a[0, 4] * a[1, 1] * a[2, 3] * a[3, 0]
						+a[0, 1] * a[1, 4] * a[2, 3] * a[3, 0] + a[0, 3] * a[1, 1] * a[2, 4] * a[3, 0] - a[0, 1] * a[1, 3] * a[2, 4] * a[3, 0]
						-a[0, 4] * a[1, 3] * a[2, 0] * a[3, 1] + a[0, 3] * a[1, 4] * a[2, 0] * a[3, 1] + a[0, 4] * a[1, 0] * a[2, 3] * a[3, 1]
						-a[0, 0] * a[1, 4] * a[2, 3] * a[3, 1] - a[0, 3] * a[1, 0] * a[2, 4] * a[3, 1] + a[0, 0] * a[1, 3] * a[2, 4] * a[3, 1]
						+a[0, 4] * a[1, 1] * a[2, 0] * a[3, 3] - a[0, 1] * a[1, 4] * a[2, 0] * a[3, 3] - a[0, 4] * a[1, 0] * a[2, 1] * a[3, 3]
						+a[0, 0] * a[1, 4] * a[2, 1] * a[3, 3] + a[0, 1] * a[1, 0] * a[2, 4] * a[3, 3] - a[0, 0] * a[1, 1] * a[2, 4] * a[3, 3]
						-a[0, 3] * a[1, 1] * a[2, 0] * a[3, 4] + a[0, 1] * a[1, 3] * a[2, 0] * a[3, 4] + a[0, 3] * a[1, 0] * a[2, 1] * a[3, 4]
						-a[0, 0] * a[1, 3] * a[2, 1] * a[3, 4] - a[0, 1] * a[1, 0] * a[2, 3] * a[3, 4] + a[0, 0] * a[1, 1] * a[2, 3] * a[3, 4],

						-a[0, 4] * a[1, 2] * a[2, 1] * a[3, 0] + a[0, 2] * a[1, 4] * a[2, 1] * a[3, 0] + a[0, 4] * a[1, 1] * a[2, 2] * a[3, 0]
						-a[0, 1] * a[1, 4] * a[2, 2] * a[3, 0] - a[0, 2] * a[1, 1] * a[2, 4] * a[3, 0] + a[0, 1] * a[1, 2] * a[2, 4] * a[3, 0]
						+a[0, 4] * a[1, 2] * a[2, 0] * a[3, 1] - a[0, 2] * a[1, 4] * a[2, 0] * a[3, 1] - a[0, 4] * a[1, 0] * a[2, 2] * a[3, 1]
						+a[0, 0] * a[1, 4] * a[2, 2] * a[3, 1] + a[0, 2] * a[1, 0] * a[2, 4] * a[3, 1] - a[0, 0] * a[1, 2] * a[2, 4] * a[3, 1]
						-a[0, 4] * a[1, 1] * a[2, 0] * a[3, 2] + a[0, 1] * a[1, 4] * a[2, 0] * a[3, 2] + a[0, 4] * a[1, 0] * a[2, 1] * a[3, 2]
						-a[0, 0] * a[1, 4] * a[2, 1] * a[3, 2] - a[0, 1] * a[1, 0] * a[2, 4] * a[3, 2] + a[0, 0] * a[1, 1] * a[2, 4] * a[3, 2]
						+a[0, 2] * a[1, 1] * a[2, 0] * a[3, 4] - a[0, 1] * a[1, 2] * a[2, 0] * a[3, 4] - a[0, 2] * a[1, 0] * a[2, 1] * a[3, 4]
						+a[0, 0] * a[1, 2] * a[2, 1] * a[3, 4] + a[0, 1] * a[1, 0] * a[2, 2] * a[3, 4] - a[0, 0] * a[1, 1] * a[2, 2] * a[3, 4],

						+a[0, 3] * a[1, 2] * a[2, 1] * a[3, 0] - a[0, 2] * a[1, 3] * a[2, 1] * a[3, 0] - a[0, 3] * a[1, 1] * a[2, 2] * a[3, 0]
						+a[0, 1] * a[1, 3] * a[2, 2] * a[3, 0] + a[0, 2] * a[1, 1] * a[2, 3] * a[3, 0] - a[0, 1] * a[1, 2] * a[2, 3] * a[3, 0]
						-a[0, 3] * a[1, 2] * a[2, 0] * a[3, 1] + a[0, 2] * a[1, 3] * a[2, 0] * a[3, 1] + a[0, 3] * a[1, 0] * a[2, 2] * a[3, 1]
						-a[0, 0] * a[1, 3] * a[2, 2] * a[3, 1] - a[0, 2] * a[1, 0] * a[2, 3] * a[3, 1] + a[0, 0] * a[1, 2] * a[2, 3] * a[3, 1]
						+a[0, 3] * a[1, 1] * a[2, 0] * a[3, 2] - a[0, 1] * a[1, 3] * a[2, 0] * a[3, 2] - a[0, 3] * a[1, 0] * a[2, 1] * a[3, 2]
						+a[0, 0] * a[1, 3] * a[2, 1] * a[3, 2] + a[0, 1] * a[1, 0] * a[2, 3] * a[3, 2] - a[0, 0] * a[1, 1] * a[2, 3] * a[3, 2]
						-a[0, 2] * a[1, 1] * a[2, 0] * a[3, 3] + a[0, 1] * a[1, 2] * a[2, 0] * a[3, 3] + a[0, 2] * a[1, 0] * a[2, 1] * a[3, 3]
						-a[0, 0] * a[1, 2] * a[2, 1] * a[3, 3] - a[0, 1] * a[1, 0] * a[2, 2] * a[3, 3] + a[0, 0] * a[1, 1] * a[2, 2] * a[3, 3]
					});

                case 5:
                    return new Vector(new double[]
					{
						+a[0, 5] * a[1, 4] * a[2, 3] * a[3, 2] * a[4, 1] - a[0, 4] * a[1, 5] * a[2, 3] * a[3, 2] * a[4, 1]
						-a[0, 5] * a[1, 3] * a[2, 4] * a[3, 2] * a[4, 1] + a[0, 3] * a[1, 5] * a[2, 4] * a[3, 2] * a[4, 1]
						+a[0, 4] * a[1, 3] * a[2, 5] * a[3, 2] * a[4, 1] - a[0, 3] * a[1, 4] * a[2, 5] * a[3, 2] * a[4, 1]
						-a[0, 5] * a[1, 4] * a[2, 2] * a[3, 3] * a[4, 1] + a[0, 4] * a[1, 5] * a[2, 2] * a[3, 3] * a[4, 1]
						+a[0, 5] * a[1, 2] * a[2, 4] * a[3, 3] * a[4, 1] - a[0, 2] * a[1, 5] * a[2, 4] * a[3, 3] * a[4, 1]
						-a[0, 4] * a[1, 2] * a[2, 5] * a[3, 3] * a[4, 1] + a[0, 2] * a[1, 4] * a[2, 5] * a[3, 3] * a[4, 1]
						+a[0, 5] * a[1, 3] * a[2, 2] * a[3, 4] * a[4, 1] - a[0, 3] * a[1, 5] * a[2, 2] * a[3, 4] * a[4, 1]
						-a[0, 5] * a[1, 2] * a[2, 3] * a[3, 4] * a[4, 1] + a[0, 2] * a[1, 5] * a[2, 3] * a[3, 4] * a[4, 1]
						+a[0, 3] * a[1, 2] * a[2, 5] * a[3, 4] * a[4, 1] - a[0, 2] * a[1, 3] * a[2, 5] * a[3, 4] * a[4, 1]
						-a[0, 4] * a[1, 3] * a[2, 2] * a[3, 5] * a[4, 1] + a[0, 3] * a[1, 4] * a[2, 2] * a[3, 5] * a[4, 1]
						+a[0, 4] * a[1, 2] * a[2, 3] * a[3, 5] * a[4, 1] - a[0, 2] * a[1, 4] * a[2, 3] * a[3, 5] * a[4, 1]
						-a[0, 3] * a[1, 2] * a[2, 4] * a[3, 5] * a[4, 1] + a[0, 2] * a[1, 3] * a[2, 4] * a[3, 5] * a[4, 1]
						-a[0, 5] * a[1, 4] * a[2, 3] * a[3, 1] * a[4, 2] + a[0, 4] * a[1, 5] * a[2, 3] * a[3, 1] * a[4, 2]
						+a[0, 5] * a[1, 3] * a[2, 4] * a[3, 1] * a[4, 2] - a[0, 3] * a[1, 5] * a[2, 4] * a[3, 1] * a[4, 2]
						-a[0, 4] * a[1, 3] * a[2, 5] * a[3, 1] * a[4, 2] + a[0, 3] * a[1, 4] * a[2, 5] * a[3, 1] * a[4, 2]
						+a[0, 5] * a[1, 4] * a[2, 1] * a[3, 3] * a[4, 2] - a[0, 4] * a[1, 5] * a[2, 1] * a[3, 3] * a[4, 2]
						-a[0, 5] * a[1, 1] * a[2, 4] * a[3, 3] * a[4, 2] + a[0, 1] * a[1, 5] * a[2, 4] * a[3, 3] * a[4, 2]
						+a[0, 4] * a[1, 1] * a[2, 5] * a[3, 3] * a[4, 2] - a[0, 1] * a[1, 4] * a[2, 5] * a[3, 3] * a[4, 2]
						-a[0, 5] * a[1, 3] * a[2, 1] * a[3, 4] * a[4, 2] + a[0, 3] * a[1, 5] * a[2, 1] * a[3, 4] * a[4, 2]
						+a[0, 5] * a[1, 1] * a[2, 3] * a[3, 4] * a[4, 2] - a[0, 1] * a[1, 5] * a[2, 3] * a[3, 4] * a[4, 2]
						-a[0, 3] * a[1, 1] * a[2, 5] * a[3, 4] * a[4, 2] + a[0, 1] * a[1, 3] * a[2, 5] * a[3, 4] * a[4, 2]
						+a[0, 4] * a[1, 3] * a[2, 1] * a[3, 5] * a[4, 2] - a[0, 3] * a[1, 4] * a[2, 1] * a[3, 5] * a[4, 2]
						-a[0, 4] * a[1, 1] * a[2, 3] * a[3, 5] * a[4, 2] + a[0, 1] * a[1, 4] * a[2, 3] * a[3, 5] * a[4, 2]
						+a[0, 3] * a[1, 1] * a[2, 4] * a[3, 5] * a[4, 2] - a[0, 1] * a[1, 3] * a[2, 4] * a[3, 5] * a[4, 2]
						+a[0, 5] * a[1, 4] * a[2, 2] * a[3, 1] * a[4, 3] - a[0, 4] * a[1, 5] * a[2, 2] * a[3, 1] * a[4, 3]
						-a[0, 5] * a[1, 2] * a[2, 4] * a[3, 1] * a[4, 3] + a[0, 2] * a[1, 5] * a[2, 4] * a[3, 1] * a[4, 3]
						+a[0, 4] * a[1, 2] * a[2, 5] * a[3, 1] * a[4, 3] - a[0, 2] * a[1, 4] * a[2, 5] * a[3, 1] * a[4, 3]
						-a[0, 5] * a[1, 4] * a[2, 1] * a[3, 2] * a[4, 3] + a[0, 4] * a[1, 5] * a[2, 1] * a[3, 2] * a[4, 3]
						+a[0, 5] * a[1, 1] * a[2, 4] * a[3, 2] * a[4, 3] - a[0, 1] * a[1, 5] * a[2, 4] * a[3, 2] * a[4, 3]
						-a[0, 4] * a[1, 1] * a[2, 5] * a[3, 2] * a[4, 3] + a[0, 1] * a[1, 4] * a[2, 5] * a[3, 2] * a[4, 3]
						+a[0, 5] * a[1, 2] * a[2, 1] * a[3, 4] * a[4, 3] - a[0, 2] * a[1, 5] * a[2, 1] * a[3, 4] * a[4, 3]
						-a[0, 5] * a[1, 1] * a[2, 2] * a[3, 4] * a[4, 3] + a[0, 1] * a[1, 5] * a[2, 2] * a[3, 4] * a[4, 3]
						+a[0, 2] * a[1, 1] * a[2, 5] * a[3, 4] * a[4, 3] - a[0, 1] * a[1, 2] * a[2, 5] * a[3, 4] * a[4, 3]
						-a[0, 4] * a[1, 2] * a[2, 1] * a[3, 5] * a[4, 3] + a[0, 2] * a[1, 4] * a[2, 1] * a[3, 5] * a[4, 3]
						+a[0, 4] * a[1, 1] * a[2, 2] * a[3, 5] * a[4, 3] - a[0, 1] * a[1, 4] * a[2, 2] * a[3, 5] * a[4, 3]
						-a[0, 2] * a[1, 1] * a[2, 4] * a[3, 5] * a[4, 3] + a[0, 1] * a[1, 2] * a[2, 4] * a[3, 5] * a[4, 3]
						-a[0, 5] * a[1, 3] * a[2, 2] * a[3, 1] * a[4, 4] + a[0, 3] * a[1, 5] * a[2, 2] * a[3, 1] * a[4, 4]
						+a[0, 5] * a[1, 2] * a[2, 3] * a[3, 1] * a[4, 4] - a[0, 2] * a[1, 5] * a[2, 3] * a[3, 1] * a[4, 4]
						-a[0, 3] * a[1, 2] * a[2, 5] * a[3, 1] * a[4, 4] + a[0, 2] * a[1, 3] * a[2, 5] * a[3, 1] * a[4, 4]
						+a[0, 5] * a[1, 3] * a[2, 1] * a[3, 2] * a[4, 4] - a[0, 3] * a[1, 5] * a[2, 1] * a[3, 2] * a[4, 4]
						-a[0, 5] * a[1, 1] * a[2, 3] * a[3, 2] * a[4, 4] + a[0, 1] * a[1, 5] * a[2, 3] * a[3, 2] * a[4, 4]
						+a[0, 3] * a[1, 1] * a[2, 5] * a[3, 2] * a[4, 4] - a[0, 1] * a[1, 3] * a[2, 5] * a[3, 2] * a[4, 4]
						-a[0, 5] * a[1, 2] * a[2, 1] * a[3, 3] * a[4, 4] + a[0, 2] * a[1, 5] * a[2, 1] * a[3, 3] * a[4, 4]
						+a[0, 5] * a[1, 1] * a[2, 2] * a[3, 3] * a[4, 4] - a[0, 1] * a[1, 5] * a[2, 2] * a[3, 3] * a[4, 4]
						-a[0, 2] * a[1, 1] * a[2, 5] * a[3, 3] * a[4, 4] + a[0, 1] * a[1, 2] * a[2, 5] * a[3, 3] * a[4, 4]
						+a[0, 3] * a[1, 2] * a[2, 1] * a[3, 5] * a[4, 4] - a[0, 2] * a[1, 3] * a[2, 1] * a[3, 5] * a[4, 4]
						-a[0, 3] * a[1, 1] * a[2, 2] * a[3, 5] * a[4, 4] + a[0, 1] * a[1, 3] * a[2, 2] * a[3, 5] * a[4, 4]
						+a[0, 2] * a[1, 1] * a[2, 3] * a[3, 5] * a[4, 4] - a[0, 1] * a[1, 2] * a[2, 3] * a[3, 5] * a[4, 4]
						+a[0, 4] * a[1, 3] * a[2, 2] * a[3, 1] * a[4, 5] - a[0, 3] * a[1, 4] * a[2, 2] * a[3, 1] * a[4, 5]
						-a[0, 4] * a[1, 2] * a[2, 3] * a[3, 1] * a[4, 5] + a[0, 2] * a[1, 4] * a[2, 3] * a[3, 1] * a[4, 5]
						+a[0, 3] * a[1, 2] * a[2, 4] * a[3, 1] * a[4, 5] - a[0, 2] * a[1, 3] * a[2, 4] * a[3, 1] * a[4, 5]
						-a[0, 4] * a[1, 3] * a[2, 1] * a[3, 2] * a[4, 5] + a[0, 3] * a[1, 4] * a[2, 1] * a[3, 2] * a[4, 5]
						+a[0, 4] * a[1, 1] * a[2, 3] * a[3, 2] * a[4, 5] - a[0, 1] * a[1, 4] * a[2, 3] * a[3, 2] * a[4, 5]
						-a[0, 3] * a[1, 1] * a[2, 4] * a[3, 2] * a[4, 5] + a[0, 1] * a[1, 3] * a[2, 4] * a[3, 2] * a[4, 5]
						+a[0, 4] * a[1, 2] * a[2, 1] * a[3, 3] * a[4, 5] - a[0, 2] * a[1, 4] * a[2, 1] * a[3, 3] * a[4, 5]
						-a[0, 4] * a[1, 1] * a[2, 2] * a[3, 3] * a[4, 5] + a[0, 1] * a[1, 4] * a[2, 2] * a[3, 3] * a[4, 5]
						+a[0, 2] * a[1, 1] * a[2, 4] * a[3, 3] * a[4, 5] - a[0, 1] * a[1, 2] * a[2, 4] * a[3, 3] * a[4, 5]
						-a[0, 3] * a[1, 2] * a[2, 1] * a[3, 4] * a[4, 5] + a[0, 2] * a[1, 3] * a[2, 1] * a[3, 4] * a[4, 5]
						+a[0, 3] * a[1, 1] * a[2, 2] * a[3, 4] * a[4, 5] - a[0, 1] * a[1, 3] * a[2, 2] * a[3, 4] * a[4, 5]
						-a[0, 2] * a[1, 1] * a[2, 3] * a[3, 4] * a[4, 5] + a[0, 1] * a[1, 2] * a[2, 3] * a[3, 4] * a[4, 5],

						-a[0, 5] * a[1, 4] * a[2, 3] * a[3, 2] * a[4, 0] + a[0, 4] * a[1, 5] * a[2, 3] * a[3, 2] * a[4, 0]
						+a[0, 5] * a[1, 3] * a[2, 4] * a[3, 2] * a[4, 0] - a[0, 3] * a[1, 5] * a[2, 4] * a[3, 2] * a[4, 0]
						-a[0, 4] * a[1, 3] * a[2, 5] * a[3, 2] * a[4, 0] + a[0, 3] * a[1, 4] * a[2, 5] * a[3, 2] * a[4, 0]
						+a[0, 5] * a[1, 4] * a[2, 2] * a[3, 3] * a[4, 0] - a[0, 4] * a[1, 5] * a[2, 2] * a[3, 3] * a[4, 0]
						-a[0, 5] * a[1, 2] * a[2, 4] * a[3, 3] * a[4, 0] + a[0, 2] * a[1, 5] * a[2, 4] * a[3, 3] * a[4, 0]
						+a[0, 4] * a[1, 2] * a[2, 5] * a[3, 3] * a[4, 0] - a[0, 2] * a[1, 4] * a[2, 5] * a[3, 3] * a[4, 0]
						-a[0, 5] * a[1, 3] * a[2, 2] * a[3, 4] * a[4, 0] + a[0, 3] * a[1, 5] * a[2, 2] * a[3, 4] * a[4, 0]
						+a[0, 5] * a[1, 2] * a[2, 3] * a[3, 4] * a[4, 0] - a[0, 2] * a[1, 5] * a[2, 3] * a[3, 4] * a[4, 0]
						-a[0, 3] * a[1, 2] * a[2, 5] * a[3, 4] * a[4, 0] + a[0, 2] * a[1, 3] * a[2, 5] * a[3, 4] * a[4, 0]
						+a[0, 4] * a[1, 3] * a[2, 2] * a[3, 5] * a[4, 0] - a[0, 3] * a[1, 4] * a[2, 2] * a[3, 5] * a[4, 0]
						-a[0, 4] * a[1, 2] * a[2, 3] * a[3, 5] * a[4, 0] + a[0, 2] * a[1, 4] * a[2, 3] * a[3, 5] * a[4, 0]
						+a[0, 3] * a[1, 2] * a[2, 4] * a[3, 5] * a[4, 0] - a[0, 2] * a[1, 3] * a[2, 4] * a[3, 5] * a[4, 0]
						+a[0, 5] * a[1, 4] * a[2, 3] * a[3, 0] * a[4, 2] - a[0, 4] * a[1, 5] * a[2, 3] * a[3, 0] * a[4, 2]
						-a[0, 5] * a[1, 3] * a[2, 4] * a[3, 0] * a[4, 2] + a[0, 3] * a[1, 5] * a[2, 4] * a[3, 0] * a[4, 2]
						+a[0, 4] * a[1, 3] * a[2, 5] * a[3, 0] * a[4, 2] - a[0, 3] * a[1, 4] * a[2, 5] * a[3, 0] * a[4, 2]
						-a[0, 5] * a[1, 4] * a[2, 0] * a[3, 3] * a[4, 2] + a[0, 4] * a[1, 5] * a[2, 0] * a[3, 3] * a[4, 2]
						+a[0, 5] * a[1, 0] * a[2, 4] * a[3, 3] * a[4, 2] - a[0, 0] * a[1, 5] * a[2, 4] * a[3, 3] * a[4, 2]
						-a[0, 4] * a[1, 0] * a[2, 5] * a[3, 3] * a[4, 2] + a[0, 0] * a[1, 4] * a[2, 5] * a[3, 3] * a[4, 2]
						+a[0, 5] * a[1, 3] * a[2, 0] * a[3, 4] * a[4, 2] - a[0, 3] * a[1, 5] * a[2, 0] * a[3, 4] * a[4, 2]
						-a[0, 5] * a[1, 0] * a[2, 3] * a[3, 4] * a[4, 2] + a[0, 0] * a[1, 5] * a[2, 3] * a[3, 4] * a[4, 2]
						+a[0, 3] * a[1, 0] * a[2, 5] * a[3, 4] * a[4, 2] - a[0, 0] * a[1, 3] * a[2, 5] * a[3, 4] * a[4, 2]
						-a[0, 4] * a[1, 3] * a[2, 0] * a[3, 5] * a[4, 2] + a[0, 3] * a[1, 4] * a[2, 0] * a[3, 5] * a[4, 2]
						+a[0, 4] * a[1, 0] * a[2, 3] * a[3, 5] * a[4, 2] - a[0, 0] * a[1, 4] * a[2, 3] * a[3, 5] * a[4, 2]
						-a[0, 3] * a[1, 0] * a[2, 4] * a[3, 5] * a[4, 2] + a[0, 0] * a[1, 3] * a[2, 4] * a[3, 5] * a[4, 2]
						-a[0, 5] * a[1, 4] * a[2, 2] * a[3, 0] * a[4, 3] + a[0, 4] * a[1, 5] * a[2, 2] * a[3, 0] * a[4, 3]
						+a[0, 5] * a[1, 2] * a[2, 4] * a[3, 0] * a[4, 3] - a[0, 2] * a[1, 5] * a[2, 4] * a[3, 0] * a[4, 3]
						-a[0, 4] * a[1, 2] * a[2, 5] * a[3, 0] * a[4, 3] + a[0, 2] * a[1, 4] * a[2, 5] * a[3, 0] * a[4, 3]
						+a[0, 5] * a[1, 4] * a[2, 0] * a[3, 2] * a[4, 3] - a[0, 4] * a[1, 5] * a[2, 0] * a[3, 2] * a[4, 3]
						-a[0, 5] * a[1, 0] * a[2, 4] * a[3, 2] * a[4, 3] + a[0, 0] * a[1, 5] * a[2, 4] * a[3, 2] * a[4, 3]
						+a[0, 4] * a[1, 0] * a[2, 5] * a[3, 2] * a[4, 3] - a[0, 0] * a[1, 4] * a[2, 5] * a[3, 2] * a[4, 3]
						-a[0, 5] * a[1, 2] * a[2, 0] * a[3, 4] * a[4, 3] + a[0, 2] * a[1, 5] * a[2, 0] * a[3, 4] * a[4, 3]
						+a[0, 5] * a[1, 0] * a[2, 2] * a[3, 4] * a[4, 3] - a[0, 0] * a[1, 5] * a[2, 2] * a[3, 4] * a[4, 3]
						-a[0, 2] * a[1, 0] * a[2, 5] * a[3, 4] * a[4, 3] + a[0, 0] * a[1, 2] * a[2, 5] * a[3, 4] * a[4, 3]
						+a[0, 4] * a[1, 2] * a[2, 0] * a[3, 5] * a[4, 3] - a[0, 2] * a[1, 4] * a[2, 0] * a[3, 5] * a[4, 3]
						-a[0, 4] * a[1, 0] * a[2, 2] * a[3, 5] * a[4, 3] + a[0, 0] * a[1, 4] * a[2, 2] * a[3, 5] * a[4, 3]
						+a[0, 2] * a[1, 0] * a[2, 4] * a[3, 5] * a[4, 3] - a[0, 0] * a[1, 2] * a[2, 4] * a[3, 5] * a[4, 3]
						+a[0, 5] * a[1, 3] * a[2, 2] * a[3, 0] * a[4, 4] - a[0, 3] * a[1, 5] * a[2, 2] * a[3, 0] * a[4, 4]
						-a[0, 5] * a[1, 2] * a[2, 3] * a[3, 0] * a[4, 4] + a[0, 2] * a[1, 5] * a[2, 3] * a[3, 0] * a[4, 4]
						+a[0, 3] * a[1, 2] * a[2, 5] * a[3, 0] * a[4, 4] - a[0, 2] * a[1, 3] * a[2, 5] * a[3, 0] * a[4, 4]
						-a[0, 5] * a[1, 3] * a[2, 0] * a[3, 2] * a[4, 4] + a[0, 3] * a[1, 5] * a[2, 0] * a[3, 2] * a[4, 4]
						+a[0, 5] * a[1, 0] * a[2, 3] * a[3, 2] * a[4, 4] - a[0, 0] * a[1, 5] * a[2, 3] * a[3, 2] * a[4, 4]
						-a[0, 3] * a[1, 0] * a[2, 5] * a[3, 2] * a[4, 4] + a[0, 0] * a[1, 3] * a[2, 5] * a[3, 2] * a[4, 4]
						+a[0, 5] * a[1, 2] * a[2, 0] * a[3, 3] * a[4, 4] - a[0, 2] * a[1, 5] * a[2, 0] * a[3, 3] * a[4, 4]
						-a[0, 5] * a[1, 0] * a[2, 2] * a[3, 3] * a[4, 4] + a[0, 0] * a[1, 5] * a[2, 2] * a[3, 3] * a[4, 4]
						+a[0, 2] * a[1, 0] * a[2, 5] * a[3, 3] * a[4, 4] - a[0, 0] * a[1, 2] * a[2, 5] * a[3, 3] * a[4, 4]
						-a[0, 3] * a[1, 2] * a[2, 0] * a[3, 5] * a[4, 4] + a[0, 2] * a[1, 3] * a[2, 0] * a[3, 5] * a[4, 4]
						+a[0, 3] * a[1, 0] * a[2, 2] * a[3, 5] * a[4, 4] - a[0, 0] * a[1, 3] * a[2, 2] * a[3, 5] * a[4, 4]
						-a[0, 2] * a[1, 0] * a[2, 3] * a[3, 5] * a[4, 4] + a[0, 0] * a[1, 2] * a[2, 3] * a[3, 5] * a[4, 4]
						-a[0, 4] * a[1, 3] * a[2, 2] * a[3, 0] * a[4, 5] + a[0, 3] * a[1, 4] * a[2, 2] * a[3, 0] * a[4, 5]
						+a[0, 4] * a[1, 2] * a[2, 3] * a[3, 0] * a[4, 5] - a[0, 2] * a[1, 4] * a[2, 3] * a[3, 0] * a[4, 5]
						-a[0, 3] * a[1, 2] * a[2, 4] * a[3, 0] * a[4, 5] + a[0, 2] * a[1, 3] * a[2, 4] * a[3, 0] * a[4, 5]
						+a[0, 4] * a[1, 3] * a[2, 0] * a[3, 2] * a[4, 5] - a[0, 3] * a[1, 4] * a[2, 0] * a[3, 2] * a[4, 5]
						-a[0, 4] * a[1, 0] * a[2, 3] * a[3, 2] * a[4, 5] + a[0, 0] * a[1, 4] * a[2, 3] * a[3, 2] * a[4, 5]
						+a[0, 3] * a[1, 0] * a[2, 4] * a[3, 2] * a[4, 5] - a[0, 0] * a[1, 3] * a[2, 4] * a[3, 2] * a[4, 5]
						-a[0, 4] * a[1, 2] * a[2, 0] * a[3, 3] * a[4, 5] + a[0, 2] * a[1, 4] * a[2, 0] * a[3, 3] * a[4, 5]
						+a[0, 4] * a[1, 0] * a[2, 2] * a[3, 3] * a[4, 5] - a[0, 0] * a[1, 4] * a[2, 2] * a[3, 3] * a[4, 5]
						-a[0, 2] * a[1, 0] * a[2, 4] * a[3, 3] * a[4, 5] + a[0, 0] * a[1, 2] * a[2, 4] * a[3, 3] * a[4, 5]
						+a[0, 3] * a[1, 2] * a[2, 0] * a[3, 4] * a[4, 5] - a[0, 2] * a[1, 3] * a[2, 0] * a[3, 4] * a[4, 5]
						-a[0, 3] * a[1, 0] * a[2, 2] * a[3, 4] * a[4, 5] + a[0, 0] * a[1, 3] * a[2, 2] * a[3, 4] * a[4, 5]
						+a[0, 2] * a[1, 0] * a[2, 3] * a[3, 4] * a[4, 5] - a[0, 0] * a[1, 2] * a[2, 3] * a[3, 4] * a[4, 5],

						+a[0, 5] * a[1, 4] * a[2, 3] * a[3, 1] * a[4, 0] - a[0, 4] * a[1, 5] * a[2, 3] * a[3, 1] * a[4, 0]
						-a[0, 5] * a[1, 3] * a[2, 4] * a[3, 1] * a[4, 0] + a[0, 3] * a[1, 5] * a[2, 4] * a[3, 1] * a[4, 0]
						+a[0, 4] * a[1, 3] * a[2, 5] * a[3, 1] * a[4, 0] - a[0, 3] * a[1, 4] * a[2, 5] * a[3, 1] * a[4, 0]
						-a[0, 5] * a[1, 4] * a[2, 1] * a[3, 3] * a[4, 0] + a[0, 4] * a[1, 5] * a[2, 1] * a[3, 3] * a[4, 0]
						+a[0, 5] * a[1, 1] * a[2, 4] * a[3, 3] * a[4, 0] - a[0, 1] * a[1, 5] * a[2, 4] * a[3, 3] * a[4, 0]
						-a[0, 4] * a[1, 1] * a[2, 5] * a[3, 3] * a[4, 0] + a[0, 1] * a[1, 4] * a[2, 5] * a[3, 3] * a[4, 0]
						+a[0, 5] * a[1, 3] * a[2, 1] * a[3, 4] * a[4, 0] - a[0, 3] * a[1, 5] * a[2, 1] * a[3, 4] * a[4, 0]
						-a[0, 5] * a[1, 1] * a[2, 3] * a[3, 4] * a[4, 0] + a[0, 1] * a[1, 5] * a[2, 3] * a[3, 4] * a[4, 0]
						+a[0, 3] * a[1, 1] * a[2, 5] * a[3, 4] * a[4, 0] - a[0, 1] * a[1, 3] * a[2, 5] * a[3, 4] * a[4, 0]
						-a[0, 4] * a[1, 3] * a[2, 1] * a[3, 5] * a[4, 0] + a[0, 3] * a[1, 4] * a[2, 1] * a[3, 5] * a[4, 0]
						+a[0, 4] * a[1, 1] * a[2, 3] * a[3, 5] * a[4, 0] - a[0, 1] * a[1, 4] * a[2, 3] * a[3, 5] * a[4, 0]
						-a[0, 3] * a[1, 1] * a[2, 4] * a[3, 5] * a[4, 0] + a[0, 1] * a[1, 3] * a[2, 4] * a[3, 5] * a[4, 0]
						-a[0, 5] * a[1, 4] * a[2, 3] * a[3, 0] * a[4, 1] + a[0, 4] * a[1, 5] * a[2, 3] * a[3, 0] * a[4, 1]
						+a[0, 5] * a[1, 3] * a[2, 4] * a[3, 0] * a[4, 1] - a[0, 3] * a[1, 5] * a[2, 4] * a[3, 0] * a[4, 1]
						-a[0, 4] * a[1, 3] * a[2, 5] * a[3, 0] * a[4, 1] + a[0, 3] * a[1, 4] * a[2, 5] * a[3, 0] * a[4, 1]
						+a[0, 5] * a[1, 4] * a[2, 0] * a[3, 3] * a[4, 1] - a[0, 4] * a[1, 5] * a[2, 0] * a[3, 3] * a[4, 1]
						-a[0, 5] * a[1, 0] * a[2, 4] * a[3, 3] * a[4, 1] + a[0, 0] * a[1, 5] * a[2, 4] * a[3, 3] * a[4, 1]
						+a[0, 4] * a[1, 0] * a[2, 5] * a[3, 3] * a[4, 1] - a[0, 0] * a[1, 4] * a[2, 5] * a[3, 3] * a[4, 1]
						-a[0, 5] * a[1, 3] * a[2, 0] * a[3, 4] * a[4, 1] + a[0, 3] * a[1, 5] * a[2, 0] * a[3, 4] * a[4, 1]
						+a[0, 5] * a[1, 0] * a[2, 3] * a[3, 4] * a[4, 1] - a[0, 0] * a[1, 5] * a[2, 3] * a[3, 4] * a[4, 1]
						-a[0, 3] * a[1, 0] * a[2, 5] * a[3, 4] * a[4, 1] + a[0, 0] * a[1, 3] * a[2, 5] * a[3, 4] * a[4, 1]
						+a[0, 4] * a[1, 3] * a[2, 0] * a[3, 5] * a[4, 1] - a[0, 3] * a[1, 4] * a[2, 0] * a[3, 5] * a[4, 1]
						-a[0, 4] * a[1, 0] * a[2, 3] * a[3, 5] * a[4, 1] + a[0, 0] * a[1, 4] * a[2, 3] * a[3, 5] * a[4, 1]
						+a[0, 3] * a[1, 0] * a[2, 4] * a[3, 5] * a[4, 1] - a[0, 0] * a[1, 3] * a[2, 4] * a[3, 5] * a[4, 1]
						+a[0, 5] * a[1, 4] * a[2, 1] * a[3, 0] * a[4, 3] - a[0, 4] * a[1, 5] * a[2, 1] * a[3, 0] * a[4, 3]
						-a[0, 5] * a[1, 1] * a[2, 4] * a[3, 0] * a[4, 3] + a[0, 1] * a[1, 5] * a[2, 4] * a[3, 0] * a[4, 3]
						+a[0, 4] * a[1, 1] * a[2, 5] * a[3, 0] * a[4, 3] - a[0, 1] * a[1, 4] * a[2, 5] * a[3, 0] * a[4, 3]
						-a[0, 5] * a[1, 4] * a[2, 0] * a[3, 1] * a[4, 3] + a[0, 4] * a[1, 5] * a[2, 0] * a[3, 1] * a[4, 3]
						+a[0, 5] * a[1, 0] * a[2, 4] * a[3, 1] * a[4, 3] - a[0, 0] * a[1, 5] * a[2, 4] * a[3, 1] * a[4, 3]
						-a[0, 4] * a[1, 0] * a[2, 5] * a[3, 1] * a[4, 3] + a[0, 0] * a[1, 4] * a[2, 5] * a[3, 1] * a[4, 3]
						+a[0, 5] * a[1, 1] * a[2, 0] * a[3, 4] * a[4, 3] - a[0, 1] * a[1, 5] * a[2, 0] * a[3, 4] * a[4, 3]
						-a[0, 5] * a[1, 0] * a[2, 1] * a[3, 4] * a[4, 3] + a[0, 0] * a[1, 5] * a[2, 1] * a[3, 4] * a[4, 3]
						+a[0, 1] * a[1, 0] * a[2, 5] * a[3, 4] * a[4, 3] - a[0, 0] * a[1, 1] * a[2, 5] * a[3, 4] * a[4, 3]
						-a[0, 4] * a[1, 1] * a[2, 0] * a[3, 5] * a[4, 3] + a[0, 1] * a[1, 4] * a[2, 0] * a[3, 5] * a[4, 3]
						+a[0, 4] * a[1, 0] * a[2, 1] * a[3, 5] * a[4, 3] - a[0, 0] * a[1, 4] * a[2, 1] * a[3, 5] * a[4, 3]
						-a[0, 1] * a[1, 0] * a[2, 4] * a[3, 5] * a[4, 3] + a[0, 0] * a[1, 1] * a[2, 4] * a[3, 5] * a[4, 3]
						-a[0, 5] * a[1, 3] * a[2, 1] * a[3, 0] * a[4, 4] + a[0, 3] * a[1, 5] * a[2, 1] * a[3, 0] * a[4, 4]
						+a[0, 5] * a[1, 1] * a[2, 3] * a[3, 0] * a[4, 4] - a[0, 1] * a[1, 5] * a[2, 3] * a[3, 0] * a[4, 4]
						-a[0, 3] * a[1, 1] * a[2, 5] * a[3, 0] * a[4, 4] + a[0, 1] * a[1, 3] * a[2, 5] * a[3, 0] * a[4, 4]
						+a[0, 5] * a[1, 3] * a[2, 0] * a[3, 1] * a[4, 4] - a[0, 3] * a[1, 5] * a[2, 0] * a[3, 1] * a[4, 4]
						-a[0, 5] * a[1, 0] * a[2, 3] * a[3, 1] * a[4, 4] + a[0, 0] * a[1, 5] * a[2, 3] * a[3, 1] * a[4, 4]
						+a[0, 3] * a[1, 0] * a[2, 5] * a[3, 1] * a[4, 4] - a[0, 0] * a[1, 3] * a[2, 5] * a[3, 1] * a[4, 4]
						-a[0, 5] * a[1, 1] * a[2, 0] * a[3, 3] * a[4, 4] + a[0, 1] * a[1, 5] * a[2, 0] * a[3, 3] * a[4, 4]
						+a[0, 5] * a[1, 0] * a[2, 1] * a[3, 3] * a[4, 4] - a[0, 0] * a[1, 5] * a[2, 1] * a[3, 3] * a[4, 4]
						-a[0, 1] * a[1, 0] * a[2, 5] * a[3, 3] * a[4, 4] + a[0, 0] * a[1, 1] * a[2, 5] * a[3, 3] * a[4, 4]
						+a[0, 3] * a[1, 1] * a[2, 0] * a[3, 5] * a[4, 4] - a[0, 1] * a[1, 3] * a[2, 0] * a[3, 5] * a[4, 4]
						-a[0, 3] * a[1, 0] * a[2, 1] * a[3, 5] * a[4, 4] + a[0, 0] * a[1, 3] * a[2, 1] * a[3, 5] * a[4, 4]
						+a[0, 1] * a[1, 0] * a[2, 3] * a[3, 5] * a[4, 4] - a[0, 0] * a[1, 1] * a[2, 3] * a[3, 5] * a[4, 4]
						+a[0, 4] * a[1, 3] * a[2, 1] * a[3, 0] * a[4, 5] - a[0, 3] * a[1, 4] * a[2, 1] * a[3, 0] * a[4, 5]
						-a[0, 4] * a[1, 1] * a[2, 3] * a[3, 0] * a[4, 5] + a[0, 1] * a[1, 4] * a[2, 3] * a[3, 0] * a[4, 5]
						+a[0, 3] * a[1, 1] * a[2, 4] * a[3, 0] * a[4, 5] - a[0, 1] * a[1, 3] * a[2, 4] * a[3, 0] * a[4, 5]
						-a[0, 4] * a[1, 3] * a[2, 0] * a[3, 1] * a[4, 5] + a[0, 3] * a[1, 4] * a[2, 0] * a[3, 1] * a[4, 5]
						+a[0, 4] * a[1, 0] * a[2, 3] * a[3, 1] * a[4, 5] - a[0, 0] * a[1, 4] * a[2, 3] * a[3, 1] * a[4, 5]
						-a[0, 3] * a[1, 0] * a[2, 4] * a[3, 1] * a[4, 5] + a[0, 0] * a[1, 3] * a[2, 4] * a[3, 1] * a[4, 5]
						+a[0, 4] * a[1, 1] * a[2, 0] * a[3, 3] * a[4, 5] - a[0, 1] * a[1, 4] * a[2, 0] * a[3, 3] * a[4, 5]
						-a[0, 4] * a[1, 0] * a[2, 1] * a[3, 3] * a[4, 5] + a[0, 0] * a[1, 4] * a[2, 1] * a[3, 3] * a[4, 5]
						+a[0, 1] * a[1, 0] * a[2, 4] * a[3, 3] * a[4, 5] - a[0, 0] * a[1, 1] * a[2, 4] * a[3, 3] * a[4, 5]
						-a[0, 3] * a[1, 1] * a[2, 0] * a[3, 4] * a[4, 5] + a[0, 1] * a[1, 3] * a[2, 0] * a[3, 4] * a[4, 5]
						+a[0, 3] * a[1, 0] * a[2, 1] * a[3, 4] * a[4, 5] - a[0, 0] * a[1, 3] * a[2, 1] * a[3, 4] * a[4, 5]
						-a[0, 1] * a[1, 0] * a[2, 3] * a[3, 4] * a[4, 5] + a[0, 0] * a[1, 1] * a[2, 3] * a[3, 4] * a[4, 5],

						-a[0, 5] * a[1, 4] * a[2, 2] * a[3, 1] * a[4, 0] + a[0, 4] * a[1, 5] * a[2, 2] * a[3, 1] * a[4, 0]
						+a[0, 5] * a[1, 2] * a[2, 4] * a[3, 1] * a[4, 0] - a[0, 2] * a[1, 5] * a[2, 4] * a[3, 1] * a[4, 0]
						-a[0, 4] * a[1, 2] * a[2, 5] * a[3, 1] * a[4, 0] + a[0, 2] * a[1, 4] * a[2, 5] * a[3, 1] * a[4, 0]
						+a[0, 5] * a[1, 4] * a[2, 1] * a[3, 2] * a[4, 0] - a[0, 4] * a[1, 5] * a[2, 1] * a[3, 2] * a[4, 0]
						-a[0, 5] * a[1, 1] * a[2, 4] * a[3, 2] * a[4, 0] + a[0, 1] * a[1, 5] * a[2, 4] * a[3, 2] * a[4, 0]
						+a[0, 4] * a[1, 1] * a[2, 5] * a[3, 2] * a[4, 0] - a[0, 1] * a[1, 4] * a[2, 5] * a[3, 2] * a[4, 0]
						-a[0, 5] * a[1, 2] * a[2, 1] * a[3, 4] * a[4, 0] + a[0, 2] * a[1, 5] * a[2, 1] * a[3, 4] * a[4, 0]
						+a[0, 5] * a[1, 1] * a[2, 2] * a[3, 4] * a[4, 0] - a[0, 1] * a[1, 5] * a[2, 2] * a[3, 4] * a[4, 0]
						-a[0, 2] * a[1, 1] * a[2, 5] * a[3, 4] * a[4, 0] + a[0, 1] * a[1, 2] * a[2, 5] * a[3, 4] * a[4, 0]
						+a[0, 4] * a[1, 2] * a[2, 1] * a[3, 5] * a[4, 0] - a[0, 2] * a[1, 4] * a[2, 1] * a[3, 5] * a[4, 0]
						-a[0, 4] * a[1, 1] * a[2, 2] * a[3, 5] * a[4, 0] + a[0, 1] * a[1, 4] * a[2, 2] * a[3, 5] * a[4, 0]
						+a[0, 2] * a[1, 1] * a[2, 4] * a[3, 5] * a[4, 0] - a[0, 1] * a[1, 2] * a[2, 4] * a[3, 5] * a[4, 0]
						+a[0, 5] * a[1, 4] * a[2, 2] * a[3, 0] * a[4, 1] - a[0, 4] * a[1, 5] * a[2, 2] * a[3, 0] * a[4, 1]
						-a[0, 5] * a[1, 2] * a[2, 4] * a[3, 0] * a[4, 1] + a[0, 2] * a[1, 5] * a[2, 4] * a[3, 0] * a[4, 1]
						+a[0, 4] * a[1, 2] * a[2, 5] * a[3, 0] * a[4, 1] - a[0, 2] * a[1, 4] * a[2, 5] * a[3, 0] * a[4, 1]
						-a[0, 5] * a[1, 4] * a[2, 0] * a[3, 2] * a[4, 1] + a[0, 4] * a[1, 5] * a[2, 0] * a[3, 2] * a[4, 1]
						+a[0, 5] * a[1, 0] * a[2, 4] * a[3, 2] * a[4, 1] - a[0, 0] * a[1, 5] * a[2, 4] * a[3, 2] * a[4, 1]
						-a[0, 4] * a[1, 0] * a[2, 5] * a[3, 2] * a[4, 1] + a[0, 0] * a[1, 4] * a[2, 5] * a[3, 2] * a[4, 1]
						+a[0, 5] * a[1, 2] * a[2, 0] * a[3, 4] * a[4, 1] - a[0, 2] * a[1, 5] * a[2, 0] * a[3, 4] * a[4, 1]
						-a[0, 5] * a[1, 0] * a[2, 2] * a[3, 4] * a[4, 1] + a[0, 0] * a[1, 5] * a[2, 2] * a[3, 4] * a[4, 1]
						+a[0, 2] * a[1, 0] * a[2, 5] * a[3, 4] * a[4, 1] - a[0, 0] * a[1, 2] * a[2, 5] * a[3, 4] * a[4, 1]
						-a[0, 4] * a[1, 2] * a[2, 0] * a[3, 5] * a[4, 1] + a[0, 2] * a[1, 4] * a[2, 0] * a[3, 5] * a[4, 1]
						+a[0, 4] * a[1, 0] * a[2, 2] * a[3, 5] * a[4, 1] - a[0, 0] * a[1, 4] * a[2, 2] * a[3, 5] * a[4, 1]
						-a[0, 2] * a[1, 0] * a[2, 4] * a[3, 5] * a[4, 1] + a[0, 0] * a[1, 2] * a[2, 4] * a[3, 5] * a[4, 1]
						-a[0, 5] * a[1, 4] * a[2, 1] * a[3, 0] * a[4, 2] + a[0, 4] * a[1, 5] * a[2, 1] * a[3, 0] * a[4, 2]
						+a[0, 5] * a[1, 1] * a[2, 4] * a[3, 0] * a[4, 2] - a[0, 1] * a[1, 5] * a[2, 4] * a[3, 0] * a[4, 2]
						-a[0, 4] * a[1, 1] * a[2, 5] * a[3, 0] * a[4, 2] + a[0, 1] * a[1, 4] * a[2, 5] * a[3, 0] * a[4, 2]
						+a[0, 5] * a[1, 4] * a[2, 0] * a[3, 1] * a[4, 2] - a[0, 4] * a[1, 5] * a[2, 0] * a[3, 1] * a[4, 2]
						-a[0, 5] * a[1, 0] * a[2, 4] * a[3, 1] * a[4, 2] + a[0, 0] * a[1, 5] * a[2, 4] * a[3, 1] * a[4, 2]
						+a[0, 4] * a[1, 0] * a[2, 5] * a[3, 1] * a[4, 2] - a[0, 0] * a[1, 4] * a[2, 5] * a[3, 1] * a[4, 2]
						-a[0, 5] * a[1, 1] * a[2, 0] * a[3, 4] * a[4, 2] + a[0, 1] * a[1, 5] * a[2, 0] * a[3, 4] * a[4, 2]
						+a[0, 5] * a[1, 0] * a[2, 1] * a[3, 4] * a[4, 2] - a[0, 0] * a[1, 5] * a[2, 1] * a[3, 4] * a[4, 2]
						-a[0, 1] * a[1, 0] * a[2, 5] * a[3, 4] * a[4, 2] + a[0, 0] * a[1, 1] * a[2, 5] * a[3, 4] * a[4, 2]
						+a[0, 4] * a[1, 1] * a[2, 0] * a[3, 5] * a[4, 2] - a[0, 1] * a[1, 4] * a[2, 0] * a[3, 5] * a[4, 2]
						-a[0, 4] * a[1, 0] * a[2, 1] * a[3, 5] * a[4, 2] + a[0, 0] * a[1, 4] * a[2, 1] * a[3, 5] * a[4, 2]
						+a[0, 1] * a[1, 0] * a[2, 4] * a[3, 5] * a[4, 2] - a[0, 0] * a[1, 1] * a[2, 4] * a[3, 5] * a[4, 2]
						+a[0, 5] * a[1, 2] * a[2, 1] * a[3, 0] * a[4, 4] - a[0, 2] * a[1, 5] * a[2, 1] * a[3, 0] * a[4, 4]
						-a[0, 5] * a[1, 1] * a[2, 2] * a[3, 0] * a[4, 4] + a[0, 1] * a[1, 5] * a[2, 2] * a[3, 0] * a[4, 4]
						+a[0, 2] * a[1, 1] * a[2, 5] * a[3, 0] * a[4, 4] - a[0, 1] * a[1, 2] * a[2, 5] * a[3, 0] * a[4, 4]
						-a[0, 5] * a[1, 2] * a[2, 0] * a[3, 1] * a[4, 4] + a[0, 2] * a[1, 5] * a[2, 0] * a[3, 1] * a[4, 4]
						+a[0, 5] * a[1, 0] * a[2, 2] * a[3, 1] * a[4, 4] - a[0, 0] * a[1, 5] * a[2, 2] * a[3, 1] * a[4, 4]
						-a[0, 2] * a[1, 0] * a[2, 5] * a[3, 1] * a[4, 4] + a[0, 0] * a[1, 2] * a[2, 5] * a[3, 1] * a[4, 4]
						+a[0, 5] * a[1, 1] * a[2, 0] * a[3, 2] * a[4, 4] - a[0, 1] * a[1, 5] * a[2, 0] * a[3, 2] * a[4, 4]
						-a[0, 5] * a[1, 0] * a[2, 1] * a[3, 2] * a[4, 4] + a[0, 0] * a[1, 5] * a[2, 1] * a[3, 2] * a[4, 4]
						+a[0, 1] * a[1, 0] * a[2, 5] * a[3, 2] * a[4, 4] - a[0, 0] * a[1, 1] * a[2, 5] * a[3, 2] * a[4, 4]
						-a[0, 2] * a[1, 1] * a[2, 0] * a[3, 5] * a[4, 4] + a[0, 1] * a[1, 2] * a[2, 0] * a[3, 5] * a[4, 4]
						+a[0, 2] * a[1, 0] * a[2, 1] * a[3, 5] * a[4, 4] - a[0, 0] * a[1, 2] * a[2, 1] * a[3, 5] * a[4, 4]
						-a[0, 1] * a[1, 0] * a[2, 2] * a[3, 5] * a[4, 4] + a[0, 0] * a[1, 1] * a[2, 2] * a[3, 5] * a[4, 4]
						-a[0, 4] * a[1, 2] * a[2, 1] * a[3, 0] * a[4, 5] + a[0, 2] * a[1, 4] * a[2, 1] * a[3, 0] * a[4, 5]
						+a[0, 4] * a[1, 1] * a[2, 2] * a[3, 0] * a[4, 5] - a[0, 1] * a[1, 4] * a[2, 2] * a[3, 0] * a[4, 5]
						-a[0, 2] * a[1, 1] * a[2, 4] * a[3, 0] * a[4, 5] + a[0, 1] * a[1, 2] * a[2, 4] * a[3, 0] * a[4, 5]
						+a[0, 4] * a[1, 2] * a[2, 0] * a[3, 1] * a[4, 5] - a[0, 2] * a[1, 4] * a[2, 0] * a[3, 1] * a[4, 5]
						-a[0, 4] * a[1, 0] * a[2, 2] * a[3, 1] * a[4, 5] + a[0, 0] * a[1, 4] * a[2, 2] * a[3, 1] * a[4, 5]
						+a[0, 2] * a[1, 0] * a[2, 4] * a[3, 1] * a[4, 5] - a[0, 0] * a[1, 2] * a[2, 4] * a[3, 1] * a[4, 5]
						-a[0, 4] * a[1, 1] * a[2, 0] * a[3, 2] * a[4, 5] + a[0, 1] * a[1, 4] * a[2, 0] * a[3, 2] * a[4, 5]
						+a[0, 4] * a[1, 0] * a[2, 1] * a[3, 2] * a[4, 5] - a[0, 0] * a[1, 4] * a[2, 1] * a[3, 2] * a[4, 5]
						-a[0, 1] * a[1, 0] * a[2, 4] * a[3, 2] * a[4, 5] + a[0, 0] * a[1, 1] * a[2, 4] * a[3, 2] * a[4, 5]
						+a[0, 2] * a[1, 1] * a[2, 0] * a[3, 4] * a[4, 5] - a[0, 1] * a[1, 2] * a[2, 0] * a[3, 4] * a[4, 5]
						-a[0, 2] * a[1, 0] * a[2, 1] * a[3, 4] * a[4, 5] + a[0, 0] * a[1, 2] * a[2, 1] * a[3, 4] * a[4, 5]
						+a[0, 1] * a[1, 0] * a[2, 2] * a[3, 4] * a[4, 5] - a[0, 0] * a[1, 1] * a[2, 2] * a[3, 4] * a[4, 5],

						+a[0, 5] * a[1, 3] * a[2, 2] * a[3, 1] * a[4, 0] - a[0, 3] * a[1, 5] * a[2, 2] * a[3, 1] * a[4, 0]
						-a[0, 5] * a[1, 2] * a[2, 3] * a[3, 1] * a[4, 0] + a[0, 2] * a[1, 5] * a[2, 3] * a[3, 1] * a[4, 0]
						+a[0, 3] * a[1, 2] * a[2, 5] * a[3, 1] * a[4, 0] - a[0, 2] * a[1, 3] * a[2, 5] * a[3, 1] * a[4, 0]
						-a[0, 5] * a[1, 3] * a[2, 1] * a[3, 2] * a[4, 0] + a[0, 3] * a[1, 5] * a[2, 1] * a[3, 2] * a[4, 0]
						+a[0, 5] * a[1, 1] * a[2, 3] * a[3, 2] * a[4, 0] - a[0, 1] * a[1, 5] * a[2, 3] * a[3, 2] * a[4, 0]
						-a[0, 3] * a[1, 1] * a[2, 5] * a[3, 2] * a[4, 0] + a[0, 1] * a[1, 3] * a[2, 5] * a[3, 2] * a[4, 0]
						+a[0, 5] * a[1, 2] * a[2, 1] * a[3, 3] * a[4, 0] - a[0, 2] * a[1, 5] * a[2, 1] * a[3, 3] * a[4, 0]
						-a[0, 5] * a[1, 1] * a[2, 2] * a[3, 3] * a[4, 0] + a[0, 1] * a[1, 5] * a[2, 2] * a[3, 3] * a[4, 0]
						+a[0, 2] * a[1, 1] * a[2, 5] * a[3, 3] * a[4, 0] - a[0, 1] * a[1, 2] * a[2, 5] * a[3, 3] * a[4, 0]
						-a[0, 3] * a[1, 2] * a[2, 1] * a[3, 5] * a[4, 0] + a[0, 2] * a[1, 3] * a[2, 1] * a[3, 5] * a[4, 0]
						+a[0, 3] * a[1, 1] * a[2, 2] * a[3, 5] * a[4, 0] - a[0, 1] * a[1, 3] * a[2, 2] * a[3, 5] * a[4, 0]
						-a[0, 2] * a[1, 1] * a[2, 3] * a[3, 5] * a[4, 0] + a[0, 1] * a[1, 2] * a[2, 3] * a[3, 5] * a[4, 0]
						-a[0, 5] * a[1, 3] * a[2, 2] * a[3, 0] * a[4, 1] + a[0, 3] * a[1, 5] * a[2, 2] * a[3, 0] * a[4, 1]
						+a[0, 5] * a[1, 2] * a[2, 3] * a[3, 0] * a[4, 1] - a[0, 2] * a[1, 5] * a[2, 3] * a[3, 0] * a[4, 1]
						-a[0, 3] * a[1, 2] * a[2, 5] * a[3, 0] * a[4, 1] + a[0, 2] * a[1, 3] * a[2, 5] * a[3, 0] * a[4, 1]
						+a[0, 5] * a[1, 3] * a[2, 0] * a[3, 2] * a[4, 1] - a[0, 3] * a[1, 5] * a[2, 0] * a[3, 2] * a[4, 1]
						-a[0, 5] * a[1, 0] * a[2, 3] * a[3, 2] * a[4, 1] + a[0, 0] * a[1, 5] * a[2, 3] * a[3, 2] * a[4, 1]
						+a[0, 3] * a[1, 0] * a[2, 5] * a[3, 2] * a[4, 1] - a[0, 0] * a[1, 3] * a[2, 5] * a[3, 2] * a[4, 1]
						-a[0, 5] * a[1, 2] * a[2, 0] * a[3, 3] * a[4, 1] + a[0, 2] * a[1, 5] * a[2, 0] * a[3, 3] * a[4, 1]
						+a[0, 5] * a[1, 0] * a[2, 2] * a[3, 3] * a[4, 1] - a[0, 0] * a[1, 5] * a[2, 2] * a[3, 3] * a[4, 1]
						-a[0, 2] * a[1, 0] * a[2, 5] * a[3, 3] * a[4, 1] + a[0, 0] * a[1, 2] * a[2, 5] * a[3, 3] * a[4, 1]
						+a[0, 3] * a[1, 2] * a[2, 0] * a[3, 5] * a[4, 1] - a[0, 2] * a[1, 3] * a[2, 0] * a[3, 5] * a[4, 1]
						-a[0, 3] * a[1, 0] * a[2, 2] * a[3, 5] * a[4, 1] + a[0, 0] * a[1, 3] * a[2, 2] * a[3, 5] * a[4, 1]
						+a[0, 2] * a[1, 0] * a[2, 3] * a[3, 5] * a[4, 1] - a[0, 0] * a[1, 2] * a[2, 3] * a[3, 5] * a[4, 1]
						+a[0, 5] * a[1, 3] * a[2, 1] * a[3, 0] * a[4, 2] - a[0, 3] * a[1, 5] * a[2, 1] * a[3, 0] * a[4, 2]
						-a[0, 5] * a[1, 1] * a[2, 3] * a[3, 0] * a[4, 2] + a[0, 1] * a[1, 5] * a[2, 3] * a[3, 0] * a[4, 2]
						+a[0, 3] * a[1, 1] * a[2, 5] * a[3, 0] * a[4, 2] - a[0, 1] * a[1, 3] * a[2, 5] * a[3, 0] * a[4, 2]
						-a[0, 5] * a[1, 3] * a[2, 0] * a[3, 1] * a[4, 2] + a[0, 3] * a[1, 5] * a[2, 0] * a[3, 1] * a[4, 2]
						+a[0, 5] * a[1, 0] * a[2, 3] * a[3, 1] * a[4, 2] - a[0, 0] * a[1, 5] * a[2, 3] * a[3, 1] * a[4, 2]
						-a[0, 3] * a[1, 0] * a[2, 5] * a[3, 1] * a[4, 2] + a[0, 0] * a[1, 3] * a[2, 5] * a[3, 1] * a[4, 2]
						+a[0, 5] * a[1, 1] * a[2, 0] * a[3, 3] * a[4, 2] - a[0, 1] * a[1, 5] * a[2, 0] * a[3, 3] * a[4, 2]
						-a[0, 5] * a[1, 0] * a[2, 1] * a[3, 3] * a[4, 2] + a[0, 0] * a[1, 5] * a[2, 1] * a[3, 3] * a[4, 2]
						+a[0, 1] * a[1, 0] * a[2, 5] * a[3, 3] * a[4, 2] - a[0, 0] * a[1, 1] * a[2, 5] * a[3, 3] * a[4, 2]
						-a[0, 3] * a[1, 1] * a[2, 0] * a[3, 5] * a[4, 2] + a[0, 1] * a[1, 3] * a[2, 0] * a[3, 5] * a[4, 2]
						+a[0, 3] * a[1, 0] * a[2, 1] * a[3, 5] * a[4, 2] - a[0, 0] * a[1, 3] * a[2, 1] * a[3, 5] * a[4, 2]
						-a[0, 1] * a[1, 0] * a[2, 3] * a[3, 5] * a[4, 2] + a[0, 0] * a[1, 1] * a[2, 3] * a[3, 5] * a[4, 2]
						-a[0, 5] * a[1, 2] * a[2, 1] * a[3, 0] * a[4, 3] + a[0, 2] * a[1, 5] * a[2, 1] * a[3, 0] * a[4, 3]
						+a[0, 5] * a[1, 1] * a[2, 2] * a[3, 0] * a[4, 3] - a[0, 1] * a[1, 5] * a[2, 2] * a[3, 0] * a[4, 3]
						-a[0, 2] * a[1, 1] * a[2, 5] * a[3, 0] * a[4, 3] + a[0, 1] * a[1, 2] * a[2, 5] * a[3, 0] * a[4, 3]
						+a[0, 5] * a[1, 2] * a[2, 0] * a[3, 1] * a[4, 3] - a[0, 2] * a[1, 5] * a[2, 0] * a[3, 1] * a[4, 3]
						-a[0, 5] * a[1, 0] * a[2, 2] * a[3, 1] * a[4, 3] + a[0, 0] * a[1, 5] * a[2, 2] * a[3, 1] * a[4, 3]
						+a[0, 2] * a[1, 0] * a[2, 5] * a[3, 1] * a[4, 3] - a[0, 0] * a[1, 2] * a[2, 5] * a[3, 1] * a[4, 3]
						-a[0, 5] * a[1, 1] * a[2, 0] * a[3, 2] * a[4, 3] + a[0, 1] * a[1, 5] * a[2, 0] * a[3, 2] * a[4, 3]
						+a[0, 5] * a[1, 0] * a[2, 1] * a[3, 2] * a[4, 3] - a[0, 0] * a[1, 5] * a[2, 1] * a[3, 2] * a[4, 3]
						-a[0, 1] * a[1, 0] * a[2, 5] * a[3, 2] * a[4, 3] + a[0, 0] * a[1, 1] * a[2, 5] * a[3, 2] * a[4, 3]
						+a[0, 2] * a[1, 1] * a[2, 0] * a[3, 5] * a[4, 3] - a[0, 1] * a[1, 2] * a[2, 0] * a[3, 5] * a[4, 3]
						-a[0, 2] * a[1, 0] * a[2, 1] * a[3, 5] * a[4, 3] + a[0, 0] * a[1, 2] * a[2, 1] * a[3, 5] * a[4, 3]
						+a[0, 1] * a[1, 0] * a[2, 2] * a[3, 5] * a[4, 3] - a[0, 0] * a[1, 1] * a[2, 2] * a[3, 5] * a[4, 3]
						+a[0, 3] * a[1, 2] * a[2, 1] * a[3, 0] * a[4, 5] - a[0, 2] * a[1, 3] * a[2, 1] * a[3, 0] * a[4, 5]
						-a[0, 3] * a[1, 1] * a[2, 2] * a[3, 0] * a[4, 5] + a[0, 1] * a[1, 3] * a[2, 2] * a[3, 0] * a[4, 5]
						+a[0, 2] * a[1, 1] * a[2, 3] * a[3, 0] * a[4, 5] - a[0, 1] * a[1, 2] * a[2, 3] * a[3, 0] * a[4, 5]
						-a[0, 3] * a[1, 2] * a[2, 0] * a[3, 1] * a[4, 5] + a[0, 2] * a[1, 3] * a[2, 0] * a[3, 1] * a[4, 5]
						+a[0, 3] * a[1, 0] * a[2, 2] * a[3, 1] * a[4, 5] - a[0, 0] * a[1, 3] * a[2, 2] * a[3, 1] * a[4, 5]
						-a[0, 2] * a[1, 0] * a[2, 3] * a[3, 1] * a[4, 5] + a[0, 0] * a[1, 2] * a[2, 3] * a[3, 1] * a[4, 5]
						+a[0, 3] * a[1, 1] * a[2, 0] * a[3, 2] * a[4, 5] - a[0, 1] * a[1, 3] * a[2, 0] * a[3, 2] * a[4, 5]
						-a[0, 3] * a[1, 0] * a[2, 1] * a[3, 2] * a[4, 5] + a[0, 0] * a[1, 3] * a[2, 1] * a[3, 2] * a[4, 5]
						+a[0, 1] * a[1, 0] * a[2, 3] * a[3, 2] * a[4, 5] - a[0, 0] * a[1, 1] * a[2, 3] * a[3, 2] * a[4, 5]
						-a[0, 2] * a[1, 1] * a[2, 0] * a[3, 3] * a[4, 5] + a[0, 1] * a[1, 2] * a[2, 0] * a[3, 3] * a[4, 5]
						+a[0, 2] * a[1, 0] * a[2, 1] * a[3, 3] * a[4, 5] - a[0, 0] * a[1, 2] * a[2, 1] * a[3, 3] * a[4, 5]
						-a[0, 1] * a[1, 0] * a[2, 2] * a[3, 3] * a[4, 5] + a[0, 0] * a[1, 1] * a[2, 2] * a[3, 3] * a[4, 5],

						-a[0, 4] * a[1, 3] * a[2, 2] * a[3, 1] * a[4, 0] + a[0, 3] * a[1, 4] * a[2, 2] * a[3, 1] * a[4, 0]
						+a[0, 4] * a[1, 2] * a[2, 3] * a[3, 1] * a[4, 0] - a[0, 2] * a[1, 4] * a[2, 3] * a[3, 1] * a[4, 0]
						-a[0, 3] * a[1, 2] * a[2, 4] * a[3, 1] * a[4, 0] + a[0, 2] * a[1, 3] * a[2, 4] * a[3, 1] * a[4, 0]
						+a[0, 4] * a[1, 3] * a[2, 1] * a[3, 2] * a[4, 0] - a[0, 3] * a[1, 4] * a[2, 1] * a[3, 2] * a[4, 0]
						-a[0, 4] * a[1, 1] * a[2, 3] * a[3, 2] * a[4, 0] + a[0, 1] * a[1, 4] * a[2, 3] * a[3, 2] * a[4, 0]
						+a[0, 3] * a[1, 1] * a[2, 4] * a[3, 2] * a[4, 0] - a[0, 1] * a[1, 3] * a[2, 4] * a[3, 2] * a[4, 0]
						-a[0, 4] * a[1, 2] * a[2, 1] * a[3, 3] * a[4, 0] + a[0, 2] * a[1, 4] * a[2, 1] * a[3, 3] * a[4, 0]
						+a[0, 4] * a[1, 1] * a[2, 2] * a[3, 3] * a[4, 0] - a[0, 1] * a[1, 4] * a[2, 2] * a[3, 3] * a[4, 0]
						-a[0, 2] * a[1, 1] * a[2, 4] * a[3, 3] * a[4, 0] + a[0, 1] * a[1, 2] * a[2, 4] * a[3, 3] * a[4, 0]
						+a[0, 3] * a[1, 2] * a[2, 1] * a[3, 4] * a[4, 0] - a[0, 2] * a[1, 3] * a[2, 1] * a[3, 4] * a[4, 0]
						-a[0, 3] * a[1, 1] * a[2, 2] * a[3, 4] * a[4, 0] + a[0, 1] * a[1, 3] * a[2, 2] * a[3, 4] * a[4, 0]
						+a[0, 2] * a[1, 1] * a[2, 3] * a[3, 4] * a[4, 0] - a[0, 1] * a[1, 2] * a[2, 3] * a[3, 4] * a[4, 0]
						+a[0, 4] * a[1, 3] * a[2, 2] * a[3, 0] * a[4, 1] - a[0, 3] * a[1, 4] * a[2, 2] * a[3, 0] * a[4, 1]
						-a[0, 4] * a[1, 2] * a[2, 3] * a[3, 0] * a[4, 1] + a[0, 2] * a[1, 4] * a[2, 3] * a[3, 0] * a[4, 1]
						+a[0, 3] * a[1, 2] * a[2, 4] * a[3, 0] * a[4, 1] - a[0, 2] * a[1, 3] * a[2, 4] * a[3, 0] * a[4, 1]
						-a[0, 4] * a[1, 3] * a[2, 0] * a[3, 2] * a[4, 1] + a[0, 3] * a[1, 4] * a[2, 0] * a[3, 2] * a[4, 1]
						+a[0, 4] * a[1, 0] * a[2, 3] * a[3, 2] * a[4, 1] - a[0, 0] * a[1, 4] * a[2, 3] * a[3, 2] * a[4, 1]
						-a[0, 3] * a[1, 0] * a[2, 4] * a[3, 2] * a[4, 1] + a[0, 0] * a[1, 3] * a[2, 4] * a[3, 2] * a[4, 1]
						+a[0, 4] * a[1, 2] * a[2, 0] * a[3, 3] * a[4, 1] - a[0, 2] * a[1, 4] * a[2, 0] * a[3, 3] * a[4, 1]
						-a[0, 4] * a[1, 0] * a[2, 2] * a[3, 3] * a[4, 1] + a[0, 0] * a[1, 4] * a[2, 2] * a[3, 3] * a[4, 1]
						+a[0, 2] * a[1, 0] * a[2, 4] * a[3, 3] * a[4, 1] - a[0, 0] * a[1, 2] * a[2, 4] * a[3, 3] * a[4, 1]
						-a[0, 3] * a[1, 2] * a[2, 0] * a[3, 4] * a[4, 1] + a[0, 2] * a[1, 3] * a[2, 0] * a[3, 4] * a[4, 1]
						+a[0, 3] * a[1, 0] * a[2, 2] * a[3, 4] * a[4, 1] - a[0, 0] * a[1, 3] * a[2, 2] * a[3, 4] * a[4, 1]
						-a[0, 2] * a[1, 0] * a[2, 3] * a[3, 4] * a[4, 1] + a[0, 0] * a[1, 2] * a[2, 3] * a[3, 4] * a[4, 1]
						-a[0, 4] * a[1, 3] * a[2, 1] * a[3, 0] * a[4, 2] + a[0, 3] * a[1, 4] * a[2, 1] * a[3, 0] * a[4, 2]
						+a[0, 4] * a[1, 1] * a[2, 3] * a[3, 0] * a[4, 2] - a[0, 1] * a[1, 4] * a[2, 3] * a[3, 0] * a[4, 2]
						-a[0, 3] * a[1, 1] * a[2, 4] * a[3, 0] * a[4, 2] + a[0, 1] * a[1, 3] * a[2, 4] * a[3, 0] * a[4, 2]
						+a[0, 4] * a[1, 3] * a[2, 0] * a[3, 1] * a[4, 2] - a[0, 3] * a[1, 4] * a[2, 0] * a[3, 1] * a[4, 2]
						-a[0, 4] * a[1, 0] * a[2, 3] * a[3, 1] * a[4, 2] + a[0, 0] * a[1, 4] * a[2, 3] * a[3, 1] * a[4, 2]
						+a[0, 3] * a[1, 0] * a[2, 4] * a[3, 1] * a[4, 2] - a[0, 0] * a[1, 3] * a[2, 4] * a[3, 1] * a[4, 2]
						-a[0, 4] * a[1, 1] * a[2, 0] * a[3, 3] * a[4, 2] + a[0, 1] * a[1, 4] * a[2, 0] * a[3, 3] * a[4, 2]
						+a[0, 4] * a[1, 0] * a[2, 1] * a[3, 3] * a[4, 2] - a[0, 0] * a[1, 4] * a[2, 1] * a[3, 3] * a[4, 2]
						-a[0, 1] * a[1, 0] * a[2, 4] * a[3, 3] * a[4, 2] + a[0, 0] * a[1, 1] * a[2, 4] * a[3, 3] * a[4, 2]
						+a[0, 3] * a[1, 1] * a[2, 0] * a[3, 4] * a[4, 2] - a[0, 1] * a[1, 3] * a[2, 0] * a[3, 4] * a[4, 2]
						-a[0, 3] * a[1, 0] * a[2, 1] * a[3, 4] * a[4, 2] + a[0, 0] * a[1, 3] * a[2, 1] * a[3, 4] * a[4, 2]
						+a[0, 1] * a[1, 0] * a[2, 3] * a[3, 4] * a[4, 2] - a[0, 0] * a[1, 1] * a[2, 3] * a[3, 4] * a[4, 2]
						+a[0, 4] * a[1, 2] * a[2, 1] * a[3, 0] * a[4, 3] - a[0, 2] * a[1, 4] * a[2, 1] * a[3, 0] * a[4, 3]
						-a[0, 4] * a[1, 1] * a[2, 2] * a[3, 0] * a[4, 3] + a[0, 1] * a[1, 4] * a[2, 2] * a[3, 0] * a[4, 3]
						+a[0, 2] * a[1, 1] * a[2, 4] * a[3, 0] * a[4, 3] - a[0, 1] * a[1, 2] * a[2, 4] * a[3, 0] * a[4, 3]
						-a[0, 4] * a[1, 2] * a[2, 0] * a[3, 1] * a[4, 3] + a[0, 2] * a[1, 4] * a[2, 0] * a[3, 1] * a[4, 3]
						+a[0, 4] * a[1, 0] * a[2, 2] * a[3, 1] * a[4, 3] - a[0, 0] * a[1, 4] * a[2, 2] * a[3, 1] * a[4, 3]
						-a[0, 2] * a[1, 0] * a[2, 4] * a[3, 1] * a[4, 3] + a[0, 0] * a[1, 2] * a[2, 4] * a[3, 1] * a[4, 3]
						+a[0, 4] * a[1, 1] * a[2, 0] * a[3, 2] * a[4, 3] - a[0, 1] * a[1, 4] * a[2, 0] * a[3, 2] * a[4, 3]
						-a[0, 4] * a[1, 0] * a[2, 1] * a[3, 2] * a[4, 3] + a[0, 0] * a[1, 4] * a[2, 1] * a[3, 2] * a[4, 3]
						+a[0, 1] * a[1, 0] * a[2, 4] * a[3, 2] * a[4, 3] - a[0, 0] * a[1, 1] * a[2, 4] * a[3, 2] * a[4, 3]
						-a[0, 2] * a[1, 1] * a[2, 0] * a[3, 4] * a[4, 3] + a[0, 1] * a[1, 2] * a[2, 0] * a[3, 4] * a[4, 3]
						+a[0, 2] * a[1, 0] * a[2, 1] * a[3, 4] * a[4, 3] - a[0, 0] * a[1, 2] * a[2, 1] * a[3, 4] * a[4, 3]
						-a[0, 1] * a[1, 0] * a[2, 2] * a[3, 4] * a[4, 3] + a[0, 0] * a[1, 1] * a[2, 2] * a[3, 4] * a[4, 3]
						-a[0, 3] * a[1, 2] * a[2, 1] * a[3, 0] * a[4, 4] + a[0, 2] * a[1, 3] * a[2, 1] * a[3, 0] * a[4, 4]
						+a[0, 3] * a[1, 1] * a[2, 2] * a[3, 0] * a[4, 4] - a[0, 1] * a[1, 3] * a[2, 2] * a[3, 0] * a[4, 4]
						-a[0, 2] * a[1, 1] * a[2, 3] * a[3, 0] * a[4, 4] + a[0, 1] * a[1, 2] * a[2, 3] * a[3, 0] * a[4, 4]
						+a[0, 3] * a[1, 2] * a[2, 0] * a[3, 1] * a[4, 4] - a[0, 2] * a[1, 3] * a[2, 0] * a[3, 1] * a[4, 4]
						-a[0, 3] * a[1, 0] * a[2, 2] * a[3, 1] * a[4, 4] + a[0, 0] * a[1, 3] * a[2, 2] * a[3, 1] * a[4, 4]
						+a[0, 2] * a[1, 0] * a[2, 3] * a[3, 1] * a[4, 4] - a[0, 0] * a[1, 2] * a[2, 3] * a[3, 1] * a[4, 4]
						-a[0, 3] * a[1, 1] * a[2, 0] * a[3, 2] * a[4, 4] + a[0, 1] * a[1, 3] * a[2, 0] * a[3, 2] * a[4, 4]
						+a[0, 3] * a[1, 0] * a[2, 1] * a[3, 2] * a[4, 4] - a[0, 0] * a[1, 3] * a[2, 1] * a[3, 2] * a[4, 4]
						-a[0, 1] * a[1, 0] * a[2, 3] * a[3, 2] * a[4, 4] + a[0, 0] * a[1, 1] * a[2, 3] * a[3, 2] * a[4, 4]
						+a[0, 2] * a[1, 1] * a[2, 0] * a[3, 3] * a[4, 4] - a[0, 1] * a[1, 2] * a[2, 0] * a[3, 3] * a[4, 4]
						-a[0, 2] * a[1, 0] * a[2, 1] * a[3, 3] * a[4, 4] + a[0, 0] * a[1, 2] * a[2, 1] * a[3, 3] * a[4, 4]
						+a[0, 1] * a[1, 0] * a[2, 2] * a[3, 3] * a[4, 4] - a[0, 0] * a[1, 1] * a[2, 2] * a[3, 3] * a[4, 4]
					});

                default:
                    {
                        // Component k is (-1)^k times the determinant of the rows with column k
                        // removed. X starts as columns 1..n, which is the minor for k = 0.
                        Matrix X = Take(1, Columns - 1);

                        double[] Y = new double[Columns];
                        Y[0] = X.Determinant();
                        // The sign starts at -1 for component 1 and alternates from there.
                        for (int i = 0, sign = -1; i < Y.Length - 1; i++)
                        {
                            // Take returned a new matrix, so these writes never reach this one.
                            // Overwriting column i with the original column i turns the minor
                            // without column i into the minor without column i + 1, so only one
                            // column changes per step. X.Columns equals Rows here.
                            for (int k = 0; k < X.Columns; k++)
                                X.a[k, i] = this.a[k, i];
                            Y[i + 1] = sign * X.Determinant();

                            // alternate sign
                            sign = -sign;
                        }

                        return new Vector(Y);
                    }
            }
        }

        /// <summary>
        /// LU decomposition for a rectangular matrix.
        /// </summary>
        /// 
        /// <param name="LU">
        ///   Returns the combined L and U factors. The lower part contains
        ///   the L factor and the upper part contains the U factor. The factors
        ///   do not contain their diagonals, in which are implied to be filled
        ///   with ones (1s).</param>
        /// <param name="pivot">Returns the pivot permutation vector.</param>
        /// <param name="pivsign">Returns the sign of the determinant in the
        ///   pivot sequence (+1 or -1).</param>
        ///   
        /// <returns>
        /// TRUE unless the matrix is singular, in which case it returns FALSE.
        /// </returns>
        ///
        public bool LUDecomposition(out Matrix LU, out int[] pivot, out int pivsign)
        {
            int rows = Rows;
            int columns = Columns;

            // Only tall or square inputs are accepted. With fewer rows than columns, some column
            // would have no row left to pivot on.
            if (rows < columns)
                throw new ArithmeticException("This matrix must have have equal or more rows than columns.");

            // The factoring is done in a copy. L ends strictly below the diagonal with an implied
            // unit diagonal, and U sits on and above it; U's diagonal is stored.
            double[,] LUcolj = (double[,])a.Clone();

            pivot = new int[rows];
            // pivot[i] ends as the original index of the row now at position i. SolveLU reads b in
            // that order.
            for (int i = 0; i < rows; i++)
                pivot[i] = i; // Initialize piv vector with the size of matrix.

            // pivsign flips on every row swap, so Determinant can recover the sign of the
            // permutation.
            pivsign = 1;


            int j;
            // Elimination works column by column: column j is first brought up to date with all
            // earlier columns, then its pivot is chosen.
            for (j = 0; j < columns; j++)
            {

                // Apply previous transformations.

                for (int i = 0; i < rows; i++)
                {
                    // Most of the time is spent in the following dot product.

                    int kmax = Math.Min(i, j);
                    // For rows i <= j this finishes U[i,j]. For rows i > j it leaves the value
                    // that the pivot search and the multiplier step work on.
                    double s = 0;
                    for (int k = 0; k < kmax; k++)
                        s += LUcolj[i, k] * LUcolj[k, j];

                    LUcolj[i, j] -= s;
                }

                // Find pivot and exchange if necessary.

                int p = j;
                // Partial pivoting: the largest magnitude in column j at or below the diagonal
                // becomes the pivot, which keeps every multiplier at most 1 in magnitude.
                for (int i = j + 1; i < rows; i++)
                    if (Math.Abs(LUcolj[i, j]) > Math.Abs(LUcolj[p, j]))
                        p = i;

                if (p != j)
                {
                    int k;
                    // Whole rows are swapped, including the L part already computed, so L stays
                    // consistent with the permuted order.
                    for (k = 0; k < columns; k++)
                    {
                        double t = LUcolj[p, k];
                        LUcolj[p, k] = LUcolj[j, k];
                        LUcolj[j, k] = t;
                    }

                    k = pivot[p];
                    pivot[p] = pivot[j];
                    pivot[j] = k;
                    pivsign = -pivsign;
                }

                // Compute multipliers.

                double denominator = LUcolj[j, j];
                // A zero pivot leaves the column unscaled, and the check after the loop then
                // reports the matrix as singular.
                if (j < rows && denominator != 0)
                {
                    for (int i = j + 1; i < rows; i++)
                        LUcolj[i, j] /= denominator;
                }
            }

            // The explicit conversion copies LUcolj into a new array.
            LU = (Matrix)LUcolj;

            // Only an exactly zero U diagonal counts as singular. Tiny pivots still return true.
            for (j = 0; j < columns; j++)
            {
                double LUjj = LUcolj[j, j];
                if (LUjj == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the singular values of this matrix.
        /// </summary>
        /// <value>The singular values.</value>
        public Vector SingularValues
        {
            get
            {
                Matrix U, V; Vector s;
                // U and V are not formed here, which saves their accumulation.
                svDecomposition(out s, out U, false, out V, false);
                return s;
            }
        }

        /// <summary>
        /// Performs the decomposition of a general rectangular matrix in singular values,
        /// as well as provide the singular vectors of this matrix.
        /// </summary>
        /// <param name="U">Holds the left singular vectors produced in the decomposition.</param>
        /// <param name="V">Holds the right singular vectors produced in the decomposition.</param>
        /// <param name="s">Holds the singular values produced in decomposition.</param>
        public void SVDecomposition(out Vector s, out Matrix U, out Matrix V)
        {
            svDecomposition(out s, out U, true, out V, true);
        }

        /// <summary>
        /// Performs the decomposition of a general rectangular matrix in singular values.
        /// </summary>
        /// <param name="s">Holds the singular values produced in decomposition.</param>
        public void SVDecomposition(out Vector s, out double norm2, out double condition, out int rank)
        {
            Matrix U, V;
            svDecomposition(out s, out U, false, out V, false);
            // norm2, condition and rank are derived from s alone.
            s = analyseSingularValues(s, out norm2, out condition, out rank);
        }

        /// <summary>
        /// Performs the decomposition of a general rectangular matrix in singular values,
        /// as well as provide the singular vectors of this matrix.
        /// </summary>
        /// <param name="U">Holds the left singular vectors produced in the decomposition.</param>
        /// <param name="V">Holds the right singular vectors produced in the decomposition.</param>
        /// <param name="s">Holds the singular values produced in decomposition.</param>
        public void SVDecomposition(out Vector s, out Matrix U, out Matrix V, out double norm2, out double condition, out int rank)
        {
            svDecomposition(out s, out U, true, out V, true);
            s = analyseSingularValues(s, out norm2, out condition, out rank);
        }

        /// <summary>
        /// Calculates common properties of the given singular values, such as
        /// condition number and 2-norm.
        /// </summary>
        /// <param name="s">The singular values.</param>
        /// <param name="norm2">The 2-norm.</param>
        /// <param name="condition">The condition number.</param>
        /// <param name="rank">The effective numerical rank.</param>
        /// <returns>The singular values.</returns>
        private Vector analyseSingularValues(Vector s,
            out double norm2, out double condition, out int rank)
        {
            // This reads this matrix's shape, so the singular values passed in must come from this
            // same matrix, sorted descending. The condition number is s[0] over the smallest
            // value; it is Infinity when that value is 0 and NaN when all are 0.
            int n = Rows;
            int p = Columns;

            // two norm
            norm2 = s[0];

            // condition number
            condition = s[0] / s[Math.Min(p, n) - 1];


            // rank
            double tolerance = Math.Max(p, n) * s[0] * 2.220446049250313e-16;
            // rank counts values above max(Rows, Columns)·s[0]·2^-52. Example: a 4x3 matrix with s
            // = {10, 1, 1e-15} has a cutoff of 4·10·2.22e-16, about 8.9e-15, so its rank is 2.
            rank = 0;
            for (int i = 0; i < s.Length; i++)
                if (s[i] > tolerance)
                    rank++;

            return s;
        }

        /// <summary>
        /// Decomposition used internally by this class.
        /// </summary>
        /// <param name="U">The U vectors.</param>
        /// <param name="V">The V vectors.</param>
        /// <param name="s">The singular values</param>
        /// <param name="wantu">True if to store U vectors.</param>
        /// <param name="wantv">True if to store V vectors.</param>
        private void svDecomposition(out Vector s, out Matrix U, bool wantu, out Matrix V, bool wantv)
        {
            double[,] A; int n, p;
            // Wide inputs are decomposed through their transpose, so every loop below can assume n
            // >= p. U and V are swapped back at the end, because A' = U·S·V' gives A = V·S·U'.
            bool transpose = Rows < Columns;
            if (transpose)
            {
                A = Transposed().a;
                n = Columns;
                p = Rows;
            }
            else
            {
                // This is a working copy. The reduction overwrites A with Householder vectors, so
                // the matrix's own array must not be used here.
                A = (double[,])this.a.Clone();
                n = Rows;
                p = Columns;
            }

            // With n >= p here, sigma holds p values and u keeps only the first nu = p columns (a
            // thin U). Example: a 5x3 input gives sigma[3], u[5,3] and v[3,3]; a 3x5 input is
            // transposed first and gives the same sizes.
            int nu = Math.Min(n, p);
            var sigma = new double[Math.Min(n + 1, p)];
            var u = new double[n, nu];
            var v = new double[p, p];
            var e = new double[p];
            var work = new double[n];
            // last is the number of column reflections and up the number of row reflections.
            // Example: a 5x3 matrix has last = 3 and up = 1; a 3x3 matrix has last = 2 and up = 1.
            int last = Math.Min(n - 1, p);
            int up = Math.Max(0, Math.Min(p - 2, n));

            // Reduce A to bidiagonal form, storing the diagonal elements
            // in sigma and the super-diagonal elements in e.

            for (int k = 0; k < Math.Max(last, up); k++)
            {
                // Column step: a Householder reflection zeroes A[k+1..n-1, k]. The norm takes the
                // sign of A[k,k], so adding 1 to A[k,k] below adds magnitudes instead of
                // cancelling.
                if (k < last)
                {
                    // Compute the transformation for the k-th column and
                    // place the k-th diagonal in sigma[k].

                    // Compute 2-norm of k-th column without under/overflow.
                    sigma[k] = 0;
                    // Hypot accumulation gives the column 2-norm without squaring very large or
                    // very small entries.
                    for (int i = k; i < n; i++)
                        sigma[k] = Hypot(sigma[k], A[i, k]);

                    if (sigma[k] != 0)
                    {
                        if (A[k, k] < 0)
                            sigma[k] = -sigma[k];

                        for (int i = k; i < n; i++)
                            A[i, k] /= sigma[k];
                        // After this line A[k,k] = 1 + |A[k,k]|/norm, so it is at least 1. Every
                        // later division by A[k,k] or u[k,k] relies on that.
                        A[k, k] += 1;
                    }

                    // The stored diagonal of the bidiagonal form is minus the signed norm, which
                    // is the value the reflection leaves at A[k,k].
                    sigma[k] = -sigma[k];
                }

                for (int j = k + 1; j < p; j++)
                {
                    // Apply the transformation.

                    if (k < last & sigma[k] != 0)
                    {
                        double t = 0;

                        for (int i = k; i < n; i++)
                            t += A[i, k] * A[i, j];

                        // The projection of column j on the reflector, divided by A[k,k] (at least
                        // 1), gives the multiple to subtract. This is a rank-one update of column
                        // j only.
                        t = (-t) / A[k, k];

                        for (int i = k; i < n; i++)
                            A[i, j] += t * A[i, k];
                    }

                    // Place the k-th row of A into e for the
                    // subsequent calculation of the row transformation.
                    e[j] = A[k, j];
                }

                // Place the transformation in U for subsequent back
                // multiplication.

                if (wantu & k < last)
                    for (int i = k; i < n; i++)
                        u[i, k] = A[i, k];

                // Row step: a second reflection zeroes row k beyond the superdiagonal. It works on
                // the copy of row k that was just placed in e.
                if (k < up)
                {
                    // Compute the k-th row transformation and place the
                    // k-th super-diagonal in e(k).

                    // Compute 2-norm without under/overflow.
                    e[k] = 0;
                    for (int i = k + 1; i < p; i++)
                        e[k] = Hypot(e[k], e[i]);

                    if (e[k] != 0)
                    {
                        // This uses the same sign rule as the column step, so e[k+1] + 1 cannot
                        // cancel to zero.
                        if (e[k + 1] < 0)
                            e[k] = -e[k];

                        for (int i = k + 1; i < p; i++)
                            e[i] /= e[k];

                        e[k + 1] += 1;
                    }

                    e[k] = -e[k];

                    // work[i] collects row i of A dotted with the row reflector, so each A[i,j]
                    // update below is one multiply-add.
                    if (k + 1 < n & e[k] != 0)
                    {

                        // Apply the transformation.

                        for (int i = k + 1; i < n; i++)
                            work[i] = 0;

                        for (int j = k + 1; j < p; j++)
                            for (int i = k + 1; i < n; i++)
                                work[i] += e[j] * A[i, j];

                        for (int j = k + 1; j < p; j++)
                        {
                            // e[k+1] is at least 1 after the sign rule, so this divisor is never
                            // zero.
                            double t = (-e[j]) / e[k + 1];

                            for (int i = k + 1; i < n; i++)
                                A[i, j] += t * work[i];
                        }
                    }

                    // Place the transformation in v for subsequent
                    // back multiplication.

                    if (wantv)
                        for (int i = k + 1; i < p; i++)
                            v[i, k] = e[i];
                }
            }


            // Set up the final bidiagonal matrix or order p.

            int m = Math.Min(p, n + 1);

            // This holds only for square input (last = p - 1). The bottom-right diagonal entry was
            // never reached by a column reflection and is copied as it is.
            if (last < p)
                sigma[last] = A[last, last];

            if (n < m)
                sigma[m - 1] = 0;

            // The last superdiagonal entry lies outside the row reflections and is copied straight
            // from A.
            if (up + 1 < m)
                e[up] = A[up, m - 1];

            // e is one slot longer than the bidiagonal needs. That slot stays zero, so the
            // splitting tests below see the bottom row as uncoupled.
            e[m - 1] = 0;

            // If required, generate U.

            if (wantu)
            {
                // Columns from last onward start as unit vectors. The loop below then applies the
                // stored reflections from the last one back to the first, which builds their
                // product without storing each factor.
                for (int j = last; j < nu; j++)
                {
                    for (int i = 0; i < n; i++)
                        u[i, j] = 0;

                    u[j, j] = 1;
                }

                for (int k = last - 1; k >= 0; k--)
                {
                    if (sigma[k] != 0)
                    {
                        for (int j = k + 1; j < nu; j++)
                        {
                            double t = 0;

                            for (int i = k; i < n; i++)
                                t += u[i, k] * u[i, j];

                            // u[k,k] still holds the 1 + |x|/norm value from the reduction, so
                            // this divides by at least 1.
                            t = (-t) / u[k, k];

                            for (int i = k; i < n; i++)
                                u[i, j] += t * u[i, k];
                        }

                        // Negating the stored reflector and adding 1 on the diagonal turns it into
                        // column k of I - v·v'/v_k.
                        for (int i = k; i < n; i++)
                            u[i, k] = -u[i, k];

                        u[k, k] = 1 + u[k, k];

                        for (int i = 0; i < k - 1; i++)
                            u[i, k] = 0;
                    }
                    else
                    {
                        // A zero sigma means no reflection was made for column k, so that column
                        // of U is a plain unit vector.
                        for (int i = 0; i < n; i++)
                            u[i, k] = 0;

                        u[k, k] = 1;
                    }
                }
            }

            // If required, generate V.

            if (wantv)
            {
                // V is built the same way from the row reflectors stored from v[k+1,k] downward;
                // v[k+1,k] plays the part that u[k,k] plays for U.
                for (int k = p - 1; k >= 0; k--)
                {
                    if (k < up & e[k] != 0)
                    {
                        for (int j = k + 1; j < nu; j++)
                        {
                            double t = 0;
                            for (int i = k + 1; i < p; i++)
                                t += v[i, k] * v[i, j];
                            t = (-t) / v[k + 1, k];

                            for (int i = k + 1; i < p; i++)
                                v[i, j] += t * v[i, k];
                        }
                    }

                    for (int i = 0; i < p; i++)
                        v[i, k] = 0;

                    v[k, k] = 1;
                }
            }


            // Main iteration loop for the singular values.

            int pp = m - 1;
            int iter = 0;
            // This is 2^-52, the gap between 1.0 and the next double. Every negligibility test
            // below compares an entry with its neighbours scaled by this value.
            double eps = 2.220446049250313e-16;


            // Each pass does one of three things. It zeroes a negligible entry, runs one shifted
            // QR sweep, or, when e[m-2] is negligible, accepts sigma[m-1] and shrinks the active
            // block by one. The loop ends when m reaches 0.
            while (m > 0)
            {
                int k;
                int kase;

                // This section of the program inspects for
                // negligible elements in the sigma and e arrays.  On
                // completion the variables case and k are set as follows.

                // case = 1     if s(m) and e[k-1] are negligible and k<m
                // case = 2     if s(k) is negligible and k<m
                // case = 3     if e[k-1] is negligible, k<m, and
                //              s(k), ..., s(m) are not negligible (qr step).
                // case = 4     if e(m-1) is negligible (convergence).

                for (k = m - 2; k >= -1; k--)
                {
                    // k == -1 means no negligible superdiagonal entry was found anywhere in the
                    // active block.
                    if (k == -1) break;

                    // A superdiagonal entry counts as zero when it is within eps of the two
                    // diagonal values it couples. It is then set to exactly zero, which splits the
                    // problem.
                    if (Math.Abs(e[k]) <=
                        eps * (Math.Abs(sigma[k]) + Math.Abs(sigma[k + 1])))
                    {
                        e[k] = 0;
                        break;
                    }
                }

                // k == m - 2 means e[m-2] itself is negligible, so the bottom value has converged
                // (case 4).
                if (k == m - 2)
                {
                    kase = 4;
                }
                else
                {
                    int ks;
                    for (ks = m - 1; ks >= k; ks--)
                    {
                        if (ks == k)
                            break;

                        // The bound sums the superdiagonals on both sides of sigma[ks]. It leaves
                        // out the one outside the block at either end.
                        double t = (ks != m ? Math.Abs(e[ks]) : 0d) +
                                   (ks != k + 1 ? Math.Abs(e[ks - 1]) : 0d);

                        if (Math.Abs(sigma[ks]) <= eps * t)
                        {
                            sigma[ks] = 0;
                            break;
                        }
                    }

                    // Outcomes: no negligible sigma gives a QR step (3); a negligible sigma at the
                    // bottom gives case 1; one inside the block gives case 2, with k moved to it.
                    if (ks == k)
                        kase = 3;
                    else if (ks == m - 1)
                        kase = 1;
                    else
                    {
                        kase = 2;
                        k = ks;
                    }
                }

                // From here on, k is the first index of the unreduced block.
                k++;

                // Perform the task indicated by case.

                switch (kase)
                {

                    // Deflate negligible s(m).

                    case 1:
                        {
                            // Case 1: sigma[m-1] is zero. Rotations on columns j and m-1 chase
                            // e[m-2] upward out of the block, and only V is affected.
                            double f = e[m - 2];
                            e[m - 2] = 0;

                            for (int j = m - 2; j >= k; j--)
                            {
                                double t = Hypot(sigma[j], f);
                                double cs = sigma[j] / t;
                                double sn = f / t;
                                sigma[j] = t;

                                if (j != k)
                                {
                                    f = -sn * e[j - 1];
                                    e[j - 1] = cs * e[j - 1];
                                }

                                if (wantv)
                                {
                                    for (int i = 0; i < p; i++)
                                    {
                                        t = cs * v[i, j] + sn * v[i, m - 1];
                                        v[i, m - 1] = -sn * v[i, j] + cs * v[i, m - 1];
                                        v[i, j] = t;
                                    }
                                }
                            }
                        }
                        break;

                    // Split at negligible s(k).

                    case 2:
                        {
                            // Case 2: sigma[k-1] is zero. Rotations chase e[k-1] down to the
                            // bottom, and only U is affected.
                            double f = e[k - 1];
                            e[k - 1] = 0;

                            for (int j = k; j < m; j++)
                            {
                                double t = Hypot(sigma[j], f);
                                double cs = sigma[j] / t;
                                double sn = f / t;

                                sigma[j] = t;
                                f = -sn * e[j];
                                e[j] = cs * e[j];

                                if (wantu)
                                {
                                    for (int i = 0; i < n; i++)
                                    {
                                        t = cs * u[i, j] + sn * u[i, k - 1];
                                        u[i, k - 1] = -sn * u[i, j] + cs * u[i, k - 1];
                                        u[i, j] = t;
                                    }
                                }
                            }
                        }
                        break;

                    // Perform one qr step.

                    case 3:
                        {
                            // Calculate the shift.
                            double maxmm = Math.Max(Math.Max(
                                Math.Max(Math.Max(Math.Abs(sigma[m - 1]),
                                Math.Abs(sigma[m - 2])), Math.Abs(e[m - 2])),
                                Math.Abs(sigma[k])), Math.Abs(e[k]));

                            // All five entries are divided by the largest of them, so the squares
                            // formed below cannot overflow or underflow.
                            double sm = sigma[m - 1] / maxmm;
                            double sm1 = sigma[m - 2] / maxmm;
                            double em1 = e[m - 2] / maxmm;
                            double sk = sigma[k] / maxmm;
                            double ek = e[k] / maxmm;
                            // The shift comes from the trailing 2x2 of B'B. b and c are the
                            // coefficients of its characteristic quadratic, and the root is
                            // written as c / (b + shift), with shift carrying the sign of b, to
                            // avoid subtracting nearly equal numbers.
                            double b = ((sm1 + sm) * (sm1 - sm) + em1 * em1) / 2;
                            double c = (sm * em1) * (sm * em1);
                            double shift = 0;

                            // When b and c are both zero the shift stays 0 instead of evaluating
                            // 0/0.
                            if (b != 0 || c != 0)
                            {
                                shift = Math.Sqrt(b * b + c);

                                if (b < 0)
                                    shift = -shift;

                                shift = c / (b + shift);
                            }

                            // f and g are the first two entries of the first column of B'B minus
                            // the shift, which start the implicit sweep.
                            double f = (sk + sm) * (sk - sm) + shift;
                            double g = sk * ek;

                            // Chase zeros.

                            for (int j = k; j < m - 1; j++)
                            {
                                // Each j applies one right rotation (also to V) and one left
                                // rotation (also to U). The bulge g moves one place down per step.
                                double t = Hypot(f, g);
                                double cs = f / t;
                                double sn = g / t;
                                if (j != k)
                                    e[j - 1] = t;

                                f = cs * sigma[j] + sn * e[j];
                                e[j] = cs * e[j] - sn * sigma[j];
                                g = sn * sigma[j + 1];
                                sigma[j + 1] = cs * sigma[j + 1];
                                if (wantv)
                                {
                                    for (int i = 0; i < p; i++)
                                    {
                                        t = cs * v[i, j] + sn * v[i, j + 1];
                                        v[i, j + 1] = -sn * v[i, j] + cs * v[i, j + 1];
                                        v[i, j] = t;
                                    }
                                }

                                t = Hypot(f, g);
                                cs = f / t;
                                sn = g / t;
                                sigma[j] = t;
                                f = cs * e[j] + sn * sigma[j + 1];
                                sigma[j + 1] = -sn * e[j] + cs * sigma[j + 1];
                                g = sn * e[j + 1];
                                e[j + 1] = cs * e[j + 1];

                                if (wantu && (j < n - 1))
                                {
                                    for (int i = 0; i < n; i++)
                                    {
                                        t = cs * u[i, j] + sn * u[i, j + 1];
                                        u[i, j + 1] = -sn * u[i, j] + cs * u[i, j + 1];
                                        u[i, j] = t;
                                    }
                                }
                            }

                            // The leftover bulge value becomes the new bottom superdiagonal entry
                            // of the block.
                            e[m - 2] = f;
                            iter = iter + 1;
                        }
                        break;

                    // Convergence.

                    case 4:
                        {

                            // Make the singular values positive.

                            if (sigma[k] <= 0)
                            {
                                // Converged values are made non-negative. Flipping the matching
                                // column of V keeps A = U·S·V' unchanged.
                                sigma[k] = sigma[k] < 0 ? -sigma[k] : 0;

                                if (wantv)
                                    for (int i = 0; i <= pp; i++)
                                        v[i, k] = -v[i, k];
                            }

                            // Order the singular values.

                            while (k < pp)
                            {
                                // The new value is bubbled into place so sigma stays in descending
                                // order, with U and V columns swapped alongside. PseudoInverse,
                                // SolveSVD and analyseSingularValues all read sigma[0] as the
                                // largest.
                                if (sigma[k] >= sigma[k + 1])
                                    break;

                                double t = sigma[k];
                                sigma[k] = sigma[k + 1];
                                sigma[k + 1] = t;
                                if (wantv && (k < p - 1))
                                    for (int i = 0; i < p; i++)
                                    {
                                        t = v[i, k + 1];
                                        v[i, k + 1] = v[i, k];
                                        v[i, k] = t;
                                    }

                                if (wantu && (k < n - 1))
                                    for (int i = 0; i < n; i++)
                                    {
                                        t = u[i, k + 1];
                                        u[i, k + 1] = u[i, k];
                                        u[i, k] = t;
                                    }
                                k++;
                            }

                            iter = 0;
                            m--;
                        }
                        break;
                }
            }

            // For a transposed input, the left and right singular vectors trade places.
            if (transpose)
            {
                var temp = v;
                v = u;
                u = temp;
            }

            // sigma has min(Rows, Columns) entries in either orientation.
            s = new Vector(sigma);
            U = (Matrix)u;
            V = (Matrix)v;
        }

        /// <summary>
        /// Computes the eigenvector decomposition of this matrix.
        /// </summary>
        /// <param name="V">The eigenvectors.</param>
        /// <param name="d">The eigenvalues.</param>
        /// <param name="e">Used internally.</param>
        public void EigenvalueDecomposition(out Matrix V, out Vector d, out Vector e)
        {
            // An empty or non-square matrix is rejected before any work is done.
            if (IsEmpty)
                throw new ArgumentException("This matrix must not be empty.");

            int n = Columns;
            if (!IsSquare)
                throw new ArgumentException("This matrix must be square.");


            var v = new double[n, n];
            var d1 = new double[n];
            var e1 = new double[n];

            // double.Epsilon as the tolerance means only exactly equal mirror entries pass,
            // because any nonzero difference is at least that large. Exactly symmetric input takes
            // the tridiagonal QL path and gets real eigenvalues in ascending order; anything else
            // goes through Hessenberg QR with no sorting.
            if (IsSymmetric(double.Epsilon))
            {
                // Tridiagonalize.
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        v[i, j] = a[i, j];
                tred2(v, d1, e1, n);
                tql2(v, d1, e1, n);
            }
            else
            {
                // ort is scratch space for the Householder vectors. H is a copy, because hqr2
                // destroys it.
                var ort = new double[n];
                var H = new double[n, n];
                for (int i = 0; i < n; i++)
                    for (int j = 0; j < n; j++)
                        H[j, i] = a[j, i];

                // Reduce to Hessenberg form.
                orthes(v, H, ort, n);
                hqr2(v, d1, e1, H, n);
            }

            // For non-symmetric input, d holds real parts and e imaginary parts. A complex pair
            // fills two adjacent entries with e of opposite sign, and V holds the real and
            // imaginary parts of that eigenvector in the two matching columns. On the symmetric
            // path e ends all zero.
            V = (Matrix)v;
            d = new Vector(d1);
            e = new Vector(e1);
        }

        /// <summary>
        /// Symmetric Householder reduction to tridiagonal form.
        /// </summary>
        private static void tred2(double[,] V, double[] d, double[] e, int n)
        {
            //  This is derived from the Algol procedures tred2 by
            //  Bowdler, Martin, Reinsch, and Wilkinson, Handbook for
            //  Auto. Comp., Vol.ii-Linear Algebra, and the corresponding
            //  Fortran subroutine in EISPACK.

            for (int j = 0; j < n; j++)
                d[j] = V[n - 1, j];

            // Householder reduction to tridiagonal form.

            for (int i = n - 1; i > 0; i--)
            {
                // Scale to avoid under/overflow.

                double scale = 0d;
                // In each step, row i left of the diagonal (held in d) is reduced by one
                // Householder reflection.
                double h = 0d;
                // scale is the absolute sum of that part of the row. Dividing by it keeps h, a sum
                // of squares, from overflowing or underflowing.
                for (int k = 0; k < i; k++)
                    scale = scale + Math.Abs(d[k]);

                // The row is already zero left of the subdiagonal, so no reflection is needed and
                // e[i] takes the subdiagonal value directly.
                if (scale == 0)
                {
                    e[i] = d[i - 1];
                    for (int j = 0; j < i; j++)
                    {
                        d[j] = V[i - 1, j];
                        V[i, j] = 0;
                        V[j, i] = 0;
                    }
                }
                else
                {
                    // Generate Householder vector.

                    double f, g, hh;
                    for (int k = 0; k < i; k++)
                    {
                        d[k] /= scale;
                        h += d[k] * d[k];
                    }

                    f = d[i - 1];
                    g = Math.Sqrt(h);
                    // g takes the sign opposite to f, so f - g adds magnitudes instead of
                    // cancelling.
                    if (f > 0)
                        g = -g;

                    // e[i] is the subdiagonal entry the reflection produces, scaled back to the
                    // original size.
                    e[i] = scale * g;
                    h = h - f * g;
                    d[i - 1] = f - g;
                    for (int j = 0; j < i; j++)
                        e[j] = 0;

                    // Apply similarity transformation to remaining columns.

                    for (int j = 0; j < i; j++)
                    {
                        f = d[j];
                        V[j, i] = f;
                        g = e[j] + V[j, j] * f;
                        for (int k = j + 1; k <= i - 1; k++)
                        {
                            g = g + V[k, j] * d[k];
                            e[k] = e[k] + V[k, j] * f;
                        }
                        e[j] = g;
                    }

                    f = 0;
                    for (int j = 0; j < i; j++)
                    {
                        e[j] = e[j] / h;
                        f = f + e[j] * d[j];
                    }

                    // Subtracting hh·d turns e into the vector of the symmetric two-sided update,
                    // so the loop below is a rank-two change of the lower triangle.
                    hh = f / (h + h);
                    for (int j = 0; j < i; j++)
                        e[j] = e[j] - hh * d[j];

                    for (int j = 0; j < i; j++)
                    {
                        f = d[j];
                        g = e[j];
                        for (int k = j; k <= i - 1; k++)
                            V[k, j] -= f * e[k] + g * d[k];
                        d[j] = V[i - 1, j];
                        V[i, j] = 0;
                    }
                }
                // d[i] keeps h for the accumulation stage. A 0 there marks a row that had no
                // reflection.
                d[i] = h;
            }

            // Accumulate transformations.

            for (int i = 0; i < n - 1; i++)
            {
                // Accumulation: the reflections are multiplied into V from the first outward. The
                // diagonal values are parked in row n - 1 until the end.
                V[n - 1, i] = V[i, i];
                V[i, i] = 1;
                double h = d[i + 1];
                // h == 0 marks a row that had no reflection, so only the identity column is set
                // up.
                if (h != 0)
                {
                    for (int k = 0; k <= i; k++)
                        d[k] = V[k, i + 1] / h;

                    for (int j = 0; j <= i; j++)
                    {
                        double g = 0;
                        for (int k = 0; k <= i; k++)
                            g += V[k, i + 1] * V[k, j];

                        for (int k = 0; k <= i; k++)
                            V[k, j] -= g * d[k];
                    }
                }

                for (int k = 0; k <= i; k++)
                    V[k, i + 1] = 0;
            }

            // d receives the diagonal of the tridiagonal matrix, and e holds its subdiagonal with
            // e[0] = 0.
            for (int j = 0; j < n; j++)
            {
                d[j] = V[n - 1, j];
                V[n - 1, j] = 0;
            }

            V[n - 1, n - 1] = 1;
            e[0] = 0;
        }

        /// <summary>
        /// Symmetric tridiagonal QL algorithm.
        /// </summary>
        private static void tql2(double[,] V, double[] d, double[] e, int n)
        {
            //  This is derived from the Algol procedures tql2, by
            //  Bowdler, Martin, Reinsch, and Wilkinson, Handbook for
            //  Auto. Comp., Vol.ii-Linear Algebra, and the corresponding
            //  Fortran subroutine in EISPACK.

            for (int i = 1; i < n; i++)
                e[i - 1] = e[i];

            // e is shifted so that e[i] couples d[i] and d[i+1]. The last entry is zero, which
            // also stops the search below at m = n - 1 at the latest.
            e[n - 1] = 0;

            // f accumulates the shifts taken out of the diagonal. Each eigenvalue gets f added
            // back when it is accepted.
            double f = 0;
            double tst1 = 0;

            for (int l = 0; l < n; l++)
            {
                // Find small subdiagonal element
                tst1 = Math.Max(tst1, Math.Abs(d[l]) + Math.Abs(e[l]));
                int m = l;

                while (m < n)
                {
                    // tst1 is the largest |d| + |e| seen so far, so the negligibility test is
                    // relative to the matrix scale.
                    if (Math.Abs(e[m]) <= 2.220446049250313e-16 * tst1)
                        break;
                    m++;
                }

                // If m == l, d[l] is an eigenvalue,
                // otherwise, iterate.

                if (m > l)
                {
                    int iter = 0;

                    do
                    {
                        iter = iter + 1;

                        // Compute implicit shift

                        double g = d[l];
                        // The implicit shift comes from the leading 2x2 of the unreduced block.
                        // Hypot(p, 1) avoids overflow when p is large.
                        double p = (d[l + 1] - g) / (2 * e[l]);
                        double r = Hypot(p, 1);

                        if (p < 0)
                            r = -r;

                        // d[l] and d[l+1] become the eigenvalues of that 2x2. h is how far d[l]
                        // moved, and every later diagonal entry is shifted by the same amount.
                        d[l] = e[l] / (p + r);
                        d[l + 1] = e[l] * (p + r);
                        double dl1 = d[l + 1];
                        double h = g - d[l];

                        for (int i = l + 2; i < n; i++)
                            d[i] -= h;

                        f = f + h;

                        // Implicit QL transformation.

                        p = d[m];
                        double c = 1;
                        double c2 = c;
                        double c3 = c;
                        double el1 = e[l + 1];
                        double s = 0;
                        double s2 = 0;

                        // This is one QL sweep from the bottom of the block up to l. c and s are
                        // the current rotation; c2, c3 and s2 keep the two previous ones for the
                        // closing correction.
                        for (int i = m - 1; i >= l; i--)
                        {
                            c3 = c2;
                            c2 = c;
                            s2 = s;
                            g = c * e[i];
                            h = c * p;
                            r = Hypot(p, e[i]);
                            e[i + 1] = s * r;
                            s = e[i] / r;
                            c = p / r;
                            p = c * d[i] - s * g;
                            d[i + 1] = h + s * (c * g + s * d[i]);

                            // Accumulate transformation.
                            for (int k = 0; k < n; k++)
                            {
                                // Each rotation is applied to columns i and i + 1 of V, so V stays
                                // the product of all transformations.
                                h = V[k, i + 1];
                                V[k, i + 1] = s * V[k, i] + c * h;
                                V[k, i] = c * V[k, i] - s * h;
                            }
                        }

                        // Closing correction of the implicit step. The sweep repeats until e[l] is
                        // negligible.
                        p = -s * s2 * c3 * el1 * e[l] / dl1;
                        e[l] = s * p;
                        d[l] = c * p;

                        // Check for convergence.
                    }
                    while (Math.Abs(e[l]) > 2.220446049250313e-16 * tst1);
                }

                // d[l] is final once the accumulated shift f is added back.
                d[l] = d[l] + f;
                e[l] = 0;
            }

            // Sort eigenvalues and corresponding vectors.

            for (int i = 0; i < n - 1; i++)
            {
                // A selection sort puts the eigenvalues in ascending order and swaps the matching
                // columns of V.
                int k = i;
                double p = d[i];

                for (int j = i + 1; j < n; j++)
                    if (d[j] < p)
                    {
                        k = j;
                        p = d[j];
                    }

                if (k != i)
                {
                    d[k] = d[i];
                    d[i] = p;
                    for (int j = 0; j < n; j++)
                    {
                        p = V[j, i];
                        V[j, i] = V[j, k];
                        V[j, k] = p;
                    }
                }
            }
        }

        /// <summary>
        /// Nonsymmetric reduction to Hessenberg form.
        /// </summary>
        private static void orthes(double[,] V, double[,] H, double[] ort, int n)
        {
            //  This is derived from the Algol procedures orthes and ortran,
            //  by Martin and Wilkinson, Handbook for Auto. Comp.,
            //  Vol.ii-Linear Algebra, and the corresponding
            //  Fortran subroutines in EISPACK.

            int low = 0;
            // No balancing is done, so the active range is the whole matrix: low = 0 and high = n
            // - 1.
            int high = n - 1;

            for (int m = low + 1; m <= high - 1; m++)
            {
                // Scale column.
                double scale = 0;

                // Scaling by the absolute column sum keeps h from overflowing or underflowing.
                for (int i = m; i <= high; i++)
                    scale += Math.Abs(H[i, m - 1]);

                if (scale != 0)
                {
                    // Compute Householder transformation.

                    double h = 0;
                    for (int i = high; i >= m; i--)
                    {
                        ort[i] = H[i, m - 1] / scale;
                        h += ort[i] * ort[i];
                    }

                    double g = Math.Sqrt(h);

                    // g takes the sign opposite to ort[m], so ort[m] - g adds magnitudes.
                    if (ort[m] > 0)
                        g = -g;

                    h = h - ort[m] * g;
                    ort[m] = ort[m] - g;

                    // Apply Householder similarity transformation
                    // H = (I-u*u')*H*(I-u*u')/h

                    for (int j = m; j < n; j++)
                    {
                        // The first half of the similarity: H = (I - u·u'/h)·H, applied column by
                        // column.
                        double f = 0.0;
                        for (int i = high; i >= m; i--)
                            f += ort[i] * H[i, j];

                        f /= h;
                        for (int i = m; i <= high; i++)
                            H[i, j] -= f * ort[i];
                    }

                    for (int i = 0; i <= high; i++)
                    {
                        // The second half: H = H·(I - u·u'/h), so the eigenvalues are unchanged.
                        double f = 0.0;
                        for (int j = high; j >= m; j--)
                            f += ort[j] * H[i, j];

                        f /= h;
                        for (int j = m; j <= high; j++)
                            H[i, j] -= f * ort[j];
                    }

                    // ort[m] is unscaled, and H[m, m-1] receives the new subdiagonal. The rest of
                    // ort stays for building V.
                    ort[m] = scale * ort[m];
                    H[m, m - 1] = scale * g;
                }
            }

            // V starts as the identity, and the reflections are then applied from the last back to
            // the first.
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    V[i, j] = (i == j ? 1.0 : 0.0);

            for (int m = high - 1; m >= low + 1; m--)
            {
                if (H[m, m - 1] != 0.0)
                {
                    for (int i = m + 1; i <= high; i++)
                        ort[i] = H[i, m - 1];

                    for (int j = m; j <= high; j++)
                    {
                        double g = 0;
                        for (int i = m; i <= high; i++)
                            g += ort[i] * V[i, j];

                        // Double division avoids possible underflow
                        g = (g / ort[m]) / H[m, m - 1];
                        for (int i = m; i <= high; i++)
                            V[i, j] += g * ort[i];
                    }
                }
            }
        }

        /// <summary>
        /// Complex scalar division.
        /// </summary>
        private static void cdiv(double xr, double xi, double yr, double yi,
            out double cdivr, out double cdivi)
        {
            double r, d;

            // Divides through by the larger component of y, so r stays within [-1, 1] and no
            // square of y is formed. Example: (1 + 2i) / (3 + 4i) takes the else branch with r =
            // 0.75 and d = 6.25, giving 0.44 + 0.08i.
            if (Math.Abs(yr) > Math.Abs(yi))
            {
                r = yi / yr;
                d = yr + r * yi;
                cdivr = (xr + r * xi) / d;
                cdivi = (xi - r * xr) / d;
            }
            else
            {
                r = yr / yi;
                d = yi + r * yr;
                cdivr = (r * xr + xi) / d;
                cdivi = (r * xi - xr) / d;
            }
        }

        /// <summary>
        /// Nonsymmetric reduction from Hessenberg to real Schur form.
        /// </summary>
        private static void hqr2(double[,] V, double[] d, double[] e, double[,] H, int nn)
        {
            //  This is derived from the Algol procedure hqr2,
            //  by Martin and Wilkinson, Handbook for Auto. Comp.,
            //  Vol.ii-Linear Algebra, and the corresponding
            //  Fortran subroutine in EISPACK.

            int n = nn - 1;
            int low = 0;
            int high = nn - 1;
            double eps = 2.220446049250313e-16;
            // exshift sums the exceptional shifts taken out of the diagonal. It is added back to
            // each root when that root is accepted.
            double exshift = 0;
            double p = 0, q = 0, r = 0, s = 0, z = 0, t, w, x, y;
            // norm is the absolute sum over the Hessenberg part. It stands in when two diagonal
            // neighbours are both zero, and it scales the tiny divisors in the back substitution.
            double norm = 0;

            // Store roots isolated by balanc and compute matrix norm.

            for (int i = 0; i < nn; i++)
            {
                if (i < low | i > high)
                {
                    d[i] = H[i, i];
                    e[i] = 0;
                }

                for (int j = Math.Max(i - 1, 0); j < nn; j++)
                    norm += Math.Abs(H[i, j]);
            }

            // Search for next eigenvalues.

            int iter = 0;
            while (n >= low)
            {
                // Search for a single small sub-diagonal element.
                int l = n;
                while (l > low)
                {
                    // A subdiagonal entry counts as zero when it is below eps times its two
                    // diagonal neighbours, or eps times norm when both neighbours are zero.
                    s = Math.Abs(H[l - 1, l - 1]) + Math.Abs(H[l, l]);
                    if (s == 0) s = norm;
                    if (Math.Abs(H[l, l - 1]) < eps * s)
                        break;
                    l--;
                }

                // Check for convergence.
                if (l == n)
                {
                    // One root found
                    H[n, n] = H[n, n] + exshift;
                    // l == n: the bottom 1x1 block has split off. Its diagonal plus the
                    // accumulated shift is a real eigenvalue.
                    d[n] = H[n, n];
                    e[n] = 0;
                    n--;
                    iter = 0;
                }
                else if (l == n - 1)
                {
                    // Two roots found
                    w = H[n, n - 1] * H[n - 1, n];
                    // The bottom 2x2 has split off. Its eigenvalues are x + p ± sqrt(q), with p
                    // half the diagonal difference and q = p^2 + w. q >= 0 gives a real pair;
                    // otherwise the pair is complex.
                    p = (H[n - 1, n - 1] - H[n, n]) / 2.0;
                    q = p * p + w;
                    z = Math.Sqrt(Math.Abs(q));
                    H[n, n] = H[n, n] + exshift;
                    H[n - 1, n - 1] = H[n - 1, n - 1] + exshift;
                    x = H[n, n];

                    // Real pair.

                    if (q >= 0)
                    {
                        // Adding z with the sign of p avoids cancellation. The second root comes
                        // from the product of the roots, x - w / z. Example: the block [[2, 1],
                        // [1, 2]] gives p = 0, w = 1, z = 1, so the roots are 3 and 1.
                        z = (p >= 0) ? (p + z) : (p - z);
                        d[n - 1] = x + z;
                        d[n] = d[n - 1];
                        if (z != 0)
                            d[n] = x - w / z;

                        e[n - 1] = 0;
                        e[n] = 0;
                        x = H[n, n - 1];

                        // A rotation built from (x, z), normalised by |x| + |z| to avoid overflow,
                        // makes the 2x2 block upper triangular. It is applied to rows, columns and
                        // V alike.
                        s = Math.Abs(x) + Math.Abs(z);
                        p = x / s;
                        q = z / s;
                        r = Math.Sqrt(p * p + q * q);
                        p = p / r;
                        q = q / r;

                        // Row modification.

                        for (int j = n - 1; j < nn; j++)
                        {
                            z = H[n - 1, j];
                            H[n - 1, j] = q * z + p * H[n, j];
                            H[n, j] = q * H[n, j] - p * z;
                        }

                        // Column modification.

                        for (int i = 0; i <= n; i++)
                        {
                            z = H[i, n - 1];
                            H[i, n - 1] = q * z + p * H[i, n];
                            H[i, n] = q * H[i, n] - p * z;
                        }

                        // Accumulate transformations.

                        for (int i = 0; i <= high; i++)
                        {
                            z = V[i, n - 1];
                            V[i, n - 1] = q * z + p * V[i, n];
                            V[i, n] = q * V[i, n] - p * z;
                        }
                    }

                    else
                    {
                        // Complex pair.
                        d[n - 1] = x + p;
                        d[n] = x + p;
                        // The imaginary parts are stored with opposite signs. The back
                        // substitution uses e < 0 to recognise the second member of a pair.
                        e[n - 1] = z;
                        e[n] = -z;
                    }

                    n = n - 2;
                    iter = 0;
                }
                else
                {
                    // No convergence yet

                    // Form shift and then perform QR iteration.

                    // Compute implicit shift.
                    x = H[n, n];
                    y = 0;
                    w = 0;
                    // x, y and w describe the trailing 2x2 that defines the double shift. When l
                    // == n they stay at the plain single value.
                    if (l < n)
                    {
                        y = H[n - 1, n - 1];
                        w = H[n, n - 1] * H[n - 1, n];
                    }

                    // Wilkinson's original ad hoc shift

                    if (iter == 10)
                    {
                        // After 10 and after 30 unproductive iterations, an exceptional shift
                        // replaces the usual one to break cycles. Its constants are used as they
                        // stand.
                        exshift += x;
                        for (int i = 0; i <= n; i++)
                            H[i, i] = H[i, i] - x;

                        s = Math.Abs(H[n, n - 1]) + Math.Abs(H[n - 1, n - 2]);
                        x = y = 0.75 * s;
                        w = -0.4375 * s * s;
                    }

                    if (iter == 30)
                    {
                        s = (y - x) / 2.0;
                        s = s * s + w;
                        if (s > 0)
                        {
                            s = Math.Sqrt(s);
                            if (y < x) s = -s;
                            s = x - w / ((y - x) / 2.0 + s);
                            for (int i = 0; i <= n; i++)
                                H[i, i] = H[i, i] - s;

                            exshift += s;
                            const double num = 0.964d;
                            y = x = w = num;
                        }
                    }

                    iter = iter + 1;

                    // Look for two consecutive small sub-diagonal elements.

                    int m = n - 2; while (m >= l)
                    {
                        // This searches upward for the lowest place where the double-shift bulge
                        // can start: either m reaches l, or the entry H[m, m-1] is negligible
                        // against the starting vector (p, q, r).
                        z = H[m, m];
                        r = x - z;
                        s = y - z;
                        p = (r * s - w) / H[m + 1, m] + H[m, m + 1];
                        q = H[m + 1, m + 1] - z - r - s;
                        r = H[m + 2, m + 1];
                        s = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);
                        p = p / s;
                        q = q / s;
                        r = r / s;

                        if (m == l || Math.Abs(H[m, m - 1]) * (Math.Abs(q) + Math.Abs(r)) <
                            eps * (Math.Abs(p) * (Math.Abs(H[m - 1, m - 1]) + Math.Abs(z) + Math.Abs(H[m + 1, m + 1]))))
                            break;
                        m--;
                    }

                    // Clears fill below the subdiagonal left by the previous sweep, so the matrix
                    // is Hessenberg again before this sweep.
                    for (int i = m + 2; i <= n; i++)
                    {
                        H[i, i - 2] = 0;
                        if (i > m + 2) H[i, i - 3] = 0;
                    }

                    // Double QR step involving rows l:n and columns m:n

                    for (int k = m; k <= n - 1; k++)
                    {
                        // A 3-row reflection is used at each k, except the last step, which only
                        // has two rows (r = 0).
                        bool notlast = (k != n - 1);

                        if (k != m)
                        {
                            p = H[k, k - 1];
                            q = H[k + 1, k - 1];
                            r = notlast ? H[k + 2, k - 1] : 0.0;

                            x = Math.Abs(p) + Math.Abs(q) + Math.Abs(r);

                            if (x != 0)
                            {
                                p = p / x;
                                q = q / x;
                                r = r / x;
                            }
                        }

                        // x == 0 means the column is already reduced, so the sweep stops early.
                        if (x == 0)
                            break;

                        s = Math.Sqrt(p * p + q * q + r * r);
                        if (p < 0)
                            s = -s;

                        // Each reflection is applied to rows k..k+2 across H, to columns k..k+2
                        // down to row min(n, k+3), and to V, so V keeps the accumulated
                        // similarity.
                        if (s != 0)
                        {
                            if (k != m)
                                H[k, k - 1] = -s * x;
                            else if (l != m)
                                H[k, k - 1] = -H[k, k - 1];

                            p = p + s;
                            x = p / s;
                            y = q / s;
                            z = r / s;
                            q = q / p;
                            r = r / p;

                            // Row modification.

                            for (int j = k; j < nn; j++)
                            {
                                p = H[k, j] + q * H[k + 1, j];
                                if (notlast)
                                {
                                    p = p + r * H[k + 2, j];
                                    H[k + 2, j] = H[k + 2, j] - p * z;
                                }

                                H[k, j] = H[k, j] - p * x;
                                H[k + 1, j] = H[k + 1, j] - p * y;
                            }

                            // Column modification.

                            for (int i = 0; i <= Math.Min(n, k + 3); i++)
                            {
                                p = x * H[i, k] + y * H[i, k + 1];
                                if (notlast)
                                {
                                    p = p + z * H[i, k + 2];
                                    H[i, k + 2] = H[i, k + 2] - p * r;
                                }

                                H[i, k] = H[i, k] - p;
                                H[i, k + 1] = H[i, k + 1] - p * q;
                            }

                            // Accumulate transformations.
                            for (int i = 0; i <= high; i++)
                            {
                                p = x * V[i, k] + y * V[i, k + 1];
                                if (notlast)
                                {
                                    p = p + z * V[i, k + 2];
                                    V[i, k + 2] = V[i, k + 2] - p * r;
                                }

                                V[i, k] = V[i, k] - p;
                                V[i, k + 1] = V[i, k + 1] - p * q;
                            }
                        }
                    }
                }
            }

            // A zero matrix has only zero eigenvalues and V stays the identity. Returning here
            // avoids divisions by eps·norm = 0.
            if (norm == 0)
                return;

            // Backsubstitute to find vectors of upper triangular form.

            for (n = nn - 1; n >= 0; n--)
            {
                // Back substitution runs from the last eigenvalue upward. It solves (T - λI)x = 0
                // in the upper triangle of H, and the vectors overwrite that triangle.
                p = d[n];
                q = e[n];

                if (q == 0)
                {
                    // Real vector
                    int l = n;
                    H[n, n] = 1;
                    for (int i = n - 1; i >= 0; i--)
                    {
                        w = H[i, i] - p;
                        r = 0;
                        for (int j = l; j <= n; j++)
                            r = r + H[i, j] * H[j, n];

                        // e[i] < 0 marks the lower row of a 2x2 block. Its values are held in z
                        // and s for the row above, where both rows are solved together.
                        if (e[i] < 0)
                        {
                            z = w;
                            s = r;
                        }
                        else
                        {
                            l = i;
                            if (e[i] == 0)
                            {
                                // A zero pivot is replaced by eps·norm so the division stays
                                // finite.
                                H[i, n] = w != 0 ? -r / w : -r / (eps * norm);
                            }
                            else
                            {
                                // A 2x2 diagonal block is solved for two components at once,
                                // dividing by the larger of x and z.
                                x = H[i, i + 1];
                                y = H[i + 1, i];
                                q = (d[i] - p) * (d[i] - p) + e[i] * e[i];
                                t = (x * s - z * r) / q;
                                H[i, n] = t;
                                H[i + 1, n] = Math.Abs(x) > Math.Abs(z) ? (-r - w * t) / x : (-s - y * t) / z;
                            }

                            // Overflow control
                            t = Math.Abs(H[i, n]);
                            // The partial vector is rescaled when the square of an entry would
                            // pass 1/eps, which keeps later products finite.
                            if ((eps * t) * t > 1)
                            {
                                for (int j = i; j <= n; j++)
                                    H[j, n] /= t;
                            }
                        }
                    }
                }

                else if (q < 0)
                {
                    // Complex vector

                    int l = n - 1;

                    // Last vector component imaginary so matrix is triangular.
                    double cdivr, cdivi;
                    // The last two components are set so that the last one equals i (real part 0,
                    // imaginary part 1). The division uses the larger of the two off-diagonal
                    // entries.
                    if (Math.Abs(H[n, n - 1]) > Math.Abs(H[n - 1, n]))
                    {
                        H[n - 1, n - 1] = q / H[n, n - 1];
                        H[n - 1, n] = -(H[n, n] - p) / H[n, n - 1];
                    }
                    else
                    {
                        cdiv(0, -H[n - 1, n], H[n - 1, n - 1] - p, q, out cdivr, out cdivi);
                        H[n - 1, n - 1] = cdivr;
                        H[n - 1, n] = cdivi;
                    }

                    H[n, n - 1] = 0;
                    H[n, n] = 1;

                    for (int i = n - 2; i >= 0; i--)
                    {
                        double ra = 0, sa = 0, vr, vi;
                        for (int j = l; j <= n; j++)
                        {
                            ra += H[i, j] * H[j, n - 1];
                            sa += H[i, j] * H[j, n];
                        }

                        w = H[i, i] - p;

                        if (e[i] < 0)
                        {
                            z = w;
                            r = ra;
                            s = sa;
                        }
                        else
                        {
                            l = i;

                            if (e[i] == 0)
                            {
                                cdiv(-ra, -sa, w, q, out cdivr, out cdivi);
                                H[i, n - 1] = cdivr;
                                H[i, n] = cdivi;
                            }
                            else
                            {
                                // Solve complex equations
                                x = H[i, i + 1];
                                y = H[i + 1, i];
                                vr = (d[i] - p) * (d[i] - p) + e[i] * e[i] - q * q;
                                vi = (d[i] - p) * 2.0 * q;
                                // A singular 2x2 complex system gets a tiny nonzero divisor
                                // instead of a division by zero.
                                if (vr == 0.0 & vi == 0.0)
                                    vr = eps * norm * (Math.Abs(w) + Math.Abs(q) +
                                        Math.Abs(x) + Math.Abs(y) + Math.Abs(z));
                                cdiv(x * r - z * ra + q * sa, x * s - z * sa - q * ra, vr, vi,
                                     out cdivr, out cdivi);
                                H[i, n - 1] = cdivr;
                                H[i, n] = cdivi;
                                if (Math.Abs(x) > (Math.Abs(z) + Math.Abs(q)))
                                {
                                    H[i + 1, n - 1] = (-ra - w * H[i, n - 1] + q * H[i, n]) / x;
                                    H[i + 1, n] = (-sa - w * H[i, n] - q * H[i, n - 1]) / x;
                                }
                                else
                                {
                                    cdiv(-r - y * H[i, n - 1], -s - y * H[i, n], z, q, out cdivr, out cdivi);
                                    H[i + 1, n - 1] = cdivr;
                                    H[i + 1, n] = cdivi;
                                }
                            }

                            // Overflow control
                            double cx = Math.Max(Math.Abs(H[i, n - 1]), Math.Abs(H[i, n]));
                            if ((eps * cx) * cx > 1)
                            {
                                for (int j = i; j <= n; j++)
                                {
                                    H[j, n - 1] = H[j, n - 1] / cx;
                                    H[j, n] = H[j, n] / cx;
                                }
                            }
                        }
                    }
                }
            }

            // Vectors of isolated roots

            for (int i = 0; i < nn; i++)
            {
                if (i < low | i > high)
                {
                    for (int j = i; j < nn; j++)
                        V[i, j] = H[i, j];
                }
            }

            // Back transformation to get eigenvectors of original matrix.

            for (int j = nn - 1; j >= low; j--)
            {
                // Back transformation: V times the triangular eigenvectors gives eigenvectors of
                // the original matrix. j runs downward, so the columns k <= j still needed are not
                // yet overwritten.
                for (int i = low; i <= high; i++)
                {
                    z = 0;
                    for (int k = low; k <= Math.Min(j, high); k++)
                        z = z + V[i, k] * H[k, j];

                    V[i, j] = z;
                }
            }
        }

        /// <summary>
        /// Creates a new matrix that is the transpose of the current
        /// <see cref="Matrix">Matrix Object</see>.
        /// </summary>
        /// <returns>The transpose of the current <see cref="Matrix">Matrix Object</see>.</returns>
        /// 
        public Matrix Transposed()
        {
            var m = new Matrix(Columns, Rows);

            // Rows and Columns are swapped in the result even when it is empty.
            if (!IsEmpty)
            {
                for (int i = 0; i < Rows; i++)
                    for (int j = 0; j < Columns; j++)
                        m.a[j, i] = a[i, j];
            }

            return m;
        }

        /// <summary>
        /// Returns a sub matrix extracted from the current matrix.
        /// </summary>
        /// <param name="row">Array that contains the row indexes.</param>
        /// <param name="column">Array that contains column indexes.</param>
        /// <returns>A subarray from the current matrix.</returns>
        public Matrix Take(int[] row, int[] column)
        {
            var m = new Matrix(row.Length, column.Length);
            for (int i = 0; i < row.Length; i++)
                for (int j = 0; j < column.Length; j++)
                    m.a[i, j] = a[row[i], column[j]];
            return m;
        }

        /// <summary>
        /// Returns a sub matrix extracted from the current matrix.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="count">The count.</param>
        /// <param name="column">The column.</param>
        /// <returns>A subarray from the current matrix.</returns>
        public Matrix Take(int start, int count, int[] column)
        {
            var m = new Matrix(count, column.Length);
            int row = start;

            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < column.Length; j++)
                    m.a[i, j] = a[row, column[j]];
                row++;
            }
            return m;
        }

        /// <summary>
        /// Returns a sub matrix extracted from the current matrix.
        /// </summary>
        /// <param name="column">Array that contains column indexes.</param>
        /// <returns>A subarray from the current matrix.</returns>
        public Matrix Take(int[] column)
        {
            var m = new Matrix(Rows, column.Length);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < column.Length; j++)
                    m.a[i, j] = a[i, column[j]];
            return m;
        }

        /// <summary>
        /// Returns a sub matrix extracted from the current matrix.
        /// </summary>
        /// <param name="rStart">The row start.</param>
        /// <param name="rCount">The row count.</param>
        /// <param name="cStart">The column start.</param>
        /// <param name="cCount">The column count.</param>
        /// <returns>
        /// A subarray from the current matrix.
        /// </returns>
        public Matrix Take(int rStart, int rCount, int cStart, int cCount)
        {
            var m = new Matrix(rCount, cCount);

            int i = rStart;
            // The loop variable a hides the field, so this.a is needed to reach the matrix data.
            for (int a = 0; a < rCount; a++)
            {
                int j = cStart;
                for (int b = 0; b < cCount; b++)
                {
                    m.a[a, b] = this.a[i, j];
                    j++;
                }
                i++;
            }
            return m;
        }

        /// <summary>
        /// Returns a sub matrix extracted from the current matrix.
        /// </summary>
        /// <param name="row">Array that contains row indexes.</param>
        /// <param name="start">The start.</param>
        /// <param name="count">The count.</param>
        /// <returns>A subarray from the current matrix.</returns>
        public Matrix Take(int[] row, int start, int count)
        {
            var m = new Matrix(row.Length, count);

            for (int i = 0; i < row.Length; i++)
            {
                int j = start;
                for (int b = 0; b < count; b++)
                {
                    m.a[i, b] = a[row[i], j];
                    j++;
                }
            }

            return m;
        }

        /// <summary>
        /// Returns a sub matrix extracted from the current matrix.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="count">The count.</param>
        /// <returns>A subarray from the current matrix.</returns>
        public Matrix Take(int start, int count)
        {
            var m = new Matrix(Rows, count);

            for (int i = 0; i < Rows; i++)
            {
                int j = start;
                for (int b = 0; b < count; b++)
                {
                    m.a[i, b] = a[i, j];
                    j++;
                }
            }

            return m;
        }

        /// <summary>
        /// Performs element-by-element replacement of this matrix.
        /// </summary>
        /// <param name="row">Row indexes.</param>
        /// <param name="column">Column indexes.</param>
        /// <param name="value">The new value.</param>
        public void Set(int[] row, int[] column, double value)
        {
            // Writes happen in order, so an out-of-range index leaves the earlier elements already
            // written. Null arguments surface as NullReferenceException from the loop and are
            // reported as ArgumentNullException.
            try
            {
                for (int i = 0; i < row.Length; i++)
                    for (int j = 0; j < column.Length; j++)
                        a[row[i], column[j]] = value;
            }
            catch (NullReferenceException e)
            {
                if (row == null)
                    throw new ArgumentNullException("row", e);
                else if (column == null)
                    throw new ArgumentNullException("column", e);
                else
                    throw e;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException("Either row or column holds negative indexes or " +
     "indexes beyond the size of this matrix.", e);
            }
        }
        /// <summary>
        /// Performs element-by-element replacement of this matrix.
        /// </summary>
        /// <param name="row">Row indexes.</param>
        /// <param name="column">Column indexes.</param>
        /// <param name="values">Matrix of new values.</param>
        public void Set(int[] row, int[] column, double[,] values)
        {
            try
            {
                for (int i = 0; i < row.Length; i++)
                    for (int j = 0; j < column.Length; j++)
                        a[row[i], column[j]] = values[i, j];
            }
            catch (NullReferenceException e)
            {
                if (row == null)
                    throw new ArgumentNullException("row", e);
                else if (column == null)
                    throw new ArgumentNullException("column", e);
                else if (values == null)
                    throw new ArgumentNullException("values", e);
                else
                    throw e;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException("Either row or column holds negative indexes or " +
                    "indexes beyond the size of this matrix or values is too small.", e);
            }
        }

        /// <summary>
        /// Performs element-by-element replacement of this matrix.
        /// </summary>
        /// <param name="row">Row indexes.</param>
        /// <param name="column">Column indexes.</param>
        /// <param name="values">Matrix of new values.</param>
        public void Set(int[] row, int[] column, Matrix values)
        {
            // The backing array of values is passed directly, not a copy.
            Set(row, column, values.a);
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">The row to be replaced.</param>
        /// <param name="column">The column indexes.</param>
        /// <param name="value">The new value.</param>
        public void Set(int row, int[] column, double value)
        {
            try
            {
                for (int j = 0; j < column.Length; j++)
                    a[row, column[j]] = value;
            }
            catch (NullReferenceException e)
            {
                if (column == null)
                    throw new ArgumentNullException("column", e);
                else
                    throw e;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException("Either row or column holds negative indexes or " +
                    "indexes beyond the size of this matrix.", e);
            }
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">The row to be replaced.</param>
        /// <param name="column">The column indexes.</param>
        /// <param name="values">Matrix of new values.</param>
        public void Set(int row, int[] column, double[,] values)
        {
            try
            {
                // Each row of values goes to consecutive matrix rows starting at row. Each values
                // row needs at least column.Length entries.
                int n = values.GetLength(0);
                int i = row;
                // The loop variable a hides the field, so this.a is needed to reach the matrix
                // data.
                for (int a = 0; a < n; a++)
                {
                    for (int j = 0; j < column.Length; j++)
                        this.a[i, column[j]] = values[a, j];
                    i++;
                }
            }
            catch (NullReferenceException e)
            {
                if (column == null)
                    throw new ArgumentNullException("column", e);
                else if (values == null)
                    throw new ArgumentNullException("values", e);
                else
                    throw e;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException("Either row or column holds negative indexes or " +
                    "indexes beyond the size of this matrix or values is too small.", e);
            }
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">The row to be replaced.</param>
        /// <param name="column">The column indexes.</param>
        /// <param name="values">Matrix of new values.</param>
        public void Set(int row, int[] column, Matrix values)
        {
            Set(row, column, values.a);
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">The row to be replaced.</param>
        /// <param name="column">The column to be replaced.</param>
        /// <param name="values">Matrix of new values.</param>
        public void Set(int row, int column, double[,] values)
        {
            try
            {
                // Copies the whole values block with its top-left corner at (row, column), so the
                // block must fit inside the matrix.
                int i = row;

                for (int a = 0; a < values.GetLength(0); a++)
                {
                    int j = column;
                    for (int b = 0; b < values.GetLength(1); b++)
                    {
                        this.a[i, j] = values[a, b];
                        j++;
                    }
                    i++;
                }
            }
            catch (NullReferenceException e)
            {
                if (values == null)
                    throw new ArgumentNullException("values", e);
                else
                    throw e;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException("Either row or column holds negative indexes or " +
                    "indexes beyond the size of this matrix or values is too large.", e);
            }
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">The row to be replaced.</param>
        /// <param name="column">The column to be replaced.</param>
        /// <param name="values">Matrix of new values.</param>
        public void Set(int row, int column, Matrix values)
        {
            Set(row, column, values.a);
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">The row to be replaced.</param>
        /// <param name="column">The column to be replaced.</param>
        /// <param name="values">Vector of new values.</param>
        public void Set(int row, int column, Vector values)
        {
            try
            {
                // Writes along the given row, starting at column.
                int j = column;

                for (int b = 0; b < values.Length; b++)
                {
                    a[row, j] = values[b];
                    j++;
                }
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException("Either row or column holds negative indexes or " +
                    "indexes beyond the size of this matrix or values is too large.", e);
            }
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">Row indexes.</param>
        /// <param name="column">The column to be set.</param>
        /// <param name="value">The new value.</param>
        public void Set(int[] row, int column, double value)
        {
            try
            {
                for (int i = 0; i < row.Length; i++)
                    a[row[i], column] = value;
            }
            catch (NullReferenceException e)
            {
                if (row == null)
                    throw new ArgumentNullException("row", e);
                else
                    throw e;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException("Either row or column holds negative indexes or " +
                    "indexes beyond the size of this matrix.", e);
            }
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">Row indexes.</param>
        /// <param name="column">The column to be set.</param>
        /// <param name="values">Matrix of new values.</param>
        public void Set(int[] row, int column, double[,] values)
        {
            try
            {
                // For each listed row, row i of values goes into consecutive columns starting at
                // column.
                int n = values.GetLength(1);
                for (int i = 0; i < row.Length; i++)
                {
                    int j = column;
                    for (int b = 0; b < n; b++)
                    {
                        a[row[i], j] = values[i, b];
                        j++;
                    }
                }
            }
            catch (NullReferenceException e)
            {
                if (row == null)
                    throw new ArgumentNullException("row", e);
                else if (values == null)
                    throw new ArgumentNullException("values", e);
                else
                    throw e;
            }
            catch (IndexOutOfRangeException e)
            {
                throw new IndexOutOfRangeException("Either row or column holds negative indexes or " +
                    "indexes beyond the size of this matrix or values is too small.", e);
            }
        }

        /// <summary>
        /// Performs replacement of this matrix.
        /// </summary>
        /// <param name="row">Row indexes.</param>
        /// <param name="column">The column to be set.</param>
        /// <param name="values">Matrix of new values.</param>
        public void Set(int[] row, int column, Matrix values)
        {
            Set(row, column, values.a);
        }

        /// <summary>
        /// Replaces all localizations of a given number inside 
        /// this matrix with another value.
        /// </summary>
        /// <param name="query">The query value to be replaced.</param>
        /// <param name="replacement">The value to replace <paramref name="query"/> with.</param>
        /// <param name="count">The number of elements that have been replaced.</param>
        /// <remarks>
        /// Note that since Matrices are value types, it will not be possible to change the called
        /// matrix. instead, this method will return the new matrix that has been created.
        /// </remarks>
        public Matrix Replace(double query, double replacement, out int count)
        {
            // NaN never equals anything, so a NaN query replaces nothing and NaNs are copied
            // through. The result is a new matrix, and this one is unchanged.
            count = 0;
            Matrix m = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (a[i, j] != query)
                        m.a[i, j] = a[i, j];
                    else
                    {
                        m.a[i, j] = replacement;
                        count++;
                    }
            return m;
        }

        /// <summary>
        /// Replaces all localizations of a given number inside 
        /// this matrix with another value.
        /// </summary>
        /// <param name="query">The query value to be replaced.</param>
        /// <param name="replacement">The value to replace <paramref name="query"/> with.</param>
        /// <remarks>
        /// Note that since Matrices are value types, it will not be possible to change the called
        /// matrix. instead, this method will return the new matrix that has been created.
        /// </remarks>
        public Matrix Replace(double query, double replacement)
        {
            // As above, a NaN query matches nothing, and the result is a new matrix.
            Matrix m = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    m.a[i, j] = (a[i, j] != query) ? a[i, j] : replacement;
            return m;
        }

        /// <summary>
        /// Performs an inversion of the sequence of rows in this matrix, e.g.:
        /// <para>[1 2 3] -&gt; [3 2 1].</para>
        /// </summary>
        public Matrix ReverseRows()
        {
            var m = new Matrix(Rows, Columns);
            // Row i of the source becomes row Rows - 1 - i of the result.
            for (int i = 0, t = Rows - 1; i < Rows; i++, t--)
                for (int j = 0; j < Columns; j++)
                    m.a[t, j] = a[i, j];
            return m;
        }

        /// <summary>
        /// Performs an inversion of the sequence of columns in this matrix, e.g.:
        /// <para>[1 2 3] -&gt; [3 2 1].</para>
        /// </summary>
        public Matrix ReverseColumns()
        {
            var m = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
            {
                int b = Columns - 1;
                for (int j = 0; j < Columns; j++, b--)
                    m.a[i, b] = a[i, j];
            }
            return m;
        }

        /// <summary>
        /// Reverses the position of the rows in this matrix.
        /// </summary>
        /// <returns>The reversed matrix.</returns>
        /// <seealso cref="Matrix.Transposed"/>
        public Matrix Reverse()
        {
            // This produces the same result as ReverseRows.
            Matrix m = new Matrix(Rows, Columns);
            for (int i = 0, t = Rows - 1; i < Rows; i++, t--)
                for (int j = 0; j < Columns; j++)
                    m.a[t, j] = a[i, j];
            return m;
        }

        /// <summary>
        /// Randomizes the sequence of rows in this matrix.
        /// </summary>
        public Matrix RandomizeRows()
        {
            // The Vector[] conversion copies each row; the shuffle reorders that array, and the
            // explicit conversion builds a new matrix from it. This needs at least one row.
            Vector[] m = this;
            Randomizer.Default.Shuffle(m);
            return (Matrix)m;
        }

        /// <summary>
        /// Randomizes the sequence of columns in this matrix.
        /// </summary>
        public Matrix RandomizeColumns()
        {
            int[] idx = new int[Columns];
            for (int i = 0; i < idx.Length; i++)
                idx[i] = i;

            // Shuffling an index permutation moves whole columns together.
            Randomizer.Default.Shuffle(idx);
            return Take(idx);
        }

        /// <summary>
        /// Sorts the rows in this matrix using the quick sort algorithm,
        /// based on the other values of the column.
        /// </summary>
        public Matrix SortRows()
        {
            var idx = new int[Rows];
            for (int i = 0; i < idx.Length; i++)
                idx[i] = i;

            double[,] x = a;
            int columns = Columns;

            // Rows compare lexicographically, and the first differing column decides.
            // double.CompareTo orders NaN before every number. Example: {1, 5}, {1, 2}, {0, 9}
            // sort to {0, 9}, {1, 2}, {1, 5}.
            Array.Sort(idx, delegate(int xx, int yy)
            {
                for (int j = 0; j < columns; j++)
                {
                    int c = x[xx, j].CompareTo(x[yy, j]);
                    if (c != 0) return c;
                }
                return 0;
            });

            // Take with the sorted row indices and all columns builds the reordered copy.
            return Take(idx, 0, Columns);
        }


        /// <summary>
        /// Sorts the columns in this matrix using the quick sort algorithm,
        /// based on the other values of the row.
        /// </summary>
        public Matrix SortColumns()
        {
            var idx = new int[Columns];
            for (int i = 0; i < idx.Length; i++)
                idx[i] = i;

            int rows = Rows;
            double[,] x = a;

            // Columns compare lexicographically, starting with the top row.
            Array.Sort(idx, delegate(int xx, int yy)
            {
                for (int i = 0; i < rows; i++)
                {
                    int c = x[i, xx].CompareTo(x[i, yy]);
                    if (c != 0) return c;
                }
                return 0;
            });
            return Take(idx);
        }

        /// <summary>
        /// Determines whether the specified query is inside this matrix.
        /// </summary>
        /// <param name="query">The query value.</param>
        /// <returns>
        ///   <c>true</c> if the value_to_find is in this vector; otherwise, <c>false</c>.
        /// </returns>
        public bool Any(double query)
        {
            // A NaN query returns false at once, because == never matches NaN.
            if (Double.IsNaN(query))
                return false;

            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (a[i, j] == query)
                        return true;
            return false;
        }

        /// <summary>
        /// Determines whether the specified query is inside this matrix.
        /// </summary>
        /// <param name="query">The query value.</param>
        /// <param name="eps">The threshould value.</param>
        /// <returns>
        ///   <c>true</c> if the value_to_find is in this vector; otherwise, <c>false</c>.
        /// </returns>
        public bool Any(double query, double eps)
        {
            if (Double.IsNaN(query))
                return false;

            eps = Math.Abs(eps);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (a[i, j] == query || (!Double.IsNaN(a[i, j]) && (Math.Abs(a[i, j] - query) < eps)))
                        return true;
            return false;
        }

        /// <summary>
        /// Gets the number of elements equals to the query value inside this matrix.
        /// </summary>
        /// <param name="query">The query value.</param>
        public int CountEqual(double query)
        {
            // A NaN query counts nothing, because == never matches NaN.
            if (Double.IsNaN(query))
                return 0;

            int count = 0;
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (a[i, j] == query)
                        count++;
            return count;
        }

        /// <summary>
        /// Gets the number of elements equal to the query value inside this matrix.
        /// </summary>
        /// <param name="query">The query value.</param>
        /// <param name="eps">The threshould value.</param>
        public int CountEqual(double query, double eps)
        {
            if (Double.IsNaN(query))
                return 0;

            eps = Math.Abs(eps);
            int count = 0;
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (a[i, j] == query || (!Double.IsNaN(a[i, j]) && Math.Abs(a[i, j] - query) < eps))
                        count++;
            return count;
        }

        /// <summary>
        /// Computes the Moore-Penrose pseudo-inverse of this matrix using the 
        /// Singular-Value Decomposition method.
        /// </summary>
        public Matrix PseudoInverse()
        {
            int n = Rows;
            int p = Columns;
            // An empty m-by-n input returns an empty n-by-m result.
            if (IsEmpty) return new Matrix(p, n);

            if (p > n)
                return Transposed().PseudoInverse().Transposed();

            Vector s; Matrix U, V;
            svDecomposition(out s, out U, true, out V, true);

            // Eps(s.Max()) is the spacing of doubles at the largest singular value; times
            // max(Rows, Columns) it gives the rank cutoff.
            double tolerance = Math.Max(n, p) * Matrix.Eps(s.Max());
            int rank = s.Count(0d, tolerance);

            // With every singular value below the cutoff, the result is the all-zero
            // Columns-by-Rows matrix.
            if (rank == 0)
                return new Matrix(p, n); // all singular values are zero

            s = 1 / s.Take(0, rank);

            // Only the first rank columns of V and U are used. This works because svDecomposition
            // leaves s in descending order, so the kept values come first.
            return V.Take(0, V.Rows, 0, rank) * Matrix.CreateDiagonal(s) * U.Take(0, U.Rows, 0, rank).Transposed();
        }

        /// <summary>
        /// Computes the Moore-Penrose pseudo-inverse of this matrix using the 
        /// Singular-Value Decomposition method.
        /// </summary>
        /// <param name="tolerance">Tolerance on finding rank.</param>
        public Matrix PseudoInverse(double tolerance)
        {
            int n = Rows;
            int p = Columns;

            if (IsEmpty) return new Matrix(p, n);

            // Wide input goes through the transpose: pinv(A) = pinv(A')'.
            if (p > n)
            {
                Matrix m = Transposed();
                m = m.PseudoInverse(tolerance);
                return m.Transposed();
            }

            Vector s; Matrix U, V;
            svDecomposition(out s, out U, true, out V, true);
            // Here the cutoff comes from the caller as it is, with no scaling by size or by the
            // largest singular value.
            int rank = s.Count(0d, tolerance);

            if (rank == 0)
                return new Matrix(p, n); // all singular values are zero

            s = 1 / s.Take(0, rank);
            Matrix S = Matrix.CreateDiagonal(s);
            return V.Take(0, V.Rows, 0, rank) * S * U.Take(0, U.Rows, 0, rank).Transposed();
        }

        /// <summary>
        /// Returns the smallest positive floating-point value that, when
        /// added to <paramref name="value"/>, gives a different value.
        /// </summary>
        internal static double Eps(double value)
        {
            // The starting step must keep value + lo finite, so near Double.MaxValue the remaining
            // gap to MaxValue is used instead of value / 2.
            double lo = value < Double.MaxValue - value ?
                value / 2 : Double.MaxValue - value;

            // Halves lo until half of it no longer changes value; lo is then the smallest
            // power-of-two step that still does. Example: value = 1 returns 2^-52, about 2.22e-16,
            // since 1 + 2^-53 rounds back to 1. value = 0 returns 0 at once.
            while (true)
            {
                lo = lo / 2;
                if (value + lo / 2 == value)
                    return lo;
            }
        }

        /// <summary>
        /// Solve A*X = B
        /// </summary>
        /// <param name="b">right hand side</param>
        /// <param name="pivot">row permutation vector</param>
        /// <returns>solution, or an empty vector if the matrix is singular.</returns>
        /// 
        public Vector SolveLU(Vector b, out int[] pivot)
        {
            if (!IsSquare)
                throw new ArgumentException("This matrix must be square.");

            if (b.Length != Rows)
                throw new ArithmeticException("Matrix row dimensions b.Length and this.Rows must agree.");


            // The LU factors are recomputed on every call.
            int m = Rows;

            // Check for singularity.

            int pivsign;
            Matrix LU;
            bool isSingular = !LUDecomposition(out LU, out pivot, out pivsign);

            // A singular system gives Vector.Empty; Solve checks IsEmpty and moves on to the next
            // method.
            if (isSingular)
                return Vector.Empty;

            // Copy right hand side with pivoting

            var x = new double[b.Length];
            // pivot[k] is the original row now at position k, so b is permuted the same way the
            // rows of A were.
            for (int k = 0; k < b.Length; k++)
                x[k] = b[pivot[k]];


            // Solve L * Y = x = L*U*S = (L*U) * S = A * S

            // Note that L is a unit lower triangular matrix and so the diagonal elements
            // of L are taken as 1 and only the non - diagonal elements of the matrix L 
            // are stored in the lower triangular portion of the LU matrix. Thus, the diagonal 
            // elements of the U matrix are stored in its corresponding diagonal positions 
            // of the LU matrix, as evident from above.

            // Also, observe how the elements of L and U are stored the LU matrix, and how
            // (implicitly) ones are added to the diagonals of L. ij represents the row number
            // and column number of the element in LU:

            // LUij = Lij, for i > j,
            //        1,   for i = j
            //        Uij, for i < j 


            // Solve with a Forward-substitution Algorithm: replaces x with Y, in order to make x = Y = U * S  
            for (int k = 0; k < m; k++)
            {
                // Forward substitution with L's implied unit diagonal needs no division.
                for (int i = k + 1; i < m; ++i)
                    x[i] -= x[k] * LU[i, k];
            }


            // Solve U * S = Y

            // Solve with a Backwards-substitution Algorithm: replaces x with S, in order to make x = S = A^(-1) * B  
            for (int k = m - 1; k >= 0; k--)
            {
                // Back substitution divides by U's diagonal, which LUDecomposition has just shown
                // to be nonzero.
                x[k] /= LU[k, k];
                for (int i = 0; i < k; i++)
                    x[i] -= x[k] * LU[i, k];
            }

            return new Vector(x);
        }



        /// <summary>
        /// Solve A*X = B
        /// </summary>
        /// <param name="b">right hand side</param>
        /// <returns>solution if A is square, least squares solution otherwise.</returns>
        /// 
        public Vector SolveQR(Vector b)
        {
            int m = Rows;
            int n = Columns;

            // This gives the least-squares solution for Rows >= Columns; Solve only calls it in
            // that case.
            if (b.Length != m)
                throw new ArithmeticException("Matrix row dimensions must agree.");

            // Householder QR in a copy. The reflectors sit on and below the diagonal, R sits
            // strictly above it, and R's diagonal goes into Rdiag.
            var QR = (double[,])a.Clone();
            var Rdiag = new double[n];


            // Compute the Householder factorization of QR.
            for (int k = 0; k < n; ++k)
            {
                // Compute 2-norm of k-th column without under/overflow.
                double nrm = 0.0;
                for (int i = k; i < m; i++)
                    nrm = Hypot(nrm, QR[i, k]);

                // A zero column leaves nrm at 0, so Rdiag[k] = 0, which is caught below as rank
                // deficiency.
                if (nrm != 0.0)
                {
                    // Form k-th Householder vector.
                    if (QR[k, k] < 0.0)
                        nrm = -nrm;

                    for (int i = k; i < m; i++)
                        QR[i, k] /= nrm;
                    QR[k, k] += 1.0;

                    // Apply transformation to remaining columns.
                    for (int j = k + 1; j < n; ++j)
                    {
                        double s = 0.0;
                        for (int i = k; i < m; i++)
                            s += QR[i, k] * QR[i, j];

                        // QR[k,k] is at least 1 here because of the sign choice above.
                        s = (-s) / QR[k, k];
                        for (int i = k; i < m; ++i)
                            QR[i, j] += s * QR[i, k];
                    }
                }

                // Rdiag holds the diagonal of R, which is minus the signed column norm.
                Rdiag[k] = -nrm;
            }



            // Check for rank deficiency.
            for (int j = 0; j < n; j++)
            {
                // Only an exactly zero diagonal counts as rank deficient. The caller then sees
                // Vector.Empty.
                if (Rdiag[j] == 0)
                    return Vector.Empty;
            }


            // Copy right hand side
            var x = (double[])b;


            // Compute X = Q^T * b
            for (int k = 0; k < n; k++)
            {
                // Compute Q^T * B
                double s = 0;
                // The stored reflectors are applied to b in the order they were made, which gives
                // Q'·b.
                for (int i = k; i < m; i++)
                    s = s + QR[i, k] * x[i];

                s = (-s) / QR[k, k];
                for (int i = k; i < m; ++i)
                    x[i] = x[i] + s * QR[i, k];
            }


            //  Solve R * y = Q^T * b
            for (int k = n - 1; k >= 0; k--)
            {
                x[k] /= Rdiag[k];

                for (int i = 0; i < k; ++i)
                    x[i] -= x[k] * QR[i, k];
            }


            // Only the first Columns entries are the solution. The remaining entries held the
            // residual part of Q'·b.
            System.Array.Resize(ref x, Columns);

            return new Vector(x);
        }

        /// <summary>
        /// Solve A*X = B
        /// </summary>
        /// <param name="b">right hand side</param>
        /// <returns>solution if A is square, least squares solution otherwise</returns>
        public Vector SolveSVD(Vector b)
        {
            Vector s; Matrix U, V;
            SVDecomposition(out s, out U, out V);

            // Minimum-norm least squares: x = V·diag(1/s)·U'·b, with tiny singular values dropped
            // instead of inverted.
            var ss = U.Transposed().Multiply(b);

            // Handle small singular values
            double[] w = new double[s.Length];
            // This is the same cutoff rule as analyseSingularValues; s[0] is the largest value.
            // Example: a 3x3 matrix with s[0] = 10 drops values at or below about 6.7e-15.
            double tolerance = Math.Max(Rows, Columns) * s[0] * 2.220446049250313e-16;
            for (int i = 0; i < s.Length; i++)
                w[i] = s[i] > tolerance ? (ss[i] / s[i]) : 0;


            return V.Multiply(new Vector(w));
        }


        /// <summary>
        /// Solve A*X = B
        /// </summary>
        /// <param name="b">right hand side</param>
        /// <returns>solution if A is square, least squares solution otherwise</returns>
        public Vector Solve(Vector b)
        {
            Vector x;
            // LU is tried for square input, then QR for tall input, then SVD. Each earlier method
            // passes on by returning Vector.Empty, so singular and wide systems reach SolveSVD.
            if (IsSquare)
            {
                int[] pivot;
                x = SolveLU(b, out pivot);

                if (!x.IsEmpty)
                    return x;
            }

            if (Rows >= Columns)
            {
                x = SolveQR(b);

                if (!x.IsEmpty)
                    return x;
            }

            return SolveSVD(b);
        }


        /// <summary>
        /// Gets the rank of this matrix (Effective numerical).
        /// </summary>
        /// <returns>Effective numerical rank of same, obtained from Singular Value Decomposition.</returns>
        public int Rank()
        {
            Vector s; double norm2, condition; int rank;
            // Each call runs a full singular value decomposition.
            SVDecomposition(out s, out norm2, out condition, out rank);

            return rank;
        }

        /// <summary>
        /// Gets the condition number of this matrix, obtained from Singular Value Decomposition.
        /// </summary>
        public double Condition()
        {
            Vector s; double norm2, condition; int rank;
            SVDecomposition(out s, out norm2, out condition, out rank);

            return condition;
        }

        /// <summary>
        /// Obetains the 1-Norm of this instance.
        /// </summary>
        /// <returns>1-Norm of matrix, the maximum column sum.</returns>
        public double Norm1()
        {
            int columns = 0;
            for (int i = 0; i < Rows; ++i)
                columns = Math.Max(columns, Columns);

            double[] s = new double[columns];
            // These are the column sums of absolute values; the largest one is the 1-norm.
            for (int i = 0; i < Rows; ++i)
                for (int j = 0; j < Columns; ++j)
                    s[j] += Math.Abs(a[i, j]);

            double max = s[0];
            for (int s_index = 1; s_index < s.Length; ++s_index)
                max = Math.Max(max, s[s_index]);

            return max;
        }

        /// <summary>
        /// Obetains the 2-Norm of this instance.
        /// </summary>
        /// <returns>2-Norm is max(svd(X)).</returns>
        public double Norm2()
        {
            Vector s; double norm2, condition; int rank;
            SVDecomposition(out s, out norm2, out condition, out rank);

            return norm2;
        }

        /// <summary>
        /// Obetains the Frobenius Norm of this instance.
        /// </summary>
        public double NormF()
        {
            double f = 0d;

            // Hypot accumulation keeps the running Frobenius norm from overflowing. Example: 3
            // then 4 gives 5.
            for (int i = 0; i < Rows; ++i)
                for (int j = 0; j < Columns; ++j)
                    f = Hypot(f, a[i, j]);

            return f;
        }

        /// <summary>
        /// Obetains the Infinite norm of this instance.
        /// </summary>
        /// <returns>Maximum absolute row sum of the instance.</returns>
        public double NormInf()
        {
            double infnorm = 0;

            for (int i = 0; i < Rows; i++)
            {
                int n = 0; double mean = 0;
                for (int j = 0; j < Columns; j++)
                    mean += (Math.Abs(a[i, j]) - mean) / ++n;

                infnorm = Math.Max(infnorm, mean * n);
            }

            return infnorm;
        }

        /// <summary>
        /// Computes the product of all elements.
        /// </summary>
        public double Product()
        {
            // An empty matrix yields 0 rather than 1.
            if (IsEmpty)
                return 0;

            // Pairwise product of Rows
            int i; double[] prod = new double[Rows];

            for (int j = 0; j < prod.Length; j++)
            {
                // Each row is copied because the pairwise loop overwrites it. At stride i, row[k]
                // *= row[k += i] reads index k before k moves, so each product lands in the left
                // slot. Example: five values a..e give ab and cd at stride 1, abcd at stride 2,
                // and abcde at stride 4.
                double[] row = new double[Columns];
                for (int k = 0; k < row.Length; k++)
                    row[k] = a[j, k];

                // Pairwise product of each row
                for (i = 1; i < row.Length; i <<= 1)
                    for (int k = 0; k < row.Length - i; k += i)
                        row[k] *= row[k += i];

                prod[j] = row[0];
            }

            // Pairwise product of the row products
            for (i = 1; i < prod.Length; i <<= 1)
                for (int k = 0; k < prod.Length - i; k += i)
                    prod[k] *= prod[k += i];

            // The row products are combined with the same pairwise tree, and prod[0] holds the
            // total.
            return prod[0];
        }

        /// <summary>
        /// Computes the sum of all elements.
        /// </summary>
        /// <returns>The sum of all elements.</returns>
        public double Sum()
        {
            // n counts the elements, so mean·n is the sum. An empty matrix gives 0.
            int n = 0;
            double mean = 0d;

            // Streaming average: avg(n+1) = avg(n) + ((x - avg(n)) / (n + 1));
            // or mean(x1, x2, ... , xn) = ((n - 1) * mean(x1, x2, ..., x(n - 1)) + xn) / n;

            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    mean += (a[i, j] - mean) / ++n;
            

            return mean * n;
        }

        /// <summary>
        /// Computes the trace of the matrix (sum of the main diagonal).
        /// </summary>
        /// <returns>The sum of the main diagonal.</returns>
        public double Trace()
        {
            // Same as Sum() but loop only on the main diagonal
            int n = 0;
            double mean = 0d;

            // Only the first min(Rows, Columns) diagonal entries are summed.
            for (int i = 0; i < Rows; i++)
                if (i < Columns)
                    mean += (a[i, i] - mean) / ++n;

            return mean * n;
        }

        /// <summary>
        /// Computes the mean of all elements.
        /// </summary>
        public double Mean()
        {
            // An empty matrix returns 0.
            double mean = 0;
            int n = 0;
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    mean += (a[i, j] - mean) / ++n;
            return mean;
        }

        /// <summary>
        /// Computes the minimum of all elements.
        /// </summary>
        public double Min()
        {
            // An empty matrix returns +Infinity. NaN elements never pass the comparison, so they
            // are skipped.
            double min = Double.PositiveInfinity;

            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (min > a[i, j])
                        min = a[i, j];
            return min;
        }

        /// <summary>
        /// Computes the maximum of all elements.
        /// </summary>
        public double Max()
        {
            // An empty matrix returns -Infinity. NaN elements never pass the comparison, so they
            // are skipped.
            double max = Double.NegativeInfinity;

            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    if (max < a[i, j])
                        max = a[i, j];
            return max;
        }

        // Mathematical Operations
        //


        /// <summary>
        /// Performs an element-by-element addition of the given matrices.
        /// </summary>
        /// <param name="a">The first matrix.</param>
        /// <param name="b">The second matrix.</param>
        public static Matrix operator +(Matrix a, Matrix b)
        {
            // The explicit conversion copies the array, so Add changes only the copy and the
            // operands stay unchanged.
            a = (Matrix)a.a; a.Add(b);
            return a;
        }


        /// <summary>
        /// Performs an element-by-element subtraction of the given matrices.
        /// </summary>
        /// <param name="a">The first matrix.</param>
        /// <param name="b">The second matrix.</param>
        public static Matrix operator -(Matrix a, Matrix b)
        {
            // Copies first for the same reason, so Subtract leaves the left operand unchanged.
            a = (Matrix)a.a; a.Subtract(b);
            return a;
        }

        /// <summary>
        /// Multiplies two matrices.
        /// </summary>
        public static Matrix operator *(Matrix a, Matrix b)
        {
            return a.Multiply(b);
        }

        /// <summary>
        /// Product between a <em>m</em>-by-<em>n</em> matrix <paramref name="a"/> with a
        /// column <em>n</em>-vector <paramref name="b"/>.
        /// </summary>
        /// <returns>The result of the product.</returns>
        public static Vector operator *(Matrix a, Vector b)
        {
            return a.Multiply(b);
        }

        /// <summary>
        /// Adds a scalar value to each element of a matrix.
        /// </summary>
        /// <param name="a">The matrix.</param>
        /// <param name="b">The scalar value.</param>
        public static Matrix operator +(Matrix a, double b)
        {
            // The scalar operators also copy before working in place.
            a = (Matrix)a.a; a.Add(b);
            return a;
        }


        /// <summary>
        /// Subtracts a scalar value from each element of a matrix.
        /// </summary>
        /// <param name="a">The matrix.</param>
        /// <param name="b">The scalar value.</param>
        public static Matrix operator -(Matrix a, double b)
        {
            a = (Matrix)a.a; a.Subtract(b);
            return a;
        }


        /// <summary>
        /// Multiplies a matrix by a scalar value.
        /// </summary>
        /// <param name="a">The matrix.</param>
        /// <param name="b">The scalar value.</param>
        public static Matrix operator *(Matrix a, double b)
        {
            a = (Matrix)a.a; a.Multiply(b);
            return a;
        }


        /// <summary>
        /// Divides each element of a matrix by a scalar value.
        /// </summary>
        /// <param name="a">The matrix.</param>
        /// <param name="b">The scalar value.</param>
        public static Matrix operator /(Matrix a, double b)
        {
            a = (Matrix)a.a; a.Divide(b);
            return a;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Matrix"/> to <see cref="Vector[]"/>.
        /// </summary>
        /// <returns>The result of the conversion.</returns>
        /// <param name="a">The matrix.</param>
        public static implicit operator Vector[](Matrix a)
        {
            // Each row is copied into a new Vector, so changing the result does not reach the
            // matrix.
            Vector[] X = new Vector[a.Rows];
            for (int i = 0; i < X.Length; i++)
            {
                X[i] = new Vector(a.Columns);
                for (int j = 0; j < a.Columns; j++)
                    X[i][j] = a[i, j];
            }
            return X;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Matrix"/> to <see cref="double[,]"/>.
        /// </summary>
        /// <returns>The result of the conversion.</returns>
        /// <param name="a">The matrix.</param>
        public static implicit operator double[,](Matrix a)
        {
            // Returns a clone, so the caller gets its own array and no alias of the matrix data.
            return (double[,])a.a.Clone();
        }


        /// <summary>
        /// Returns a new matrix with the sign of each element of this matrix.
        /// </summary>
        public Matrix Sign()
        {
            Matrix sign = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    sign.a[i, j] = Math.Sign(a[i, j]);
            return sign;
        }


        /// <summary>
        /// Returns the square root of each element of this matrix.
        /// </summary>
        public Matrix Sqrt()
        {
            Matrix s = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    s.a[i, j] = Math.Sqrt(a[i, j]);
            return s;
        }


        /// <summary>
        /// Computes the exponent function for each element in this matrix.
        /// </summary>
        public Matrix Exp()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Exp(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the absolute value of each element in this matrix.
        /// </summary>
        public Matrix Abs()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Abs(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the arc-cosine of each element in this matrix.
        /// </summary>
        public Matrix Acos()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Acos(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the arc-sine of each element in this matrix.
        /// </summary>
        public Matrix Asin()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Asin(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the arc-tangent of each element in this matrix.
        /// </summary>
        public Matrix Atan()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Atan(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the element-by-element arctangents of the corresponding 
        /// rectangular coordinates defined by the horizontal <paramref name="x"/> and the
        /// vertical <paramref name="y"/> values.
        /// </summary>
        public static Matrix Atan2(double y, Matrix x)
        {
            Matrix X = new Matrix(x.Rows, x.Columns);
            for (int i = 0; i < x.Rows; i++)
                for (int j = 0; j < x.Columns; j++)
                    X.a[i, j] = Math.Atan2(y, x.a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the element-by-element arctangents of the corresponding 
        /// rectangular coordinates defined by the horizontal <paramref name="x"/> and the
        /// vertical <paramref name="y"/> values.
        /// </summary>
        public static Matrix Atan2(Matrix y, double x)
        {
            Matrix X = new Matrix(y.Rows, y.Columns);
            for (int i = 0; i < y.Rows; i++)
                for (int j = 0; j < y.Columns; j++)
                    X.a[i, j] = Math.Atan2(y.a[i, j], x);

            return X;
        }


        /// <summary>
        /// Returns the element-by-element arctangents of the corresponding 
        /// rectangular coordinates defined by the horizontal <paramref name="x"/> and the
        /// vertical <paramref name="y"/> values.
        /// </summary>
        public static Matrix Atan2(Matrix y, Matrix x)
        {
            if (y.Rows != x.Rows || y.Columns != x.Columns)
                throw new ArgumentException("Matrices are of different size.");

            Matrix X = new Matrix(x.Rows, x.Columns);
            for (int i = 0; i < x.Rows; i++)
                for (int j = 0; j < x.Columns; j++)
                    X.a[i, j] = Math.Atan2(y.a[i, j], x.a[i, j]);

            return X;
        }


        /// <summary>
        /// Returns the smallest integral value that is greater than or 
        /// equal to the each element in this matrix.
        /// </summary>
        public Matrix Ceiling()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Ceiling(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns a matrix with the cosines of each element of this matrix.
        /// </summary>
        public Matrix Cos()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Cos(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns a matrix with the hyperbolic cosines of each element of this matrix.
        /// </summary>
        public Matrix Cosh()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Cosh(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the largest integral value less than or equal to each
        /// element of this matrix.
        /// </summary>
        public Matrix Floor()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Floor(a[i, j]);
            return X;
        }


        /// <summary>
        /// Rounds each element of this matrix toward zero.
        /// </summary>
        public Matrix Fix()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = a[i, j] < 0 ? Math.Ceiling(a[i, j]) : Math.Floor(a[i, j]);
            return X;
        }


        /// <summary>
        /// Calculates the natural logarithm of each element of this matrix.
        /// </summary>
        public Matrix Log()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Log(a[i, j]);
            return X;
        }


        /// <summary>
        /// Calculates the base-10 logarithm of each element of this matrix.
        /// </summary>
        public Matrix Log10()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Log10(a[i, j]);
            return X;
        }


        /// <summary>
        /// Calculates the logarithm in the given base of each element of this matrix.
        /// </summary>
        public Matrix Log(double newBase)
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Log(a[i, j], newBase);
            return X;
        }


        /// <summary>
        /// Calculates the logarithm of each element of this matrix in the corresponding base.
        /// </summary>
        public Matrix Log(Matrix newBase)
        {
            if (newBase.Rows != Rows || newBase.Columns != Columns)
                throw new ArgumentException("This matrix and newBase are of different size.", "newBase");

            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Log(a[i, j], newBase[i, j]);
            return X;
        }

        /// <summary>
        /// Returns the specified power of each element of this matrix.
        /// </summary>
        public Matrix Pow(double power)
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Pow(a[i, j], power);
            return X;
        }

        /// <summary>
        /// Returns the specified powers of each element of this matrix.
        /// </summary>
        public Matrix Pow(Matrix power)
        {
            if (power.Rows != Rows || power.Columns != Columns)
                throw new ArgumentException("This matrix and power are of different size.", "power");

            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Pow(a[i, j], power[i, j]);
            return X;
        }



        /// <summary>
        /// Rounds each element of this matrix.
        /// </summary>
        public Matrix Round()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Round(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the sine of each element of a matrix.
        /// </summary>
        public Matrix Sin()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Sin(a[i, j]);
            return X;
        }


        /// <summary>
        /// Returns the hyperbolic sine of each element of this matrix.
        /// </summary>
        public Matrix Sinh()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Sinh(a[i, j]);
            return X;
        }

        /// <summary>
        /// Returns the tangent of each element of a matrix.
        /// </summary>
        public Matrix Tan()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Tan(a[i, j]);
            return X;
        }

        /// <summary>
        /// Returns the hyperbolic tangent of each element of a matrix.
        /// </summary>
        public Matrix Tanh()
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = Math.Tanh(a[i, j]);
            return X;
        }

        /// <summary>
        /// Extracts element-by-element the modulus from a double-precision matrix.
        /// </summary>
        public Matrix Mod(double m)
        {
            Matrix X = new Matrix(Rows, Columns);
            for (int i = 0; i < Rows; i++)
                for (int j = 0; j < Columns; j++)
                    X.a[i, j] = a[i, j] - m * Math.Floor(a[i, j] / m);
            return X;
        }

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation
        /// for debugging purposes.
        /// </summary>
        /// <returns>A string in the form "[2x3]".</returns>
        public override String ToString()
        {
            // Any zero dimension prints "Empty", including 0x3.
            if (IsEmpty) return "Empty";
            return String.Format("[{0}x{1}]", Rows, Columns);
        }


        public IEnumerator<double[]> GetEnumerator()
        {
            // Each row is copied as it is yielded. Iteration is deferred, so it sees the values
            // present at that time.
            for (int i = 0; i < Rows; i++)
            {
                double[] row = new double[Columns];
                for (int j = 0; j < row.Length; j++)
                    row[j] = a[i, j];
                yield return row;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }



        #region IStreamable

        /// <summary>
        /// Decodes a light representation of a matrix from a
        /// <see cref="DecodeContext"/> into a <see cref="Matrix"/>.
        /// </summary>
        /// <param name="context">The reader to read the values from.</param>
        /// <returns>A matrix loaded from the reader.</returns>
        public static Matrix Decode(DecodeContext context)
        {
            try
            {
                // The layout is rows and columns as Int32, then Rows·Columns doubles in row-major
                // order; it must match Encode. Negative sizes throw from the constructor.
                int rows = context.ReadInt32();
                int columns = context.ReadInt32();
                var m = new Matrix(rows, columns);

                for (int i = 0; i < m.Rows; i++)
                    for (int j = 0; j < m.Columns; j++)
                        m.a[i, j] = context.ReadDouble();

                return m;
            }
            catch (Exception e)
            {
                // A null context first surfaces as some other exception and is then reported as
                // ArgumentNullException.
                if (context == null)
                    throw new ArgumentNullException("context", e);
                else
                    throw e;
            }
        }

        /// <summary>
        /// Encodes a matrix into a <see cref="EncodeContext"/>.
        /// </summary>
        /// <param name="context">The writer to write the values to.</param>
        /// <returns>true to use the default serializer, false otherwise.</returns>
        public bool Encode(EncodeContext context)
        {
            try
            {
                // Same layout as Decode: the two sizes first, then the values row by row.
                context.Write(Rows);
                context.Write(Columns);

                for (int i = 0; i < Rows; i++)
                    for (int j = 0; j < Columns; j++)
                        context.Write(a[i, j]);

                // false means the values were written here rather than by the default serializer.
                return false;
            }
            catch (Exception e)
            {
                if (context == null)
                    throw new ArgumentNullException("context", e);
                else
                    throw e;
            }
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Performs an exact copy of the object.
        /// Returns an object that is an exact copy of this object.
        /// </summary>
        public object Clone()
        {
            Matrix m = new Matrix(Rows, Columns);
            // Array.Copy walks both 2D arrays in row-major order, so Rows·Columns elements copy
            // everything. The clone owns a new array.
            Array.Copy(this.a, m.a, Rows * Columns);
            return m;
        }

        #endregion
    }
}
