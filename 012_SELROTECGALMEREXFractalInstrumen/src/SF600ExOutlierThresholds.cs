/*
 * Supplies the color outlier limit for SF600ExMeasurementResult through one shared Default
 * instance. Its Color is built once by SF600ExFactory from 0.8 and returned unchanged on every
 * read.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Extensions;

using Geometry= SELROTEC.GALMEREX.Fractal.Geometry;
using Geometries= SELROTEC.GALMEREX.Fractal.GeometriesBase<double>;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class SF600ExOutlierThresholds
	{
		readonly SF600Ex<double> _color = SF600ExFactory.Create( 0.8d );

		public static SF600ExOutlierThresholds Default
		{
			get
			{
				return _default;
			}
		}

		static readonly SF600ExOutlierThresholds _default = new SF600ExOutlierThresholds();

		public SF600Ex<double> Color
		{
			get
			{
				return _color;
			}
		}
	}
}
