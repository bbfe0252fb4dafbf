/*
 * Finds convex hull faces of the stored float points, each face being a sorted array of item
 * indices. Delaunay cells come from lifting each point by its squared distance from the mean and
 * keeping the downward-facing hull faces. The hull is built incrementally: an initial simplex from
 * leading points, then each remaining point deactivates the faces it sees and adds faces joining
 * it to their ridges. Faces live in an intTree, with facing and normals lists kept in step at the
 * same index.
 */
namespace SELROTEC.GALMEREX.Fractal.Collections
{
	public class floatTree : gkdTreeList<float>
	{
		// Methods.

		protected override double Subtract (float a, float b)
		{
			return a - b;
		}


		public floatTree ()
		{
			// Nothing to do.
		}

		public floatTree (int capacity) : base (capacity)
		{
			// Nothing to do.
		}

		/// <summary>
		/// Builds a separate tree whose rows are [squared distance to mean, coordinates], one axis
		/// more than the items, added in item order.
		/// </summary>
		public virtual System.Collections.Generic.IEnumerable<int[]> GetDelaunay ()
		{
			floatTree tree = new floatTree();

			if (Items.Count == 0)
				yield break;

			float[] mean = new float[Items[0].Length];
			for (int axis = 0; axis < mean.Length; axis++)
			{
				float sum = 0.0f;
				for (int index = 0; index < Items.Count; index++)
					sum += Items[index][axis];
				mean[axis] = sum / Items.Count;
			}

			float[] row = new float[Items[0].Length + 1];
			float[] liftedMean = new float[row.Length];
			System.Array.Copy(mean, 0, liftedMean, 1, mean.Length);
			for (int index = 0; index < Items.Count; index++)
			{
				System.Array.Copy((System.Array) Items[index], 0, (System.Array) row, 1, row.Length - 1);
				float sum = 0.0f;
				for (int i = 1, j = 0; i < row.Length; i++, j++)
				{
					float item = row[i] - mean[j];
					sum += item * item;
				}
				// Items (0,0) and (2,0) give mean (1,0), rows [1,0,0] and [1,2,0], and liftedMean
				// [1,1,0]. The row is cloned on add because it is reused for every item.
				row[0] = sum;
				liftedMean[0] += sum / Items.Count;

				tree.Add((float[]) row.Clone());
			}


			// The centroid passed here has d+1 entries, matching the lifted points.
			foreach (int[] face in tree.getDelauneyHullFaces(true, liftedMean))
				yield return face;
		}


		public virtual System.Collections.Generic.IEnumerable<int[]> GetHullFaces ()
		{
			if (Items.Count == 0)
				yield break;

			float[] mean = new float[Items[0].Length];
			for (int axis = 0; axis < mean.Length; axis++)
			{
				float sum = 0.0f;
				for (int index = 0; index < Items.Count; index++)
					sum += Items[index][axis];
				mean[axis] = sum / Items.Count;
			}

			foreach (int[] face in getDelauneyHullFaces(false, mean))
				yield return face;
		}


		// Helper methods.

