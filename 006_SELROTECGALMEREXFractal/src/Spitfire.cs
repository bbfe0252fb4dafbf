#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SELROTEC.GALMEREX.Fractal.Extensions;

#endregion


namespace SELROTEC.GALMEREX.Fractal {


	/// <summary>
	/// Branch-and-bound search over include/exclude states of members. At each node the amounts are
	/// optimized, the branch is pruned against per-class thresholds, and the best error per class
	/// is kept. A subclass supplies prediction, error and filtering.
	/// </summary>
	public abstract class Spitfire<T>
	{
        #region Auxiliary struct

        /// <summary>
        /// A snapshot of member states and amounts. Included and Excluded are counts that the
        /// search keeps consistent with States through stateSet.
        /// </summary>
        public struct Recipe
		{

            public Recipe(State[] states) : this(states, new double[states.Length]) { }
            public Recipe(State[] states, double[] values)
                : this()
            {
                this.States = states;
                this.Values = values;
                this.Length = states.Length;
                this.Included = 0;
                this.Excluded = 0;
                for (int i = 0; i < states.Length; i++)
                    switch (states[i])
                    {
                        case State.In:
                            this.Included++;
                            break;
                        case State.Ex:
                            this.Excluded++;
                            break;
                    }//switch
            }


            #region Members

            public State[] States;
            public double[] Values;
            public readonly int Length;
            public int Included;
            public int Excluded;

            /// <summary>
            /// MemberwiseClone on a boxed struct copies the fields. The arrays are then cloned
            /// explicitly so the copy does not share States or Values with the original.
            /// </summary>
            public Recipe Clone()
            {
                Recipe @new = (Recipe)MemberwiseClone();
                @new.Values = (double[])this.Values.Clone();
                @new.States = (State[])this.States.Clone();
                return @new;
            }

            /// <summary>
            /// Unknown members get RatioLimited, included members keep their configured limit, and
            /// excluded members are pinned to [0,0]. The result has limits.Length entries, so
            /// states and limits must have the same length.
            /// </summary>
            public Limit[] GetLimits(Limit[] limits)
            {
                Limit[] result = new Limit[limits.Length];
                for (int i = 0; i < States.Length; i++)
                    switch (States[i])
                    {
                        case State.Unknown:
                            result[i] = Limit.RatioLimited;
                            break;
                        case State.In:
                            result[i] = limits[i];
                            break;
                        case State.Ex:
                            result[i] = new Limit(0, 0);
                            break;
                    }
                return result;
            }

            #endregion
		}

        public enum State : int
        {
            Unknown = 0,
            In = 1,
            Ex = 2
        }

        public class Context
        {
            #region Constructors

            /// <summary>
            /// Every forbidden set is expanded into all of its orderings and sorted, so an
            /// exact-array binary search matches a set regardless of member order.
            /// </summary>
            public Context(Limit[] limits, bool[] sumBounded, int[] MemberGroup, string[] Groups, int[][] forbidden)
            {
                this.forb = null;
                this.fcomp = new intArrayComparer();
                this.MemberCountClassLower = 0;
                this.MemberCountClassRange = 0;
                this.Limits = (Limit[])limits.Clone();
                this.SumBounded = (bool[])sumBounded.Clone();
                this.MemberGroup = (int[])MemberGroup.Clone();
                this.Groups = (string[])Groups.Clone();
                List<int[]> f = new List<int[]>();
                if (forbidden != null && forbidden.Length != 0)
                {
                    for (int i = 0; i < forbidden.Length; i++)
                        f.AddRange(Combinatoric.Redirect(Combinatoric.PermutationsCreate(forbidden[i].Length, true), forbidden[i]));
                    f.Sort(fcomp);
                    this.forb = f.ToArray();
                }
            }

            class intArrayComparer : IComparer<int[]>
            {
                /// <summary>
                /// Orders first by length and then lexicographically, so arrays of different sizes
                /// never compare equal.
                /// </summary>
                public int Compare(int[] X, int[] Y)
                {
                    if (X.Length < Y.Length)
                        return -1;
                    if (X.Length > Y.Length)
                        return 1;
                    for (var i = 0; i < X.Length; i++)
                        if (X[i] != Y[i])
                            return X[i] < Y[i] ? -1 : 1;
                    return 0;
                }
            } // intArrayComparer
            #endregion

            #region Methods needed by Spitfire

            /// <summary>
            /// Search sorted forb for the same array as subset
            /// </summary>
            /// <param name="subset">Array to search for an identical match in forb</param>
            /// <param name="forb">Array to search in for an identical match with subset</param>
            /// <returns>0 if forb holds subset. Returns a difference not equal to 0
            /// if no match is found.</returns>
            public int binarySearch(int[] subset, int[][] forb)
            {
                int y = (forb.Length - 1) / 2; // initial position in array
                int b = 0, e = forb.Length - 1;
                while (e - b > 1)
                {
                    switch (fcomp.Compare(forb[y], subset))
                    {
                        case -1:
                            b = y;
                            break;
                        case 1:
                            e = y;
                            break;
                        case 0:
                            return 0;
                    }
                    if (e - b == 1 && fcomp.Compare(forb[e], subset) == 0)
                        return 0;
                    y = b + (e - b) / 2;
                }
                // With two entries the loop never runs, so the last one is compared here too.
                return fcomp.Compare(forb[y], subset) == 0 ? 0 : fcomp.Compare(forb[e], subset);
            }

