/*
 * Maps Selvera800ExMeasurement into the shared instrument table by discriminator value and leaves
 * its Aperture unmapped.
 */
using System.Data.Entity.ModelConfiguration;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System.Data.Entity;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class Selvera800ExMeasurementConfiguration : EntityTypeConfiguration<Selvera800ExMeasurement>
    {
        public Selvera800ExMeasurementConfiguration()
        {
            // Aperture gets no column, so it is neither saved nor read back.
            Ignore<Aperture>(m => m.Aperture);

            // Rows reading "Selvera 800 Ex" load as this type.
            Map<Selvera800ExMeasurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Selvera 800 Ex"); });
        }
    }
}
