/*
 * Registers I1ProMeasurement in the shared instrument table without changing any property
 * mappings.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class I1ProMeasurementConfiguration : EntityTypeConfiguration<I1ProMeasurement>
    {
        public I1ProMeasurementConfiguration()
        {
            // Saving writes this string to the discriminator column, and queries for the type
            // filter on it.
            Map<I1ProMeasurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Xrite i1 Pro"); });
        }
    }
}
