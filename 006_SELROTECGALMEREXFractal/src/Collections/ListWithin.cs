/*
 * Gathers integer items by distance for a caller that feeds candidates through IAddDistancedIndex.
 * ListWithin keeps every item within a fixed radius, in the order the items arrive.
 * ListBetweenWithin keeps its items sorted by ascending distance and always keeps items until it
 * holds a minimum count, whatever the radius. It caps the count at a maximum and, once full, sets
 * its radius to the farthest kept distance. The four small subclasses only choose bounds for
 * ListBetweenWithin. Limits are stored squared, so distances passed to Add are compared on that
 * squared scale, and Reset empties a list so it can be used again.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Collections
{
	public class ListWithin : List<int>, IAddDistancedIndex
	{
		private readonly double limit;
		private bool identicals;

		public ListWithin(double limit, bool identicals)
		{
			// Equality check later yields faster check!
			this.limit = limit * limit;
			this.identicals = identicals;
		}

		public void Add(double distance, int item)
		{
			// When identicals is off, a zero distance is dropped even though it lies within any
			// non-negative limit.
			if (!identicals && distance == 0)
			{
				return;
			}
			if (distance <= limit)
			{
				Add(item);
			}
		}

		public bool AddBlindly(IEnumerable<int> items)
		{
			// The items carry no distance, so zero-distance ones cannot be screened out; when
			// identicals is off, nothing is added and false is returned.
			if (!identicals)
			{
				return false;
			}
			AddRange(items);
			return true;
		}

		public void Reset()
		{
			Clear();
		}

		public double Limit
		{
			get { return Math.Sqrt(limit); }
		}

		public bool DynamicLimit
		{
			// The radius here is fixed; Add never changes it.
			get { return false; }
		}

		public bool Identicals
		{
			get { return identicals; }
			set { identicals = value; }
		}
	}

	public class ListMinimum : ListBetweenWithin
	{
		/// <summary>
		/// An infinite radius and a range reaching Int32.MaxValue make capacityMax equal
		/// Int32.MaxValue, so DynamicLimit is false and every item is accepted.
		/// </summary>
		public ListMinimum(int capacityMin, bool identicals)
			: base(Double.PositiveInfinity, identicals, capacityMin, Int32.MaxValue - capacityMin)
		{ }
	}

	public class ListMaximum : ListBetweenWithin
	{
		/// <summary>
		/// With a zero minimum and an infinite radius, the list keeps the capacityMax nearest items
		/// and its radius is reset each time it is full.
		/// </summary>
		public ListMaximum(int capacityMax, bool identicals)
			: base(Double.PositiveInfinity, identicals, 0, capacityMax)
		{ }
	}

	public class ListMinimumWithin : ListBetweenWithin
	{
		public ListMinimumWithin(double limit, bool identicals, int capacityMin)
			: base(limit, identicals, capacityMin, Int32.MaxValue - capacityMin)
		{ }
	}

	public class ListMaximumWithin : ListBetweenWithin
	{
		public ListMaximumWithin(double limit, bool identicals, int capacityMax)
			: base(limit, identicals, 0, capacityMax)
		{ }
	}

	public class ListBetweenWithin : List<ListBetweenWithin.DistancedIndex>, IAddDistancedIndex
	{
		private readonly int capacityMin;
		private readonly int capacityMax;
		private double limit;
		private readonly double originalLimit;
		private bool identicals;

		/// <summary>
		/// For small ranges the initial List capacity is one past capacityMax, leaving room for the
		/// insert that comes before trimming; for example, min 2 and range 3 give 6. Larger ranges
		/// start at 128.
		/// </summary>
		public ListBetweenWithin(double limit, bool identicals, int capacityMin, int capacityRange)
			: base(capacityRange < 128 ? capacityMin + capacityRange + 1 : 128)
		{
			if (capacityMin < 0)
			{
				throw new ArgumentOutOfRangeException("capacityMin", capacityMin, "Minimum capacity capacityMin must be positive.");
			}
			if (capacityRange < 0)
			{
				throw new ArgumentOutOfRangeException("capacityRange", capacityRange, "Capacity range capacityRange must exceed zero.");
			}
			this.capacityMin = capacityMin;
			capacityMax = capacityMin + capacityRange;

			// Equality check later yields faster check!
			originalLimit = this.limit = limit * limit;
			this.identicals = identicals;
		}

		/// <summary>
		/// Trace with capacityMin 0, capacityMax 3 and kept distances 1, 4, 9: adding 2 inserts it
		/// at index 1, the 9 is trimmed, and the limit becomes 4, so later distances above 4 are
		/// rejected by the first check.
		/// </summary>
		public void Add(double distance, int item)
		{
			// Add only if needed.
			if (Count >= capacityMin && distance > limit)
			{
				return;
			}
			// Take out identical (to avoid duplicate results).
			if (distance == 0 ? identicals : (Count < capacityMin || distance <= limit))
			{
				// At this point a nonzero distance always meets the condition above, because the
				// first check already let it through; only a zero distance depends on identicals.
				int i = 0;
				// The scan stops at the first entry that is not nearer than distance, so a new
				// item goes ahead of existing items at the same distance.
				while (i < Count && this[i].Distance < distance)
				{
					++i;
				}
				// Insert at ordered position such: Distance[pos-1] < distance <= Distance[pos]
				Insert(i, new DistancedIndex(distance, item));
				// Remove furthest excess element:
				while (Count > capacityMax)
				{
					RemoveAt(Count - 1);
				}
				// Update limit (if and only if list is full).
				if (Count == capacityMax)
				{
					// The farthest kept distance becomes the new squared radius, which Reset later
					// restores to the value given to the constructor.
					limit = this[Count - 1].Distance;
				}
			}
		}

		public bool AddBlindly(IEnumerable<int> items)
		{
			if (DynamicLimit)
			{
				return false;
			}
			foreach (int i in items)
			{
				// Each item is added at the current limit itself, which passes the distance check;
				// a zero limit makes the distance zero, so the item then depends on identicals.
				Add(limit, i);
			}
			return true;
		}

		public void Reset()
		{
			Clear();
			limit = originalLimit;
		}

		public double Limit
		{
			get { return Math.Sqrt(limit); }
		}

		public bool DynamicLimit
		{
			// This is true whenever a maximum below Int32.MaxValue exists, since Add then rewrites
			// the radius each time the list fills.
			get { return capacityMax < Int32.MaxValue; }
		}

		public bool Identicals
		{
			get { return identicals; }
			set { identicals = value; }
		}

		public List<int> ToList()
		{
			// Drops the distances and returns the items in ascending distance order.
			var list = new List<int>(Count);
			foreach (var item in this)
			{
				list.Add(item.Item);
			}
			return list;
		}

		public class DistancedIndex
		{
			public double Distance;
			public int Item;

			public DistancedIndex(double distance, int item)
			{
				this.Distance = distance;
				this.Item = item;
			}
		}
	}
}