            /// <summary>
            /// Checks if a certain candidate combined with members (or part thereof)
            /// forms a forbidden subset. Only members included in members parameter are
            /// considered; this is to allow early searches prior to completion of the
            /// members array. The other members are implied (or: reasoned as) 'excluded'.
            /// </summary>
            /// <param name="members">Array of Members that are included in product</param>
            /// <param name="start">Starting index to be used in <paramref name="members" /></param>
            /// <param name="count">Number of indices to include from <paramref name="members" />
            /// beginning at <paramref name="start" /> </param>
            /// <param name="member">Member to be considered put alongside <paramref name="members" /></param>
            /// <returns>Return <code>true</code> if combination is found in the list of forbidden
            /// combinations; <code>false</code> if not.</returns>
            public bool IsForbidden(int[] members, int start, int count, int member)
            {
                if (this.forb == null)
                    return false;
                // The candidate goes first and the included members follow, which must agree with
                // how the forbidden orderings are laid out.
                var ay = new int[count + 1];
                Array.Copy(members, start, ay, 1, count);
                ay[0] = member;
                return binarySearch(ay, this.forb) == 0;
            }

            /// <summary>
            /// Checks if a certain candidate combined with the included members
            /// forms a forbidden subset. Members that are not included are
            /// implied (or: reasoned as) 'excluded'.
            /// </summary>
            /// <param name="states">Array of States of each member to be verified as included</param>
            /// <param name="member">Member to be considered put alongside the included members</param>
            /// <returns>Return <code>true</code> if combination is found in the list of forbidden
            /// combinations; <code>false</code> if not.</returns>
            public bool IsForbidden(State[] states, int member)
            {
                if (this.forb == null)
                    return false;
                var count = 0;
                for (var i = 0; i < states.Length; i++)
                    if (states[i] == State.In)
                        count++;
                // With nothing included yet, a single member is never reported as forbidden.
                if (count == 0)
                    return false;
                var coll = new int[count + 1];
                coll[0] = member;
                var j = 1;
                for (var i = 0; i < states.Length; i++)
                    if (states[i] == State.In)
                        coll[j++] = i;
                return binarySearch(coll, this.forb) == 0;
            }

            /// <summary>
            /// Included count clamped to [Lower, Lower+Range]. It is also capped at Limits.Length-1
            /// so it stays a valid index into the per-class arrays, which have GetClassCount()
            /// entries.
            /// </summary>
            public virtual int GetClass(Recipe recipe) {
                var c = recipe.Included >= this.Limits.Length ? 
                        this.Limits.Length - 1 : recipe.Included;
                return c < MemberCountClassLower ? 
                       /* if true */ MemberCountClassLower : 
                       (c > MemberCountClassLower + MemberCountClassRange ? 
                        /* if true */ MemberCountClassLower + MemberCountClassRange : 
                        /* elsewhen */ c);

            }
            public virtual int GetClassCount() { return this.Limits.Length; }

            #endregion Methods needed by Spitfire

            #region Fields

            public readonly Limit[] Limits;
		    public readonly bool[] SumBounded;
            public readonly int[] MemberGroup;
            public readonly string[] Groups;

		    private readonly int[][] forb;   // Sorted sequences of disallowed sets of Members
            private readonly intArrayComparer fcomp;

            public int MemberCountClassLower;
            public int MemberCountClassRange;
        
            #endregion Fields


        } // Context


		#endregion


		#region Searching

		/// <summary>
		/// Only used to tag trace lines with this search's identity.
		/// </summary>
		public int guid;		// aka pid, as in cpu number

        public int MaxIncluded = int.MaxValue;
        public int MaxGroup = int.MaxValue;
        public bool ObeyForbidden = true;
        public double SumBound = 1;
        public double SortOnValueWeight = 0.1;
        public double SortOnKillerWeight = 0.9;
        public double SortOnFinalistWeight = 0.0;

        public double Margin;
        public double Factor = 1;
        private double threshold = double.PositiveInfinity;

        public bool UseSmartStart = true;
        public bool[] AllowSkips = { false, true, false };
        public bool DynamicTolerance = true;
        public bool CopiousThresholding = true;
        public bool WarpJump = true;

        /// <summary>
        /// Try orders per heuristic, indexed 0 Amt, 1 Klr, 2 Fin. State values double as AllowSkips
        /// indices (In=1, Ex=2).
        /// </summary>
        public State[][] Orders = new State[][] {
          new State[] { State.In, State.Ex }               // Amt
        , new State[] { State.Ex, State.In }               // Klr
        , new State[] { State.In, State.Ex }               // Fin
        };
		#endregion


		#region Properties

        public bool? IncludeFirst = null;

		#region Spoonfeed

		protected abstract void SolutionFound(int Class, Recipe recipe, T candidate, bool filtersOK, bool bestOverall);


		public abstract bool FilterRecipe(Recipe recipe, T candidate);

        protected abstract T GetPrediction(Recipe recipe);

        protected abstract double Error(T candidate);

		#endregion //spoonfeed


		#region state

		private Context context;
		protected T target;

		private T candidate;

