/*
 * Adapts a List of AM6iWorkListItem to the general IWorkList interface. The interface-typed
 * members accept any IWorkListItem, but writes of any other type throw ArgumentException and
 * lookups report not-found. Reads return the stored items typed as IWorkListItem. Each item
 * carries a name, an optional measurement and an optional identifier.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System;
    using System.Collections.Generic;
    using SELROTEC.GALMEREX.Fractal.Data;

    public class AM6iWorkList : List<AM6iWorkListItem>, IWorkList
    {
        /// <summary>
        /// A null item or an item of another type yields -1 instead of an exception, as
        /// List.IndexOf does for an absent item.
        /// </summary>
        public int IndexOf(IWorkListItem item)
        {
            if (item == null) return -1;
            if (item is AM6iWorkListItem)
                return base.IndexOf(item as AM6iWorkListItem);
            return -1;
        }

        public void Insert(int index, IWorkListItem item)
        {
            if (!(item is AM6iWorkListItem))
                throw new ArgumentException("item must be of type AM6iWorkListItem");
            base.Insert(index, item as AM6iWorkListItem);
        }

        public IWorkListItem this[int index]
        {
            get { return base[index]; }
            set
            {
                // A null value fails the type test as well, so it is rejected with
                // ArgumentException rather than stored.
                if (!(value is AM6iWorkListItem))
                    throw new ArgumentException("item must be of type AM6iWorkListItem");
                base[index] = value as AM6iWorkListItem;
            }
        }

        public void Add(IWorkListItem item)
        {
            if (!(item is AM6iWorkListItem))
                throw new ArgumentException("item must be of type AM6iWorkListItem");
            base.Add(item as AM6iWorkListItem);
        }

        public bool Contains(IWorkListItem item)
        {
            if (!(item is AM6iWorkListItem)) return false;
            return base.Contains(item as AM6iWorkListItem);
        }

        /// <summary>
        /// Copies the items in list order starting at arrayIndex; if the array is too short, the
        /// indexer throws after the earlier elements have already been written.
        /// </summary>
        public void CopyTo(IWorkListItem[] array, int arrayIndex)
        {
            foreach (var i in this)
                array[arrayIndex++] = i;
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(IWorkListItem item)
        {
            if (item == null) return false;
            if (!(item is AM6iWorkListItem)) return false;
            return base.Remove(item as AM6iWorkListItem);
        }

        /// <summary>
        /// Hides List.GetEnumerator, so callers using this type enumerate IWorkListItem; the list's
        /// enumerator is boxed and viewed through IEnumerator covariance.
        /// </summary>
        public new IEnumerator<IWorkListItem> GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }

    public class AM6iWorkListItem : IWorkListItem, INamed
    {
        protected AM6iMeasurement _measurement;

        /// <summary>
        /// For derived types; unlike the public measurement constructor, it allows a null
        /// measurement.
        /// </summary>
        protected AM6iWorkListItem(string name,
            AM6iMeasurement measurement, int? identifier)
        {
            Name = name;
            _measurement = measurement;
            Identifier = identifier;
        }

        public AM6iWorkListItem(string name) : this(name, null, null)
        { }

        /// <summary>
        /// Name is copied from the measurement once, so a later rename of the measurement is not
        /// reflected here.
        /// </summary>
        public AM6iWorkListItem(AM6iMeasurement measurement, int? identifier)
        {
            if (measurement == null)
                throw new ArgumentNullException("measurement");
            Name = measurement.Name;
            _measurement = measurement;
            Identifier = identifier;
        }

        public IMeasurement Measurement
        {
            get { return _measurement; }
        }

        public string Name { get; protected set; }

        public int? Identifier { get; protected set; }
    }
}
