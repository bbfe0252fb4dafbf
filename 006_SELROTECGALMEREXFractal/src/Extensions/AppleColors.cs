/*
 * Names RGB working-space choices and companding choices (Gamma, sRGB, L).
 */
namespace SELROTEC.GALMEREX.Fractal.Extensions
{
	public enum RgbWorkingSpaceMatrix
	{
		sRGB,
		AdobeRGB,
		AppleRGB,
		BruceRGB,
		BetaRGB,
		BestRGB
	}

	public enum RgbCompanding
	{
		Gamma,
		sRGB,
		L
	}	
}
