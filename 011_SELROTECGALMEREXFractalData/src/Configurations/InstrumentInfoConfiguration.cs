/*
 * Maps instrument details to the "InstrumentInfo" table. The driver versions text is limited to
 * 256 characters, and the time, calibration, temperature and panel-contact values are allowed to
 * be empty.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
	using System.ComponentModel.DataAnnotations.Schema;
	using System.Data.Entity.ModelConfiguration;
	
	public sealed class InstrumentInfoConfiguration : EntityTypeConfiguration<InstrumentInfo>
	{
		public InstrumentInfoConfiguration()
		{
			this.Property(i => i.DriverVersions).HasColumnType("NVarChar").HasMaxLength(256);
			
			// Each IsOptional call gives a nullable column, so a row can be saved when the
			// instrument did not report that value.
			this.Property(i => i.InstrumentTime).IsOptional();
			
			this.Property(i => i.LastCalibrated).IsOptional();
			
			this.Property(i => i.CalibratedUntil).IsOptional();
			
			this.Property(i => i.BodyTemperature).IsOptional();
			
			this.Property(i => i.PanelTemperature).IsOptional();
			
			this.Property(i => i.PanelContactOkay).IsOptional();
			
			this.ToTable("InstrumentInfo");
		}
	}
}
