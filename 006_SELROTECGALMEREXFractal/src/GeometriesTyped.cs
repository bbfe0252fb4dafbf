/*
 * An abstract base for collections filled either with a copy of another GeometriesBase or with a
 * single pair. It writes Pairs directly and sets Hash to the XOR of the key hash codes. The
 * implicit conversion copies the pairs into a new, writable Geometries<T>, and null converts to
 * null.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal
{
    public abstract class GeometriesTyped<T> : GeometriesBase<T>
    {
        protected GeometriesTyped(GeometriesBase<T> geometries) : base(geometries != null ? geometries.Count : 0)
        {
            try
            {
                // A null source makes this loop throw, and the catch rewraps that as an
                // ArgumentNullException naming geometries.
                foreach (var kvp in geometries)
                {
                    Pairs.Add(kvp.Key, kvp.Value);
                    Hash ^= kvp.Key.GetHashCode();
                }
            }
            catch (Exception e) { if (geometries == null) throw new ArgumentNullException(nameof(geometries), e); else throw e; }
        }
        protected GeometriesTyped(Geometry geometry, T value) : base(1)
        {
            Pairs.Add(geometry, value);
            Hash = geometry.GetHashCode();
        }
        public static implicit operator Geometries<T>(GeometriesTyped<T> geometries)
        {
            if (geometries == null) return null;

            var g = new Geometries<T>(geometries.Count);
            foreach (var kvp in geometries) g.Add(kvp.Key, kvp.Value);

            return g;
        }

        protected GeometriesTyped(DecodeContext context) : base(context) { }
    }
}
