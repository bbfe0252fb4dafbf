using SELROTEC.GALMEREX.Fractal.Instruments;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// Represents a stronglytyped collection of Compair<typeparamref name="T"/>
    /// </summary>
    /// <typeparam name="T">Must implement Coordinate</typeparam>
    public class Compairs<T> : IEnumerable<Compair<T>> where T : Coordinate
    {
        /// <summary>
        /// Holds only pairs whose two coordinates share the same CMF; null items and pairs with
        /// differing CMF are dropped, so Count can be lower than the number of inputs.
        /// </summary>
        List<Compair<T>> comparisons;

        /// <summary>
        /// Constructs Compairs from an enumerable samples and a referance comparer.
        /// </summary>
        /// <exception cref="ArgumentNullException">If samples or reference is null.</exception>
        /// <param name="samples"></param>
        /// <param name="reference"></param>
        public Compairs(IEnumerable<T> samples, T reference)
        {
            // Null arguments are not checked up front; the first dereference throws inside the try
            // and the catch turns that into ArgumentNullException naming the argument, with the
            // original exception kept as the inner exception.
            try
            {
                comparisons = new List<Compair<T>>();

                foreach (var i in samples)
                {
                    // A null reference would throw NullReferenceException here on the first
                    // non-null sample, and the catch reports it as a null reference. With an empty
                    // samples sequence a null reference is never touched, so no exception is
                    // thrown and the collection is empty.
                    if (i != null && i.CMF == reference.CMF)
                        comparisons.Add(new Compair<T>(i, reference));
                }
            }
            catch (Exception ex)
            {
                // Samples is tested before reference, so when both are null the exception names
                // samples.
                if (samples == null)
                    throw new ArgumentNullException(nameof(samples), ex);
                else if (reference == null)
                    throw new ArgumentNullException(nameof(reference), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// Constructs Compairs from an enumerable samples and an eqaully sized steam of referances-
        /// </summary>
        /// <exception cref="ArgumentNullException">If samples or references is null.</exception>
        /// <param name="samples"></param>
        /// <param name="references"></param>
        public Compairs(IEnumerable<T> samples, IEnumerable<T> references)
        {
            try
            {
                comparisons = new List<Compair<T>>();

                // Both sequences are walked in lockstep and each is enumerated only once, so
                // single-pass streams work.
                using (var sams = samples.GetEnumerator())
                {
                    using (var refs = references.GetEnumerator())
                    {
                        bool b, r;

                        // The non-short-circuit & is required so both enumerators advance on every
                        // pass; with && the references would stop moving once samples ran out, and
                        // the length check below could not see that references still had items.
                        while ((b = sams.MoveNext()) & (r = refs.MoveNext()))
                        {
                            // Pairs with a null side or a CMF mismatch are skipped but still use
                            // up one position in both sequences, so alignment by index is kept.
                            if (sams.Current != null && refs.Current != null && (refs.Current.CMF == sams.Current.CMF))
                                comparisons.Add(new Compair<T>(sams.Current, refs.Current));
                        }

                        // After the loop at least one flag is false; the XOR is true only if one
                        // sequence still had an item, e.g. 3 samples and 4 references. The
                        // ArgumentException is rethrown unchanged by the catch below because both
                        // arguments are non-null.
                        if (b ^ r)
                            throw new ArgumentException("Samples and references must have equal count.");
                    }
                }
            }
            catch (Exception ex)
            {
                // A null samples throws on GetEnumerator before references is touched, so samples
                // is reported first.
                if (samples == null)
                    throw new ArgumentNullException(nameof(samples), ex);
                else if (references == null)
                    throw new ArgumentNullException(nameof(references), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// It is far to memory intensive to use this method... 
        /// </summary>
        /// <param name="items"></param>
        [Obsolete("Methods from SELROTEC.GALMEREX.Fractal.Extensions.Comparison are faster and less memory intensive than this specific constructor!")]
        public Compairs(params T[] items)
        {
            // Builds every unordered pair once, n*(n-1)/2 of them, e.g. 100 items give 4950
            // comparisons, which is why memory grows quadratically.
            try
            {
                comparisons = new List<Compair<T>>();

                // The later item j is the sample and the earlier item i the reference; swapping
                // them would flip the sign of any signed component.
                for (int i = 0; i < items.Length - 1; ++i)
                    for (int j = i + 1; j < items.Length; ++j)
                        if (items[j] != null && items[i] != null && items[i].CMF == items[j].CMF)
                            comparisons.Add(new Compair<T>(items[j], items[i]));
            }
            catch (Exception ex)
            {
                // A null items array throws on items.Length and is reported as
                // ArgumentNullException; params arrays are null only when null is passed
                // explicitly.
                if (items == null)
                    throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// Gets the number of comparers in this collection.
        /// </summary>
        public int Count { get { return comparisons.Count; } }


        /// <summary>
        /// Gets a statistics object representing the distribution of error for any given geometry.
        /// </summary>
        /// <param name="index">The adjusted geometry index.</param>
        /// <returns>Statistics</returns>
        public Statistics this[int index]
        {
            // Statistics are rebuilt from all pairs on every access; nothing is cached, so
            // repeated reads repeat the work.
            get
            {
                // index is passed unchanged to each Compair, so its valid range is decided by
                // Compair, not here.
                return new Statistics(comparisons.Select(d => { var s = d; return s[index]; }));
            }
        }
        /// <summary>
        /// dELab statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics dEab()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dEab(); }));
        }
        /// <summary>
        /// dHab statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics dHab()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dHab(); }));
        }
        /// <summary>
        /// dHuv statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics dHuv()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dHuv(); }));
        }
        /// <summary>
        /// dELuv statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics dEuv()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dEuv(); }));
        }
        /// <summary>
        /// dEuvw statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics dEuvw()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dEuvw(); }));
        }
        /// <summary>
        /// dECMCc statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics dEcmc(LCHweights w)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dEcmc(w); }));
        }
        /// <summary>
        /// dE2000 statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics dE2000(LCHweights w)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dE2000(w); }));
        }
        /// <summary>
        /// BFD-1 statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics BFD(LCHweights w)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.BFD(w); }));
        }
        /// <summary>
        /// BFD-2 statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics BFD2(LCHweights w)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.BFD2(w); }));
        }
        /// <summary>
        /// LCD-1 statistics from Compairs
        /// </summary>
        /// <returns></returns>
        public Statistics LCD(LCHweights w)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.LCD(w); }));
        }




        /// <summary>
        /// Compairs the sample to the referance, thus dE94, with weights
        /// </summary>
        /// <returns></returns>
        public Statistics dE94(LCHweights w)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dE94(w); }));
        }
        /// <summary>
        /// Compairs the sample to the referance, thus dE99
        /// </summary>
        /// <returns></returns>
        public Statistics dE99()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dE99(); }));
        }
        /// <summary>
        /// Compairs the sample to the referance, thus dE99b
        /// </summary>
        /// <returns></returns>
        public Statistics dE99b()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dE99b(); }));
        }
        /// <summary>
        /// Compairs the sample to the referance, thus dE99c
        /// </summary>
        /// <returns></returns>
        public Statistics dE99c()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dE99c(); }));
        }
        /// <summary>
        /// Compairs the sample to the referance, thus dE99d.
        /// </summary>
        /// <returns></returns>
        public Statistics dE99d()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dE99d(); }));
        }
        /// <summary>
        /// Compairs the sample to the referance, thus dE99o
        /// </summary>
        /// <returns></returns>
        public Statistics dE99o()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dE99o(); }));
        }
        /// <summary>
        /// Compairs the sample to the referance, thus LabJNDS.
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics LabJNDS()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.LABJNDS(); }));
        }



        /// <summary>
        /// Compairs the sample to the referance, thus dEc(Geometry).
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics dEc(Geometry geometry)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dEc(geometry); }));
        }
        /// <summary>
        /// Compairs the sample to the referance, thus dEp(S).
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics dEp(Geometry geometry)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dEp(geometry); }));
        }

        /// <summary>
        /// Compairs the sample to the referance, thus dUCS.
        /// </summary>
        /// <returns></returns>
        public Statistics dUCS()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dUCS(); }));
        }
        /// <summary>
        /// Compairs the samples to the refferance, thus dEgp.
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics dEgp()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dEgp(); }));
        }
        /// <summary>
        /// Compairs the samples to the refferance, thus dEgpE.
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics dEgpE()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.dEgpE(); }));
        }

        /// <summary>
        /// Compairs the samples to the refferance, thus dEAUDI95.  
        /// </summary>
        /// <param name="geometry"></param>
        /// <returns>Statistics</returns>
        public Statistics AUDI95(Geometry geometry)
        {
            // This overload and the one below that has all k defaults both fit AUDI95(geometry);
            // C# overload resolution prefers this one because it needs no default arguments.
            return new Statistics(comparisons.Select(d => { var s = d; return s.AUDI95(geometry); }));
        }
        /// <summary>
        /// Compairs the samples to the refferance, thus dEAUDI95
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="kL"></param>
        /// <param name="ka"></param>
        /// <param name="kb"></param>
        /// <param name="kC"></param>
        /// <param name="kH"></param>
        /// <returns>Statistics</returns>
        public Statistics AUDI95(Geometry geometry, double kL = 1, double ka = 1, double kb = 1, double kC = 1, double kH = 1)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.AUDI95(geometry, kL, ka, kb, kC, kH); }));
        }
        /// <summary>
        /// Compairs the samples to the refferance, thus AUDI2000nf.
        /// </summary>
        /// <returns></returns>
        public Statistics AUDI2000nf(LCHweights w)
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.AUDI2000nf(w); }));
        }
        /// <summary>
        /// Compairs the samples to the refferance, thus Norm.
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics Norm()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.Norm(); }));
        }
        /// <summary>
        /// Compairs the samples to the refferance, thus SS.
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics SS()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.SS(); }));
        }
        /// <summary>
        /// Sikkens CR statistics from Compairs
        /// </summary>
        /// <returns>Statistics</returns>
        [Obsolete("Use ContrastRatioSikkens")]
        public Statistics ContrastRatio()
        {
            // Kept as an alias; results are identical to ContrastRatioSikkens.
            return ContrastRatioSikkens();
        }
        /// <summary>
        /// dCR Sikkens statistics from Compairs
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics ContrastRatioSikkens()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.ContrastRatioSikkens(); }));
        }

        /// <summary>
        /// Contrast ratio statistics using the ASTM method
        /// </summary>
        /// <returns>Statistics</returns>
        [Obsolete("Use ContrastRatioASTM")]
        public Statistics ContrastRatioOpacity()
        {
            // Kept as an alias; results are identical to ContrastRatioASTM.
            return ContrastRatioASTM();
        }
        /// <summary>
        /// Contrast ratio statistics using the ASTM method
        /// </summary>
        /// <returns>Statistics</returns>
        public Statistics ContrastRatioASTM()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.ContrastRatioASTM(); }));
        }
        /// <summary>
        /// Gets contrast ratio statistics, but bases the calculation using L* values and no log(ish) transformations.
        /// </summary>
        /// <returns></returns>
        public Statistics ContrastRatioCieLab()
        {
            return new Statistics(comparisons.Select(d => { var s = d; return s.ContrastRatioCieLab(); }));
        }

        /// <summary>
        /// Converts this collection in a comparison statement 
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            return string.Format("Compairs of {0} (Count={1})", typeof(T).Name, Count);
        }
        /// <summary>
        /// Enumerates the compairs in this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<Compair<T>> GetEnumerator()
        {
            return comparisons.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumeration returns the same list enumerator, so both iterations yield the
        /// same order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return comparisons.GetEnumerator();
        }
    }
}
