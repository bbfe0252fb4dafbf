using System;
using System.Collections;
using System.Collections.Generic;



namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Stores a linked list with multiple connections.
	/// </summary>
	/// <typeparam name="T">The type of value.</typeparam>
	public class MultiLink<T>
	{
		public T Item;
		
		public MultiLink(T item)
		{
			this.Children = new List<MultiLink<T>>();
			this.Parents = new List<MultiLink<T>>();
			
			this.Item = item;
		}
		
		
		#region Properties
		
			/// <summary>
			/// The children of the list.
			/// </summary>
			public List<MultiLink<T>> Children
			{
				get;
				private set;
			}
			
			/// <summary>
			/// The parents of the list.
			/// </summary>
			public List<MultiLink<T>> Parents
			{
				get;
				private set;
			}
		#endregion
	

		#region Unlink
		
			/// <summary>
			/// Delinks a node structure into multiple nodes.
			/// </summary>
			/// <param name="links">The links to unlink.</param>
			/// <returns>Relations matching the link structure.</returns>
			public static List<Relation<U>> UnLink<U>(MultiLink<U> links) where U : IComparable<U>
			{
				List<Relation<U>> relations = new List<Relation<U>>();
				SortedList<U, Boolean> marked = new SortedList<U, Boolean>();
				
				// The marked list makes each item visited once, so cycles and shared nodes do not
				// recurse forever; duplicate item values in the graph are treated as one node.
				unLink(relations, marked, links);
				
				return relations;
			}
			
			private static void unLink<U>(List<Relation<U>> relations, SortedList<U, Boolean> marked, MultiLink<U> link) where U : IComparable<U>
			{
				marked.Add(link.Item, true);
				
				foreach (MultiLink<U> child in link.Children)
				{
					// The graph is walked in both directions, so relations are gathered for
					// every node reachable through either children or parents.
					relations.Add(new Relation<U>(link.Item, child.Item));
					if (!marked.ContainsKey(child.Item))
					{
						unLink(relations, marked, child);
					}
				}
				
				foreach (MultiLink<U> parent in link.Parents)
				{
					if (!parent.Children.Contains(link))
						relations.Add(new Relation<U>(parent.Item, link.Item));
					if (!marked.ContainsKey(parent.Item))
					{
						unLink(relations, marked, parent);
					}
				}
			}
		#endregion
	}
}
