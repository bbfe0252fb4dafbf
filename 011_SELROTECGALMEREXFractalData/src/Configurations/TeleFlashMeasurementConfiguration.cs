/*
 * Maps TeleFlashMeasurement into the shared measurement table: rows whose
 * InstrumentTypeDiscriminator column holds "Xrite TeleFlash" load as this type, and saving this
 * type writes that value.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class TeleFlashMeasurementConfiguration : EntityTypeConfiguration<TeleFlashMeasurement>
    {
        public TeleFlashMeasurementConfiguration()
        {
            Map<TeleFlashMeasurement>(m =>
            {
                m.Requires("InstrumentTypeDiscriminator").HasValue("Xrite TeleFlash");
            });
        }
    }
}
