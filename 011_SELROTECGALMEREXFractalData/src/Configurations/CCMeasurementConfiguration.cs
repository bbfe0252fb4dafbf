/*
 * Maps ColorChecker measurements into the measurement hierarchy, using the value "ColorChecker" in
 * the InstrumentTypeDiscriminator column.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
	using System.Data.Entity.ModelConfiguration;
	
	using SELROTEC.GALMEREX.Fractal.Instruments;
	
	public sealed class CCMeasurementConfiguration : EntityTypeConfiguration<ColorCheckerMeasurement>
	{
        public CCMeasurementConfiguration()
        {
            // VisualCoarseness gets no column for this type, so it is neither saved nor loaded.
            this.Ignore((ColorCheckerMeasurement c) => c.VisualCoarseness);

            this.Map(mcc => { mcc.Requires("InstrumentTypeDiscriminator").HasValue("ColorChecker"); });
        }
	}
}
