/*
 * Maps AutomatchicVisionMeasurement into the shared measurement table through an Entity Framework
 * discriminator column.
 */
using System.Data.Entity.ModelConfiguration;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class AutomatchicVisionMeasurementConfiguration : EntityTypeConfiguration<AutomatchicVisionMeasurement>
    {
        public AutomatchicVisionMeasurementConfiguration()
        {
            // Stored rows holding this string load as this type, so renaming it strands existing
            // rows.
            Map<AutomatchicVisionMeasurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("AutomatchicVision"); });
        }
    }
}
