using System;
using System.Security.Permissions;

namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
    /// <summary>
    /// Holds the settings and results for one run of either algorithm. stop and started are
    /// per-instance state, so one instance must not run two optimizations at once.
    /// </summary>
    internal sealed unsafe class PPOptimizer
    {
        internal long nrParameters, nrValues;
        #region Result variables
        /// <summary>
        /// Input and output array of the optimized parameters.
        /// </summary>
        public double[] Parameters;
        /// <summary>
        /// [PAGLIS] Individual parameter limits [Lower, Upper].
        /// </summary>
        public Limit[] Limits;
        /// <summary>
        /// [PAGLIS] Accuracy of the optimized parameters.
        /// </summary>
        public double[] EPS;
        /// <summary>
        /// [PAGLIS] Parameters accuracies.
        /// </summary>
        public double[] StdDev;
        /// <summary>
        /// Covariance matrix.
        /// </summary>
        public double[] Covariances;
        /// <summary>
        /// [PAGLIS] Matrix of asymptotic correlations.
        /// </summary>
        public double[] AsymptoticCorrelations;
        /// <summary>
        /// Input and output array of the optimized values.
        /// </summary>
        public double[] YValues;

        /// <summary>
        /// [PAGLIS] Number of steps that were performed.
        /// </summary>
        public long Iterations;
        #endregion
        /// <summary>
        /// Whether the analytical gradient of the objective function is used.
        /// </summary>
        public bool FirstDerivate;
        /// <summary>
        /// Input objective function.
        /// </summary>
        public Function<double[], double[]> Func;
        /// <summary>
        /// Input objective function&apos;s gradient.
        /// </summary>
        public FunctionGradient<double[], double[]> DFunc;
        /// <summary>
        /// [PAGLIS] Initial sum of parameters. Default is 1.
        /// </summary>
        public double SumParams = 1;
        /// <summary>
        /// [PAGLIS] Parameter normalization.
        /// </summary>
        public double ResVar;
        /// <summary>
        /// [PAGLIS] Filename for logging.
        /// </summary>
        /// <remarks>
        /// Folder must exists already!
        /// </remarks>
        public string LogFilename = OperatingSystem.IsWindows() ? @"c:\OPT.OUT" : System.IO.Path.Combine(System.IO.Path.GetTempPath(), "OPT.OUT");
        DateTime started = DateTime.MinValue;
        TimeSpan duration = TimeSpan.Zero;
        public TimeSpan Duration
        {
            // While running, this reports the elapsed time so far. After a run, it reports the
            // duration fixed in AfterExecution.
            get { return stop ? duration : DateTime.UtcNow - started; }
        }

        /// <summary>
        /// Starts as true, so NextIteration returns false and Duration reports zero until a run
        /// begins.
        /// </summary>
        bool stop = true;
        /// <summary>
        /// Terminates optimization.
        /// </summary>
        public void Stop()
        {
            stop = true;
        }

        /// <summary>
        /// [PAGLIS] Parameters normalization.
        /// </summary>
        public double ParamNorm = 1e-10;
        /// <summary>
        /// Precision.
        /// </summary>
        public double Norm = 1e-10;
        /// <summary>
        /// Optional maximum number of iterations.
        /// </summary>
        /// <remarks>PAGLIS default was 20.</remarks>
        public long MaxIterations = 20;
        /// <summary>
        /// Optional maximum duration of an optimization.
        /// </summary>
        /// <remarks>PAGLIS default was infinity.</remarks>
        public TimeSpan MaxDuration = TimeSpan.MaxValue;
        /// <summary>
        /// [PAGLIS] Flags all parameters which should be used to compute SumParams constraint.
        /// </summary>
        public bool[] SumParamsIncluded;
        /// <summary>
        /// Next iteration called for all optimization steps.
        /// Any values as a result of a call can be freely modified.
        /// </summary>
        public AdditionalStoppingCriterion OnNextIteration;
        internal bool NextIteration(double[] yValues, double[] parameters)
        {
            // stop is checked both before and after the callback, because the callback may call
            // Stop() or clear proceed.
            var proceed = !stop;
            if (proceed && OnNextIteration != null) OnNextIteration(ref proceed, yValues, parameters);
            return proceed && !stop;
        }

        // ---------- PAGLIS PORT -------------

        /// <summary>
        /// [PAGLIS] Precision to resolve constraints. 
        /// </summary>
        public static double ETA = 1e-14;
        internal int nrConstraints;
        internal bool[] constraintGt;
        internal double[][] constraints;

        private void PrepareExecution()
        {
            // This validation runs before any allocation. Limits and EPS must each have one entry
            // per parameter.
            if (Parameters == null) throw new ArgumentNullException("Parameters");
            if (Parameters.Length == 0) throw new ArgumentException("No parameters provided");
            nrParameters = Parameters.Length;
            if (Limits == null) throw new ArgumentNullException("Limits");
            if (Limits.Length != nrParameters) throw new ArgumentException("Invalid parameter limits");
            if (SumParamsIncluded != null && SumParamsIncluded.Length != nrParameters) throw new ArgumentException("Invalid SumParamsIncluded");
            if (EPS == null) throw new ArgumentNullException("EPS");
            if (EPS.Length != nrParameters) throw new ArgumentException("Invalid EPS array");

            if (StdDev == null || StdDev.Length != nrParameters) StdDev = new double[nrParameters];
            // Packed triangular storage for a p×p symmetric matrix, plus one extra slot. Example:
            // p = 3 gives 3·4/2 + 1 = 7.
            var n = nrParameters * (nrParameters + 1) / 2 + 1;
            if (AsymptoticCorrelations == null || AsymptoticCorrelations.Length != n)
                AsymptoticCorrelations = new double[n];
            if (Covariances == null || Covariances.Length != n)
                Covariances = new double[n];

            if (YValues == null) throw new ArgumentNullException("YValues");
            nrValues = YValues.Length;
            if (YValues.Length != nrValues) throw new ArgumentException("Invalid Y-values provided");

            // Without a gradient delegate, the optimizer falls back to numerical derivatives,
            // whatever FirstDerivate was set to.
            if (DFunc == null) FirstDerivate = false;
        }

        private void BeforeExecution(bool paglis)
        {
            // Clearing stop here is what lets NextIteration proceed. Stop() sets it back.
            stop = false;
            started = DateTime.UtcNow;            
            duration = TimeSpan.Zero;
        }

        private void AfterExecution(bool paglis)
        {
            stop = true;
            duration = DateTime.UtcNow - started;

            // The final outputs are recomputed from the final Parameters, so YValues always
            // matches the returned parameters.
            var ya = Func(Parameters);
            ya.CopyTo(YValues, 0);
        }

        /// <summary>
        /// [PAGLIS] Executes Marquardt-Levenberg algorithm (Paglis&apos;). All results and/or errors are stored in 
        /// Parameters member variable.
        /// <para>
        /// The Levenberg-Marquardt algorithm captures how a model behaves in a neighbourhood of the
        /// current point, by fitting a plane there. This typically allows it to move on the surface
        /// more cleverly than if we only used the gradients at individual points. Geodesic acceleration
        /// uses the second order derivatives to get the same insight.</para>
        /// </summary>
        /// <returns>Number of iterations, the reason for exiting the fitting loop, all results.</returns>
        public MinimizationInfo ExecutePaglis()
        {
            PrepareExecution();
            PreparePaglisConstraints();
            BeforeExecution(true);
            MinimizationInfo r;
            // constraintGt is pinned so the algorithm can work through a raw pointer for the
            // duration of the call.
            fixed (bool* ptr = constraintGt) r = Paglis.Execute(this, ptr);
            AfterExecution(true);
            return r;
        }

        /// <summary>
        /// [PAGLIS] Executes Marquardt-Levenberg algorithm (Pamres&apos;). All results and/or errors are stored in 
        /// Parameters member variable.
        /// <para>
        /// The Levenberg-Marquardt algorithm captures how a model behaves in a neighbourhood of the
        /// current point, by fitting a plane there. This typically allows it to move on the surface
        /// more cleverly than if we only used the gradients at individual points. Geodesic acceleration
        /// uses the second order derivatives to get the same insight.</para>
        /// </summary>
        /// <returns>Number of iterations, the reason for exiting the fitting loop, all results.</returns>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public MinimizationInfo ExecutePamres()
        {
            PrepareExecution();
            BeforeExecution(false);
            var r = Pamres.Execute(this);
            AfterExecution(false);
            return r;
        }

        private void PreparePaglisConstraints()
        {
            try
            {
                // Each row is a linear constraint: coefficients in slots 0 to p-1 and the
                // right-hand side in slot p. There are at most 2p+1 rows: one sum row plus up to
                // two bound rows per parameter.
                constraintGt = new bool[nrParameters * 2 + 1];
                constraints = new double[constraintGt.Length][];
                for (int i = 0; i < constraints.Length; i++) constraints[i] = new double[nrParameters + 1];
            }
            catch (NullReferenceException)
            {
                throw new OutOfMemoryException("Not enough memory for the constraints");
            }

            var iCnstr = 0;

            // The sum row is an equality (constraintGt false): the included parameters must sum to
            // SumParams. It is skipped when SumParams is 0.
            if (SumParams != 0)
            {
                constraintGt[iCnstr] = false;

                if (SumParamsIncluded == null)
                {
                    for (int i = 0; i < nrParameters; i++)
                        constraints[iCnstr][i] = 1;
                }
                else
                {
                    for (int i = 0; i < nrParameters; i++)
                        if (SumParamsIncluded[i])
                            constraints[iCnstr][i] = 1;
                }

                constraints[iCnstr][nrParameters] = SumParams;
                iCnstr++;
            }

            // With ETA = 1e-14 this gives 3·1e-7 = 3e-7.
            var constraintBuffer = Math.Sqrt(ETA) * 3;

            for (var i = 0; i < nrParameters; i++)
            {
                var ul = Limits[i].Upper;
                if (SumParamsIncluded == null || SumParamsIncluded[i])
                {
                    // For parameters in the sum, an upper limit above 1 - 3e-7 is lowered by that
                    // buffer. Example: Upper = 1 becomes 0.9999997.
                    if (ul > 1 - constraintBuffer)
                        ul -= constraintBuffer;
                }
                // An inverted range, or a range narrower than 1e-6 with a nonzero lower limit, is
                // turned into an equality that fixes the parameter at Lower.
                if (ul != 0 && Limits[i].Lower > ul || Limits[i].Lower != 0 && ul - Limits[i].Lower < 1e-6)
                {
                    constraintGt[iCnstr] = false;
                    constraints[iCnstr][i] = 1;
                    constraints[iCnstr][nrParameters] = Limits[i].Lower;
                    iCnstr++;
                }
                else
                {
                    // Otherwise two inequality rows are added: x_i ≥ Lower, and -x_i ≥ -ul (that
                    // is, x_i ≤ ul).
                    constraintGt[iCnstr] = true;
                    constraints[iCnstr][i] = 1;
                    constraints[iCnstr][nrParameters] = Limits[i].Lower;
                    iCnstr++;

                    constraintGt[iCnstr] = true;
                    constraints[iCnstr][i] = -1;
                    constraints[iCnstr][nrParameters] = -ul;
                    iCnstr++;
                }
            }

            // This counts only the rows actually filled. The remaining preallocated rows stay
            // zero.
            nrConstraints = iCnstr;
        }

        #region Debug
        internal const string DOUBLEFORMAT = "{0,16:0.00000000e+000}";
        internal const string DOUBLEFORMATSPACED = " {0,16:0.00000000e+000}";

        /// <summary>
        /// [PAGLIS] Activation of debugging code. 
        /// </summary>
        /// <remarks>
        /// Also set debug.Active in debug.cpp accordingly.
        /// </remarks>
        public static bool Logging = false;
        /// <summary>
        /// Only this overload is conditional, so calls to it are removed outside DEBUG builds. The
        /// other overloads are always compiled and do nothing.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal static void debug(string info) { }
        internal static void debug(string format, params object[] list) { }
        internal static void debug(double d) { }
        #endregion
    }
}