        /// <summary>
        /// Both arrays are indexed by class. The thresholds start at threshold and can only tighten
        /// under DynamicTolerance.
        /// </summary>
        private double[] thresholds, bestQuality;
		
        private uint killerSum;
		private uint[] killer;

        private uint finalistSum;
        private uint[] finalist;

        /// <summary>
        /// Count of included members per group, maintained by stateSet and checked against
        /// MaxGroup.
        /// </summary>
        private uint[] groupFill;

        protected Recipe CurrentRecipe;
        private int startLevel;

        [NonSerialized]
        protected TraceLevel tracing;
        protected int TraceIndent;

		#endregion

        public int Optimizations;
        public int[] OptimizationsHistogram;
        public int Solutions;
        public int SmartStarted;
        public int Skips;
        public TimeSpan MatchDuration;
        #endregion

        #region Construction

        public Spitfire(int guid, Context product, T target, Recipe recipe)
        {
            this.guid = guid;
            this.context = product;
            this.target = target;
            this.CurrentRecipe = recipe;
        }

        /// <summary>
        /// <see cref="Spitfire" /> definition setting all parameters.
        /// </summary>
        /// <param name="guid">Unique ID of this <see cref="Spitfire" /></param>
        /// <param name="product">Definition of configuration-space</param>
        /// <param name="target">Object to match</param>
        /// <param name="recipe">Initial state of the object to be built</param>
        /// <param name="sumBound">The minimized equality <code>sum = sumBound</code>
        ///            and sumBound counts at least 1 (=100%)</param>
        /// <param name="sortOnValueWeight">Value of '<code>1</code>' means that the selection
        ///            of members maximizes the margin between the current values 
        ///            proportionally between the lower and upper bounds. So if a value is 
        ///            very close to one of the bounds, it's likely to be adjusted
        ///            (since the margin to the limit is small, the likelihood to improve
        ///            is small (and sometimes non-existent, for an inequality)).
        ///            Alternative is <code> 0 </code>, which means no heuristic is applied.
        ///            Values must fall in range { 0 .. 1 } inclusive.</param>
        /// <param name="sortOnKillerWeight">Select members such that the least to fail
        ///            is most favoured.</param>
        /// <param name="useSmartStart">if differences between model and filters are only measurement-errors, use those instead of trying to improve. If no solution with the same quality can be found, <code>SumBound</code> is taken into consideration again.</param>
        /// <param name="margin">Indicates a gap (eg 0.003 = 0.3%) that needs to be open
        ///            accepting result: prediction must differ filters by at least
        ///            this amount.</param>
        /// <param name="factor">Must be greater than 0. fudging factor against which the
        ///            sum is divided to create a score. Resulting score must be less than 1.</param>
        /// <param name="includeFirst">Determines the step in which a <code>State.Ex</code> or 
        ///            <code>State.In</code> state will be tried first. If <code>null</code> 
        ///            then the first state in <code>Orders</code> is taken which is appropriate
        ///            for the chosen category of member (<code>sortOn</code> is mechanism for 
        ///            this). If <code>Orders</code> only contains one state then that is taken.
        ///            Value given here overrides <code>Orders</code> selection. So if 
        ///            <code>false</code>, <code>State.Ex</code> is pursued and if 
        ///            <code>true</code> <code>State.In</code> is pursued.</param>
        /// <param name="allowSkips">Only applies to <code>State.In</code>. If true, all
        ///            combinations are sounded out. So both, combinations with and without
        ///            <code>member</code>. Otherwise only combinations which include
        ///            <code>member</code> are sounded out.</param>
        /// <param name="dynamicTolerance">During execution of <see cref="Start()"/>, 
        ///            the threshold is set to the best quality in the result. This prevents
        ///            the generation of more equal or inferior results. Default is true.</param>
        /// <param name="copiousThresholding">"<code>If (ped - new leniency) gt tolerance then break;</code>" 
        ///            At a certain level of recursion the difference between {spectrum} and {filter} 
        ///            may be almost equal to the threshold. In this case the difference is mostly
        ///            due to overfitting. If <code>copiousThresholding</code> is true, then the 
        ///            difference itsef is breached into account for determining threshold:
        ///            <code>
        /// if (q - root.allowedError) <= threshold) 
        /// { 
        ///   // answer is good; proceed recursion
        /// } else 
        /// { 
        ///   return false; // no scan of members when not false
        /// } </code>
        ///            Else only perform the threshold operation, thereby levelling the differences 
        ///            attributed to overfitting.</param>
        /// <param name="warpJump">Must be true</param>
        /// <param name="obeyForbidden">Must be true</param>
        /// <param name="threshold">Upper threshold for final solutions.</param>
        public Spitfire(int guid, Context product, T target, Recipe recipe,
            double sumBound, double sortOnValueWeight, double sortOnKillerWeight, double sortOnFinalistWeight,
            bool useSmartStart, double margin, double factor,
            bool? includeFirst, bool allowSkips, bool dynamicTolerance, bool copiousThresholding,
            bool warpJump, bool obeyForbidden,
            double threshold)
            : this(guid, product, target, recipe)
        {
            this.SumBound = sumBound;
            this.SortOnValueWeight = sortOnValueWeight;
            this.SortOnKillerWeight = sortOnKillerWeight;
            this.SortOnFinalistWeight = sortOnFinalistWeight;
            this.UseSmartStart = useSmartStart;
            this.Margin = margin;
            this.Factor = factor;
            this.IncludeFirst = includeFirst;
            // Indexed by (int)State, so only In can allow skipping the optimizer.
            this.AllowSkips = new bool[] { false, allowSkips, false };
            this.DynamicTolerance = dynamicTolerance;
            this.CopiousThresholding = copiousThresholding;
            this.WarpJump = warpJump;
            this.ObeyForbidden = obeyForbidden;
            this.threshold = threshold;
        }

