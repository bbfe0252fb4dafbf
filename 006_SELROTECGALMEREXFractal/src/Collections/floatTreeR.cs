using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Collections
{
	public class floatTreeR : floatTree
	{
		/* Class: floatTreeR
		 * 
		 * Search tree optimized for nearest searches.
		 * Each node can have its own amount of coordinates, the first one being its radius.
		 * Coordinates and ranges of each node or subtree can be arbitrarily weighted or normalized.
		 * Weighted euclidean distance is used for comparison.
		 * 
		 * */

		/* Constructor: floatTreeR
		 * 
		 * Creates a new tree.
		 * 
		 * */
		public floatTreeR()
			: base()
		{
			MinSize = 2;
		}

		/* Constructor: floatTreeR (int)
		 * 
		 * Creates a new tree with limited coordinate storage.
		 * 
		 * Parameters:
		 * 
		 * capacity - The store size allocated initially.
		 * 
		 * */
		public floatTreeR(int capacity) : base(capacity) 
		{
			MinSize = 2;
		}

		/* Constructor: floatTreeR (IEnumerable)
		 * 
		 * Creates a new tree with predefined items.
		 * 
		 * Parameters:
		 * 
		 * collection - The collection of items stored initially.
		 * 
		 * */
		public floatTreeR(IEnumerable<float[]> collection) : this() 
		{
			AddRange(collection);
		}

		private static double[] emptyWeights = new double[0];

		protected override byte ChooseSplitDimension(int index)
		{
			// Coordinate 0 holds the radius, so split dimensions cycle over 1..Length-1 only; e.g.
			// an item of length 4 at index 7 splits on 1 + 7 % 3 = 2. A negative index yields
			// dimension 1.
			return (index < 0 ? (byte)1 : (byte)(1 + index % (Items[index].Length - 1)));
		}

		/* Method: LinkIn
		 * 
		 * Target item must fit - not contradict - all its parents, 
		 * else the result is undefined.
		 * 
		 * */
		protected override void LinkIn(int index)
		{
			if (index < 0 || index >= Items.Count) throw new IndexOutOfRangeException();
			var radius = Items[index][0];
			L[index] = 0; H[index] = 0;
			D[index] = ChooseSplitDimension(index);
			R[index] = radius;
			if (Items.Count == 1) return;
			var item = Items[index];
			int iparent;
			int child = 0;
			bool wasLower = false;
			bool identicals = false;
			do
			{
				iparent = child;
				var distance = DistanceR(Items[iparent], item);
				// An entry at zero distance with the same radius counts as identical; descent
				// stops there so identical entries form a chain through H instead of spreading
				// across the tree.
				identicals = distance == 0 && Items[iparent][0] == radius;
				distance += radius;
				// R of every ancestor on the path grows to cover the new ball: centre distance
				// plus the new radius.
				if (distance > R[iparent]) R[iparent] = distance;
				var dim = D[iparent];
				// Coordinates missing from a shorter item are taken as 0, here and in every
				// distance below.
				wasLower = (item.Length > dim ? item[dim] : 0) < Items[iparent][dim];
				child = wasLower ? L[iparent] : H[iparent];
			} while (child != 0 && !identicals);
			if (identicals)
			{
				// The new identical entry is spliced in right after its twin: it takes over the
				// twin's old H child and its split dimension, so the chain stays ordered on the
				// same axis.
				H[iparent] = index; H[index] = child; D[index] = D[iparent]; R[index] = R[iparent];
				return;
			}
			if (wasLower) L[iparent] = index; else H[iparent] = index;
		}
		
		/* Method: LinkOut
		 * 
		 * Unlinks an item from the tree and updates the ranges of its parents.
		 * 
		 * Parameters:
		 * 
		 * index  - The index of the item to unlink
		 * 
		 * */
		protected override void LinkOut(int index)
		{
			// The last popped element is the unlinked item itself, which is discarded; the rest
			// are its ancestors, popped deepest first so children's R are final before parents use
			// them.
			var parents = ParentsOf(index, 0);
			parents.Pop();
			base.LinkOut(index);
			while (parents.Count > 0)
			{
				var target = parents.Pop();
				// A node's range is at least its own radius, widened to cover each child's ball.
				var newSize = Items[target][0];
				if (L[target] != 0)
				{
					var test = DistanceR(Items[target], Items[L[target]]) + R[L[target]];
					if (newSize < test) newSize = test;
				}
				if (H[target] != 0)
				{
					var test = DistanceR(Items[target], Items[H[target]]) + R[H[target]];
					if (newSize < test) newSize = test;
				}
				R[target] = newSize;
			}
		}
		
		protected double DistanceR(float[] a, float[] b, double[] weights = null)
		{
			var sum = 0.0; 
			if (weights == null) weights = emptyWeights;
			// Index 0 is the radius and is never part of the distance.
			for (int i = 1; i < a.Length || i < b.Length; i++)
			{
				var wa = (weights.Length > i ? weights[i] : 1);
				var dif = wa * ((a.Length > i ? a[i] : 0) - (b.Length > i ? b[i] : 0));
				// A negative weight subtracts its squared term, so the sum can go negative; the
				// result then keeps that sign, e.g. sum -9 gives -3.
				sum += Math.Sign(wa) * dif * dif;
			}
			// Zero sum returns -0.0, which still compares equal to 0.
			if (sum > 0) return Math.Sqrt(sum); else return -Math.Sqrt(-sum) ;
		}

		protected void NearestInternal(float[] target, double[] weights, int node, bool identicals, bool hasNegativeWeights, ref double beste, ref int bestNode)
		{
			var data = Items[node];
			var dim = D[node];
			var wf = weights != null ? weights.Length > dim ? weights[dim] : 1 : 1;
			var dif = (target.Length > dim ? target[dim] : 0) - (data.Length > dim ? data[dim] : 0);
			// Pruning on the split axis alone is only a valid bound when all weights are
			// non-negative; with a negative weight every node is visited.
			if (!hasNegativeWeights && wf * (Math.Abs(dif) - R[node]) > beste) return;
			var distance = DistanceR(data, target, weights);
			// Distance is measured to the ball surface, so it is negative when the target centre
			// lies inside the ball.
			var sdist = distance - Items[node][0];
			// Unless identicals is set, an entry with the same centre and radius as the target is
			// skipped so a stored item does not find itself.
			if (sdist < beste) if (identicals || distance != 0 || Items[node][0] != target[0]) { beste = sdist; bestNode = node; }
			var H0 = H[node]; var L0 = L[node];
			// The child on the target's side is visited first so beste shrinks early and prunes
			// more of the other side.
			if (dif < 0)
			{
				if (L0 != 0) NearestInternal(target, weights, L0, identicals, hasNegativeWeights, ref beste, ref bestNode);
				if (H0 != 0) NearestInternal(target, weights, H0, identicals, hasNegativeWeights, ref beste, ref bestNode);
			}
			else
			{
				if (H0 != 0) NearestInternal(target, weights, H0, identicals, hasNegativeWeights, ref beste, ref bestNode);
				if (L0 != 0) NearestInternal(target, weights, L0, identicals, hasNegativeWeights, ref beste, ref bestNode);
			}
		}

		protected void search(float[] target, double[] weights, bool hasNegativeWeights, int node, IAddDistancedIndex collector)
		{
			var data = Items[node];
			var dim = D[node];
			var wf = weights != null ? weights.Length > dim ? weights[dim] : 1 : 1;
			var td = (target.Length > dim ? target[dim] : 0) - (data.Length > dim ? data[dim] : 0);
			// Here the target's own radius is also subtracted, so the bound is gap between two
			// balls.
			if (!hasNegativeWeights && wf * (Math.Abs(td) - R[node] - target[0]) > collector.Limit) return;
			var distance = DistanceR(data, target, weights);
			// Surface-to-surface gap; negative when the balls overlap.
			var sdist = distance - data[0] - target[0];
			var isOnTrayectory = collector.Identicals || distance != 0 || (data[0] != target[0]);
			var hn = H[node];
			var ln = L[node];
			if (hn == 0 && ln == 0 && isOnTrayectory)
			{
				collector.Add(sdist, node);
				return;
			}
			if (!collector.DynamicLimit && collector.Identicals) 
			{
				// With a fixed limit, a node whose whole subtree lies within the limit is handed
				// over in one piece through AddBlindly; if that succeeds the subtree is not
				// walked.
				distance -= collector.Limit;
				// The subtree range plus the target radius still ends before the limit, so nothing
				// below can qualify.
				if (distance > R[node] + target[0]) return;
				if (distance < -R[node])
				{
					if (collector.AddBlindly(GetAligned(node))) return;
				}
			}
			if (isOnTrayectory) collector.Add(sdist, node);
			if (td < 0) 
			{
				if (ln != 0) search(target, weights, hasNegativeWeights, ln, collector);
				if (hn != 0) search(target, weights, hasNegativeWeights, hn, collector);
			}
			else
			{
				if (hn != 0) search(target, weights, hasNegativeWeights, hn, collector);
				if (ln != 0) search(target, weights, hasNegativeWeights, ln, collector);  
			}
		}

		public override void Nearest(float[] target, double[] weights, IAddDistancedIndex collector)
		{
			if (Items.Count > 0) search(target, weights, HasNegative(weights), 0, collector);
		}

		public override List<int> NearestN(float[] target, double[] weights, int count, bool identicals)
		{
			if (count <= 0) throw new ArgumentOutOfRangeException("count", count, "Count of returned items must exceed zero.");
			var collector = new ListBetweenWithin(double.PositiveInfinity, identicals, 0, count);
			// count is already known positive here; only the empty-tree check matters.
			if (count > 0 && Items.Count > 0) search(target, weights, HasNegative(weights), 0, collector);
			return collector.ToList();
		}

		public override List<int> NearestFew(float[] target, double[] weights, double maximumDistance, bool identicals)
		{
			var collector = new ListWithin(maximumDistance, identicals);
			if (Items.Count > 0) search(target, weights, HasNegative(weights), 0, collector);
			return collector;
		}

		public override int Nearest(float[] target, double[] weights, bool identicals)
		{
			var ix = -1; var bestDist = double.PositiveInfinity;
			// Starting with an infinite bound means ix stays -1 only if every entry was excluded
			// as identical.
			if (Items.Count > 0) NearestInternal(target, weights, 0, identicals, HasNegative(weights), ref bestDist, ref ix);
			return ix;
		}
		public override int Nearest(float[] target, double[] weights, bool identicals, out double distance)
		{
			var ix = -1; distance = double.PositiveInfinity;
			if (Items.Count > 0) NearestInternal(target, weights, 0, identicals, HasNegative(weights), ref distance, ref ix);
			return ix;
		}

		public override int IndexOf(float[] item)
		{
			if (item == null) throw new ArgumentNullException("item");
			double dist;
			var n = base.Nearest(item, null, true, out dist);
			// Exact match on every coordinate, including the radius; the nearest entry being
			// merely close yields -1.
			if (Distance(Items[n], item) != 0) return -1;
			return n;
		}

		public override IEnumerable<int> GetHigher(byte dimension, float limit)
		{
			if (Items.Count == 0) yield break;
			int current = 0;
			// An item qualifies only if its whole ball lies above limit, i.e. centre minus radius.
			if (Items[current][dimension] - Items[current][0] > limit) yield return current; 
			var below = new Stack<int>();
			while (true)
			{
				// examine subtrees
				if (L[current] != 0) 
					if (dimension != D[current]) below.Push(L[current]);
					else if (Items[current][dimension] + R[current] > limit) below.Push(L[current]);
				// proceed to right child 
				current = H[current];
				if (current == 0) 
					// if the below stack is not empty try last left node
					// else backtracking is over, break
					if (below.Count > 0) current = below.Pop(); else break;
				// The root was tested before the loop; every later node is tested once when
				// reached.
				if (Items[current][dimension] - Items[current][0] > limit) yield return current; 
			}
		}

		public override IEnumerable<int> GetLower(byte dimension, float limit)
		{
			if (Items.Count == 0) yield break;
			int current = 0;
			if (Items[current][dimension] + Items[current][0] < limit) yield return current; 
			var above = new Stack<int>();
			while (true)
			{
				// examine subtrees
				if (H[current] != 0) 
					if (dimension != D[current]) above.Push(H[current]);
					else if (Items[current][dimension] - R[current] < limit) above.Push(H[current]);
				// proceed to left child 
				current = L[current];
				if (current == 0)
					// if the above stack is not empty try last right node
					// else backtracking is over, break
					if (above.Count > 0) current = above.Pop(); else break;
				if (Items[current][dimension] + Items[current][0] < limit) yield return current; 
			}
		}
		
		public override IEnumerable<int> GetBetween(byte dimension, float low, float high)
		{
			if (Items.Count == 0) yield break;
			int current = 0;
			// Strict bounds: the whole ball must fit inside the open interval.
			if (Items[current][dimension] - Items[current][0] > low && 
				Items[current][dimension] + Items[current][0] < high) 
				yield return current; // current is already analyzed
			var both = new Stack<int>();
			while (true)
			{
				// examine subtrees
				if (L[current] != 0) 
					if (dimension != D[current]) both.Push(L[current]);
					else if (Items[current][dimension] + R[current] > low) both.Push(L[current]);
				// if no usable right child try the last pending left node
				if (H[current] == 0 || dimension == D[current] && Items[current][dimension] - R[current] >= high)
					// if the both stack is not empty try last left node
					// else backtracking is over, break
					if (both.Count > 0) current = both.Pop(); else break;
				else current = H[current];
				if (
					Items[current][dimension] - Items[current][0] > low && 
					Items[current][dimension] + Items[current][0] < high) 
					yield return current; 
			}
		}

		public override int GetBoxMinimum(int dimension)
		{
			var index = 0;
			while (index < Items.Count && Items[index].Length <= dimension) index++;
			if (index == Items.Count) return -1;
			var minBox = Items[index][dimension] - Items[index][0];
			int node = 0;
			var above = new Stack<int>();
			while (true)
			{
				// examine subtrees
				if (H[node] != 0) 
					if (dimension != D[node]) above.Push(H[node]);
					else if (Items[node][dimension] - R[node] < minBox) above.Push(H[node]);
				// proceed to left child 
				node = L[node];
				if (node == 0) 
					// if the above stack is not empty try last right node
					// else backtracking is over, break
					if (above.Count > 0) node = above.Pop(); else break;
				// The minimum is over the lower ball edge, centre minus radius.
				if (Items[node].Length > dimension)
					if (Items[node][dimension] - Items[node][0] < minBox)
					{
						index = node;
						minBox = Items[index][dimension] - Items[index][0];
					}
			}
			return index;
		}

		public override int GetBoxMaximum(int dimension)
		{
			var index = 0;
			while (index < Items.Count && Items[index].Length <= dimension) index++;
			if (index == Items.Count) return -1;
			var maxBox = Items[index][dimension] + Items[index][0];
			int node = 0;
			var above = new Stack<int>();
			while (true)
			{
				// examine subtrees
				if (L[node] != 0) 
					if (dimension != D[node]) above.Push(L[node]);
					else if (Items[node][dimension] + R[node] > maxBox) above.Push(L[node]);
				// proceed to right child 
				node = H[node];
				if (node == 0) 
					// if the above stack is not empty try last left node
					// else backtracking is over, break
					if (above.Count > 0) node = above.Pop(); else break;
				// The maximum is over the upper ball edge, centre plus radius.
				if (Items[node].Length > dimension)
					if (Items[node][dimension] + Items[node][0] > maxBox)
					{
						index = node;
						maxBox = Items[node][dimension] + Items[node][0];
					}
			}
			return index;
		}

		protected override bool InQuadrant(float[] reference, bool[] directions, int index)
		{
			var item = Items[index];
			for (int i = 1; i < directions.Length; i++)
			{
				// The test uses the ball's far edge in the wanted direction, so the whole ball
				// must lie in the quadrant; directions and reference are expected shifted by one
				// so index 0 is the radius slot.
				var value = (i < item.Length ? directions[i] ? item[i] - item[0] : item[i] + item[0] : 0f);
				var test = (i < reference.Length ? reference[i] : 0f);
				if (directions[i])
				{
					if (value < test) return false;
				}
				else
				{
					if (value > test) return false;
				}
			}
			return true;
		}

		/* Method: GetQuadrant
		 * 
		 * Iterates over the items in the tree that match some direction.
		 * 
		 * Parameters:
		 * 
		 * reference - 
		 * 
		 * directions - 
		 * 
		 * Returns:
		 * 
		 * An enumerator of the items that match the direction.
		 * 
		*/
		public override IEnumerable<int> GetQuadrant(float[] reference, bool[] directions)
		{
			if (Items.Count==0) yield break; 
			// Both inputs are shifted right by one so their indices line up with item coordinates,
			// leaving slot 0 for the radius.
			var values = new float[reference.Length + 1]; Array.Copy(reference, 0, values, 1, reference.Length); reference = values;
			var directions2 = new bool[directions.Length + 1]; Array.Copy(directions, 0, directions2, 1, directions.Length); directions = directions2;
			int current = 0;
			if (InQuadrant(reference, directions, current)) yield return current;
			var ns = new Stack<int>();
			while (true)
			{
				// examine subtrees
				if (L[current] != 0)
				{
					if (D[current] < directions.Length && directions[D[current]])
					{
						// Only when the direction asks for higher values can the lower subtree be
						// dropped, and only if no ball in it reaches past the reference.
						if (Items[current][D[current]] + R[current] > reference[D[current]]) ns.Push(L[current]);
					}
					else ns.Push(L[current]);
				}
				if 
				(
					H[current] == 0 || 
					D[current] < directions.Length && 
					!directions[D[current]] && 
					Items[current][D[current]] - R[current] >= reference[D[current]]
				)
					if (ns.Count > 0) current = ns.Pop(); else break;
				else current = H[current];
				if (InQuadrant(reference, directions, current)) yield return current;
			}
		}

		public override IEnumerable<int> GetHemisphere(float[] origin, double[] normal)
		{
			/*
			   Closest point on plane to point (x0,y0,z0):

				 Ax0 + By0 + Cz0 + D
			t = -------------------
				  A^2  +  B^2 + C^2


				x = x0 + A t
				y = y0 + B t
				z = z0 + C t
			 */
			if (Items.Count == 0) yield break;
			// The caller's origin and normal exclude the radius; a zero slot 0 is prepended so the
			// radius takes no part in the plane.
			var origin1 = new float[origin.Length + 1];
			var normal1 = new double[normal.Length + 1];
			for (int i = 0; i < origin.Length; i++)
			{
				origin1[i + 1] = origin[i];
			}
			for (int i = 0; i < normal.Length; i++)
			{
				normal1[i + 1] = normal[i];
			}
			origin1[0] = 0;
			normal1[0] = 0;
			var dimension = 0;
			{
				double longest = Math.Abs(normal1[0]);
				for (int d = 1; d < origin1.Length; d++)
				{
					var length = Math.Abs(normal1[d]);
					if (length > longest)
					{
						dimension = d;
						longest = length;
					}
				}
			}
			var innerProduct = 0.0;
			for (int i = 0; i < normal1.Length; i++) innerProduct += origin1[i] * normal1[i];
			// Dividing by the largest normal component avoids dividing by a zero component; w then
			// makes innerp the signed offset from the plane along the normal.
			var t = innerProduct / normal1[dimension];
			var w = -t * normal1[dimension];
			foreach (var index in base.GetHemisphere(origin1, normal1))
			{
				var item = Items[index];
				double innerp = w;
				for (int i = 0; i < normal1.Length; i++) innerp += (float)item[i] * normal1[i];
				// The base result is filtered further: the offset must exceed the item's radius so
				// the ball lies wholly on the positive side.
				if (innerp > item[0]) yield return index;
			}
		}

		/* HitMiss - just an ugly prototype.
		 * 
		 * Returns TRUE when two ranges coincide.
		 */
		public bool HitMiss(floatTreeR b) { return hitMiss(b, 0, 0); }
		private bool hitMiss(floatTreeR b, int nodea, int nodeb)
		{
			var itema = Items[nodea];
			var itemb = b.Items[nodeb];
			var da = D[nodea];
			var db = b.D[nodeb];
			var radius = R[nodea] + b.R[nodeb];
			// Per-axis gaps on both trees' split dimensions give a cheap early reject before the
			// full distance.
			if (Math.Abs(itema[da] - itemb[da]) - radius > 0) return false;
			if (Math.Abs(itema[db] - itemb[db]) - radius > 0) return false;
			var dist = DistanceR(itema, itemb);
			if (dist > radius) return false;
			// Two balls overlapping counts as a hit.
			if (dist < itema[0] + itemb[0]) return true;
			var ha = H[nodea];
			var la = L[nodea];
			var hb = b.H[nodeb];
			var lb = b.L[nodeb];
			// A missing child is replaced by the node itself, so all pairs of subtrees are tried;
			// each pair is only tried when at least one side descends.
			if (la != 0 || lb != 0) if (hitMiss(b, la != 0 ? la : nodea, lb != 0 ? lb : nodeb)) return true;
			if (la != 0 || hb != 0) if (hitMiss(b, la != 0 ? la : nodea, hb != 0 ? hb : nodeb)) return true;
			if (ha != 0 || lb != 0) if (hitMiss(b, ha != 0 ? ha : nodea, lb != 0 ? lb : nodeb)) return true;
			if (ha != 0 || hb != 0) if (hitMiss(b, ha != 0 ? ha : nodea, hb != 0 ? hb : nodeb)) return true;
			// Each node's own ball is also tested against the other side's subtrees.
			if (lb != 0 && hitMiss(b, nodea, lb)) return true;
			if (hb != 0 && hitMiss(b, nodea, hb)) return true;
			if (la != 0 && hitMiss(b, la, nodeb)) return true;
			if (ha != 0 && hitMiss(b, ha, nodeb)) return true;
			return false;
		}

	}
}
