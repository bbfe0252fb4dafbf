/*
 * Keeps the indices 0 to count-1 in a reorderable doubly linked order, held as parallel next and
 * previous lists where -1 marks either end. Items can be moved to the front or back, swapped with
 * a neighbour, placed after another item or removed, and Grow appends a new index at the back.
 */
namespace SELROTEC.GALMEREX.Fractal.Collections
{
	internal struct PriorityIndex
	{
		private readonly System.Collections.Generic.List<int> next;
		private readonly System.Collections.Generic.List<int> previous;
		private int first;
		private int last;


		/// <summary>
		/// Starts in index order: for count 3, next becomes [1,2,-1] and previous [-1,0,1]. Count
		/// must be at least one, because next[last] is written.
		/// </summary>
		public PriorityIndex (int count)
		{
			next = new System.Collections.Generic.List<int>(count);
			for (int i = 0; i < count;)
				next.Add(++i);

			previous = new System.Collections.Generic.List<int>(count);
			for (int i = 0; i < count; i++)
				previous.Add(i - 1);

			first = 0;
			last = count - 1;
			next[last] = -1;
		}


		public int Next (int current)
		{
			return next[current];
		}

		public int Previous (int current)
		{
			return previous[current];
		}


		public int First ()
		{
			return first;
		}

		public int Last ()
		{
			return last;
		}



		public void MoveDown (int index)
		{
			if (index == last)
				return;


			swap(index, next[index]);
		}

		public void MoveUp (int index)
		{
			if (index == first)
				return;


			swap(previous[index], index);
		}

		/// <summary>
		/// Swaps a with its successor b, so bprev,a,b becomes bprev,b,a. next[a] must be read from
		/// next[b] before next[b] is overwritten.
		/// </summary>
		private void swap (int a, int b)
		{
			int bprev = previous[a];
			if (b == last)
				last = a;
			else
				previous[next[b]] = a;
			previous[b] = bprev;
			previous[a] = b;

			if (a == first)
				first = b;
			else
				next[bprev] = b;
			next[a] = next[b];
			next[b] = a;
		}


		public void MoveFirst (int index)
		{
			if (index == first)
				return;


			Remove(index);

			previous[first] = index;
			previous[index] = -1;
			next[index] = first;
			first = index;
		}

		public void MoveLast (int index)
		{
			if (index == last)
				return;


			Remove(index);

			next[last] = index;
			next[index] = -1;
			previous[index] = last;
			last = index;
		}

		public void MoveAfter (int index, int current)
		{
			if (index == current)
				return;

			if (next[current] == index)
				return;

			// Routed to MoveLast because the splice below writes previous[next[current]], which
			// would be previous[-1] at the end.
			if (current == last)
			{
				MoveLast(index);
				return;
			}

			if (next[index] == current)
			{
				MoveDown(index);
				return;
			}


			Remove(index);

			next[index] = next[current];
			previous[next[current]] = index;
			next[current] = index;
			previous[index] = current;
		}


		/// <summary>
		/// Unlinks the item but leaves its own next and previous entries as they were, so Next on a
		/// removed item still returns its old successor.
		/// </summary>
		public void Remove (int index)
		{
			if (index == first)
			{
				first = next[index];
				if (first != -1)
					previous[first] = -1;
			}
			else
				next[previous[index]] = next[index];

			if (index == last)
			{
				last = previous[index];
				if (last != -1)
					next[last] = -1;
			}
			else
				previous[next[index]] = previous[index];
		}

		public void Grow ()
		{
			next[last] = next.Count;
			next.Add(-1);
			previous.Add(last);
			last = next[last];
		}
	}
}
