/*
 * Tells Entity Framework that a stored measurement row is an AM3 measurement when its
 * InstrumentTypeDiscriminator column holds "AM3".
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
	using System.Data.Entity.ModelConfiguration;
	
	using SELROTEC.GALMEREX.Fractal.Instruments;
	
	public sealed class AM3MeasurementConfiguration : EntityTypeConfiguration<AM3Measurement>
	{
		public AM3MeasurementConfiguration()
		{
			this.Map(m => { m.Requires("InstrumentTypeDiscriminator").HasValue("AM3"); });
		}
	}
}
