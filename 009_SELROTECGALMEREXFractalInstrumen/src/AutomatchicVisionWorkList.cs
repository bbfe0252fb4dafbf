/*
 * Exposes a typed list of AutomatchicVisionWorkListItem through the non-generic IWorkList
 * interface. Members that take IWorkListItem accept only this item type: Add, Insert and the
 * indexer setter throw for any other type or null, and lookups and Remove return -1 or false.
 * These members hide the List<T> ones with new, so callers that hold the list as
 * List<AutomatchicVisionWorkListItem> use the base methods instead.
 */
using ColorResearch.Drivers.AutomatchicVision;
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class AutomatchicVisionWorkList : List<AutomatchicVisionWorkListItem>, IWorkList
    {
        public int IndexOf(IWorkListItem item)
        {
            if (item == null) return -1;
            if (item is AutomatchicVisionWorkListItem) return base.IndexOf(item as AutomatchicVisionWorkListItem);
            return -1;
        }

        public new void Insert(int index, IWorkListItem item)
        {
            // A null item also fails the is test, so it is rejected here.
            if (!(item is AutomatchicVisionWorkListItem)) throw new ArgumentException("item must be of type AutomatchicVisionWorkListItem");
            base.Insert(index, item as AutomatchicVisionWorkListItem);
        }

        public new IWorkListItem this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                if (!(value is AutomatchicVisionWorkListItem)) throw new ArgumentException("item must be of type AutomatchicVisionWorkListItem");
                base[index] = value as AutomatchicVisionWorkListItem;
            }
        }

        public new void Add(IWorkListItem item)
        {
            // The error message names a different item type than the one checked.
            if (!(item is AutomatchicVisionWorkListItem)) throw new ArgumentException("item must be of type AM6iWorkListItem");
            base.Add(item as AutomatchicVisionWorkListItem);
        }

        public bool Contains(IWorkListItem item)
        {
            if (!(item is AutomatchicVisionWorkListItem)) return false;
            return base.Contains(item as AutomatchicVisionWorkListItem);
        }

        /// <summary>
        /// There is no bounds check here. A target array that is too short throws
        /// IndexOutOfRangeException partway through, after some items are already copied.
        /// </summary>
        public void CopyTo(IWorkListItem[] array, int arrayIndex)
        {
            foreach (IWorkListItem workListItem in this)
            {
                array[arrayIndex++] = workListItem;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(IWorkListItem item)
        {
            if (item == null) return false;
            if (!(item is AutomatchicVisionWorkListItem)) return false;
            return base.Remove(item as AutomatchicVisionWorkListItem);
        }

        public new IEnumerator<IWorkListItem> GetEnumerator()
        {
            // Covariance turns the typed enumerator into IEnumerator<IWorkListItem>.
            return base.GetEnumerator();
        }
    }
}