        #endregion

        #region Heuristics

        #region Warrant methods

        /// <summary>
        /// Determine if state can be assigned to the member identified by <code>next</code>.
        /// </summary>
        /// <param name="state">type of state to warrant</param>
        /// <param name="next">identify the member</param>
        /// <returns></returns>
        bool stateAllowed(State state, int next)
        {
            switch(state)
            {
                case State.In:
                return includeAllowed(next);

                case State.Ex:
                return excludeAllowed(next);
                
                default:
                    if (tracing >= TraceLevel.Error)
                        this.Trace.AppendFormat("{0}: Untested state for member {1}", this.guid, next)
                                  .AppendLine().Append(' ', this.TraceIndent);
                    throw new NotSupportedException(string.Format("Untested state for member {0}", next));
            }
        }

        /// <summary>
        /// Determine if <code>State.Ex</code> can be assigned to the
        /// member identified by <code>next</code>.
        /// </summary>
        /// <param name="next">the member to add the state to</param>
        /// <returns></returns>
        bool excludeAllowed(int next)
        {
            var count = 0;
            for(int member=0; member<CurrentRecipe.States.Length; member++)
                if (member != next && CurrentRecipe.States[member] != State.Ex)
                    count++;
            if (tracing >= TraceLevel.Verbose)
                this.Trace.AppendFormat("{0}: Ex {1} for {2}", this.guid, count > 1 ? "ok" : "NOK", next)
                          .AppendLine().Append(' ', this.TraceIndent);
            return count > 1;
        }

        /// <summary>
        /// Determine if <code>State.In</code> can be assigned to the
        /// member identified by <code>next</code> according to the
        /// configuration specified by regular parameters.
        /// </summary>
        /// <param name="next">the member to add the state to</param>
        bool includeAllowed(int next)
        {
            // The MaxIncluded cap is ignored for a member that is already In.
            if (CurrentRecipe.Included >= MaxIncluded && CurrentRecipe.States[next] != State.In)
            {
                if (tracing >= TraceLevel.Verbose)
                    this.Trace.AppendFormat("{0}: In NOK for {1} (MaxInc)", this.guid, next)
                              .AppendLine().Append(' ', this.TraceIndent);
                return false;
            }
            if (groupFill[context.MemberGroup[next]] >= MaxGroup)
            {
                if (tracing >= TraceLevel.Verbose)
                    this.Trace.AppendFormat("{0}: In NOK for {1} (GroupLimit)", this.guid, next)
                              .AppendLine().Append(' ', this.TraceIndent);
                return false;
            }
            if (ObeyForbidden && context.IsForbidden(CurrentRecipe.States, next))
            { 
                if (tracing >= TraceLevel.Verbose)
                    this.Trace.AppendFormat("{0}: In NOK for {1} (Forbidden)", this.guid, next)
                              .AppendLine().Append(' ', this.TraceIndent);
                return false;
            }
            if (tracing >= TraceLevel.Verbose)
                this.Trace.AppendFormat("{0}: In ok for {1}", this.guid, next)
                          .AppendLine().Append(' ', this.TraceIndent);
            return true;
            
        }

        #endregion // warrant methods
        
        State stateGet(int next)
        {
            return this.CurrentRecipe.States[next];
        }
        
        void stateSet(int next, State state)
        {
            // Every state transition updates Included, Excluded and groupFill together. Setting a
            // state through any other path breaks the counts used by pruning and GetClass.
            switch(this.CurrentRecipe.States[next])
            {
                case State.Unknown:
                switch(state)
                {
                    case State.In:
                    CurrentRecipe.Included++;
                    groupFill[context.MemberGroup[next]]++;
                    break;
                    case State.Ex:
                    CurrentRecipe.Excluded++;
                    break;
                }
                break;

                case State.In:
                switch(state)
                {
                    case State.Unknown:
                    groupFill[context.MemberGroup[next]]--;
                    CurrentRecipe.Included-=1;
                    break;
                    case State.Ex:
                    groupFill[context.MemberGroup[next]]--;
                    CurrentRecipe.Excluded++;
                    CurrentRecipe.Included-=1;
                    break;
                }
                break;
                
                case State.Ex:
                switch(state)
                {
                    case State.Unknown:
                    CurrentRecipe.Excluded--;
                    break;
                    case State.In:
                    groupFill[context.MemberGroup[next]]++;
                    CurrentRecipe.Excluded--;
                    CurrentRecipe.Included++;
                    break;
                }
                break;

            }

            // apply state
            CurrentRecipe.States[next] = state;
        }

        bool pickLeaf()
        {
            // The inverse of the filter: true means the recipe failed the filter, so callers
            // negate it to get finalist status.
            return !FilterRecipe(this.CurrentRecipe, this.candidate);
        }
        
