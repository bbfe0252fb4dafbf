/*
 * Maps panels to the "Panels" table with length limits on the text columns and optional
 * application and environment fields. A panel owns its barcodes and measurements, so deleting it
 * cascades, and it links to tags through the PanelTags join table.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations 
{
    using System.Data.Entity.ModelConfiguration;

    using SELROTEC.GALMEREX.Fractal.Instruments;
		
	public sealed class PanelConfiguration : EntityTypeConfiguration<Panel>
	{
		public PanelConfiguration()
		{
			Property(p => p.Name)
                .IsRequired()
                .HasColumnType("NVarChar").HasMaxLength(31);

			Property(p => p.Creator).IsRequired()
                .HasColumnType("NVarChar").HasMaxLength(253);
                
            Property(p => p.Created).IsRequired().HasColumnType("DateTime");
            
            Property(p => p.Remarks).IsOptional().HasColumnType("NVarChar").HasMaxLength(127);

			// Every barcode must belong to a panel, and deleting the panel deletes its barcodes.
			HasMany(p => p.Barcodes).WithRequired().WillCascadeOnDelete();
				
            Property(p => p.Application).IsOptional().HasColumnType("NVarChar").HasMaxLength(16);
            Property(p => p.Program).IsOptional().HasColumnType("NVarChar").HasMaxLength(32);
            Property(p => p.Applicated).IsOptional().HasColumnType("DateTime");
            Property(p => p.Applicator).IsOptional().HasColumnType("NVarChar").HasMaxLength(253);

            Property(p => p.Substrate).IsOptional().HasColumnType("NVarChar").HasMaxLength(31);

            // "real" is a single-precision float column, so stored values can lose precision
            // compared with a double.
            Property(p => p.VisualCoarseness).IsOptional().HasColumnType("real");

            Property(p => p.Temperature).IsOptional().HasColumnType("real");

            Property(p => p.Humidity).IsOptional().HasColumnType("real");

			// A measurement may exist without a panel. Deleting a panel deletes its measurements,
			// and through the measurement mapping their InstrumentInfo rows as well.
			HasMany(p => p.Measurements).WithOptional().WillCascadeOnDelete();

			// PanelTags pairs a PanelID with a TagID. There is no navigation from a tag back to
			// its panels.
			HasMany(p => p.Tags).WithMany().Map(map =>
			{
				map.ToTable("PanelTags")
					.MapRightKey("TagID")
					.MapLeftKey("PanelID");
			});

            this.ToTable("Panels");
		}
	}
}
