/*
 * Maps Selvera200ExMeasurement into the shared instrument table by discriminator value and leaves
 * its Aperture unmapped.
 */
using System.Data.Entity.ModelConfiguration;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System.Data.Entity;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class Selvera200ExMeasurementConfiguration : EntityTypeConfiguration<Selvera200ExMeasurement>
    {
        public Selvera200ExMeasurementConfiguration()
        {
            // Without this, Entity Framework would try to map Aperture by convention.
            Ignore<Aperture>(m => m.Aperture);

            // Rows reading "Selvera 200 Ex" load as this type.
            Map<Selvera200ExMeasurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Selvera 200 Ex"); });
        }
    }
}