		public double BestQuality
		{
			get
			{
				var best = bestQuality[0];
				for (int i = 1; i < bestQuality.Length; i++)
					if (bestQuality[i] < best)
						best = bestQuality[i];
				return best;
			}
		}
		public double[] BestQualityPerClass { get { return bestQuality; } }

        /// <summary>
        /// Math.Sqrt(double.Epsilon) is about 2.2e-162, a tolerance in the threshold comparison.
        /// </summary>
        double sqeta = Math.Sqrt(double.Epsilon);

        /// <summary>
        /// Returns false when the current values already fit the limits and sum to SumBound within
        /// 1e-9, so the optimizer may be skipped. Otherwise it seeds the values and returns true.
        /// </summary>
        bool findStartingValues()
        {
            var limits = CurrentRecipe.GetLimits(context.Limits);
            if (UseSmartStart)
            {
                // Determine sum of current values and check quality of guess made
                bool es = true;     // exact solution
                double sum = 0;     // recalculate this as it may have changed
                // The loop stops at the first value outside its limit, so sum is only complete
                // when es remains true.
                for (int i = 0; i < CurrentRecipe.Values.Length && es; i++)
                {
                    if (context.SumBounded[i])
                        sum += CurrentRecipe.Values[i];
                    es = es && limits[i].IsEnclosed(CurrentRecipe.Values[i]);
                }

                if (es && Math.Abs(sum - this.SumBound) < 10e-10)
                {
                    SmartStarted++;
                    return false;
                }
            }
            if (tracing >= TraceLevel.Verbose)
                this.Trace.AppendFormat("{0}: SmartStarting", guid)
                          .AppendLine().Append(' ', this.TraceIndent);

            // Determine min and max concentration permitted
            double minumumSum = 0;
            double maximumSum = 0;
            for (int i = 0; i < CurrentRecipe.Values.Length; i++)
                if (context.SumBounded[i])
                {
                    minumumSum += limits[i].Lower;
                    maximumSum += limits[i].Upper;
                }
            if (minumumSum < 0 || minumumSum > maximumSum 
                || minumumSum > this.SumBound)
            {
                var message = "Values cannot be initialized for optimizer (incompatible equality constraints)";
                if (tracing >= TraceLevel.Error)
                    this.Trace.AppendFormat("{0}: {1}.", this.guid, message)
                              .AppendLine().Append(' ', this.TraceIndent);
                throw new NotSupportedException(message);
            }

            // Determine how total of sum of periodic members needs distributing
            var pos = (this.SumBound - minumumSum) / (maximumSum - minumumSum);
            for(int i=0; i<CurrentRecipe.Values.Length; i++)
                if (context.SumBounded[i])
                    CurrentRecipe.Values[i] = this.SumBound * (limits[i].Lower + pos * limits[i].Range);
                else
                    CurrentRecipe.Values[i] = 0.5 * (limits[i].Lower + limits[i].Upper);

            return true;
        }

        double optimize(int level, bool maySkip, out Optimizers.MinimizationInfo optError)
        {
            // The non-short-circuit & means findStartingValues always runs, so values are seeded
            // even when the skip is not taken.
            if (!findStartingValues() & maySkip && candidate != null)
            {
                if (tracing >= TraceLevel.Verbose)
                    this.Trace.AppendFormat("{0}: Skip opt", guid)
                              .AppendLine().Append(' ', this.TraceIndent);
                this.Skips++;
                // A skipped optimization reports IncorrectParameter. At a leaf, errv.Okay() then
                // decides whether the skipped result can still count as a solution.
                optError = Optimizers.MinimizationInfo.IncorrectParameter;
                return Error(candidate);
            }
            var ret = optimize();
            optError = ret.Info;
            this.Optimizations++;
            this.OptimizationsHistogram[level]++;
            if (tracing >= TraceLevel.Verbose)
                this.Trace.AppendFormat("{0}: Opt: {1} ({2})", guid, optError, optError >= 0 ? "OK" : "NOK")
                          .AppendLine().Append(' ', this.TraceIndent);
            // A failed optimization returns infinity, which fails every threshold and prunes this
            // branch.
            if (!optError.Okay())
                return double.PositiveInfinity;
            CurrentRecipe.Values = ret.X;
            return Error(candidate = GetPrediction(this.CurrentRecipe));
        }

        protected virtual Optimizers.Minimum<double[], double> optimize()
        {
            var prim = false;
            var n = 0;
            for (var i = 0; i < CurrentRecipe.Length; i++)
                if (CurrentRecipe.States[i] == State.In)
                {
                    n++;
                    prim |= context.SumBounded[i];
                }
            // The objective writes each trial point into CurrentRecipe.Values as a side effect, so
            // the values are those of the last evaluation until they are overwritten or restored.
            var fun = new Optimizers.Function<double[], double>(x =>
            {
                CurrentRecipe.Values = x;
                return Error(GetPrediction(CurrentRecipe));
            });
            var iter = 400;
            return prim ?
                minimizeSumBounded(fun, iter) :
                Optimizers.LBFGSB.Minimize(iter, null, fun, 1e-010,
                Optimizers.NumericalDerivatives.GradientPrecise(fun, 1e-8, context.Limits), 1e-011,
                context.Limits, CurrentRecipe.Values, 1e-008, Math.Min(CurrentRecipe.Values.Length, 5)
                )
                ;
        }

