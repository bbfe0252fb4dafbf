#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Interfaces;

#endregion

namespace SELROTEC.GALMEREX.Fractal
{
    #region GeometryBase<T>

    /// <summary>
    /// <para>See also overloads <see cref="Remove(SELROTEC.GALMEREX.Fractal.Geometry)" /> and <see cref="Add(SELROTEC.GALMEREX.Fractal.Geometry,T)" />.</para>
    /// </summary>
    /// <remarks>
    /// <para>A Collection of Geometries, associated with a T value, that is sorted according to <see cref="Geometry.AspecularAngle" /> in ascending order, <see cref="Geometry.AngleIn" /> in descending order, and <see cref="ActivityProperties.Weight" /> in ascending order.</para>
    /// <para>This class mimics the interface of <see cref="System.Collections.Generic.IDictionary{TKey, TValue}" />.</para>
    /// <para>Some attributes like <see cref="DebuggerDisplayAttribute" /> and <see cref="DebuggerTypeProxyAttribute" /> are of outstanding use in .Net IDE. They clean up the debug alternativness and show popups informing about a better view within debug context.</para>
    /// </remarks>
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(GeometriesBase<>.DebugView))]
    public abstract partial class GeometriesBase<T> :
        IStreamable,
        IDictionary<Geometry, T>
    {
        #region Fields

        protected SortedList<Geometry, T> Pairs { get; private set; }

        /// <summary>
        /// Exclusive-or of the hash codes of all decoded <see cref="Geometry" /> keys; used as a quick inequality check in <see cref="Is{U}(GeometriesBase{U})" />.
        /// </summary>
        [Browsable(false)]
        protected int Hash;

        #endregion

        #region Ctor

        /// <summary>
        /// Constructs an instance of <see cref="GeometriesBase{T}" />.
        /// </summary>
        protected GeometriesBase()
        {
            Pairs = new SortedList<Geometry, T>();
        }

        /// <summary>
        /// Constructs an instance of <see cref="GeometriesBase{T}" />.
        /// </summary>
        /// <param name="capacity">
        /// If you know the number of elements, you can use <paramref name="capacity" /> to avoid unnecessary resizes.
        /// </param>
        protected GeometriesBase(int capacity)
        {
            Pairs = new SortedList<Geometry, T>(capacity);
        }

        #endregion

        #region IGeometries

        /// <summary>
        /// Create a new instance of <see cref="Geometries{T}" /> deriving the <see cref="Geometry" />s of of this instance.
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="value">
        /// Use the <paramref name="value" /> to set the same value for aeach <see cref="Geometry" />.
        /// </param>
        /// <returns>
        /// A new <see cref="Geometries{U}" /> with the same <see cref="Geometry" />s.
        /// </returns>
        public Geometries<U> CreateAlike<U>(U value = default(U))
        {
            var copy = new Geometries<U>(Count);
            foreach (var pair in Pairs)
            {
                // Keys come from a sorted list of unique keys, so adding them cannot hit a
                // duplicate, and the copy keeps the same key order.
                copy.Add(key: pair.Key, value: value);
            }
            return copy;
        }

        #endregion

        #region Hide some BOC interface members

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Count
        {
            get { return Pairs.Count; }
        }

        public virtual T this[Geometry key]
        {
            get { return Pairs[key]; }
            // The indexer setter always throws here, so the descriptor's SetValue and ResetValue
            // throw NotSupportedException unless a derived class overrides it.
            set { throw new NotSupportedException(); }
        }

        public bool TryGetValue(Geometry key, out T value)
        {
            return Pairs.TryGetValue(key, out value);
        }

        public ICollection<Geometry> Keys
        {
            get { return Pairs.Keys; }
        }

        public ICollection<T> Values
        {
            get { return Pairs.Values; }
        }

        public void CopyTo(KeyValuePair<Geometry, T>[] array, int arrayIndex)
        {
            IList<Geometry> keys = Pairs.Keys;
            IList<T>        vals = Pairs.Values;
            // Copying stops at the end of array, so entries that do not fit are left out silently
            // instead of throwing as IDictionary usually does.
            for (int i = arrayIndex, j = 0; (i < array.Length && j < vals.Count); ++i, ++j)
            {
                array[i] = new KeyValuePair<Geometry, T>(key: keys[j], value: vals[j]);
            }
        }

        public virtual bool IsReadOnly
        {
            // Always true here; Add, Remove and Clear throw too. Derived classes may override
            // these virtual members.
            get { return true; }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Determines this is the same as <paramref name="specifications" />.
        /// </summary>
        /// <param name="specifications"></param>
        /// <returns>
        /// <para><c>true</c> in case this and the <paramref name="specifications" /> contain exact the same items.</para>
        /// </returns>
        /// <remarks>
        /// <para>If any <paramref name="specifications" /> item is not contained, <c>false</c> is returned immediately.</para> 
        /// <para>If our <see cref="Count" /> is the same as the <paramref name="specifications" />'s, no short cut is taken, all <paramref name="specifications" /> items are checked.</para>
        /// </remarks>
        public bool Is(params Geometry[] specifications)
        {
            try
            {
                return Is(specifications as IEnumerable<Geometry>);
            }
            catch (Exception x)
            {
                // The null check runs only after a failure, so the valid path has no extra test.
                // Any exception raised from a null argument is reported as ArgumentNullException
                // with the original as inner exception.
                if (specifications == null) { throw new ArgumentNullException("specifications", x); }
                throw;
            }
        }

        /// <summary>
        /// Determines this is the same as <paramref name="specifications" />.
        /// </summary>
        /// <param name="specifications"></param>
        /// <returns>
        /// <para><c>true</c> in case this and the <paramref name="specifications" /> contain exact the same items.</para>
        /// </returns>
        /// <remarks>
        /// <para>If any <paramref name="specifications" /> item is not contained, <c>false</c> is returned immediately.</para> 
        /// <para>If our <see cref="Count" /> is the same as the <paramref name="specifications" />'s, no short cut is taken, all <paramref name="specifications" /> items are checked.</para>
        /// </remarks>
        public bool Is(IEnumerable<Geometry> specifications)
        {
            try
            {
                var count = 0;
                foreach (Geometry specification in specifications)
                {
                    // Keys are unique, so more specifications than Count means a duplicate or a
                    // missing key; returning early stops the walk over a long or endless sequence.
                    if (++count > Count) { return false; }
                    if (!Pairs.ContainsKey(specification)) { return false; }
                }
                // Equal count plus every item found means the same set, provided specifications
                // holds no duplicates. Example: this has {a, b}, specifications are (a, a), the
                // count is 2 and both are found, so true is returned.
                return count == Count;
            }
            catch (Exception x)
            {
                if (specifications == null) { throw new ArgumentNullException("specifications", x); }
                throw;
            }
        }

        /// <summary>
        /// Determines this collection is the same as <paramref name="other" />.
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="other"></param>
        /// <returns>
        /// <c>true</c> in case this and <paramref name="other" /> are the same.
        /// </returns>
        /// <remarks>
        /// <para>If this and <paramref name="other" /> are the same instance, <c>true</c> will be returned immediately.</para>
        /// <para>If this and <paramref name="other" /> do not contain the same number of <see cref="Geometry" /> items, <c>false</c> will be returned immediately.</para>
        /// <para>If any <see cref="Geometry" /> of this is not also found within <paramref name="other" />, <c>false</c> will be returned immediately.</para>
        /// </remarks>
        public bool Is<U>(GeometriesBase<U> other)
        {
            try
            {
                // Hash holds the exclusive-or of decoded keys only; it stays 0 for instances
                // filled another way. Equal key sets give equal hashes, so unequal hashes prove
                // inequality. A null other throws here, which the catch below turns into
                // ArgumentNullException.
                if (Hash != other.Hash) { return false; }
                // Same instance is tested after the hash check, since equal hashes are cheap to
                // compare and a reference is always equal to itself.
                if (object.ReferenceEquals(this, other)) { return true; }
                // With equal counts and unique keys in both sorted lists, finding every key of
                // this in other proves the two key sets are identical.
                if (Count != other.Count) { return false; }

                // all keys of THIS are also in OTHER?
                foreach (var pair in Pairs)
                {
                    if (!other.Pairs.ContainsKey(pair.Key)) { return false; }
                }

                return true;
            }
            catch (Exception x)
            {
                if (other == null) { throw new ArgumentNullException("other", x); }
                throw;
            }
        }

        /// <summary>
        /// <para>Determins this <see cref="Geometries{T}" /> contains the specified <paramref name="key" />.</para>
        /// <para>This member is currently a convenience overload of <see cref="IDictionary{TKey, TValue}.ContainsKey" />.</para>
        /// </summary>
        /// <param name="key">
        /// <para>The <see cref="Geometry" /> to locate in the <see cref="Geometries{T}" />.</para>
        /// </param>
        /// <returns>
        /// <para><c>true</c> if the <see cref="Geometries{T}" /> contains a <see cref="Geometry" /> of <paramref name="key" />; otherwise, false.</para>
        /// </returns>
        public bool ContainsKey(Geometry key)
        {
            return Pairs.ContainsKey(key);
        }

        /// <summary>
        /// Determines if this contains all members of the <paramref name="specifications" />.
        /// </summary>
        /// <param name="specifications"></param>
        /// <returns>
        /// <para><c>true</c> in case <paramref name="specifications" /> is a subset of this instance, meaning all <paramref name="specifications" /> items are also contained within this instance; otherwise, false.</para>
        /// <para>In case of the <paramref name="specifications" /> being larger than this instance, <c>false</c> is returned immediately.</para>
        /// </returns>
        public bool ContainsKeys(params Geometry[] specifications)
        {
            try
            {
                return ContainsKeys(specifications as IEnumerable<Geometry>);
            }
            catch (Exception x)
            {
                if (specifications == null) { throw new ArgumentNullException("specifications", x); }
                throw;
            }
        }

        /// <summary>
        /// Determines if this contains all members of the <paramref name="specifications" />.
        /// </summary>
        /// <param name="specifications"></param>
        /// <returns>
        /// <para><c>true</c> in case <paramref name="specifications" /> is a subset of this instance, meaning all <paramref name="specifications" /> items are also contained within this instance; otherwise, false.</para>
        /// <para>In case of the <paramref name="specifications" /> being larger than this instance, <c>false</c> is returned immediately.</para>
        /// </returns>
        public bool ContainsKeys(IEnumerable<Geometry> specifications)
        {
            try
            {
                var count = 0;
                foreach (Geometry specification in specifications)
                {
                    // Exceeding Count stops early like in Is; a duplicate in specifications can
                    // therefore turn a true subset into false once it pushes the count above
                    // Count.
                    if (++count > Count) { return false; }
                    if (!Pairs.ContainsKey(specification)) { return false; }
                }
                // Unlike Is, a smaller set of specifications is accepted; an empty sequence
                // returns true.
                return true;
            }
            catch (Exception x)
            {
                if (specifications == null) { throw new ArgumentNullException("specifications", x); }
                throw;
            }
        }

        /// <summary>
        /// Determines if this <see cref="GeometriesBase{T}" /> contains all <see cref="Geometry" /> members of the <paramref name="other" /> <see cref="GeometriesBase{T}" />.
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="other"></param>
        /// <returns>
        /// <para><c>true</c> in case <paramref name="other" /> is a subset of this instance, meaning all <see cref="Geometries{T}.Keys" /> of <paramref name="other" /> are also contained in this instance; otherwise, false.</para>
        /// <para>In case of the <paramref name="other" /> being larger than this instance, <c>false</c> is returned immediately.</para>
        /// </returns>
        public bool Contains<U>(GeometriesBase<U> other)
        {
            try
            {
                // An empty other is a subset of anything, even of an empty this.
                if (other.Count == 0) { return true; }
                // A larger other cannot be a subset since keys in both are unique.
                if (Count < other.Count) { return false; }
                foreach (Geometry otherGeometry in other.Pairs.Keys)
                {
                    if (!Pairs.ContainsKey(otherGeometry)) { return false; }
                }
                return true;
            }
            catch (Exception x)
            {
                if (other == null) { throw new ArgumentNullException("other", x); }
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Get any non <c>null</c> T value.
        /// </summary>
        /// <returns>
        /// <para>First found non <c>null</c> T value.</para>
        /// </returns>
        /// <remarks>
        /// <para>Traversion of all. <see cref="Geometry" />, T>.Value pairs N continue if Value is <c>null</c>.</para>
        /// <para>Intended to be used for GetRadianceFactor.</para>
        /// </remarks>
        public T GetAny()
        {
            // The sorted key order sets which non-null value is found first. Value-type T values
            // are never null, so the first one is returned.
            foreach (T value in Pairs.Values)
            {
                if ((!object.ReferenceEquals(value, null))) { return value; }
            }
            // This is thrown both for an empty collection and for one whose values are all null.
            throw new IndexOutOfRangeException("Collection contains no elements");
        }

        /// <summary>
        /// Get all non <c>null</c> T values.
        /// </summary>
        /// <returns>
        /// <para>Of non <c>null</c> T values.</para>
        /// </returns>
        /// <remarks>
        /// <para>Intended to be used for GetRadianceFactor.</para>
        /// </remarks>
        public IEnumerable<T> GetAll()
        {
            foreach (T value in Pairs.Values)
            {
                // Lazy; null values are skipped, so the result can hold fewer entries than Count.
                if ((!object.ReferenceEquals(value, null))) { yield return value; }
            }
        }

        /// <summary>
        /// Provides access to all geometries that match some criteria.
        /// </summary>
        /// <typeparam name="U"></typeparam>
        /// <param name="other"></param>
        /// <returns>
        /// <para>An <see cref="IEnumerable{Geometry}" /> with all this contained <see cref="Geometry" />s matching any of <paramref name="other" />.</para>
        /// <remarks>
        /// <para>Both sorted key lists are walked side by side.</para>
        /// </remarks>
        /// </returns>
        public IEnumerable<Geometry> GetMatching<U>(GeometriesBase<U> other)
        {
            if (other == null)
                throw new System.ArgumentNullException("other");

            int leftIndex = 0;
            int rightIndex = 0;
            int leftItems = Pairs.Count;
            int rightItems = other.Pairs.Count;
            // An empty side has no matches; returning here also keeps the first key reads below in
            // range.
            if (leftItems <= 0 || rightItems <= 0) { yield break; }

            Geometry left = Pairs.Keys[leftIndex];
            Geometry right = other.Pairs.Keys[rightIndex];

            while (true)
            {
                // Both key lists are sorted by Geometry.CompareTo, so the smaller key is advanced.
                // Only the values -1, 0 and +1 are handled; any other result leaves both indices
                // unchanged and the loop never ends.
                switch (left.CompareTo(right))
                {
                    case 0:
                        yield return left;
                        // On a match both sides advance, so each common key is yielded once. The
                        // enumeration ends as soon as either list is exhausted.
                        if (++leftIndex == leftItems) { yield break; }
                        if (++rightIndex == rightItems) { yield break; }
                        left = Pairs.Keys[leftIndex];
                        right = other.Pairs.Keys[rightIndex];
                        break;
                    case -1:
                        if (++leftIndex == leftItems) { yield break; }
                        left = Pairs.Keys[leftIndex];
                        break;
                    case +1:
                        if (++rightIndex == rightItems) { yield break; }
                        right = other.Pairs.Keys[rightIndex];
                        break;
                }
            }
        }

        /// <typeparam name="U"></typeparam>
        /// <param name="items"></param>
        /// <returns>
        /// <para>An <see cref="IEnumerable{Geometry, List{U}}" /> with all this keys contained within <paramref name="items" />.</para>
        /// <remarks>
        /// <para>If a geometry contained within this is missing in one of the <paramref name="items" />, its list holds only the values of the <paramref name="items" /> before that one.</para>
        /// <para>In case <paramref name="items" /> contains <c>NULL</c> a <see cref="NullReferenceException" /> is thrown.</para>
        /// </remarks>
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, List<U>>> GetMatching<U>(GeometriesBase<U>[] items)
        {
            if (items == null) { throw new System.ArgumentNullException("items"); }
            // The enumeration is lazy; items is checked for null only when enumeration starts,
            // because the method is an iterator.
            foreach (var pair in this)
            {
                var ary = new List<U>(items.Length);
                foreach (var item in items)
                {
                    U value;
                    // The first item lacking the key ends this key's list, so the list length
                    // tells how many leading items hold it. Example: three items where only the
                    // first two contain the key give a list of two values.
                    if (!item.Pairs.TryGetValue(pair.Key, out value)) { break; }
                    ary.Add(value);
                }
                // Every key of this is yielded, even one whose list is empty because the first
                // item lacks it.
                yield return new KeyValuePair<Geometry, List<U>>(key: pair.Key, value: ary);
            }
        }

        /// <summary>
        /// Extract a portion of geometries of this collection, given coordinates of <paramref name="keys" />.
        /// </summary>
        /// <param name="keys"></param>
        /// <returns>
        /// <para><c>GeometriesBase</c> with mot more geometries, but with same values for reside within <paramref name="keys" /> geometry.</para>
        /// </returns>
        public GeometriesBase<T> Select(IEnumerable<Geometry> keys)
        {
            // Make a deep copy instead of reusing existing *Pairs* array? There are no setters, no further modification possible. So no. 

            try
            {
                var selection = new Geometries<T>();
                foreach (var key in keys)
                {
                    // Pairs[key] throws KeyNotFoundException for a key not held here; a duplicate
                    // key is passed to Geometries.Add as given.
                    selection.Add(key, Pairs[key]);
                }
                return selection;
            }
            catch (Exception x)
            {
                // keys is only null-checked after a failure, so any exception from a null keys
                // becomes ArgumentNullException wrapping the original.
                if (keys == null) { throw new ArgumentNullException("keys", x); }
                throw;
            }
        }

        #region Geometry Sectors

        /// <summary>
        /// Enumerates all geometries to be found in the upper bound (equal and less) of <see cref="Geometry.DiffuseAngle" />.
        ///  <remarks>
        /// <para>Rectangular coordinates for azimuthal angle <c>0</c> describe a single geometry on the edge of the <see cref="DiffuseAngle" /> diffuse sector.</para>
        /// <para>Rectangular coordinates for the azimuthal angle <c>0</c> and coordinate swapping describe the axis of the diffuse cone.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetDiffuse()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                // Each sector filter walks the keys by index and yields in sorted order. The in
                // and out pairs (diffuse and directional, gloss included and excluded, indirect
                // and direct) split the whole collection between them.
                if (!Pairs.Keys[i].DiffuseIllumination) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found in the upper bound (equal and less) of <see cref="Geometry.DiffuseAngle" />.
        ///  <remarks>
        /// <para>Rectangular coordinates for azimuthal angle <c>0</c> describe a single geometry on the edge of the <see cref="DiffuseAngle" /> diffuse sector.</para>
        /// <para>Rectangular coordinates for the azimuthal angle <c>0</c> and coordinate swapping describe the axis of the diffuse cone.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetDiffuseFullSphere()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (!Pairs.Keys[i].DiffuseIllumination) { continue; }
                // Full sphere and hemisphere split the diffuse set by the Hemisphere flag.
                if (Pairs.Keys[i].Hemisphere) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found in the upper bound (equal and less) of <see cref="Geometry.DiffuseAngle" />.
        ///  <remarks>
        /// <para>Rectangular coordinates for azimuthal angle <c>0</c> describe a single geometry on the edge of the <see cref="DiffuseAngle" /> diffuse sector.</para>
        /// <para>Rectangular coordinates for the azimuthal angle <c>0</c> and coordinate swapping describe the axis of the diffuse cone.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetDiffuseHemisphere()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (!Pairs.Keys[i].DiffuseIllumination) { continue; }
                if (!Pairs.Keys[i].Hemisphere) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found apart from the upper bound (equal and less) of <see cref="Geometry.DiffuseAngle" />.
        ///  <remarks>
        /// <para>Rectangular coordinates for azimuthal angle <c>0</c> describe a single geometry on the edge of the <see cref="DiffuseAngle" /> diffuse sector.</para>
        /// <para>Rectangular coordinates for the azimuthal angle <c>0</c> and coordinate swapping describe the axis of the diffuse cone.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetDirectional()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (Pairs.Keys[i].DiffuseIllumination) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all azimuthal geometries, starting with normal remissions to the surfaces or edges themselves up to the most remote glossy remissions.
        /// <remarks>
        /// <para>The azimuthal geometries consist of the rectangular <see cref="Geometry" />s and the respective axial <see cref="Geometry" />s, that use <see cref="Geometry.SwapCoords" />.</para>
        /// <para>Rectangular coordinates for the azimuthal angle <c>0</c> and coordinate swapping describe the axis of the aspecular light cone.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// <para>Of matching geometries and their activities.</para>
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetAzimuthal()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                // Azimuthal means a non-zero azimuth; GetInPlane returns exactly the remainder.
                if (Pairs.Keys[i].AzimuthAngle == 0) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all in-plane geometries, those with an azimuth angle of <c>0</c>.
        /// <remarks>
        /// <para>Rectangular coordinates for the azimuthal angle <c>0</c> and coordinate swapping describe the axis of the aspecular light cone.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// <para>Of matching geometries and their activities.</para>
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetInPlane()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (Pairs.Keys[i].AzimuthAngle != 0) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found in the within the upper bound (equal and less) of <see cref="Geometry.GlossAngle" />.
        ///  <remarks>
        /// <para>It's assumed, there exist specular reflections only. All other scattering remissions are captured by the <see cref="GetIndirectDetected" /> or the <see cref="GetDirectDetected" />.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetGlossIncluded()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (!Pairs.Keys[i].GlossIncluded) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found apart from the upper bound (equal and less) of <see cref="Geometry.GlossAngle" />.
        ///  <remarks>
        /// <para>It's assumed, there exist specular reflections only. All other scattering remissions are captured by the <see cref="GetIndirectDetected" /> or the <see cref="GetDirectDetected" />.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetGlossExcluded()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (Pairs.Keys[i].GlossIncluded)  { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found in the indirect detection sector.
        ///  <remarks>
        /// <para>Sometimes <see cref="Restrictions.TotalReflectionAngle" /> lies not beyond the <see cref="Geometry.GlossAngle" />. This seems to be darn annoying and tedious. The <see cref="IndirectDetectionAngle" /> is the threshold, specular resp. scattering reflections become total reflections. Beneath an angle of incidence in-between <see cref="IndirectDetectionAngle" /> and <see cref="Restrictions.TotalReflectionAngle" />, it is unlike to observe total reflections. Further, reflection should not perceived as total reflections in the <see cref="GeometriesBase{T}.GetDirectIlluminated" />.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetIndirectDetected()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (!Pairs.Keys[i].IndirectDetection) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found apart from the indirect detection sector.
        ///  <remarks>
        /// <para>Sometimes <see cref="Restrictions.TotalReflectionAngle" /> lies not beyond the <see cref="Geometry.GlossAngle" />. This seems to be darn annoying and tedious. The <see cref="IndirectDetectionAngle" /> is the threshold, specular resp. scattering reflections become total reflections. Beneath an angle of incidence in-between <see cref="IndirectDetectionAngle" /> and <see cref="Restrictions.TotalReflectionAngle" />, it is unlike to observe total reflections. Further, reflection should not perceived as total reflections in the <see cref="GeometriesBase{T}.GetDirectIlluminated" />.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetDirectDetected()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (Pairs.Keys[i].IndirectDetection) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found in the indirect illumination sector.
        ///  <remarks>
        /// <para>Sometimes <see cref="Restrictions.TotalReflectionAngle" /> lies not beyond the <see cref="Geometry.GlossAngle" />. This seems to be darn annoying and tedious. The <see cref="IndirectIlluminationAngle" /> is the threshold, scattering reflections become total reflections. Beneath an angle of incidence in-between <see cref="IndirectIlluminationAngle" /> and <see cref="Restrictions.TotalReflectionAngle" />, it is unlike to observe total reflections. Further, reflection should not perceived as total reflections in the <see cref="GeometriesBase{T}.GetDirectIlluminated" />.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetIndirectIlluminated()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (!Pairs.Keys[i].IndirectIllumination) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// Enumerates all geometries to be found apart from the indirect illumination sector.
        ///  <remarks>
        /// <para>Sometimes <see cref="Restrictions.TotalReflectionAngle" /> lies not beyond the <see cref="Geometry.GlossAngle" />. This seems to be darn annoying and tedious. The <see cref="GeometriesBase{T}.IndirectIlluminatedAngle" /> is the threshold, scattering reflections become total reflections. Beneath an angle of incidence in-between <see cref="GeometriesBase{T}.IndirectIlluminatedAngle" /> and <see cref="Restrictions.TotalReflectionAngle" />, it is unlike to observe total reflections. Further, reflection should not perceived as total reflections in the <see cref="GeometriesBase{T}.GetDirectIlluminated" />.</para>
        /// </remarks>
        /// </summary>
        /// <returns>
        /// Of matching geometries and their activities.
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetDirectIlluminated()
        {
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (Pairs.Keys[i].IndirectIllumination) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// <para>Enumerates all <see cref="Geometry" />s of this collection, that have the same <paramref name="geo" />.<see cref="Geometry.AspecularAngle" />.</para>
        /// </summary>
        /// <param name="geo"></param>
        /// <returns>
        /// <para>All <see cref="GeometriesBase{T}.Pairs" /> of <c>this</c> <see cref="GeometriesBase{T}" /> and the interference <see cref="GeometriesBase{T}" /> building the interference line defined <paramref name="geo" />, their activities.</para>
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetInterferenceLine(Geometry geo)
        {
            // Equality on the integer aspecular angle; geo itself need not be in this collection.
            int aspecular = geo.AspecularAngle;
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (Pairs.Keys[i].AspecularAngle != aspecular) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        /// <summary>
        /// <para>Enumerates all <see cref="Geometry" />s of this collection, that have the same <paramref name="geo" />.<see cref="Geometry.AngleIn" />.</para>
        /// </summary>
        /// <param name="geo"></param>
        /// <returns>
        /// <para>All <see cref="GeometriesBase{T}.Pairs" /> of <c>this</c> <see cref="GeometriesBase{T}" /> and the incidence <see cref="GeometriesBase{T}" /> building the aspecular line defined <paramref name="geo" />, their activities.</para>
        /// </returns>
        public IEnumerable<KeyValuePair<Geometry, T>> GetAspecularLine(Geometry geo)
        {
            // Equality on the integer incidence angle; geo itself need not be in this collection.
            int angleIn = geo.AngleIn;
            for (int i = 0; i < Pairs.Keys.Count; i += 1)
            {
                if (Pairs.Keys[i].AngleIn != angleIn) { continue; }
                yield return new KeyValuePair<Geometry, T>(Pairs.Keys[i], Pairs.Values[i]);
            }
        }

        #endregion

        #region IEnumerable<KeyValuePair<Geometry,T>>

        public IEnumerator<KeyValuePair<Geometry, T>> GetEnumerator()
        {
            return Pairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Pairs.GetEnumerator();
        }

        protected GeometriesBase(DecodeContext context)
        {
            try
            {
                // The instance is registered with the context before any content is read,
                // presumably so later references in the stream can resolve to it.
                context.Add(this);
                // Format byte 0 is the only layout understood: Int32 count, then count pairs of
                // Geometry and T. Encode writes this same layout.
                var version = context.ReadByte();
                if (version == 0)
                {
                    var pairs = context.ReadInt32();
                    // The known count presizes the list to avoid resizes while decoding.
                    var items = new SortedList<Geometry, T>(pairs);
                    for (int i = 0; i < pairs; ++i)
                    {
                        var key = Geometry.Decode(context);
                        // SortedList.Add throws on a duplicate key, so a stream with repeated
                        // geometries fails to decode.
                        items.Add(key, context.Decode<T>());
                        // Hash must be updated for every decoded key so Is can compare it quickly.
                        Hash ^= key.GetHashCode();
                    }
                    // Pairs is set only after every pair decoded, so a failed decode never leaves
                    // a half-filled list visible.
                    Pairs = items;
                }
                else
                {
                    throw new StreamableException(string.Concat("Version ", version, " of ", GetType().Name, " cannot be un-streamed."))
                    {
                        // The cursor and stream are read by reflection on fields named pos and b
                        // and attached to help locate the unknown version byte.
                        Data = { 
                           { "cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) } ,
                           { "stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) } 
                        }
                    };
                }
            }
            catch (Exception x)
            {
                if (context == null) { throw new ArgumentNullException("context", x); }
                throw;
            }
        }

        public virtual bool Encode(EncodeContext context)
        {
            try
            {
                // A negative index means this instance is not yet in the context. Only then is the
                // full content written; otherwise only the index is written as a back reference.
                int i = context[this];
                context.Write(i);
                if (i < 0)
                {
                    // Registering before writing the content matches the decoding constructor,
                    // which adds itself before reading.
                    context.Add(this);
                    context.Write((byte)0);
                    context.Write(Pairs.Count);
                    foreach (var pair in Pairs)
                    {
                        pair.Key.Encode(context);
                        context.Encode(pair.Value);
                    }
                }
                // Returns true when only a reference was written, false when the full content was
                // written.
                return i >= 0;
            }
            catch (Exception x)
            {
                if (context == null) { throw new ArgumentNullException("context", x); }
                throw;
            }
        }

        public class GeometriesTypeDescriptor : CustomTypeDescriptor
        {
            private readonly GeometriesBase<T> geometries;

            public bool Writable;

            public GeometriesTypeDescriptor(GeometriesBase<T> geometries, bool writable)
            {
                if (geometries == null) { throw new ArgumentNullException("geometries"); }
                this.geometries = geometries;
                Writable = writable;
            }

            public override String GetComponentName()
            {
                return TypeDescriptor.GetComponentName(geometries, true);
            }

            public override object GetPropertyOwner(PropertyDescriptor pd)
            {
                return geometries;
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                // One property per entry, in the collection's sorted order, so property editors
                // show each geometry as its own row.
                var props = new PropertyDescriptor[geometries.Count];
                var i = 0;
                foreach (KeyValuePair<Geometry, T> pair in geometries)
                {
                    props[i++] = new GeometryDescriptor(pair.Key, Writable);
                }
                return new PropertyDescriptorCollection(props);
            }

            public class GeometryDescriptor : PropertyDescriptor
            {
                private readonly Geometry geometry;

                readonly bool writable;

                /// <summary>
                /// The property name is the geometry's ToString, so two geometries with the same
                /// text would give duplicate property names.
                /// </summary>
                public GeometryDescriptor(Geometry geometry, bool writable)
                    : base(geometry.ToString(), new Attribute[] { new DescriptionAttribute(string.Format("The value for geometry: {0}.", geometry.ToString())) })
                {
                    this.geometry = geometry;
                    this.writable = writable;
                }

                public override bool CanResetValue(object component)
                {
                    return writable;
                }

                public override Type ComponentType
                {
                    get { return typeof(GeometriesBase<T>); }
                }

                public override object GetValue(object component)
                {
                    T value;
                    // A component that is not a GeometriesBase<T> makes the as-cast null and
                    // throws NullReferenceException. A missing key gives default(T).
                    return ((component as GeometriesBase<T>).TryGetValue(geometry, out value)) ? value : default(T);
                }

                public override bool IsLocalizable
                {
                    get { return false; }
                }

                public override bool IsReadOnly
                {
                    get { return !writable; }
                }

                public override Type PropertyType
                {
                    get { return typeof(T); }
                }

                public override void ResetValue(object component)
                {
                    var geometries = component as GeometriesBase<T>;
                    // Silently ignored unless the descriptor is writable and the key exists, so no
                    // new entry is created through the editor.
                    if (geometries == null || !writable || !geometries.ContainsKey(geometry)) return;
                    geometries[geometry] = default(T);
                }

                public override void SetValue(object component, object value)
                {
                    var geometries = component as GeometriesBase<T>;
                    if (geometries == null || !writable || !geometries.ContainsKey(geometry)) return;
                    // The cast throws InvalidCastException if value is not a T.
                    geometries[geometry] = (T)value;
                }

                public override bool ShouldSerializeValue(object component)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// This immutable <see cref="List{T}" /> locates the <see cref="DebugView.items" /> in the Visual Studio's Debug window.
        /// </summary>
        /// <remarks>
        /// Watch the <see cref="DebuggerTypeProxyAttribute" /> and the <see cref="DebuggerBrowsableAttribute" /> for items property and the private readonly field of this class.
        /// </remarks>
        [DebuggerDisplay("Count = {geometries.Count}")]
        internal class DebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly GeometriesBase<T> geometries;

            public DebugView(GeometriesBase<T> geometries)
            {
                this.geometries = geometries;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public DebugViewRootHiddenGeometry<T>[] items
            {
                get
                {
                    var ary = new DebugViewRootHiddenGeometry<T>[geometries.Count];
                    int i = 0;
                    foreach (var pair in geometries)
                    {
                        ary[i++] = new DebugViewRootHiddenGeometry<T>(pair.Key, pair.Value);
                    }

                    // Ordered by AspecularAngle alone; Array.Sort is not stable, so items with
                    // equal aspecular angles may appear in any order, unlike the full sort of
                    // Pairs.
                    Array.Sort(ary, (left, right) =>
                    {
                        var g = left.Geometry; var a = g.AspecularAngle;
                        g = right.Geometry; return a.CompareTo(g.AspecularAngle);
                    });

                    return ary;
                }
            }
        }

        #endregion

        public virtual void Add(KeyValuePair<Geometry, T> item)
        {
            throw new NotSupportedException("A GeometriesBase<T> doesn't support item addition.");
        }

        public virtual void Clear()
        {
            throw new NotSupportedException("A GeometriesBase<T> doesn't support item removal.");
        }

        public virtual bool Remove(KeyValuePair<Geometry, T> item)
        {
            throw new NotSupportedException("A GeometriesBase<T> doesn't support item removal.");
        }


        public virtual void Add(Geometry key, T value)
        {
            throw new NotSupportedException("A GeometriesBase<T> doesn't support item addition.");
        }

        public virtual bool Remove(Geometry key)
        {
            throw new NotSupportedException("A GeometriesBase<T> doesn't support item removal.");
        }
    }

    #endregion
}
