/*
 * Maps the external-aperture CM3600D measurement into the measurement hierarchy, identified by the
 * discriminator "Minolta CM3600D Ex".
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
	using System.Data.Entity.ModelConfiguration;
	
	using SELROTEC.GALMEREX.Fractal.Instruments;
	using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
	
	public sealed class CM3600DExMeasurementConfiguration : EntityTypeConfiguration<CM3600DExMeasurement>
	{
		public CM3600DExMeasurementConfiguration()
		{
            // Aperture is not stored. Only the discriminator value tells this type apart from the
            // "In" variant.
            this.Ignore((CM3600DExMeasurement m) => m.Aperture);
            
            this.Map(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Minolta CM3600D Ex"); });
        }
	}
}
