/*
 * Maps DF100 internal measurements into the measurement hierarchy, identified by the discriminator
 * value "Selvera DF100 In".
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
	using System.Data.Entity.ModelConfiguration;
	
	using SELROTEC.GALMEREX.Fractal.Instruments;
	using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
	
	public sealed class DF100InMeasurementConfiguration : EntityTypeConfiguration<DF100InMeasurement>
	{
		public DF100InMeasurementConfiguration()
		{
            // Aperture is ignored, so it is not saved and is not filled in on load.
            this.Ignore((DF100InMeasurement m) => m.Aperture);

            this.Map(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Selvera DF100 In"); });
        }
	}
}
