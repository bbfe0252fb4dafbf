using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Collections
{
	/// <summary>
	/// Collects items keyed by distance, up to some limit.
	/// </summary>
	public interface IAddDistancedIndex
	{
		/// <summary>
		/// Adds the items blindly.
		/// </summary>
		/// <returns><c>true</c>, if the items were added, <c>false</c> otherwise.</returns>
		/// <param name="items">Items.</param>
		bool AddBlindly (IEnumerable<int> items);

		void Add (double distance, int item);

		bool Identicals { get; }
		double Limit { get; }
		bool DynamicLimit { get; }
		void Reset();
	}
}
