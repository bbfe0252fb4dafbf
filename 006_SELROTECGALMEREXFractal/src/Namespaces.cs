// Namespaces that files import but from which the core uses no type; declared here so that the
// using directives resolve.
namespace SELROTEC.GALMEREX.Fractal.Interfaces { }
namespace SELROTEC.GALMEREX.Fractal.Colorimetry.Discrete.Continuous { }
namespace SELROTEC.GALMEREX.Encode { }
namespace SELROTEC.XMP { }

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>The name of the CIE colour spaces, as the Meta of the coordinates gives it by nameof.</summary>
	internal static class CIE { }

	/// <summary>The name of the DIN99 colour space (DIN 6176), as Lab9.Meta gives it by nameof.</summary>
	internal static class DIN99 { }
}
