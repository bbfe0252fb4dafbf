using System;
using System.Collections.Generic;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// A immutable list of concentrations.  This object will become invalid if the source is modified!
    /// </summary>
    public struct Concentrations : IEnumerable<double>
    {
        /// <summary>
        /// The array is shared with the caller and not copied, so changes made through the source
        /// reference show through this view.
        /// </summary>
        readonly double[] concs;

        internal Concentrations(double[] concs)
        {
            if (concs == null)
                throw new ArgumentNullException(nameof(concs));

            // A default(Concentrations) leaves concs null, so every member of a default instance
            // throws NullReferenceException.
            this.concs = concs;
        }

        public double this[int index]
        {
            get
            {
                return concs[index];
            }
        }
        /// <summary>
        /// Gets the number of concentrations.
        /// </summary>
        public int Length
        {
            get
            {
                return concs.Length;
            }
        }

        /// <summary>
        /// Returns a copy of the concentrations as an array... you can do whatever you want with it!
        /// </summary>
        /// <returns>Concentrations as an array</returns>
        public double[] ToArray()
        {
            // Clone gives a separate array, so writes to the result do not reach the shared one.
            return (double[])concs.Clone();
        }

        public IEnumerator<double> GetEnumerator()
        {
            for (int i = 0; i < concs.Length; i++)
                yield return concs[i];
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // The non-generic path uses the array enumerator instead of the iterator; both give
            // the same order.
            return concs.GetEnumerator();
        }
    }
}
