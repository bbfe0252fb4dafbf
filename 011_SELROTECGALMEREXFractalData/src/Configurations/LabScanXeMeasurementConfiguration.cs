/*
 * Maps LabScanXeMeasurement into the shared measurement table: rows whose
 * InstrumentTypeDiscriminator column holds "HunterLab LabScan XE" load as this type, and saving
 * this type writes that value.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class LabScanXeMeasurementConfiguration : EntityTypeConfiguration<LabScanXeMeasurement>
    {
        public LabScanXeMeasurementConfiguration()
        {
            Map<LabScanXeMeasurement>(m =>
            {
                m.Requires("InstrumentTypeDiscriminator").HasValue("HunterLab LabScan XE");

            });
        }
    }
}
