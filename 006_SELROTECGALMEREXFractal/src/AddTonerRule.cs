/*
 * Rule that adds one fixed toner to every mixture and always reports a change.
 */
namespace SELROTEC.GALMEREX.Fractal
{
	public class AddTonerRule : IRule
	{
		private readonly Toner _toner;

		public AddTonerRule(Toner toner)
		{
			_toner = toner;
		}

		public bool Apply(ref Mixture mix)
		{
			mix += _toner;
			return true;
		}
	}
}
