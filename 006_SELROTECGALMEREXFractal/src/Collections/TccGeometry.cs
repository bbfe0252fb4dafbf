/*
 * Holds a measurement geometry as light-source, detector, azimuth and diffuseness values, and
 * formats them as text.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Collections
{
	public class TccGeometry 
	{
		public double LightSourceAngle { get; }
		public double DetectorAngle { get; }
		public double AzimuthAngle { get; }
		public double DiffusenessFactor { get; }

		public double ResultingAngle => LightSourceAngle + DetectorAngle;
		
		/// <summary>
		/// Detector is the negated AngleOut unless the azimuth rounds to 180; then the azimuth
		/// becomes 0 and the sign is restored. A detector that rounds to -8 becomes +8. AngleIn 45,
		/// AngleOut 15 and azimuth 0 give detector -15 and ResultingAngle 30.
		/// </summary>
		public TccGeometry (Geometry geometry)
		{
			this.DiffusenessFactor = (geometry.DiffuseIllumination ? 1.0 : 0.0);
			this.AzimuthAngle = geometry.AzimuthAngle;
			this.LightSourceAngle = geometry.AngleIn;
			this.DetectorAngle = geometry.AngleOut * -1;

			if (Convert.ToInt32(AzimuthAngle) == 180)
			{
				this.AzimuthAngle = 0.0;
				this.DetectorAngle *=(-1);
			}

			if (Convert.ToInt32(DetectorAngle) == -8)
			{
				this.DetectorAngle = +8.0;
			}
		}

		public TccGeometry (double lightSourceAngle, double detectorAngle, double azimuthAngle, double diffusenessFactor)
		{
			this.LightSourceAngle = lightSourceAngle;
			this.DetectorAngle = detectorAngle;
			this.AzimuthAngle = azimuthAngle;
			this.DiffusenessFactor = diffusenessFactor;
		}


		/// <summary>
		/// That example gives 45/-15//30; ///azimuth is appended only when the azimuth rounds to
		/// nonzero.
		/// </summary>
		public override string ToString()
		{
			var result = $"{LightSourceAngle}/{DetectorAngle}//{ResultingAngle}";
			if (Convert.ToInt32(AzimuthAngle) != 0)
			{
				result += $"///{AzimuthAngle}";
			}
			return result;
		}
	}
}
