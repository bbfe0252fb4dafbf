/*
 * A mutable dictionary from Geometry to T that keeps its Hash field equal to the XOR of the hash
 * codes of the keys it holds. Adding a new key or removing one toggles that key's bits, and Clear
 * resets Hash to zero. Decode either builds a new collection from the stream or returns one the
 * context has already decoded.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal
{
    public class Geometries<T> : GeometriesBase<T>
    {
        public Geometries() { }
        public Geometries(int capacity) : base(capacity) { }
        /// <summary>
        /// Writes through the indexer go through Add, so Hash stays in step with the keys.
        /// </summary>
        public override T this[Geometry key] { set { Add(key, value); } }

        public override void Clear()
        {
            Pairs.Clear();
            Hash = 0;
        }
        public override bool Remove(Geometry key)
        {
            // XOR undoes itself, so a removal cancels the bits that key's Add put in; a failed
            // removal leaves Hash alone.
            if (Pairs.Remove(key)) { Hash ^= key.GetHashCode(); return true; }
            return false;
        }
        public override bool Remove(System.Collections.Generic.KeyValuePair<Geometry, T> item)
        {
            return Contains(item) ? Remove(item.Key) : false;
        }
        public override void Add(Geometry key, T value)
        {
            // Replacing the value of a key that is already present keeps the same key set, so Hash
            // is not touched.
            if (Pairs.ContainsKey(key)) Pairs[key] = value;
            else
            {
                Pairs.Add(key, value);
                Hash ^= key.GetHashCode();
            }
        }
        public override void Add(System.Collections.Generic.KeyValuePair<Geometry, T> item)
        {
            Add(item.Key, item.Value);
        }

        protected Geometries(DecodeContext context) : base(context) { }
        public static new Geometries<T> Decode(DecodeContext context)
        {
            try
            {
                // A negative alias means the collection's content follows in the stream; otherwise
                // the alias picks an object the context has already decoded.
                var alias = context.ReadInt32();
                return alias < 0 ? new Geometries<T>(context) : (Geometries<T>)context[alias];
            }
            catch (Exception e) { if (context == null) throw new ArgumentNullException(nameof(context), e); else throw e; }
        }

        public override bool IsReadOnly => false;
    }
}
