/*
 * Maps SF600ExMeasurement into the shared instrument table by discriminator and keeps its Aperture
 * out of the database.
 */
using System.Data.Entity.ModelConfiguration;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System.Data.Entity;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class SF600ExMeasurementConfiguration : EntityTypeConfiguration<SF600ExMeasurement>
    {
        public SF600ExMeasurementConfiguration()
        {
            // Aperture has no column, so after loading it holds whatever the entity itself sets.
            Ignore<Aperture>(m => m.Aperture);

            Map<SF600ExMeasurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Selvera SF600 Ex"); });
        }
    }
}
