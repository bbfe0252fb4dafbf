using System;
using System.Collections.Generic;



namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// A value relationship.
	/// </summary>
	/// <typeparam name="T">The type of value.</typeparam>
	public struct Relation<T> where T : IComparable<T>
	{
		/// <summary>
		/// Initialize a value relationship.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="child">The child.</param>
		public Relation(T parent, T child)
		{
			this.Parent = parent;
			this.Child = child;
		}
		
		
		//Members:
		public readonly T Parent, Child;
		
		
		#region Methods
		
			#region Find
			
				/// <summary>
				/// Get the parents of a specified child.
				/// </summary>
				/// <param name="relations">The candidates.</param>
				/// <param name="child">The child.</param>
				/// <returns>The parents.</returns>
				public static IEnumerable<T> GetParents(IEnumerable<Relation<T>> relations, T child)
				{
					foreach (Relation<T> relation in relations)
					{
						if (relation.Child.CompareTo(child) == 0)
						{
							yield return relation.Parent;
						}
					}
				}
				
				/// <summary>
				/// Get the children of a specified parent.
				/// </summary>
				/// <param name="relations">The candidates.</param>
				/// <param name="parent">The parent.</param>
				/// <returns>The children.</returns>
				public static IEnumerable<T> GetChilds(IEnumerable<Relation<T>> relations, T parent)
				{
					foreach (Relation<T> relation in relations)
					{
						if (relation.Parent.CompareTo(parent) == 0)
						{
							yield return relation.Child;
						}
					}
				}
				
				/// <summary>
				/// Find the formula parents of a relation.
				/// </summary>
				/// <param name="relations">The candidates.</param>
				/// <param name="item">The target child.</param>
				/// <returns>The root parents of the formula</returns>
				public static IEnumerable<T> GetRoots(IEnumerable<Relation<T>> relations, T item)
				{
					List<Relation<T>> r = new List<Relation<T>>(relations);
					List<T> roots = new List<T>();
					
					// One more than the relation count caps recursion depth, so a cyclic relation set stops
					// instead of overflowing the stack.
					getRoots(r, roots, item, r.Count + 1);
					
					clearDuplicates(ref roots);
					
					return roots;
				}
					private static void getRoots(IList<Relation<T>> r, ICollection<T> roots, T item, Int32 level)
					{
						if (level > 0)
						{
							Int32 recurred = roots.Count;
							
							for (Int32 i = 0; i < r.Count; i++)
							{
								T child = r[i].Child;
								if (child.CompareTo(item) == 0)
								{
									// Roots reached by several paths are added more than once;
									// clearDuplicates removes them afterwards.
									getRoots(r, roots, r[i].Parent, level - 1);
								}
							}
							
							// An item with no parents reached adds nothing below it and so is
							// itself a root. When the depth cap runs out, nothing is added for
							// that path.
							if (recurred == roots.Count)
							{
								roots.Add(item);
							}
						}
					}
				
				/// <summary>
				/// Get all values related to the source formula.
				/// </summary>
				/// <param name="relations">The container of relations.</param>
				/// <param name="item">The target source.</param>
				/// <returns>All values relying on or related to the root source.</returns>
				public static IEnumerable<T> GetLeaves(IEnumerable<Relation<T>> relations, T item)
				{
					List<Relation<T>> r = new List<Relation<T>>(relations);
					List<T> leaves = new List<T>();
					
					getLeaves(r, leaves, item, r.Count + 1);
					clearDuplicates(ref leaves);
					
					return leaves;
				}
					private static void getLeaves(IList<Relation<T>> r, ICollection<T> leaves, T item, Int32 level)
					{
						if (level > 0)
						{
							Int32 recurred = leaves.Count;
							
							for (Int32 i = 0; i < r.Count; i++)
							{
								T parent = r[i].Parent;
								if (parent.CompareTo(item) == 0)
								{
									getLeaves(r, leaves, r[i].Child, level - 1);
								}
							}
							
							if (recurred == leaves.Count)
							{
								leaves.Add(item);
							}
						}
					}
				
				private static void clearDuplicates(ref List<T> items)
				{
					// Sorting puts equal values next to each other so one compacting pass removes
					// duplicates. For example 3, 1, 3, 2 sorts to 1, 2, 3, 3 and compacts to 1, 2,
					// 3.
					items.Sort();
					
					Int32 valid = 0, invalid = 1;
					// An empty list never enters the loop and is left unchanged.
					while (invalid < items.Count)
					{
						if (items[invalid].CompareTo(items[valid]) != 0)
						{
							// Copies the next distinct value down over the compacted prefix;
							// invalid is not advanced, so the next pass sees the copy as equal and
							// skips it.
							items[++valid] = items[invalid];
						}
						else
						{
							invalid++;
						}
					}
					
					if (valid < (invalid - 1))
					{
						items.RemoveRange(valid + 1, items.Count - (valid + 1));
					}
				}
			#endregion
		
			#region Link
			/// <summary>
			/// Links a list of value relations into a structure.
			/// </summary>
			/// <param name="relations">The relations to link.</param>
			/// <returns>Linked nodes.</returns>
			public static List<MultiLink<T>> Link(IEnumerable<Relation<T>> relations)
			{
				Dictionary<T, MultiLink<T>> linked = new Dictionary<T, MultiLink<T>>();
				
				foreach (Relation<T> relation in relations)
				{
					MultiLink<T> temp;
					
					// Each distinct value gets one shared node, so relations naming the same value
					// connect through it.
					if (!linked.TryGetValue(relation.Parent, out temp))
					{
						linked.Add(relation.Parent, new MultiLink<T>(relation.Parent));
					}
					
					if (!linked.TryGetValue(relation.Child, out temp))
					{
						linked.Add(relation.Child, new MultiLink<T>(relation.Child));
					}
					
					// Duplicate relations add the same link again, so a node can list a child or
					// parent more than once.
					linked[relation.Parent].Children.Add(linked[relation.Child]);
					linked[relation.Child].Parents.Add(linked[relation.Parent]);
				}
				
				return new List<MultiLink<T>>(linked.Values);
			}
			#endregion
		#endregion
	}
}
