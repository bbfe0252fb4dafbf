namespace SELROTEC.GALMEREX.Fractal.Instruments
{
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// Automatchic3 worklist.
   /// </summary>
   /// <seealso cref="System.Collections.Generic.List&lt;SELROTEC.GALMEREX.Fractal.Instruments.AM3WorkListItem&gt;" />
   /// <seealso cref="IWorkList" />
   public class AM3WorkList : List<AM3WorkListItem>, IWorkList
   {
      /// <summary>
      /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1" />.
      /// </summary>
      /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1" />.</param>
      /// <returns>
      /// The index of <paramref name="item" /> if found in the list; otherwise, -1.
      /// </returns>
      public int IndexOf(IWorkListItem item)
      {
         // A null item is reported as missing rather than passed to the base list.
         if (item is null)
         {
            return -1;
         }

         if (item is AM3WorkListItem)
         {
            // Only AM3 items can be in the list; any other item type always gives -1.
            return base.IndexOf(item as AM3WorkListItem);
         }

         return -1;
      }

      /// <summary>
      /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1" /> at the specified index.
      /// </summary>
      /// <param name="index">The zero-based index at which <paramref name="item" /> should be inserted.</param>
      /// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1" />.</param>
      /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="index" /> is not a valid index in the <see cref="T:System.Collections.Generic.IList`1" />.</exception>
      /// <exception cref="System.ArgumentException">Must be AM3WorkListItem;item</exception>
      /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.IList`1" /> is read-only.</exception>
      public void Insert(int index, IWorkListItem item)
      {
         if (item is AM3WorkListItem)
         {
            base.Insert(index, item as AM3WorkListItem);
            return;
         }

         // Any item that is not an AM3WorkListItem is rejected, null included.
         throw new ArgumentException("item must be of type AM6iWorkListItem");
      }

      /// <summary>
      /// Gets or sets the <see cref="IWorkListItem"/> at the specified index.
      /// </summary>
      /// <value>
      /// The <see cref="IWorkListItem"/>.
      /// </value>
      /// <param name="index">The index.</param>
      /// <returns></returns>
      /// <exception cref="System.ArgumentException">Must be AM3WorkListItem;value</exception>
      public new IWorkListItem this[int index]
      {
         // Hides the typed indexer, so callers holding an AM3WorkList see IWorkListItem; setting
         // checks the type at run time.
         get { return base[index]; }
         set
         {
            if (value is AM3WorkListItem)
            {
               base[index] = value as AM3WorkListItem;
               return;
            }

            // Setting null also throws, since null fails the type test.
            throw new ArgumentException("item must be of type AM3WorkListItem");
         }
      }

      /// <summary>
      /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
      /// </summary>
      /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
      /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.</exception>
      public void Add(IWorkListItem item)
      {
         if (item is AM3WorkListItem)
         {
            base.Add(item as AM3WorkListItem);
            return;
         }

         // Rejected items never enter the list, which keeps every stored item an AM3WorkListItem.
         throw new ArgumentException("item must be of type AM3WorkListItem");
      }

      /// <summary>
      /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
      /// </summary>
      /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
      /// <returns>
      /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false.
      /// </returns>
      public bool Contains(IWorkListItem item)
      {
         if (item is AM3WorkListItem)
         {
            return base.Contains(item as AM3WorkListItem);
         }

         // Items of other types are never stored, so they are reported as absent.
         return false;
      }

      /// <summary>
      /// Copies to.
      /// </summary>
      /// <param name="array">The array.</param>
      /// <param name="arrayIndex">Index of the array.</param>
      public void CopyTo(IWorkListItem[] array, int arrayIndex)
      {
         // No bounds check beforehand: if the array is too short, the copy stops partway with an
         // exception and leaves the items already written.
         foreach (var item in this)
         {
            array[arrayIndex++] = (item as IWorkListItem);
         }
      }

      /// <summary>
      /// Gets a value indicating whether this <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
      /// </summary>
      /// <value>
      /// true if the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only; otherwise, false.
      /// </value>
      public bool IsReadOnly
      {
         get { return false; }
      }

      /// <summary>
      /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1" />.
      /// </summary>
      /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
      /// <returns>
      /// true if <paramref name="item" /> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false. This method also returns false if <paramref name="item" /> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1" />.
      /// </returns>
      public bool Remove(IWorkListItem item)
      {
         // Null cannot match a stored item and is not passed on to the base list.
         if (item is null)
         {
            return false;
         }

         if (item is AM3WorkListItem)
         {
            return base.Remove(item as AM3WorkListItem);
         }

         return false;
      }

      /// <summary>
      /// Returns an enumerator that iterates through the collection.
      /// </summary>
      /// <returns>
      /// An enumerator that can be used to iterate through the collection.
      /// </returns>
      public new IEnumerator<IWorkListItem> GetEnumerator()
      {
         // Hides the typed enumerator; foreach over an AM3WorkList variable yields IWorkListItem.
         return base.GetEnumerator();
      }
   }
}
