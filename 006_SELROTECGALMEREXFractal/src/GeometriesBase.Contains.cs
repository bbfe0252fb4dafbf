using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
    public abstract partial class GeometriesBase<T>
    {
        /// <summary>
        /// Whether the geometry is present with an equal value (the <see cref="ICollection{T}"/> contract).
        /// </summary>
        public bool Contains(KeyValuePair<Geometry, T> item)
        {
            return Pairs.TryGetValue(item.Key, out var value) && EqualityComparer<T>.Default.Equals(value, item.Value);
        }
    }
}
