/*
 * Stores several CMFs keyed by their Range. A range request returns the stored CMF when one
 * matches; otherwise the base CMF, the one with the largest Range.Count, supplies a ranged copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// A CMF composed of several ranged CMFs.
    /// </summary>
    public class ComposedCmf : CMF
    {
        readonly bool fixedWhitePoint;

        readonly Dictionary<Range, CMF> cmfCollection = new Dictionary<Range, CMF>();

        /// <summary>
        /// The null-conditional chain lets a null list reach the explicit check below instead of
        /// failing while the name is read.
        /// </summary>
        internal ComposedCmf(List<CMF> cmfList, bool fixedWhitePoint) : base(cmfList?.FirstOrDefault()?.Name)
        {
            if (cmfList == null)
                throw new ArgumentNullException(nameof(cmfList));
            else if (!cmfList.Any())
                throw new ArgumentException("cmfList must have at least one item.");

            this.fixedWhitePoint = fixedWhitePoint;

            // Two CMFs with the same Range make Dictionary.Add throw ArgumentException.
            cmfList.ForEach((cmf) => cmfCollection.Add(cmf.Range, cmf));

            // OrderByDescending is stable, so when counts are equal the earliest list item becomes
            // the base.
            CmfBase = cmfList.OrderByDescending(cmf => cmf.Range.Count).First();
        }

        internal CMF CmfBase { get; }

        /// <summary>
        /// Returns the ranged cmf requested
        /// </summary>
        /// <param name="range">Ranged in nanometers</param>
        /// <returns>Ranged CMF</returns>
        internal CMF GetRequestedRange(Range range)
        {
            if (cmfCollection.ContainsKey(range))
                return cmfCollection[range];
            else
                return CmfBase.GetRanged(range, fixedWhitePoint);
        }
    }
}
