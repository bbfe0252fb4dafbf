/*
 * Supplies the color thresholds used to flag outlier readings, built from the single value 0.8,
 * with one shared Default instance.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class DF100InOutlierThresholds
	{		
		#region Properties

		public static DF100InOutlierThresholds Default
		{
			get
			{
				return _default;
			}
		}

		public DF100In<Double> Color
		{
			get
			{
				return _color;
			}
		}

		#endregion

		#region Fields

		private readonly DF100In<Double> _color = DF100InFactory.Create(0.8);

		#endregion

		#region Constructors

		public DF100InOutlierThresholds()
		{}

        #endregion

		#region Fields

        /// <summary>
        /// Created once and returned by every Default call.
        /// </summary>
        private static readonly DF100InOutlierThresholds _default = new DF100InOutlierThresholds();

        #endregion
    }
}