		protected virtual System.Collections.Generic.List<int[]> getDelauneyHullFaces (bool delaunay, float[] mean)
		{
			// n is true for a plain hull; it selects the smaller minimum point count and the extra
			// pruning further down.
			bool n = !delaunay;
			System.Collections.Generic.List<int[]> internalFaces = new System.Collections.Generic.List<int[]>();

			if (Items.Count == 0)
				return internalFaces;

			int dimension = Items[0].Length;
			if (Items.Count < (n ? dimension : dimension + 1))
				return internalFaces;

			for (int i = 0; i < Items.Count; i++)
				if (Items[i].Length != dimension)
					throw new System.NotSupportedException("Cannot determine the hull of a multiple-dimensioned tree.");

			// With the checks above, this is reached only for a hull of exactly dimension points,
			// which is returned as one face holding every index.
			if (Items.Count <= dimension)
			{
				int[] a = new int[Items.Count];
				for (int i = 0; i < a.Length; i++)
					a[i] = i;
				internalFaces.Add(a);
				return internalFaces;
			}


			// Each index NearestN yields is moved to the front, which reverses their order, and
			// then the per-axis box minima and maxima are moved ahead of them. The first dimension
			// entries become the start face, and the next entry, k, becomes its apex.
			PriorityIndex index = new PriorityIndex(Items.Count);

			foreach (int i in NearestN(mean, (double[]) null, Count, true))
				index.MoveFirst(i);
			for (int i = 0; i < dimension; i++)
			{
				index.MoveFirst(GetBoxMinimum(i));
				index.MoveFirst(GetBoxMaximum(i));
			}
			int j = index.First();

			int[] start = new int[dimension];
			for (int i = 0; i < start.Length; i++)
			{
				start[i] = j;
				j = index.Next(j);
			}
			System.Array.Sort(start);

			intTree faces = new intTree();
			System.Collections.Generic.List<bool> facing = new System.Collections.Generic.List<bool>();
			System.Collections.Generic.List<Vector> normals = new System.Collections.Generic.List<Vector>();
			int k = j;

			// Seeds the simplex: start plus dimension faces that each replace start[i] with k,
			// each normal pointing away from the vertex its face leaves out.
			faces.Add(start);
			normals.Add(getNormal(start, Items[k]));
			facing.Add(true);
			for (int i = 0; i < dimension; i++)
			{
				int[] copy = (int[]) start.Clone();
				copy[i] = k;
				System.Array.Sort(copy);
				faces.Add(copy);
				normals.Add(getNormal(copy, Items[start[i]]));
				facing.Add(true);
			}


			// Drops later points outside none of the simplex faces, since interior points add no
			// face; prev holds the successor read before removal.
			int prev, next = index.Next(j);
			for (; next != -1; next = prev)
			{
				bool face = false;
				for (int i = 0; i < faces.Count && !face; i++)
					face = isHemi(Items[faces[i][0]], normals[i], Items[next]);

				prev = index.Next(next);
				if (!face)
					index.Remove(next);
			}


			int[] newFace = new int[dimension + 1];
			Vector[] otherNormals = new Vector[dimension + 1];
			while ((j = index.Next(j)) != -1)
			{
				// ni fixes the face count for this point, so faces created in this pass are not
				// tested against it again.
				for (int findex = 0, ni = faces.Count; findex < ni; findex++)
				{
					if (!facing[findex] || !isHemi(Items[faces[findex][0]], normals[findex], Items[j]))
						continue;

					facing[findex] = false;

					int[] face = faces[findex];
					for (int i = 0; i < face.Length; i++)
					{
						// Create hull face.
						int[] working = new int[dimension];

						for (int copyIndex = 0; copyIndex < i; copyIndex++)
							working[copyIndex] = face[copyIndex];
						int o = i;
						for (int copyIndex = i + 1; copyIndex < face.Length; copyIndex++)
						{
							working[o] = face[copyIndex];
							o++;
						}
						working[face.Length - 1] = j;

						newFace[i] = working[0];
						System.Array.Sort(working);

						// Faces are stored sorted, so a ridge reached from two visible faces
						// matches an existing face; that face lies inside the new cone and is
						// deactivated rather than added.
						int facingIndex = faces.IndexOf(working);
						if (facingIndex < 0)
						{
							// Add and determine normal for this new facet
							faces.Add(working);
							facing.Add(true);
							normals.Add(otherNormals[i] = getNormal(working, Items[face[i]]));
						}
						else
						{
							// Known facet, this is a middle point, set to not facing
							facing[facingIndex] = false;
							otherNormals[i] = -normals[facingIndex];
						}
					}

					if (n)
					{
						newFace[face.Length] = newFace[0];
						otherNormals[face.Length] = -normals[findex];
						for (int i = index.Next(j); i != -1;)
						{
							if (i >= facing.Count)
							{
								bool face2 = false;
								for (int iface = 0; iface < newFace.Length && !face2; iface++)
									face2 = isHemi(Items[newFace[iface]], otherNormals[iface], Items[i]);
								int oldI = index.Next(i);
								if (!face2)
									index.Remove(i);
								i = oldI;
							}
							else
								i = index.Next(i);
						}
					}
				}
			}


			// For Delaunay, active faces whose normal has a negative lifted component form the
			// lower hull; the plain hull keeps every active face.
			if (delaunay)
			{
				for (int i = 0; i < faces.Count; i++)
					if (facing[i])
					{
						Vector normal = normals[i];
						if (normal[0] < 0)
							internalFaces.Add(faces[i]);
					}
			}
			else
				for (int i = 0; i < faces.Count; i++)
					if (facing[i])
						internalFaces.Add(faces[i]);

			return internalFaces;
		}

		/// <summary>
		/// Takes Vector.Cross of the edges from face[0], flips the result to point away from q and
		/// normalizes it.
		/// </summary>
		private Vector getNormal (int[] face, float[] q)
		{
			if (face.Length < 2)
				throw new System.ArgumentException("Face must hold at least 2 indices", "face");

			Vector f = new Vector(Items[face[0]]);
			Vector[] PQ = new Vector[face.Length - 1];
			for (int i = 0; i < PQ.Length; i++)
				PQ[i] = new Vector(Items[face[i + 1]]) - f;

			Vector normal = Vector.Cross(PQ);

			Vector point = new Vector(q) - f;
			if (-(normal * point) < 0)
				normal = -normal;

			return normal.Normalized;
		}

		/// <summary>
		/// True when p lies strictly on the normal's side of the plane through p0: p0 (0,0), normal
		/// (0,-1) and p (0.5,-2) give a sum of 2, so true. Points on the plane give false.
		/// </summary>
		private bool isHemi (float[] p0, Vector normal, float[] p)
		{
			double sum = 0.0;
			for (int i = 0; i < normal.Length; i++)
				sum += normal[i] * (p[i] - p0[i]);
			return sum > 0.0;
		}
	}
}