        /// <summary>
        /// Sum-bounded members must add up to SumBound, which the bound-only LBFGSB cannot hold by
        /// itself. LBFGSB therefore searches fractions y in [0,1] for all but one sum-bounded
        /// member, which Mixture.Initialize maps onto amounts inside their limits (excluded
        /// members pinned at 0) that add up to SumBound; the other members keep their amounts.
        /// </summary>
        Optimizers.Minimum<double[], double> minimizeSumBounded(Optimizers.Function<double[], double> fun, int iter)
        {
            var limits = CurrentRecipe.GetLimits(context.Limits);
            var start = (double[])CurrentRecipe.Values.Clone();
            var bounded = Enumerable.Range(0, limits.Length).Where(i => context.SumBounded[i]).ToArray();
            var free = Enumerable.Range(0, limits.Length).Where(i => !context.SumBounded[i]).ToArray();
            var boundedLimits = bounded.Select(i => limits[i]).ToArray();
            var k = bounded.Length;

            var y = new double[k - 1 + free.Length];
            var yLimits = new Limit[y.Length];
            double restLower = boundedLimits.Sum(l => l.Lower), restUpper = boundedLimits.Sum(l => l.Upper), remaining = this.SumBound;
            for (var j = 0; j < k - 1; j++)
            {
                // The inverse of the mapping in Mixture.Initialize.
                restLower -= boundedLimits[j].Lower;
                restUpper -= boundedLimits[j].Upper;
                var lo = Math.Max(boundedLimits[j].Lower, remaining - restUpper);
                var hi = Math.Min(boundedLimits[j].Upper, remaining - restLower);
                y[j] = hi > lo && !double.IsInfinity(hi - lo) ? Math.Min(1, Math.Max(0, (start[bounded[j]] - lo) / (hi - lo))) : 0.5;
                remaining -= hi > lo && !double.IsInfinity(hi - lo) ? lo + y[j] * (hi - lo) : lo;
                yLimits[j] = Limit.RatioLimited;
            }
            for (var j = 0; j < free.Length; j++)
            {
                y[k - 1 + j] = start[free[j]];
                yLimits[k - 1 + j] = limits[free[j]];
            }

            Func<double[], double[]> map = v =>
            {
                var x = (double[])start.Clone();
                var a = new double[k];
                if (!Mixture.Initialize(this.SumBound, boundedLimits, v, a, 1e-9))
                    return null;
                for (var j = 0; j < k; j++) x[bounded[j]] = a[j];
                for (var j = 0; j < free.Length; j++) x[free[j]] = v[k - 1 + j];
                return x;
            };
            if (map(y) == null)
                return new Optimizers.Minimum<double[], double>(null, double.PositiveInfinity, Optimizers.MinimizationInfo.FalseStart | Optimizers.MinimizationInfo.NoIterations);
            var reduced = new Optimizers.Function<double[], double>(v => fun(map(v)));
            var min = Optimizers.LBFGSB.Minimize(iter, null, reduced, 1e-010,
                Optimizers.NumericalDerivatives.GradientPrecise(reduced, 1e-8, yLimits), 1e-011,
                yLimits, y, 1e-008, Math.Min(y.Length, 5));
            var best = min.X == null ? null : map(min.X);
            return new Optimizers.Minimum<double[], double>(best, best == null ? double.PositiveInfinity : fun(best), min.Info);
        }

        int pickNextMember(double amtWeight, double klrWeight, double finWeight, out State[] order)
        {
            #region Pick LEVEL of implied order

            var next = 0;
            for (; next < CurrentRecipe.Length && CurrentRecipe.States[next] != State.Unknown; next++) ;

            int orderIndex;
            bool O1;
            bool? include = IncludeFirst;
            orderIndex = (!include.HasValue || include.GetValueOrDefault()) ? 0 : 1;
            O1 = !IncludeFirst.HasValue;

            bool scoreChips = amtWeight != 0 || klrWeight != 0 || finWeight != 0;
            if (scoreChips)
            {
                // determine which unknown member to assign an order to
                double minScore = double.NegativeInfinity;
                for (var i = 0; i < CurrentRecipe.Length; i++)
                    if (CurrentRecipe.States[i] == State.Unknown)
                    {
                        // Position of the current value within its limits, weighted. A limit with
                        // Upper equal to Lower divides by zero.
                        double amtScore = (CurrentRecipe.Values[i] - context.Limits[i].Lower) * amtWeight / (context.Limits[i].Upper - context.Limits[i].Lower);
                        // The +1 keeps the share finite before any kill has been counted.
                        double klrScore = killer[i] * klrWeight / (1 + killerSum);
                        double finScore = finalist[i] * finWeight / (1 + finalistSum);
                        var bestJ = amtScore > klrScore
                                    ? (amtScore >= finScore ? amtScore : finScore)
                                    : (klrScore >= finScore ? klrScore : finScore);
                        if (bestJ > minScore)
                        {
                            next = i;
                            minScore = bestJ;
                            // determine how the best member scored with which score
                            if (O1)
                                orderIndex = amtScore >= klrScore ? (amtScore >= finScore ? 0 : 2) :
                                                                    (klrScore >= finScore ? 1 : 2);
                        }
                    }
            }
            if (tracing >= TraceLevel.Verbose)
            {
                this.Trace.AppendFormat("{0}: Picked {1} on {2}: ", this.guid, next, 
                    orderIndex == 1 ? "Klr" : (orderIndex == 0 ? "Amt" : "Fin"))
                          .AppendLine().Append(' ', this.TraceIndent);
                for (var i = 0; i < this.Orders[orderIndex].Length; i++)
                    this.Trace.AppendFormat(" {0}{1}", this.Orders[orderIndex][i], 
                              i < this.Orders[orderIndex].Length - 1 ? "," : string.Empty)
                              .AppendLine().Append(' ', this.TraceIndent);
                this.Trace.AppendLine(scoreChips ? " (e)" : " (b)");
            }
            // set order
            order = this.Orders[orderIndex];
            #endregion
            return next;
        }
        #endregion

