/*
 * Exposes the tree of T arrays as a writable list. Insert puts an item into Items and a zero into
 * each parallel list L, H, D and R at the same index, and the indexer setter replaces an item
 * between LinkOut and LinkIn calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;

namespace SELROTEC.GALMEREX.Fractal.Collections {
    [DebuggerDisplay("Count = {Count}, Depth <= {Depth}, Cost = {Cost}")]
    public abstract class gkdTreeList<T> : gkdTree<T>, IList<T[]> where T : IComparable<T> {
        protected gkdTreeList() : base() { }
        protected gkdTreeList(int capacity) : base(capacity) { }
        protected gkdTreeList(IList<T[]> items) : base(items) { }

        public void Add(params T[] item) {
            AddInternal(item);
        }

        [CLSCompliant(false)]
        public void CopyTo(T[][] array, int arrayIndex) {
            Items.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly {
	        get { return false; }
        }

        public bool Remove(T[] item) {
            var index = IndexOf(item);
	        if (index == -1) return false;
            RemoveAt(index);
            return true;
        }

        public void Insert(int index, T[] item) {
			// The null check runs before any list changes, so a rejected item leaves Items and the
			// parallel lists the same length.
			if (item == null) throw new ArgumentNullException("item");
			Items.Insert(index, item);
			L.Insert(index, 0);
            H.Insert(index, 0);
            D.Insert(index, (byte)0);
			R.Insert(index, 0.0);
            // LinkAdjust runs after all five lists have grown and before LinkIn links the new
            // index.
            LinkAdjust(index, 1);
            LinkIn(index);
        }

        public T[] this[int index] {
            get { return Items[index]; }
            // LinkOut sees the old item before it is overwritten.
            set { LinkOut(index); Items[index] = value; LinkIn(index); }
        }

        public IEnumerable<T[]> this[IEnumerable<int> indices] {
            get { return SelectItems(indices); }
        }

        private IEnumerable<T[]> SelectItems(IEnumerable<int> indices) {
            // Evaluation is lazy, so a bad index throws only when the result is enumerated.
            foreach (var index in indices) yield return Items[index];
        }
	}
}
