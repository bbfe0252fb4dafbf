/*
 * Combines per-geometry spectra into one spectrum, optionally weighted, and lines up several
 * geometry collections on their shared geometries. Each sum starts from a Spectrum built on the
 * first entry's Range, and the weighted forms pair each value with its weight by geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    public static class GeometriesExtensions
    {
        public static Spectrum Sum(this GeometriesBase<Spectrum> a)
        {
            if (a.Count == 0)
            {
                throw new ArgumentException("No spectra found.","a");
            }
            var enumerator = a.GetEnumerator();
            enumerator.MoveNext();
            // The enumerator is advanced once, only to read the first entry's Range.
            Spectrum sum = new Spectrum(enumerator.Current.Value.Range);
            foreach (var a_sigma in a)
            {
                sum += a_sigma.Value;
            }
            return sum;
        }

        public static Spectrum Sum(this GeometriesBase<Spectrum> a, GeometriesBase<double> w)
        {
            if (a.Count == 0)
            {
                throw new ArgumentException("No spectra found.", "a");
            }
            // Equal counts are required, but only the geometries that GetMatching yields are
            // added.
            if(w.Count != a.Count)
            {
                throw new ArgumentException("Geometries do not match.", "w");
            }
            var enumerator = a.GetEnumerator();
            enumerator.MoveNext();
            Spectrum sum = new Spectrum(enumerator.Current.Value.Range);
            foreach (var g in a.GetMatching(w))
            {
                sum += a[g] * w[g];
            }
            return sum;
        }

        public static R Average(this GeometriesBase<R> a, GeometriesBase<double> w)
        {
            if (a.Count == 0)
            {
                throw new ArgumentException("No spectra found.", "a");
            }
            if (w.Count != a.Count)
            {
                throw new ArgumentException("Geometries do not match.", "w");
            }
            var enumR = a.GetEnumerator();
            enumR.MoveNext();
            Spectrum sum = new Spectrum(enumR.Current.Value.Range);
            foreach (var g in a.GetMatching(w))
            {
                sum += (Spectrum)a[g] * w[g];
            }
            // enumR was advanced only once, so Current is still the first entry, and its
            // GlossCorrection is used for the whole result.
            return sum.R(enumR.Current.Value.GlossCorrection);
        }

        public static IEnumerable<KeyValuePair<Geometry, List<T>>> GetMatching<T>(this  GeometriesBase<T>[] items)
        {
            // Because this method uses yield return, these argument checks run only when
            // enumeration starts, not at the call.
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            foreach (var item in items)
            {
                if (item == null)
                {
                    throw new ArgumentException("items Should not contain null.");
                }
            }

            // An empty array makes items[0] throw IndexOutOfRangeException once enumeration
            // begins.
            foreach (var g in items[0])
            {
                List<T> others = new List<T>(items.Length);
                for (var i = 1; i < items.Length; i++)
                {
                    if (!items[i].ContainsKey(g.Key))
                    {
                        // A missing geometry stops filling this list early, and such a
                        // geometry is then not yielded.
                        break;
                    }
                    others.Add(items[i][g.Key]);
                }
                if (others.Count != items.Length - 1)
                {
                    continue;
                }
                // The first collection's value goes last: for items A, B, C and a geometry found
                // in all three, the list is [B, C, A]. A single-item array yields a one-element
                // list for each geometry.
                others.Add(g.Value);
                yield return new KeyValuePair<Geometry, List<T>>(g.Key, others);
            }
        }
    }
}