        #region Mechanism

        /// <summary>
        /// Resets all per-run statistics, thresholds and best qualities, then searches from the
        /// depth given by the pre-assigned states. Afterwards it clears context, target and
        /// candidate, so the same instance cannot start again.
        /// </summary>
        public void Start()
        {
            var started = DateTime.UtcNow;
            this.Trace.Clear();
            if (this.tracing >= TraceLevel.Verbose)
            	this.Trace.AppendFormat("{0}: Start at {1}", this.guid, DateTime.Now).AppendLine()
            	            .Append(' ', this.TraceIndent);
                
            // check the initial recipe and adapt the starting
            // level of search if appropriate
            this.startLevel = 0;
            for (var i = 0; i < this.CurrentRecipe.States.Length; i++)
                if (CurrentRecipe.States[i] != State.Unknown)
                {
                    this.startLevel++;
                    if (this.tracing >= TraceLevel.Verbose)
                        this.Trace.AppendFormat("{0}: Pre-selected {1}", this.guid, i).AppendLine()
                            .Append(' ', this.TraceIndent);
                }
            if (this.tracing >= TraceLevel.Verbose)
                this.Trace.AppendFormat("{0}: Jump to level {1}", this.guid, this.startLevel).AppendLine()
                    .Append(' ', this.TraceIndent);

            var classCount = context.GetClassCount();
            bestQuality = new double[classCount];
            for (var i = 0; i < bestQuality.Length; i++)
                bestQuality[i] = double.PositiveInfinity;
            
            // statistics
            killerSum = 0;
            killer = new uint[this.CurrentRecipe.Length];
            finalistSum = 0;
            finalist = new uint[this.CurrentRecipe.Length];
            groupFill = new uint[context.Groups.Length];
            for (var i = 0; i < this.CurrentRecipe.States.Length; i++)
                if (CurrentRecipe.States[i] == State.In)
                    groupFill[context.MemberGroup[i]]++;

            this.thresholds = new double[classCount];
            for (var i = 0; i < this.thresholds.Length; i++)
                this.thresholds[i] = this.threshold;

            this.Optimizations = 0;
            this.OptimizationsHistogram = new int[this.CurrentRecipe.Length+1];
            this.Solutions = 0;
            this.SmartStarted = 0;
            this.Skips = 0;
            this.TraceIndent++;
            start(this.startLevel, false);
            this.TraceIndent--;
            
            this.MatchDuration = DateTime.UtcNow - started;
            if (this.tracing >= TraceLevel.Verbose)
                this.Trace.AppendFormat("{0}: Done at {1} after = {2} sec.", 
                    this.guid, DateTime.Now, this.MatchDuration.TotalSeconds)
                    .AppendLine().Append(' ', this.TraceIndent);

            if (this.tracing >= TraceLevel.Verbose)
                for (var i = 0; i < killer.Length; i++)
                    this.Trace.AppendFormat("{0}: Member {1} killed {2}, fin-ed {3}", this.guid, i, killer[i], finalist[i])
                        .AppendLine().Append(' ', this.TraceIndent);

            // destroy potential cyclic dependencies
            this.context = null;
            this.target = default(T);
            this.candidate = default(T);
        }

