/*
 * Maps the internal-aperture CM3600D measurement into the measurement hierarchy, identified by the
 * discriminator "Minolta CM3600D In".
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
	using System.Data.Entity.ModelConfiguration;
	
	using SELROTEC.GALMEREX.Fractal.Instruments;
	using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
	
	public sealed class CM3600DInMeasurementConfiguration : EntityTypeConfiguration<CM3600DInMeasurement>
	{
		public CM3600DInMeasurementConfiguration()
		{
            // Aperture is not stored, so on load the type comes only from the discriminator value.
            this.Ignore((CM3600DInMeasurement m) => m.Aperture);
            
            this.Map(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Minolta CM3600D In"); });
        }
	}
}
