/*
 * Maps barcodes to the "Barcodes" table. A barcode is identified by its ID together with its code,
 * which is limited to 20 characters.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
	using System.Data.Entity.ModelConfiguration;
	
	public sealed class BarcodeConfiguration : EntityTypeConfiguration<Barcode>
	{
		public BarcodeConfiguration()
		{
			// Because the key is composite, two rows may share an ID as long as their codes
			// differ.
			HasKey(b => new { ID = b.ID, Code = b.Code });
                
			Property(b => b.ID).IsRequired();
                
			Property(b => b.Code).IsRequired().HasColumnType("NVarChar").HasMaxLength(20);

            this.ToTable("Barcodes");
		}
	}
}
