/*
 * Stores CIE Lab colors in a weighted k-d tree as five-element vectors [L, C, a, b, C], with
 * chroma C held twice, so nearest-color searches can apply CMC-style scaling that getWeights
 * builds for each target. Every public Lab entry point that checks CMF compares it by reference
 * with the CMF the tree was built with. It then builds the same vector layout and forwards the
 * call to the base tree. Reads rebuild a Lab from elements 0, 2 and 3 only, so the chroma copies
 * exist only for distance weighting. The tree is also exposed as an IList<Lab>, and the base links
 * are kept in step on insert and on replacement.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Collections
{
	public class LabTree : gkdTree<double>, IList<Lab>
	{
		public CMF CMF { get; private set; }

		public LabTree(CMF cmf)
		{
			if (cmf == null)
				throw new ArgumentNullException("cmf");

			this.CMF = cmf;
		}

		public LabTree(CMF cmf, int capacity)
			: base(capacity)
		{
			if (cmf == null)
				throw new ArgumentNullException("cmf");

			this.CMF = cmf;
		}

		/// <summary>
		/// The base constructor runs convert before this body, so the null and CMF checks happen
		/// there, and one mismatched color stops construction.
		/// </summary>
		public LabTree(CMF cmf, IList<Lab> colors)
			: base(convert(cmf, colors))
		{
			this.CMF = cmf;
		}

		private static double[][] convert(CMF cmf, IList<Lab> colors)
		{
			if (cmf == null)
				throw new ArgumentNullException("CMF");
			if (colors == null)
				throw new ArgumentNullException("colors");

			double[][] r = new double[colors.Count][];
			for (int i = 0; i < r.Length; i++)
			{
				// This is a reference comparison: two distinct CMF objects with equal contents
				// still count as a mismatch.
				if ((object)colors[i].CMF != (object)cmf)
					throw new ArgumentException("items must all have matching CMF!");

				double c = colors[i].LCh.C; // chroma
				r[i] = new double[] { colors[i].L, c, colors[i].a, colors[i].b, c };
			}
			return r;
		}

		protected override double Subtract(double a, double b)
		{
			return a - b;
		}

		public void Add(Lab c)
		{
			if ((object)c.CMF != (object)this.CMF)
				throw new ArgumentException("c.CMF doesn't match CMF during construction of this " + typeof(LabTree).Name);

			AddInternal(new double[] { c.L, c.LCh.C, c.a, c.b, c.LCh.C });
		}

		/// <summary>
		/// Builds one weight per vector element from the target's CMC scale factors and the
		/// caller's l, c and h weights. a and b share the hue weight, and the second chroma copy
		/// gets its negative, so together they track hue difference as in ΔH² = Δa² + Δb² − ΔC²
		/// instead of counting chroma change twice. The weights depend only on the target, so the
		/// distance from x to y can differ from the distance from y to x.
		/// </summary>
		private static double[] getWeights(Lab target, double C, LCHweights weights)
		{
			CmcScaling scaling = new CmcScaling(target.L, target.a, target.b, C);
			return new double[]
			{
				1 / (weights.l * scaling.Sl),
				1 / (weights.c * scaling.Sc),
				1 / (weights.h * scaling.Sh),
				1 / (weights.h * scaling.Sh),
				-1 / (weights.h * scaling.Sh)
			};
		}

		/// <summary>
		/// Returns the base tree's index of the closest stored color and puts its weighted distance
		/// in dEcmc; identicals is passed to the base search unchanged.
		/// </summary>
		public int Nearest(Lab target, LCHweights weights, out double dEcmc, bool identicals)
		{
			if ((object)target.CMF != (object)this.CMF)
				throw new ArgumentException("target.CMF doesn't match CMF during construction of this " + typeof(LabTree).Name);

			double c = target.LCh.C;
			return base.Nearest(new double[] { target.L, c, target.a, target.b, c }, getWeights(target, c, weights), identicals, out dEcmc);
		}

		/// <summary>
		/// Uses the same query layout and weights as Nearest, but hands dEcmc to the base
		/// NearestFew as an input value.
		/// </summary>
		public List<int> NearestFew(Lab target, LCHweights weights, double dEcmc, bool identicals)
		{
			if ((object)target.CMF != (object)this.CMF)
				throw new ArgumentException("target.CMF doesn't match CMF during construction of this " + typeof(LabTree).Name);

			double c = target.LCh.C;
			return base.NearestFew(new double[] { target.L, c, target.a, target.b, c }, getWeights(target, c, weights), dEcmc, identicals);
		}

		public List<int> NearestN(Lab target, LCHweights weights, int count, bool identicals)
		{
			if ((object)target.CMF != (object)this.CMF)
				throw new ArgumentException("target.CMF doesn't match CMF during construction of this " + typeof(LabTree).Name);

			double c = target.LCh.C;
			return base.NearestN(new double[] { target.L, c, target.a, target.b, c }, getWeights(target, c, weights), count, identicals);
		}

		public int IndexOf(Lab item)
		{
			if ((object)item.CMF != (object)this.CMF)
				throw new ArgumentException("item.CMF doesn't match CMF during construction of this " + typeof(LabTree).Name);

			double c = item.LCh.C;
			return base.IndexOf(new double[] { item.L, c, item.a, item.b, c });
		}

		/// <summary>
		/// Unlike Add, this places the vector at a chosen index. Items and the four single-letter
		/// lists each get an entry at that index so they keep the same length, and then
		/// LinkAdjust(index, 1) and LinkIn(index) run on that slot.
		/// </summary>
		public void Insert(int index, Lab item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			if ((object)item.CMF != (object)this.CMF)
				throw new ArgumentException("item.CMF doesn't match CMF during construction of this " + typeof(LabTree).Name);

			double c = item.LCh.C;
			Items.Insert(index, new double[] { item.L, c, item.a, item.b, c });
			L.Insert(index, 0);
			H.Insert(index, 0);
			D.Insert(index, 0);
			R.Insert(index, 0.0);
			LinkAdjust(index, 1);
			LinkIn(index);
		}

		public Lab this[int index]
		{
			get
			{
				return new Lab(Items[index][0], Items[index][2], Items[index][3], this.CMF);
			}
			set
			{
				// LinkOut must run while the old vector is still in Items, and LinkIn only after
				// the new one is stored.
				LinkOut(index);
				double c = value.LCh.C;
				Items[index] = new double[] { value.L, c, value.a, value.b, c };
				LinkIn(index);
			}
		}

		public bool Contains(Lab item)
		{
			if ((object)item.CMF != (object)this.CMF)
				throw new ArgumentException("item.CMF doesn't match CMF during construction of this " + typeof(LabTree).Name);

			double c = item.LCh.C;
			return Contains(new double[] { item.L, c, item.a, item.b, c });
		}

		/// <summary>
		/// Writes Items.Count colors starting at arrayIndex, so the array needs that much room from
		/// there.
		/// </summary>
		public void CopyTo(Lab[] array, int arrayIndex)
		{
			for (int i = 0; i < Items.Count; i++)
				array[arrayIndex + i] = new Lab(Items[i][0], Items[i][2], Items[i][3], this.CMF);
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// IndexOf also performs the CMF check; a result of -1 means no match, and then nothing is
		/// removed.
		/// </summary>
		public bool Remove(Lab item)
		{
			int i = IndexOf(item);
			if (i == -1)
				return false;
			RemoveAt(i);
			return true;
		}

		public new IEnumerator<Lab> GetEnumerator()
		{
			return GetEnumerable().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerable().GetEnumerator();
		}

		/// <summary>
		/// This is a lazy iterator: a new Lab is created for each stored vector only as the caller
		/// advances.
		/// </summary>
		public IEnumerable<Lab> GetEnumerable()
		{
			IEnumerator<double[]> items = base.GetEnumerator();
			while (items.MoveNext())
			{
				double[] item = items.Current;
				yield return new Lab(item[0], item[2], item[3], this.CMF);
			}
		}
	}
}
