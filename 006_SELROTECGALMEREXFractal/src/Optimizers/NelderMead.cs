/*
 * Minimizes a function of a real vector with the Nelder-Mead simplex method, keeping points inside
 * per-coordinate limits, with optional restarts. The outer Minimize builds or accepts a starting
 * simplex. It then runs the inner Minimize once per try, each time from a simplex pulled toward
 * the best point found so far. The inner Minimize keeps the vertices plus one scratch slot in a
 * single array and moves the scratch role between slots instead of copying points. When equality
 * groups are given, nr shifts coordinates after each move so each group's sum stays at its
 * starting value, and verify decides whether a trial point may be evaluated.
 */
namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	using System;
	using System.Diagnostics;
	using System.Linq;

	/// <summary>
	///		Nelder-Mead method for unconstrained minimization of multidimensional function
	/// </summary>
	public static class NelderMead
	{
		//Standard values of coefficients for reflection, contraction, expansion and reduction
		private const double ALPHA = 1D;
		private const double BETA = 0.5D;
		private const double GAMMA = 2D;
		private const double DELTA = 0.5D;
		
		/// <summary>
		/// Returns the lowest of tries inner runs; a run that ends in UserIntervention with a new
		/// best skips the remaining tries.
		/// </summary>
		public static Minimum<double[], double> Minimize(Randomizer rand, int tries, int steps, Step<double[]> step, Function<double[], double> function, double epsF, double epsG, double epsX, Limit[] limits, double? SumBound, double[][] x = null, TimeSpan? timeout = null, TimeSpan? runtime = null, Stop<double[], double> stop = null)
		{
			if (tries <= 0) {
				throw new ArgumentOutOfRangeException("tries", "tries Should exceed 0.");
			}

			if (limits == null) {
				throw new ArgumentNullException("limits");
			}

			int dimension = limits.Length;

			if (x != null) {
				if (x.Length < 2) {
					throw new ArgumentException("x.Length Must exceed 1.", "x");
				}
				for (int i = 0; i < x.Length; i++) {
					if (x[i] == null) {
						throw new ArgumentNullException(string.Format("{0}[{1}] = null", "x", i), string.Format("{0}[{1}]", "x", i));
					}
				}
				for (int i = 0; i < x.Length; i++) {
					if (x[i].Length != dimension) {
						throw new ArgumentException(string.Format("{0}[{1}].Length must match {2}.Count", "x", i, "limits"), string.Format("{0}[{1}]", "x", i));
					}
				}
			}

			try {
				if (x == null) {
					// With a SumBound the simplex has dimension vertices, otherwise dimension + 1;
					// the mixture start needs every limit closed, so an open limit returns
					// FalseStart before any evaluation.
					x = new double[(SumBound.HasValue ? dimension : dimension + 1)][];
				    for (int j = 0; j < x.Length; j++) {
					    x[j] = new double[dimension];
						if (SumBound.HasValue) {
							for (int i = 0; i < dimension; i++) {
								if (limits[i].IsOpen == true) {
									return new Minimum<double[], double>(null, double.PositiveInfinity, MinimizationInfo.FalseStart | MinimizationInfo.NoIterations);
								}
					            x[j][i] = (((i == j) ? 1.0D : 0.5D));
					        }
							Mixture.Initialize(SumBound.Value, limits, x[j], x[j], 1e-15);
						} else {
							// Vertex j sits at the lower end in coordinate j and mid-range
							// elsewhere, and the last vertex is mid-range everywhere. A missing
							// bound is one unit from the other bound, or -1..1 when both are
							// missing: limits [0,4] give 0 on the diagonal and 2 elsewhere, an
							// unbounded coordinate gives -1 and 0.
							for (int i = 0; i < dimension; i++) {
								bool LowerLimited = limits[i].IsLowerLimited;
								bool UpperLimited = limits[i].IsUpperLimited;
								double valueLower = (LowerLimited ? limits[i].Lower : (UpperLimited ? limits[i].Upper - 1.0D : -1.0D));
								double valueHigher = (UpperLimited ? limits[i].Upper : (LowerLimited ? valueLower + 1.0D : 1.0D));
								x[j][i] = ((i == j) ? valueLower : (0.5D * (valueLower + valueHigher)));
							}
						}
				    }
				}

                // x stays the fixed starting simplex; x0 is the working copy rebuilt between
                // tries.
                double[][] x0 = new double[x.Length][];
				for (int i = 0; i < x0.Length; i++) {
					x0[i] = (double[])x[i].Clone();
				}

				double[] optimum = new double[dimension];
				for (int j = 0; j < x.Length; j++) {
				    for (int i = 0; i < x[j].Length; i++) {
				        // Incremental mean of the vertices, so optimum starts as the simplex
				        // centroid, the point later starting simplices are pulled toward.
				        optimum[i] += (x[j][i] - optimum[i]) / (j + 1);
				    }
				}

				int[][] Partition = null;
				if (SumBound.HasValue) {
					// One equality group holding every coordinate from last to first, so the inner
					// run keeps the coordinate sum of its first vertex and nr tries the last
					// coordinate first.
					Partition = new int[1][];
					Partition[0] = new int[limits.Length];
					for (int i = 0; i < limits.Length; i++) {
						Partition[0][i] = (limits.Length - 1 - i);
					}
				}

				var minimum = new Minimum<double[], double>(optimum, double.PositiveInfinity, MinimizationInfo.NoIterations);

				for (int i = tries; i != 0; i--) {
					Minimum<double[], double> minimum_x0 = Minimize(steps, null, function, epsF, epsG, limits, x0, epsX, timeout, stop, Partition);
					// A NaN or infinite result never compares lower, but it replaces the
					// placeholder while that is still infinite, so the returned Info comes from a
					// real run such as FalseStart.
					if (minimum_x0.Y < minimum.Y) {
						minimum = minimum_x0;
						optimum = minimum.X;
						if (minimum.Info == MinimizationInfo.UserIntervention) {
							break;
						}
					} else {
						if (double.IsPositiveInfinity(minimum.Y)) {
							minimum = minimum_x0;
						}
					}

					for (int j = 0; j < x0.Length; j++) {
						// Each restart vertex is the blend m*x + (1-m)*optimum; m is divided by
						// 1+i and i counts down, so early restarts sit close to the optimum and
						// later ones spread wider. With tries = 3 the first restart divides by 4,
						// the last by 2.
						double m = rand.NextDouble(0.5D, 1D) / (1 + i);
						double c = 1D - m;
					    for (int k = 0; k < x0[j].Length; k++) {
					        x0[j][k] = (m * x[j][k] + c * optimum[k]);
					    }
					}
				}

				return minimum;
			} catch (NullReferenceException) {
				if (limits == null) {
					throw new ArgumentNullException("limits");
				}
				throw;
			}
	    }

		/// <summary>
		/// Runs one Nelder-Mead descent and returns the best vertex, its value and why it stopped.
		/// The caller's arrays are left as they are: x is resized into a new array and each row
		/// cloned.
		/// </summary>
		public static Minimum<double[], double> Minimize(int steps, Step<double[]> step, Function<double[], double> function, double epsF, double epsG, Limit[] limits, double[][] x, 
														 double epsX, TimeSpan? timeout = null, Stop<double[], double> stop = null, int[][] equalities = null)
		{
			try {
				if (x.Length < 2) {
					throw new ArgumentException("x.Length Must exceed 1.", "x");
				}
				for (int i = 0; i < x.Length; i++) {
					if (x[i] == null) {
						throw new ArgumentNullException(string.Format("{0}[{1}] = null", "x", i), string.Format("{0}[{1}]", "x", i));
					}
				}
				for (int i = 0; i < x.Length; i++) {
					if (x[i].Length != limits.Length) {
						throw new ArgumentException(string.Format("{0}[{1}].Length must match {2}.Length", "x", i, "limits"), string.Format("{0}[{1}]", "x", i));
					}
				}

				// Tolerances must be finite and non-negative; a bad one yields a NaN result
				// without evaluating the function.
				if (epsF < 0 || double.IsNaN(epsF) || double.IsInfinity(epsF)) {
					return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter | MinimizationInfo.IncorrectEpsF);
				}
		        if (epsG < 0 || double.IsNaN(epsG) || double.IsInfinity(epsG)) {
					return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter | MinimizationInfo.IncorrectEpsG);
				}
		        if (epsX < 0 || double.IsNaN(epsX) || double.IsInfinity(epsX)) {
					return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.NoIterations | MinimizationInfo.IncorrectParameter | MinimizationInfo.IncorrectEpsX);
				}

				// Each equality group's target is its coordinate sum at the first vertex.
				double[] equalities_sum = null;
				if (equalities != null) {
					equalities_sum = new double[equalities.Length];
					for (int i = 0; i < equalities.Length; i++) {
						double EqualitiesSum = 0D;
						foreach (int j in equalities[i]) {
							EqualitiesSum += x[0][j];
						}
						equalities_sum[i] = EqualitiesSum;
					}
				}

				int dim = x[0].Length;
				// xm holds the vertex sum times c = 1/(n-1) for n vertices, so subtracting c times
				// the worst vertex gives the centroid of the others. With vertices
				// (0,0),(2,0),(0,2), xm is (1,1); removing (0,2) leaves (1,0).
				double c = 1D / (x.Length - 1D);
		        // Squared because they are compared with a squared distance and a variance.
		        epsX *= epsX;
		        epsG *= epsG;

				Stopwatch sw = (timeout != null ? Stopwatch.StartNew() : null);
				long till = (timeout == null ? 0L : (long)Math.Ceiling(timeout.Value.TotalMilliseconds));

		        //Lets add reflection points to x[]

		        Array.Resize(ref x, x.Length + 1);
				for (int i = 0; i < x.Length - 1; i++) {
					x[i] = (double[])x[i].Clone();
				}
				// r names the scratch slot that receives trial points; after an accepted move, the
				// slot that was replaced becomes the scratch slot.
				int r = x.Length - 1;
				x[r] = new double[limits.Length];

				double[] y = new double[x.Length];
				for (int i = 0; i < x.Length - 1; i++) {
					// Every starting vertex must be finite, inside its limits and give a number,
					// else the run returns FalseStart.
					if (verify(x[i], limits, epsX) && !double.IsNaN(y[i] = function(x[i]))) {
						continue;
					}

					nr(x[i], limits, equalities, equalities_sum);
					return new Minimum<double[], double>(null, double.NaN, MinimizationInfo.FalseStart | MinimizationInfo.NoIterations);
				}

				int iL = 0;
				int iH = 0;
				double[] xm = new double[dim];
				double fL = y[iL];
				double fH = y[iH];

				// i trails j by one, so the scan covers every vertex but not the scratch slot.
				for (int i = 0, j=1; j < x.Length; j++) {
					if (y[i] < fL) { fL = y[iL = i]; }
		            if (y[i] > fH) { fH = y[iH = i]; }

					for (int k = 0; k < dim; k++) {
						xm[k] += x[i][k];
					}
					i++;
				}

				for (int k = 0; k < dim; k++) {
					xm[k] *= c;
				}

				double m = 0D;
				double n = 0D;
				// m and n are the mean and population variance of the vertex values, with p = 1/n.
				double p = 1D / (y.Length - 1D);
				bool update = true;

				int iA = 0;
				int iE = -1;
				MinimizationInfo info = MinimizationInfo.Working;

				for (int i = 0;;) {
					if (epsG > 0) {
						// Full recomputation after a shrink and every eighth iteration; otherwise
						// mean and variance are adjusted for the single value that replaced the
						// old worst fH.
						if (update || ((i & 0x07) == 0)) {
							m = n = 0D;
							for (int j = 0, k = 0; j < y.Length; j++) {
								if (j != r) {
									double delta = y[j] - m;
									m += delta / (++k);
									n += delta * (y[j] - m);
								}
							}
							n *= p;
							update = false;
						} else {
							// Replacing a with b shifts the mean by (b-a)/n and the variance by
							// (b-a)(a+b-2m-(b-a)/n)/n, which is what these lines compute.
							double delta = (y[iE] - fH) * p;
							n += ((fH - y[iE]) * ((2D * m) + delta - fH - y[iE])) * p;
							m += delta;
						}
					}

					fL = y[iL];
					fH = y[iH];

					double Result = 0D;
					// Result is the squared distance between the best and worst vertices; it stays
					// 0 when both tolerances are 0.
					if (epsX > 0D || epsG > 0D) {
						for (int k = 0; k < dim; k++) {
							Result += (x[iH][k] - x[iL][k]) * (x[iH][k] - x[iL][k]);
						}
					}

					double span = fH - fL;

					if (Result < epsX) {
						info = MinimizationInfo.ConvergenceOnParameter;
						break;
					}

					// With epsG = 0, n stays 0, so this test and the next never fire.
					if (n < epsG) {
						info = MinimizationInfo.ConvergenceOnGradient;
						break;
					}

					// Compares the slope between worst and best, span over distance, with epsG.
					if (span*span < Result*epsG) {
						info = MinimizationInfo.ConvergenceOnGradient;
						break;
					}

					// Relative spread test: with epsF = 1e-6 and fH = 1000 the run stops once span
					// is at most 1e-3.
					if (span <= epsF*Math.Max(Math.Max(fH, fL), 1D)) {
						info = MinimizationInfo.ConvergenceOnFunction;
						break;
					}

					// i counts from 1, so a steps of 0 or less never matches here.
					if (++i == steps) {
						info = MinimizationInfo.MaximumIterations;
						break;
					}

					if (stop != null && stop(steps, x[iL], fL)) {
						info = MinimizationInfo.UserIntervention;
						break;
					}

					if (sw != null && sw.ElapsedMilliseconds >= till) {
						info = MinimizationInfo.MaximumTime;
						break;
					}

					// xr
					iA = iL;
					// iA becomes the second-worst vertex; it starts at iL, so with two vertices it
					// is the best one.
					for (int j = 0; j < x.Length; j++) {
						if ((j != iL) && (j != iH) && (j != r) && (y[j] >= y[iA])) {
							iA = j;
						}
					}
					double fA = y[iA];

					for (int k = 0; k < xm.Length; k++) {
						xm[k] -= c * x[iH][k];
					}


					// The centroid is bracketed into the limits and put back onto the equality
					// sums before the reflection is built from it.
					for (int k = 0; k < xm.Length; k++) {
						limits[k].Bracket(ref xm[k], 0.0D);
					}
					nr(xm, limits, equalities, equalities_sum);

					// reflection point of point with highest function value
					iE = r;
					double fE = fH;

					for (int k = 0; k < xm.Length; k++) {
						x[r][k] = xm[k] + ALPHA * (xm[k] - x[iH][k]);
					}

					nr(x[r], limits, equalities, equalities_sum);

					// A reflected point outside the limits is not evaluated and keeps fE = fH, so
					// it is not accepted.
					if (verify(x[r], limits, 0D)) {
						fE = y[r] = function(x[r]);
					}

					if (!double.IsNaN(fE) && fE < fL) {
						// reflection point expansion
						double fXr = fL;

						// The expansion point overwrites the worst vertex's slot, so the
						// reflection in slot r stays available if the expansion fails.
						for (int k = 0; k < xm.Length; k++) {
							x[iH][k] = xm[k] + GAMMA * (xm[k] - x[iH][k]);
						}

						nr(x[iH], limits, equalities, equalities_sum);

						if (verify(x[iH], limits, 0D)) {
							fXr = y[iH] = function(x[iH]);
						}

						if (!double.IsNaN(fXr) && fXr < fL) {
							// Expansion accepted: its slot becomes best and r stays scratch.
							// Otherwise the reflection becomes best and the worst vertex's slot
							// turns scratch. Either way the second-worst is the new worst.
							iE = iL = iH;
							iH = r;
						} else {
							iL = r;
						}

						r = iH;
						iH = iA;
					} else {
						// if the reflected point is better than point with second highest function value then
						// substitute it
						if (!double.IsNaN(fE) && fE < fA) {
							// Reflection accepted below the second-worst; the old worst slot
							// becomes scratch.
							r = iH;
							iH = iA;
						} else {
							// reflection point contraction
							int iAE = (!double.IsNaN(fE) && fE < fH) ? r : iH;
							// Contract toward the reflection if it beat the worst, else toward the
							// worst vertex itself.
							double fAE = fE;

							for (int k = 0; k < xm.Length; k++) {
								x[r][k] = xm[k] + BETA * (x[iAE][k] - xm[k]);
							}

							nr(x[r], limits, equalities, equalities_sum);

							// A contraction toward the worst vertex is evaluated without the limit
							// check.
							if (iAE == iH || verify(x[r], limits, 0D)) {
								fAE = y[r] = function(x[r]);
							}

							if (!double.IsNaN(fAE) && fAE < fE) {
								// Accepted if it beats fE; above the second-worst it becomes the
								// new worst, below the best it becomes iL.
								if (fAE > fA) {
									iA = r;
								} else if (fAE < fL) {
									iL = r;
								}

								r = iH;
								iH = iA;
							} else {
								// Shrink: every vertex but the best moves halfway toward it, and
								// xm is rebuilt from the moved vertices.
								iE = iL;
								iH = iL;

								for (int k = 0; k < xm.Length; k++) {
									xm[k] = 0;
								}

								for (int j = 0; j < x.Length; j++) {
									if ((j != iE) && (j != r)) {
										double[] previous = (double[])x[j].Clone();
										for (int k = 0; k < dim; k++) {
											x[j][k] = x[iE][k] + DELTA * (x[j][k] - x[iE][k]);
										}

										nr(x[j], limits, equalities, equalities_sum);

										y[j] = function(x[j]);

										if (double.IsNaN(y[j])) {
											// On NaN the same vertex is shrunk again toward the
											// best until the function returns a number. If the
											// vertex no longer moves or the time is up, it is kept
											// as the worst vertex instead.
											if (!previous.SequenceEqual(x[j]) && (sw == null || sw.ElapsedMilliseconds < till)) {
												j--;
												continue;
											}
											y[j] = double.PositiveInfinity;
										}

										for (int k = 0; k < dim; k++) {
											xm[k] += x[j][k];
										}

										if (y[j] < y[iL]) { iL = j; }
										if (y[j] > y[iH]) { iH = j; }
									}
								}

								for (int k = 0; k < xm.Length; k++) {
									xm[k] *= c;
								}

								// Forces full variance recomputation on the next pass.
								update = true;
							}
						}
					}

					// Adding the newly accepted vertex iE restores xm to the vertex sum times c;
					// after a shrink iE is the unmoved best, which the rebuild left out.
					for (int k = 0; k < xm.Length; k++) {
						xm[k] += x[iE][k] * c;
					}

					if (step != null) {
						step(x[iL]);
					}
				}

				// fL was read at the top of the final pass, so it matches x[iL].
				return new Minimum<double[], double>(x[iL], fL, info);
			} catch (Exception ex) {
				// An exception caused by a null input becomes an argument exception; any other is
				// rethrown.
				if (function == null) {
					throw new ArgumentNullException("function", ex);
				}
				if (x == null) {
					throw new ArgumentNullException("x", ex);
				}
				if (limits == null) {
					throw new ArgumentNullException("limits", ex);
				}

				for (int i = 0; i < x.Length; i++) {
					if (x[i] == null) {
						throw new ArgumentException("x[" + i + "] must not be null.", "x[" + i + "]", ex);
				    }
				}
				throw ex;
			}
		}

		/// <summary>
		/// True only when every coordinate is finite and IsEnclosed accepts it with tolerance eps.
		/// </summary>
		private static bool verify(double[] x, Limit[] limits, double eps)
		{
			for (int i = 0; i < limits.Length; i++) {
		        if (double.IsInfinity(x[i])) {
					return false;
				}
		        if (double.IsNaN(x[i])) {
					return false;
				}
		        if (limits[i].IsEnclosed(x[i], eps) == false) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Restores each equality group's sum after a move. In up to as many passes as the group
		/// has members, it recomputes the sum and adds the whole difference to the first member, in
		/// group order, whose new value stays within its bounds and gives back the difference when
		/// subtracted. Example: target 6, group (2,1,0), values (1,2,4): the difference -1 turns
		/// coordinate 2 into 3.
		/// </summary>
		private static void nr(double[] x, Limit[] limits, int[][] equalities, double[] sums)
		{
			if (equalities == null) {
				return;
			}
			for (int j = 0; j < equalities.Length; j++) {
				int[] current_equality = equalities[j];
				double equality_result;
				double sum = sums[j];
				for (int dimension = 0; dimension < current_equality.Length; dimension++) {
					sum = 0;
					foreach (int index in current_equality) {
						sum += x[index];
					}

					equality_result = sums[j] - sum;
					if (equality_result == 0) {
						break;
					}

					foreach (int index in current_equality) {
						double test_result = x[index] + equality_result;
						if ((test_result >= limits[index].Lower) && (test_result <= limits[index].Upper) && (test_result - x[index] == equality_result)) {
							x[index] = test_result;
							break;
						}
					}

				}
			}
		}
	}
}
