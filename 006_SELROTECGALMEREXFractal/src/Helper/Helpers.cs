#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

#endregion

namespace SELROTEC.GALMEREX.Fractal.Helper
{
    /// <summary>
    /// Some helper methods and fields
    /// </summary>
    internal static class Helpers
    {
        /// <summary>
        /// An empty array of <see cref="Type" />.
        /// </summary>
        internal static Type[] EmptyTypes = new Type[0];

        /// <summary>
        /// An empty array of <see cref="Object" />.
        /// </summary>
        internal static object[] EmptyInstances = new object[0];

        /// <summary>
        /// Test, if an object can be serialized
        /// </summary>
        /// <param name="obj">The Object to test</param>
        public static void TestSerializable(Object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
#pragma warning disable SYSLIB0011 // a serialisability test through BinaryFormatter, as written
                BinaryFormatter formatter = new BinaryFormatter();
#pragma warning restore SYSLIB0011
                // Throws SerializationException when obj's graph holds a type not marked
                // serializable. The bytes are discarded, so this serves only as a check.
                formatter.Serialize(stream, obj);
            }
        }
    }

    /// <summary>
    /// <see cref="DebuggerDisplayAttribute" /> used by debugger.
    /// </summary>
    [DebuggerDisplay("{item}", Name = "[{id,nq}]")]
    internal class DebugViewRootHidden<T, U>
    {
        public DebugViewRootHidden(T id, U item)
        {
            this.id = id;
            this.item = item;
        }

        /// <summary>
        /// Hidden as a row but still read by the Name expression; nq shows it without quotes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T id;

        /// <summary>
        /// RootHidden shows item's members in place of a row for the wrapper.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public readonly U item;
    }
    /// <summary>
    /// <see cref="DebuggerDisplayAttribute" /> used by debugger.
    /// </summary>
    [DebuggerDisplay("{item}", Name = "[{Geometry.AspecularAngle}°]")]
    internal class DebugViewRootHiddenGeometry<T>
    {
        public DebugViewRootHiddenGeometry(Geometry geo, T item)
        {
            this.Geometry = geo;
            this.item = item;
        }

        /// <summary>
        /// The Name expression reads Geometry.AspecularAngle to label the row in degrees.
        /// </summary>
        public readonly Geometry Geometry;

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public readonly T item;
    }

    /// <summary>
    /// <see cref="DebuggerDisplayAttribute" /> used by debugger.
    /// </summary>
    [DebuggerDisplay("Count = {items.Count}", Name = "[{id,nq}]")]
    internal class DebugViewRootHiddenList<T, U>
    {
        public DebugViewRootHiddenList(T id, System.Collections.Generic.IList<U> items)
        {
            this.id = id;
            this.items = items;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T id;

        /// <summary>
        /// The summary row shows items.Count, and the elements are listed directly beneath it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public readonly System.Collections.Generic.IList<U> items;
    }
}
