/*
 * Maps colour perceptions to the "Perceptions" table. Each row is keyed by set, measurement and
 * geometry, and stores required L, a, b, C and h values.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.ModelConfiguration;

    using SELROTEC.GALMEREX.Fractal.Instruments;
	
	public sealed class PerceptionConfiguration : EntityTypeConfiguration<Perception>
	{
		public PerceptionConfiguration()
		{            
			// The three-part key allows only one perception for each combination of set,
			// measurement and geometry. Saving a second row with the same three values breaks the
			// key.
			HasKey(p => new { p.Set, p.MeasurementID, p.Geometry });
		
            Property(p => p.Set).IsRequired();
		
            Property(p => p.MeasurementID).IsRequired();
		
            Property(m => m.Geometry).IsRequired();

            // All five colour values must be present for a row to be saved.
            Property(m => m.L).IsRequired();
            
            Property(m => m.a).IsRequired();
            
            Property(m => m.b).IsRequired();
            
            Property(m => m.C).IsRequired();
            
            Property(m => m.h).IsRequired();
		
            this.ToTable("Perceptions");            
		}
	}
}