        /// <summary>
        /// Returns false when the node is pruned. Values and candidate are always restored before
        /// returning, so the caller's state is left unchanged.
        /// </summary>
        bool start(int level, bool maySkip)
        {
            // Duplicate
            var memberValues = (double[])CurrentRecipe.Values.Clone();
			
            // backup
            T candidB = candidate;

            // Trace information
            ++TraceIndent;

            // Determine values of included members such that incl. 
            // solution is as close as possible to empty solution.
            Optimizers.MinimizationInfo errv;
            double Qc = optimize(level, maySkip, out errv);
            // Adjusted quality is the more optimistic of the scaled error and the error less the
            // margin. Example: Qc 0.5, Factor 2, Margin 0.1 gives min(0.25, 0.4) = 0.25.
            double Qa = Math.Min(Qc / Factor, Qc-Margin);

            var myClass = context.GetClass(this.CurrentRecipe);
            if (tracing >= TraceLevel.Verbose)
                this.Trace.AppendFormat("{0}: Q {1} (Qadj {2}), T {3}", 
                    this.guid, Qc, Qa, this.thresholds[myClass])
                           .AppendLine().Append(' ', this.TraceIndent);
            // does error exceed allowed error?
            if (Qa >= this.thresholds[context.MemberCountClassLower + context.MemberCountClassRange])
            {
                //restore values
                --TraceIndent;
                candidate = candidB;
                for (var i = 0; i < CurrentRecipe.Length; i++)
                    CurrentRecipe.Values[i] = memberValues[i];
                return false;
            }
            
            if (level != CurrentRecipe.Length)
            {
                // "greedy forward algorithm"
                if (this.WarpJump && CurrentRecipe.Included >= this.MaxIncluded)
                {
                	if (this.tracing >= TraceLevel.Verbose)
                        this.Trace.AppendFormat("{0}: full; JMP to leaf.", this.guid)
                            .AppendLine().Append(' ', this.TraceIndent);
		            // Once MaxIncluded is reached, every remaining member is excluded and the
		            // search jumps straight to the leaf. States and counts are restored
		            // afterwards; groupFill is unaffected because only exclusions were added.
		            var S = (State[])CurrentRecipe.States.Clone();
		            var E = CurrentRecipe.Excluded;
		            var I = CurrentRecipe.Included;
		            for (var i=0; i<this.CurrentRecipe.Length; i++)
		            	if (CurrentRecipe.States[i] == State.Unknown)
		            		stateSet(i, State.Ex);
		            this.Skips += this.CurrentRecipe.Length - level;
                    start(CurrentRecipe.Length, false);
                    CurrentRecipe.States = S;
                    CurrentRecipe.Included = I;
		            CurrentRecipe.Excluded = E;
                }
                else
                {
                    // more inclusion; try another iteration
                    int member;

                    State[] order;
                    member = pickNextMember(SortOnValueWeight, SortOnKillerWeight, SortOnFinalistWeight, out order);
                    
                    for(var i=0; i<order.Length; i++)
                        if (stateAllowed(order[i], member))
                        {
                            //assign member to the recipe
                            stateSet(member, order[i]);
                            // The second argument is the skip permission for the state just
                            // assigned, read from AllowSkips.
                            if (!this.start(level + 1, this.AllowSkips[(int)order[i]] && level < CurrentRecipe.Length))
                            {
                                if (tracing >= TraceLevel.Verbose)
                                    this.Trace.AppendFormat("{0}: Kill by {1}", this.guid, member)
                                              .AppendLine().Append(' ', this.TraceIndent);
                                killer[member]++;
                                killerSum++;
                            }
                            // Fall-through: primary level not yet reached, more
                            // characters can be tested recursively
                            else if (this.CopiousThresholding && Qa >= this.thresholds[myClass] - sqeta)
                            {
                            	if (tracing >= TraceLevel.Verbose)
                                    this.Trace.AppendFormat("{0}: T {1} now < Qadj {2}", this.guid, this.thresholds[myClass], Qa)
                                              .AppendLine().Append(' ', this.TraceIndent);
                                break;
                            }
                        } // for(var i=0; i<order.Length; i++)

                    // reset member again, since the code has checked out
                    // both possibilities including... and excluding...
                    // (in its given order).
                    if (tracing >= TraceLevel.Verbose)
                        this.Trace.AppendFormat("{0}: Reset state of {1}", this.guid, member)
                                  .AppendLine().Append(' ', this.TraceIndent);
                    // The member is returned to Unknown so that siblings higher in the recursion
                    // see the same state they had before this call.
                    stateSet(member, State.Unknown);
                }
            
            } // fall-through: primary level reached; this solution is
            // now appraised with filters...
            else
            if (errv.Okay())
            {
                var isFinalist = !this.pickLeaf();
                if (tracing >= TraceLevel.Verbose)
                    this.Trace.AppendFormat("{0}: Solution found{1}", this.guid, 
                        (Qc < bestQuality[myClass]) ? " (best so far)" : string.Empty)
                              .AppendLine().Append(' ', this.TraceIndent);

                // count finalist stats
                for(var i=0; i<CurrentRecipe.Length; i++)
                    if (CurrentRecipe.States[i] == State.In)
                        finalist[i]++;
                finalistSum++;
                
                // accept leaf when quality is better than previous one
                if (Qc < bestQuality[myClass])
                {
                    this.Solutions++;
                    bestQuality[myClass] = Qc;
                    this.SolutionFound(myClass, CurrentRecipe, this.candidate,
                              isFinalist, Qc == this.BestQuality);
                    if (DynamicTolerance && Qc < thresholds[myClass])
                    {
                        if (tracing >= TraceLevel.Verbose)
                            this.Trace.AppendFormat("{0}: T {1} <= {2}", this.guid, thresholds[myClass], Qc)
                                      .AppendLine().Append(' ', this.TraceIndent);
                        thresholds[myClass] = thresholds[myClass] < Qc ? thresholds[myClass] : Qc;
                    }
                }
            } // if (errv.Okay()) // successful opt at deepest level = solution
            --TraceIndent;
            
            // lastly: restore backup
            candidate = candidB;
            for (var i = 0; i < CurrentRecipe.Length; i++)
                CurrentRecipe.Values[i] = memberValues[i];
            return true;
        }
        #endregion // Mechanism
        public readonly StringBuilder Trace = new StringBuilder();
    } // Spitfire<T>

}
