/*
 * Rule that calls Extract on the mixture for each listed toner, discarding each out value, and
 * always returns true.
 */
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
	public class RemoveTonerRule : IRule
	{
		private readonly IList<string> _toners;

		public RemoveTonerRule(params string[] toners)
		{
			_toners = new List<string>(toners);
		}

		public bool Apply(ref Mixture mix)
		{
			foreach (var toner in _toners)
			{
				double dummy;
				mix.Extract(toner, out dummy);
			}
			return true;
		}
	}
}
