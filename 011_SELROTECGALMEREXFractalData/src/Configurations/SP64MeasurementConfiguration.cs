/*
 * Registers SP64Measurement in the shared instrument table with only a discriminator value.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class SP64MeasurementConfiguration : EntityTypeConfiguration<SP64Measurement>
    {
        public SP64MeasurementConfiguration()
        {

            // Queries for SP64Measurement match only rows holding this exact string.
            Map<SP64Measurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Xrite SP64"); });
        }
    }
}
