/*
 * Registers MA91Measurement under its own discriminator value in the shared instrument table.
 */
using System.Data.Entity.ModelConfiguration;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class MA91MeasurementConfiguration : EntityTypeConfiguration<MA91Measurement>
    {
        public MA91MeasurementConfiguration()
        {
            // Changing this string hides previously saved MA91 rows from this type.
            Map<MA91Measurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Xrite MA91"); });
        }
    }
}
