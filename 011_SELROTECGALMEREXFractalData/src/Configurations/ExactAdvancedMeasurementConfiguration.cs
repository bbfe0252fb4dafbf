/*
 * Registers ExactAdvancedMeasurement as one type in the shared instrument table, with no property
 * overrides.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class ExactAdvancedMeasurementConfiguration : EntityTypeConfiguration<ExactAdvancedMeasurement>
    {
        public ExactAdvancedMeasurementConfiguration()
        {
            // New entities get this value written on insert, and queries for the type filter on
            // it.
            Map<ExactAdvancedMeasurement>(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("Xrite Exact Advanced"); });
        }
    }
}
