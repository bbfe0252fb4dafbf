/*
 * Maps the base measurement entity to the "Measurements" table. It sets the identity key, the
 * length limits on the text and binary columns, a one-to-zero-or-one link to instrument details,
 * and a many-to-many link to tags.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.ModelConfiguration;

    using SELROTEC.GALMEREX.Fractal.Instruments;
	
	public sealed class MeasurementConfiguration : EntityTypeConfiguration<Measurement>
	{
		public MeasurementConfiguration()
		{            
			// The ID comes from a database identity column, so a new measurement gets its value
			// when it is inserted.
			HasKey(m => m.ID)
				.Property(m => m.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity).HasColumnName("ID");
			
			Property(c => c.InstrumentSpecificData).HasColumnType("NVarChar");
			
			// A Name longer than 31 characters exceeds the column length that is set here.
			Property(m => m.Name)
                .IsRequired()
                .HasColumnType("NVarChar")
                .HasMaxLength(31);
                
            Property(m => m.Calibrated).IsRequired();
            
            Property(p => p.Creator).IsRequired()
                .HasColumnType("NVarChar").HasMaxLength(253);
                
            // Created is stored as SQL DateTime, which holds a smaller range and coarser precision
            // than .NET DateTime.
            Property(p => p.Created).IsRequired().HasColumnType("DateTime");
            
			// Colour data is required and capped at 8000 bytes. The binary store type is left to
			// the provider (SQLite has no VarBinary or image).
			Property(m => m.CoreColorData)
				.IsRequired()
				.HasMaxLength(8000);
	       
			// Texture data has no length limit because it can exceed 8000 bytes.
			Property(m => m.CoreTextureData)
				.IsOptional();
	       
			// Gloss data is optional and limited to 100 bytes.
			Property(m => m.CoreGlossData)
				.IsOptional()
				.HasMaxLength(100);

			Property(m => m.InstrumentId)
                .IsRequired()
                .HasColumnType("NVarChar")
                .HasMaxLength(31);

            Property(m => m.InstrumentType)
                .IsRequired()
                .HasColumnType("NVarChar")
                .HasMaxLength(31);

			// InstrumentInfo is the dependent side and shares the measurement's key. Deleting a
			// measurement also deletes its InstrumentInfo row.
			HasOptional(m => m.InstrumentInfo).WithRequired().WillCascadeOnDelete();

	        // The join table MeasurementTags holds pairs of MeasurementID and TagID. Tags are not
	        // given a navigation back to measurements.
	        HasMany(m => m.Tags).WithMany().Map(map =>
        	{
                map.ToTable("MeasurementTags")
                    .MapRightKey("TagID")
                    .MapLeftKey("MeasurementID");
        	});

            this.ToTable("Measurements");
		}
	}
}
