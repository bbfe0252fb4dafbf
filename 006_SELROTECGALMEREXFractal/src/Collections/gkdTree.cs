/*
 * Provides two concrete trees over int and double coordinates, plus convex hull and Delaunay
 * triangulation of a doubleTree's points, with each face returned as an array of point indexes.
 * GetHullFaces passes the centroid to getDelauneyHullFaces, which grows a hull incrementally from
 * a seed simplex. GetDelaunay first lifts each point into an extra leading dimension that holds
 * its squared distance from the centroid. It then takes the hull of the lifted points in a second
 * doubleTree and keeps the faces whose outward normal points down that axis. An intTree stores
 * faces as sorted index vectors, so a face shared by two simplices can be found by value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Collections
{
	public class intTree : gkdTreeList<int>
	{
		public intTree() : base() { }
		public intTree(int capacity) : base(capacity) { }

		protected override double Subtract(int a, int b)
		{
			return a - b;
		}
	}

	public class doubleTree : gkdTreeList<double>
	{
		public doubleTree() : base() { }
		public doubleTree(int capacity) : base(capacity) { }

		protected override double Subtract(double a, double b)
		{
			return a - b;
		}

		public virtual IEnumerable<int[]> GetDelaunay()
		{
			if (Items.Count == 0)
				yield break;
			// The centroid of all points. It is the lifting reference here, and lifted like the
			// points it is the start point for the search order in getDelauneyHullFaces.
			double[] mid = new double[Items[0].Length];
			for (int j = 0; j < mid.Length; j++)
			{
				double value = 0;
				for (int i = 0; i < Items.Count; i++)
					value += Items[i][j];
				mid[j] = value / Items.Count;
			}
			double[] it = new double[Items[0].Length + 1];
			double[] del_mid = new double[it.Length];
			Array.Copy(mid, 0, del_mid, 1, mid.Length);
			doubleTree del_tree = new doubleTree();
			// Each lifted point goes into del_tree in Items order, so face indexes from it refer
			// to Items. Worked 2D case for (0,0), (2,0) and (0,2): mid is (2/3, 2/3), the lifted
			// values are 8/9, 20/9 and 20/9, and del_mid[0] ends as their mean, 16/9.
			for (int i = 0; i < Items.Count; i++)
			{
				Array.Copy(Items[i], 0, it, 1, it.Length - 1);
				double distance = 0;
				for (int j = 1, k = 0; j < it.Length; j++, k++)
					distance += (it[j] - mid[k]) * (it[j] - mid[k]);
				it[0] = distance;
				del_mid[0] += distance / Items.Count;
				// The buffer it is overwritten on the next pass, so the tree gets a copy.
				del_tree.Add((double[])it.Clone());
			}

			foreach (int[] hull in del_tree.getDelauneyHullFaces(true, del_mid))
				yield return hull;
		}

		public virtual IEnumerable<int[]> GetHullFaces()
		{
			if (Items.Count == 0)
				yield break;
			double[] mid = new double[Items[0].Length];
			for (int j = 0; j < mid.Length; j++)
			{
				double value = 0;
				for (int i = 0; i < Items.Count; i++)
					value += Items[i][j];
				mid[j] = value / Items.Count;
			}

			foreach (int[] hull in getDelauneyHullFaces(false, mid))
				yield return hull;
		}

		protected virtual List<int[]> getDelauneyHullFaces(bool delaunay, double[] mid)
		{
			bool positive = !delaunay;
			List<int[]> hull = new List<int[]>();
			if (Items.Count == 0)
				return hull;
			int dim = Items[0].Length;
			// A hull needs at least dim points, and the Delaunay case needs dim + 1 so that a full
			// simplex exists. With exactly dim points in hull mode, all of them form the single
			// face returned below.
			if (Items.Count < (positive ? dim : dim + 1))
				return hull;
			for (int i = 0; i < Items.Count; i++)
				if (Items[i].Length != dim)
					throw new NotSupportedException("Cannot determine the hull of a multiple-dimensioned tree.");
			if (Items.Count <= dim)
			{
				int[] single_hull = new int[Items.Count];
				for (int i = 0; i < single_hull.Length; i++)
					single_hull[i] = i;
				hull.Add(single_hull);
				return hull;
			}

			// All points pass through MoveFirst in the order NearestN returns from mid, followed
			// by each axis's box minimum and maximum, so the axis extremes are the last ones moved
			// to the front.
			PriorityIndex pi = new PriorityIndex(Items.Count);
			foreach (int k in NearestN(mid, null, Count, true))
				pi.MoveFirst(k);
			for (int j = 0; j < dim; j++)
			{
				pi.MoveFirst(GetBoxMinimum(j));
				pi.MoveFirst(GetBoxMaximum(j));
			}
			intTree faces = new intTree();
			List<bool> face_open = new List<bool>();
			List<Vector> face_normals = new List<Vector>();
			// The seed face is the first dim points in that order. q, the next point, closes the
			// initial simplex, and each of its dim + 1 faces gets a normal oriented away from the
			// vertex it lacks.
			int p = pi.First();
			int[] seed = new int[dim];
			for (int i = 0; i < seed.Length; i++)
			{
				seed[i] = p;
				p = pi.Next(p);
			}
			Array.Sort(seed);
			int q = p;
			faces.Add(seed);
			face_normals.Add(getNormal(seed, Items[q]));
			face_open.Add(true);
			for (int j = 0; j < dim; j++)
			{
				int[] next_face = (int[])seed.Clone();
				next_face[j] = q;
				Array.Sort(next_face);
				faces.Add(next_face);
				face_normals.Add(getNormal(next_face, Items[seed[j]]));
				face_open.Add(true);
			}
			// A point that lies strictly outside none of the initial faces is inside the simplex
			// and cannot be on the hull, so it is removed from the order before the main loop.
			for (int r = pi.Next(p); r != -1; )
			{
				bool visible = false;
				for (int k = 0; k < faces.Count && !visible; k++)
					visible = isHemi(Items[faces[k][0]], face_normals[k], Items[r]);
				int nextr = pi.Next(r);
				if (!visible)
					pi.Remove(r);
				r = nextr;
			}
			int[] points = new int[dim + 1];
			Vector[] normals = new Vector[dim + 1];
			// Each still-open face that p sees is closed, and for each of its vertices a new face
			// is formed by swapping that vertex for p. If a new face already exists in faces, it
			// came from another face that p sees, so it is interior and is closed with its stored
			// normal negated.
			while ((p = pi.Next(p)) != -1)
			{
				int facecount = faces.Count;
				for (int j = 0; j < facecount; j++)
				{
					if (face_open[j] && isHemi(Items[faces[j][0]], face_normals[j], Items[p]))
					{
						face_open[j] = false;
						int[] check_face = faces[j];
						for (int i = 0; i < check_face.Length; i++)
						{
							int[] next_face = new int[dim];
							for (int k = 0; k < i; k++)
								next_face[k] = check_face[k];
							for (int k = i, h = i + 1; h < check_face.Length; k++, h++)
								next_face[k] = check_face[h];
							next_face[check_face.Length - 1] = p;

							points[i] = next_face[0];
							// Sorting makes the index vector canonical, so IndexOf matches a face
							// whatever order its vertices were built in.
							Array.Sort(next_face);
							int foundslot = faces.IndexOf(next_face);
							if (foundslot < 0)
							{
								faces.Add(next_face);
								face_open.Add(true);
								face_normals.Add(normals[i] = getNormal(next_face, Items[check_face[i]]));
							}
							else
							{
								face_open[foundslot] = false;
								normals[i] = -face_normals[foundslot];
							}
						}
						// In hull mode the closed face plus p forms a simplex, and later points
						// seen from none of its faces are dropped.
						if (positive)
						{
							points[check_face.Length] = points[0];
							normals[check_face.Length] = -face_normals[j];
							for (int k = pi.Next(p); k != -1; )
							{
								if (k >= face_open.Count)
								{
									bool visible = false;
									for (int h = 0; h < points.Length && !visible; h++)
										visible = isHemi(Items[points[h]], normals[h], Items[k]);
									int nextk = pi.Next(k);
									if (!visible)
										pi.Remove(k);
									k = nextk;
								}
								else
									k = pi.Next(k);
							}
						}
					}
				}
			}
			// The open faces are the final hull. For Delaunay, element 0 is the lifted squared
			// distance, so faces whose outward normal has a negative first component form the
			// lower hull, and each of them is a Delaunay simplex of the original points.
			if (delaunay)
			{
				for (int i = 0; i < faces.Count; i++)
					if (face_open[i] && face_normals[i][0] < 0)
						hull.Add(faces[i]);
			}
			else
			{
				for (int i = 0; i < faces.Count; i++)
					if (face_open[i])
						hull.Add(faces[i]);
			}
			return hull;
		}

		/// <summary>
		/// Takes Vector.Cross of the face's edge vectors from its first vertex and flips the result
		/// if it points toward q, so passing the point opposite the face yields an outward normal.
		/// </summary>
		private Vector getNormal(int[] face, double[] q)
		{
			if (face.Length < 2)
				throw new ArgumentException("Face must hold at least 2 indices", "face");
			Vector origin = new Vector(Items[face[0]]);
			Vector[] spans = new Vector[face.Length - 1];
			for (int i = 0; i < spans.Length; i++)
				spans[i] = new Vector(Items[face[i + 1]]) - origin;
			Vector crossspan = Vector.Cross(spans);
			Vector querytoface = new Vector(q) - origin;
			if (-(crossspan * querytoface) < 0)
			{
				crossspan = -crossspan;
			}
			return crossspan.Normalized;
		}

		/// <summary>
		/// Returns true only when p lies strictly on the normal's side of the plane through p0; a
		/// point on the plane counts as not visible.
		/// </summary>
		private bool isHemi(double[] p0, Vector normal, double[] p)
		{
			double direction = 0;
			for (int i = 0; i < normal.Length; i++)
				direction += normal[i] * (p[i] - p0[i]);
			return direction > 0;
		}
	}
}
