using System;
namespace SELROTEC.GALMEREX.Fractal.Optimizers
{
	/// <summary>
	/// MINPACK Information.
	/// </summary>
	[Flags]
	public enum MinimizationInfo
	{
		/// <summary>The algorithm is working</summary>
		Working = 0x0000,

		// convergence conditions
		/// <summary>The solution has dependent parameters whose total degree of dependence is high enough</summary>
		ActiveConstraintsDependency = 0x0001,

		/// <summary>The sum of squares is smaller than "epsf"</summary>
		ConvergenceOnFunction = 0x0002,

		/// <summary>All parameters stabilised at "epsx" level</summary>
		ConvergenceOnParameter = 0x0004,

		/// <summary>The cosine of the angle between the vector of residuals and any column of the Jacobian is less than "epsg"</summary>
		ConvergenceOnGradient = 0x0008,

		/// <summary>Start solution is within bounds</summary>
		ConvergenceConstraintActive = 0x0010, // start solution is within bounds

		/// <summary>Start solution is partially within bounds</summary>
		ConvergenceConstraintsActive = 0x0020,

		/// <summary>Start solution is totally within bounds</summary>
		ConvergenceAllConstraintsActive = 0x0040,

		// degenerated convergence
		/// <summary>The relative reduction of the sum of squares seems to be less than "epsf" by reason of false convergence criteria</summary>
		FalseStart = 0x0080,

		/// <summary>Reduction of the sum of squares for the first step was not successful due to overflow</summary>
		HugeStartResidual = 0x0100,

		// no convergence
		/// <summary>The algorithm has already performed "maxit" iterations</summary>
		MaximumIterations = 0x0200,

		/// <summary>The attempt to find a new point which would reduce the sum of squares was unsuccessful</summary>
		MaximumBisections = 0x0400,

		/// <summary>The time is over</summary>
		MaximumTime = 0x0800,

		/// <summary>The algorithms has performed 0 iterations</summary>
		NoIterations = 0x1000,

		// improper calling parameters
		/// <summary>At least one of the partial derivatives is incorrect</summary>
		IncorrectPartialDerivative = 0x2000,

		/// <summary>m is not positive or n is less than m</summary>
		IncorrectCount = 0x4000,

		/// <summary>Negative numParameter passed to Lmdif</summary>
		IncorrectParameter = 0x8000,

		/// <summary>One or more of the stopping criteria "epsf", "epsg" or "epsx" is less than zero</summary>
		IncorrectEpsF = 0x10000,	// one of the stopping criteria is less than zero

		/// <summary>One or more of the stopping criteria "epsf", "epsg" or "epsx" is less than zero</summary>
		IncorrectEpsG = 0x20000,	// one of the stopping criteria is less than zero

		/// <summary>One or more of the stopping criteria "epsf", "epsg" or "epsx" is less than zero</summary>
		IncorrectEpsX = 0x40000,	// one of the stopping criteria is less than zero

		/// <summary>Either the delegate <see cref="Function{T, U}"/> or the delegate <see cref="FunctionGradient{T, U}"/> is null</summary>
		IncorrectDelegate = 0x80000,

		/// <summary>The data are wrong or e.g. the Taylor coefficients are not declining quickly</summary>
		IncorrectInput = 0x100000,

		/// <summary>There are more parameters than targets</summary>
		MoreParametersThanTargets = 0x200000,

		// User intervention
		/// <summary>The algorithm was stopped by the user</summary>
		UserIntervention = 0x400000,

		// error conditions
		/// <summary>The Jacobian matrix became singular so that Fortran's DPPFA aborted</summary>
		SingularMatrix = 0x800000,

		/// <summary>Something has gone wrong - :-) Should not happen!</summary>
		Spooky = 0x1000000
	}
}
