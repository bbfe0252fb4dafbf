/*
 * Stores spheres as double arrays, with element 0 holding the radius and the remaining elements
 * the centre coordinates, in a binary partition tree kept in the parallel arrays L, H, D and R.
 * These arrays are indexed by item position, node 0 is the root, and 0 in L or H means no child.
 * LinkIn walks down from the root to attach an item and grows R along the way, while LinkOut
 * rebuilds R for the removed item's ancestors. R[node] bounds, for every sphere in the node's
 * subtree, its centre distance from the node's centre plus its radius. The nearest, range, box,
 * quadrant, hemisphere and overlap queries all use this bound to skip whole subtrees, and they
 * measure between sphere surfaces rather than centres.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Collections
{
  /// <summary>
  /// Caches distances to outermost nodes.
  /// </summary>
  public class doubleTreeR : doubleTree
  {
    /// <summary>
    /// A shared zero-length array used when no weights are given, so the lookups in DistanceR fall
    /// back to a weight of 1 for every coordinate.
    /// </summary>
    private static double[] emptyWeights = new double[0];

    /// <summary>
    /// Initializes a new empty instance of the <see cref="doubleTreeR"/>.
    /// </summary>
    public doubleTreeR()
    {
      MinSize = 2;
    }

    /// <summary>
    /// Initializes a new empty instance of the <see cref="doubleTreeR"/>.
    /// </summary>
    /// <param name="capacity">The number of items that the collection can initially store.</param>
    public doubleTreeR(int capacity)
      : base(capacity)
    {
      MinSize = 2;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="doubleTreeR"/> collection containing values copied from the specified collection.
    /// </summary>
    /// <param name="collection">The collection whose values are copied to the new list.</param>
    public doubleTreeR(IEnumerable<double[]> collection)
      : this()
    {
      // Chaining to the parameterless constructor sets MinSize before AddRange runs.
      AddRange(collection);
    }

    /// <summary>
    /// Cycles the split through coordinates 1 to Length-1 and never picks slot 0, which holds the
    /// radius. For example, items of length 4 give index 0→1, 1→2, 2→3, 3→1. Because the result is
    /// below the item's length, a node split on a dimension is long enough to be read on it.
    /// </summary>
    protected override byte ChooseSplitDimension(int index)
    {
      if (index < 0)
        return 1;
      else
        return (byte)(1 + index % (Items[index].Length - 1));
    }

    protected override void LinkIn(int index)
    {
      if (index < 0 || index >= Items.Count)
        throw new IndexOutOfRangeException();
      double bcr = Items[index][0];
      L[index] = 0;
      H[index] = 0;
      D[index] = ChooseSplitDimension(index);
      // R starts at the item's own radius, because a childless node reaches only its own surface.
      R[index] = bcr;

      // The first item becomes the root and is not linked to anything.
      if (Items.Count == 1)
        return;

      double[] cni = Items[index];

      int croot;
      int cel = 0;
      bool ct = false;
      bool dax = false;
      do
      {
        croot = cel;
        double dcur = DistanceR(Items[croot], cni, null);
        // Stops the descent on an item with the same centre and the same radius value.
        dax = (dcur == 0 && Items[croot][0] == bcr);

        // This is how far the new sphere reaches from croot's centre. Raising R at each node on
        // the path keeps R a bound for every ancestor.
        dcur += bcr;
        if (dcur > R[croot])
          R[croot] = dcur;

        int le = D[croot];
        // A missing coordinate counts as 0. Values strictly below the node's value go to L, and
        // ties go to H.
        ct = (cni.Length > le ? cni[le] : 0) < Items[croot][le];
        cel = ct ? L[croot] : H[croot];
      }
      while (cel != 0 && !dax);

      if (dax)
      {
        // For an identical item, the comparison at 81 is false, so cel is croot's former H child.
        // The new node is spliced in between them and copies D and R, which already bound that
        // chain.
        H[croot] = index;
        H[index] = cel;
        D[index] = D[croot];
        R[index] = R[croot];
      }
      else if (ct)
        L[croot] = index;
      else
        H[croot] = index;
    }

    protected override void LinkOut(int index)
    {
      // The top entry is popped and not recomputed. The remaining ancestors must come off deepest
      // first so that each child's R is already current when its parent is rebuilt.
      Stack<int> barr = ParentsOf(index, 0);
      barr.Pop();
      base.LinkOut(index);
      while (barr.Count > 0)
      {
        int bentry = barr.Pop();
        double bnr = Items[bentry][0];
        if (L[bentry] != 0)
        {
          // A child's bound is moved to this node's centre by adding the centre distance to the
          // child's R.
          double bnd = DistanceR(Items[bentry], Items[L[bentry]], null) + R[L[bentry]];
          if (bnr < bnd)
            bnr = bnd;
        }
        if (H[bentry] != 0)
        {
          double bnd = DistanceR(Items[bentry], Items[H[bentry]], null) + R[H[bentry]];
          if (bnr < bnd)
            bnr = bnd;
        }
        // R is rebuilt from the node's own radius rather than only grown, so it can shrink after a
        // removal.
        R[bentry] = bnr;
      }
    }

    /// <summary>
    /// Gives a weighted Euclidean distance over slots 1 and up, skipping the radius. Missing
    /// coordinates count as 0 and missing weights as 1. For example, (r,3,4) against (r,0,0) with
    /// null weights gives √25 = 5.
    /// </summary>
    protected double DistanceR(double[] bunk, double[] single, double[] weights)
    {
      double bnl = 0;
      if (weights == null)
        weights = emptyWeights;
      for (int bcnl = 1; bcnl < bunk.Length || bcnl < single.Length; bcnl++)
      {
        double bda = weights.Length > bcnl ? weights[bcnl] : 1;
        double bem = bda * ((bunk.Length > bcnl ? bunk[bcnl] : 0) - (single.Length > bcnl ? single[bcnl] : 0));
        // A negative weight subtracts its squared term. With weights {_,1,-1}, the example above
        // gives 9 − 16 = −7.
        bnl += System.Math.Sign(bda) * bem * bem;
      }
      // A negative total returns −√(−total), so with the weights above the example gives −√7.
      if (bnl > 0)
        return System.Math.Sqrt(bnl);
      else
        return -System.Math.Sqrt(-bnl);
    }

    /// <summary>
    /// beste carries the smallest point-to-surface distance found so far, and bestNode carries its
    /// index. The target's own slot 0 is not subtracted here.
    /// </summary>
    protected void NearestInternal(double[] target, double[] weights, int node, bool identicals, bool hasNegativeWeights, ref double beste, ref int bestNode)
    {
      double[] near = Items[node];
      byte le = D[node];
      double e = weights != null ? weights.Length > le ? weights[le] : 1 : 1;
      double distle = (target.Length > le ? target[le] : 0) - (near.Length > le ? near[le] : 0);

      // No subtree sphere can be nearer than the weighted gap on the split axis minus R. This test
      // is skipped with negative weights because distances can then fall below that gap.
      if (!hasNegativeWeights && e * (System.Math.Abs(distle) - R[node]) > beste)
        return;

      double d = DistanceR(near, target, weights);
      double dphi = d - Items[node][0];
      // Unless identicals is set, an item at zero distance whose radius equals target[0] is
      // skipped.
      if (dphi < beste && (identicals || d != 0 || Items[node][0] != target[0]))
      {
        beste = dphi;
        bestNode = node;
      }

      int high = H[node];
      int low = L[node];

      // The side the target falls on is searched first so that beste shrinks early and prunes more
      // of the far side.
      if (distle < 0)
      {
        if (low != 0)
          NearestInternal(target, weights, low, identicals, hasNegativeWeights, ref beste, ref bestNode);
        if (high != 0)
          NearestInternal(target, weights, high, identicals, hasNegativeWeights, ref beste, ref bestNode);
      }
      else
      {
        if (high != 0)
          NearestInternal(target, weights, high, identicals, hasNegativeWeights, ref beste, ref bestNode);
        if (low != 0)
          NearestInternal(target, weights, low, identicals, hasNegativeWeights, ref beste, ref bestNode);
      }
    }

    /// <summary>
    /// Offers each visited node to the collector with its surface-to-surface gap, and prunes
    /// against collector.Limit instead of a running best.
    /// </summary>
    protected void search(double[] target, double[] weights, bool hasNegativeWeights, int node, IAddDistancedIndex collector)
    {
      double[] near = Items[node];
      byte le = D[node];
      double e = weights != null ? weights.Length > le ? weights[le] : 1 : 1;
      double distle = (target.Length > le ? target[le] : 0) - (near.Length > le ? near[le] : 0);
      double target0 = target[0];

      if (!hasNegativeWeights && e * (System.Math.Abs(distle) - R[node] - target0) > collector.Limit)
        return;

      double d = DistanceR(near, target, weights);
      // The gap is negative when the spheres overlap. Centres 5 apart with radii 1 and 2 give 2.
      double dphi = d - near[0] - target0;
      bool test = collector.Identicals || d != 0 || near[0] != target0;

      int high = H[node];
      int low = L[node];
      // A leaf has nothing left to prune or descend into, so it is offered and the method returns.
      if (high == 0 && low == 0)
      {
        if (test)
          collector.Add(dphi, node);
        return;
      }

      // These two whole-subtree tests need a fixed limit.
      if (!collector.DynamicLimit && collector.Identicals)
      {
        d -= collector.Limit;
        // This means d − R − target0 > Limit, so every sphere in the subtree lies beyond the
        // limit.
        if (d > R[node] + target0)
          return;
        // This means d + R < Limit, so for a non-negative target radius every subtree gap is under
        // the limit. GetAligned's nodes are handed to the collector in one call, and the normal
        // descent continues only if AddBlindly returns false.
        if (d < -R[node])
        {
          var ag = GetAligned(node);
          if (collector.AddBlindly(ag))
            return;
        }
      }

      if (test)
        collector.Add(dphi, node);

      if (distle < 0)
      {
        if (low != 0)
          search(target, weights, hasNegativeWeights, low, collector);
        if (high != 0)
          search(target, weights, hasNegativeWeights, high, collector);
      }
      else
      {
        if (high != 0)
          search(target, weights, hasNegativeWeights, high, collector);
        if (low != 0)
          search(target, weights, hasNegativeWeights, low, collector);
      }
    }

    public override void Nearest(double[] target, double[] weights, IAddDistancedIndex collector)
    {
      if (Items.Count > 0)
        search(target, weights, HasNegative(weights), 0, collector);
    }

    public override List<int> NearestN(double[] target, double[] weights, int count, bool identicals)
    {
      if (count <= 0)
        throw new ArgumentOutOfRangeException("count", (object)count, "Count of returned items must exceed zero.");

      // The collector has no distance limit and takes the requested count.
      var collector = new ListBetweenWithin(double.PositiveInfinity, identicals, 0, count);
      if (count > 0 && Items.Count > 0)
        search(target, weights, HasNegative(weights), 0, collector);
      return collector.ToList();
    }

    public override List<int> NearestFew(double[] target, double[] weights, double maximumDistance, bool identicals)
    {
      // The collector itself is the returned list.
      var collector = new ListWithin(maximumDistance, identicals);
      if (Items.Count > 0)
        search(target, weights, HasNegative(weights), 0, collector);
      return collector;
    }

    /// <summary>
    /// Returns -1 with an infinite distance when the tree is empty or every item was excluded.
    /// </summary>
    public override int Nearest(double[] target, double[] weights, bool identicals, out double distance)
    {
      int bestNode = -1;
      distance = double.PositiveInfinity;
      if (Items.Count > 0)
        NearestInternal(target, weights, 0, identicals, HasNegative(weights), ref distance, ref bestNode);
      return bestNode;
    }

    public override int IndexOf(double[] item)
    {
      if (item == null)
        throw new ArgumentNullException("item");
      double x;
      // The base search with identicals set finds the closest item, and the exact-match check
      // below decides the result.
      int bs = base.Nearest(item, null, true, out x);
      if (Distance(Items[bs], item) != 0)
        return -1;
      else
        return bs;
    }

    /// <summary>
    /// Yields items whose sphere lies wholly above limit, meaning coordinate minus radius exceeds
    /// it. The dimension indexes the item array directly, where slot 0 is the radius.
    /// </summary>
    public override IEnumerable<int> GetHigher(byte dimension, double limit)
    {
      if (Items.Count == 0)
        yield break;

      int root = 0;
      // The root is checked here because the loop tests nodes only after moving to them.
      if (Items[root][(int)dimension] - Items[root][0] > limit)
        yield return root;

      var stack = new Stack<int>();
      while (true)
      {
        if (L[root] != 0)
        {
          if (dimension != D[root])
            stack.Push(L[root]);
          else if (Items[root][dimension] + R[root] > limit)
            stack.Push(L[root]);
        }
        // The H subtree holds higher coordinates, so it is entered without a test.
        root = H[root];
        if (root == 0)
        {
          if (stack.Count == 0)
            break;
          root = stack.Pop();
        }

        if (Items[root][dimension] - Items[root][0] > limit)
          yield return root;
      }
    }

    /// <summary>
    /// This mirrors GetHigher: it yields spheres whose coordinate plus radius is below limit and
    /// prunes the H side at coordinate minus R.
    /// </summary>
    public override IEnumerable<int> GetLower(byte dimension, double limit)
    {
      if (Items.Count == 0)
        yield break;

      int root = 0;
      if (Items[root][(int)dimension] + Items[root][0] < limit)
        yield return root;

      var stack = new Stack<int>();
      while (true)
      {
        if (H[root] != 0)
        {
          if (dimension != D[root])
            stack.Push(H[root]);
          else if (Items[root][dimension] - R[root] < limit)
            stack.Push(H[root]);
        }
        root = L[root];
        if (root == 0)
        {
          if (stack.Count == 0)
            break;
          root = stack.Pop();
        }

        if (Items[root][dimension] + Items[root][0] < limit)
          yield return root;
      }
    }

    /// <summary>
    /// Yields spheres lying wholly inside the open interval (low, high). L is pruned against low
    /// and H against high, each using R.
    /// </summary>
    public override IEnumerable<int> GetBetween(byte dimension, double low, double high)
    {
      if (Items.Count == 0)
        yield break;

      int root = 0;
      if (Items[root][dimension] - Items[root][0] > low && Items[root][dimension] + Items[root][0] < high)
        yield return root;

      var stack = new Stack<int>();
      while (true)
      {
        if (L[root] != 0)
        {
          if (dimension != D[root])
            stack.Push(L[root]);
          else if (Items[root][dimension] + R[root] > low)
            stack.Push(L[root]);
        }

        if (H[root] != 0 && (D[root] != dimension || Items[root][dimension] - R[root] < high))
          root = H[root];
        else
        {
          if (stack.Count == 0)
            break;
          root = stack.Pop();
        }

        if (Items[root][dimension] - Items[root][0] > low && Items[root][dimension] + Items[root][0] < high)
          yield return root;
      }
    }

    /// <summary>
    /// Gets the index of the item that minimizes the target key.
    /// </summary>
    /// <param name="dimension">The dimension of the key to minimize on.</param>
    public override int GetBoxMinimum(int dimension)
    {
      // Discover the first item which matches the requested dimension
      int near = 0;
      while (near < Items.Count && Items[near].Length <= dimension)
        near++;
      if (near == Items.Count)
        return -1;
      // Tracks the lowest extent, coordinate minus radius, found so far.
      double dual = Items[near][dimension] - Items[near][0];

      int root = 0;
      var stack = new Stack<int>();
      while (true)
      {
        // Descend the H link if we're measuring on an uneven dimension or this subtree may contain a closer item
        if (H[root] != 0)
        {
          if (dimension != D[root])
            stack.Push(H[root]);
          else if (Items[root][dimension] - R[root] < dual)
            stack.Push(H[root]);
        }
        // The L subtree holds lower coordinates, so it is entered without a test.
        root = L[root];
        if (root == 0)
        {
          if (stack.Count == 0)
            break;
          root = stack.Pop();
        }

        // Items too short for the dimension are passed over but still traversed.
        if (Items[root].Length > dimension)
        {
          if (Items[root][dimension] - Items[root][0] < dual)
          {
            near = root;
            dual = Items[near][dimension] - Items[near][0];
          }
        }
      }

      return near;
    }

    public override int GetBoxMaximum(int dimension)
    {
      // Discover the first item which matches the requested target dimension
      int near = 0;
      while (near < Items.Count && Items[near].Length <= dimension)
        near++;
      if (near == Items.Count)
        return -1;
      // This mirrors GetBoxMinimum: it maximises the upper extent, coordinate plus radius.
      double dual = Items[near][dimension] + Items[near][0];

      int root = 0;
      var stack = new Stack<int>();
      while (true)
      {
        // Descend the L link if we're measuring on an uneven dimension or this subtree may contain a closer item
        if (L[root] != 0)
        {
          if (dimension != D[root])
            stack.Push(L[root]);
          else if (Items[root][dimension] + R[root] > dual)
            stack.Push(L[root]);
        }
        root = H[root];
        if (root == 0)
        {
          if (stack.Count == 0)
            break;
          root = stack.Pop();
        }

        if (Items[root].Length > dimension)
        {
          if (Items[root][dimension] + Items[root][0] > dual)
          {
            near = root;
            dual = Items[root][dimension] + Items[root][0];
          }
        }
      }

      return near;
    }

    /// <summary>
    /// Requires the whole sphere to lie on the chosen side in every constrained dimension. A true
    /// direction needs coordinate minus radius to be at least the reference, and false needs
    /// coordinate plus radius to be at most it. For example, centre 5 with radius 1 against
    /// reference 4 and direction true gives 4 ≥ 4, which passes.
    /// </summary>
    protected override bool InQuadrant(double[] reference, bool[] directions, int index)
    {
      double[] item = Items[index];
      for (int dim = 1; dim < directions.Length; dim++)
      {
        double c = dim < item.Length ? (directions[dim] ? item[dim] - item[0] : item[dim] + item[0]) : 0;
        double icand = dim < reference.Length ? reference[dim] : 0;
        if (directions[dim])
        {
          if (c < icand)
            return false;
        }
        else if (c > icand)
          return false;
      }
      return true;
    }

    public override IEnumerable<int> GetQuadrant(double[] reference, bool[] directions)
    {
      if (Items.Count == 0)
        yield break;

      // Shifting the reference and directions by one lines them up with the item layout, where
      // slot 0 is the radius.
      double[] target = new double[reference.Length + 1];
      Array.Copy(reference, 0, target, 1, reference.Length);
      reference = target;

      bool[] previo = new bool[directions.Length + 1];
      Array.Copy(directions, 0, previo, 1, directions.Length);
      directions = previo;

      int root = 0;

      if (InQuadrant(reference, directions, root))
        yield return root;

      Stack<int> stack = new Stack<int>();
      while (true)
      {
        if (L[root] != 0)
        {
          // When the wanted side is high, L is kept only if its reach, the coordinate plus R,
          // passes the reference.
          if (D[root] < directions.Length && directions[D[root]])
          {
            if (Items[root][D[root]] + R[root] > reference[D[root]])
              stack.Push(L[root]);
          }
          else
            stack.Push(L[root]);
        }

        // When the wanted side is low, H is entered only if its lowest reach, the coordinate minus
        // R, is below the reference.
        if (H[root] != 0 && (D[root] >= directions.Length || directions[D[root]] || Items[root][D[root]] - R[root] < reference[D[root]]))
          root = H[root];
        else
        {
          if (stack.Count == 0)
            break;
          root = stack.Pop();
        }

        if (InQuadrant(reference, directions, root))
          yield return root;
      }
    }

    public override IEnumerable<int> GetHemisphere(double[] origin, double[] normal)
    {
      if (Items.Count == 0)
        yield break;

      // Prepare the reference objects
      var origine = new double[origin.Length + 1];
      var target = new double[normal.Length + 1];
      for (int b = 0; b < origin.Length; b++)
        origine[b + 1] = origin[b];
      for (int b = 0; b < normal.Length; b++)
        target[b + 1] = normal[b];
      origine[0] = 0;
      target[0] = 0;

      // Find a dimension in the normal that is not at zero
      int divider = 0;
      // The divider is the index of the largest absolute normal component.
      double dividerValue = Math.Abs(target[0]);
      for (int b = 1; b < origine.Length; b++)
      {
        double valCand = Math.Abs(target[b]);
        if (valCand > dividerValue)
        {
          divider = b;
          dividerValue = valCand;
        }
      }
      
      // Calculate the expansion point needed to intersect with the Cartesian plane and adjust the reference to it
      double dot = 0;
      for (int b = 0; b < target.Length; b++)
        dot += origine[b] * target[b];

      double dotc = dot / target[divider];
      // Dividing and multiplying by the same component cancel, so cnt is minus origin·normal, up
      // to rounding.
      var cnt = -dotc * target[divider];

      foreach (int val in base.GetHemisphere(origine, target))
      {
        // Calculate the metric dot product describing the vector between the result point and the expansion point
        double[] vali = Items[val];
        var cv = cnt;
        for (int b = 0; b < target.Length; b++)
          cv += vali[b] * target[b];
        // cv is (centre − origin)·normal. For example, with origin x=1, normal x=1 and radius 0.5,
        // a centre at x=2 gives 1 > 0.5 and is yielded, while x=1.4 gives 0.4 and is not.
        if (cv > vali[0])
          yield return val;
      }
    }

    /// <summary>
    /// Tests if two partition trees overlap.
    /// </summary>
    /// <param name="b">The tree with which this instance will be matched.</param>
    public bool HitMiss(doubleTreeR b)
    {
      return hitMiss(b, 0, 0);
    }

    /// <summary>
    /// Compares nodea's subtree in this tree with nodeb's subtree in b and returns true as soon as
    /// two spheres overlap.
    /// </summary>
    private bool hitMiss(doubleTreeR b, int nodea, int nodeb)
    {
      double[] tna = Items[nodea];
      double[] tnb = b.Items[nodeb];
      byte dima = D[nodea];
      byte dimb = b.D[nodeb];
      double bound = R[nodea] + b.R[nodeb];
      // If the centres are further apart on either split axis than the two subtree bounds
      // combined, no pair of spheres below these nodes can touch.
      if (Math.Abs(tna[dima] - tnb[dima]) - bound > 0)
        return false;
      if (Math.Abs(tna[dimb] - tnb[dimb]) - bound > 0)
        return false;

      double d = DistanceR(tna, tnb, null);
      if (d > bound)
        return false;
      // The two node spheres themselves overlap.
      if (d < tna[0] + tnb[0])
        return true;

      int iah = H[nodea];
      int ial = L[nodea];
      int ibh = b.H[nodeb];
      int ibl = b.L[nodeb];

      // Low - low
      if (ial != 0 || ibl != 0)
      {
        // Where one side has no such child, that side's node stands in so that the other side
        // still descends.
        if (hitMiss(b, ial != 0 ? ial : nodea, ibl != 0 ? ibl : nodeb))
          return true;
      }
      // Low - high
      if (ial != 0 || ibh != 0)
      {
        if (hitMiss(b, ial != 0 ? ial : nodea, ibh != 0 ? ibh : nodeb))
          return true;
      }
      // High - low
      if (iah != 0 || ibl != 0)
      {
        if (hitMiss(b, iah != 0 ? iah : nodea, ibl != 0 ? ibl : nodeb))
          return true;
      }
      // High - high
      if (iah != 0 || ibh != 0)
      {
        if (hitMiss(b, iah != 0 ? iah : nodea, ibh != 0 ? ibh : nodeb))
          return true;
      }
      // Each node's own sphere is also tested against the other side's subtrees.
      if (ibl != 0 && hitMiss(b, nodea, ibl))
        return true;
      if (ibh != 0 && hitMiss(b, nodea, ibh))
        return true;
      if (ial != 0 && hitMiss(b, ial, nodeb))
        return true;
      if (iah != 0 && hitMiss(b, iah, nodeb))
        return true;
      return false;
    }
  }
}
