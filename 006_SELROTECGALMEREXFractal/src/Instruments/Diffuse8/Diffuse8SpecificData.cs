/*
 * Serializable holder for the Aperture value of Diffuse8 instrument data.
 */
using System;

using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8
{
	[Serializable]
	public class Diffuse8SpecificData
	{
		public Aperture Aperture { get; set; }
	}
}
