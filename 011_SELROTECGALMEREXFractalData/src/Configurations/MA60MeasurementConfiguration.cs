/*
 * Registers MA60Measurement in the shared instrument table under its own discriminator value.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class MA60MeasurementConfiguration : EntityTypeConfiguration<MA60Measurement>
    {
        public MA60MeasurementConfiguration()
        {
            // The string must stay distinct from the sibling configurations' values, or rows could
            // not be told apart.
            Map<MA60Measurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Xrite MA60"); });
        }
    }
}
