/*
 * Registers SpectroEyeMeasurement in the shared instrument table with a discriminator value and no
 * property overrides.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class SpectroEyeMeasurementConfiguration : EntityTypeConfiguration<SpectroEyeMeasurement>
    {
        public SpectroEyeMeasurementConfiguration()
        {
            // Saving writes this string to the discriminator column, and queries for the type
            // filter on it.
            Map<SpectroEyeMeasurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Xrite SpectroEye"); });
        }
    }
}
