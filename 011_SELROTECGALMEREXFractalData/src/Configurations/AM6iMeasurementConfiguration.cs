/*
 * Maps the AM6i measurement type into the measurement hierarchy, identified by the value "AM6i" in
 * the InstrumentTypeDiscriminator column. It re-declares the identity key and excludes eleven
 * texture, glint and image properties from the database.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
	using System.ComponentModel.DataAnnotations.Schema;
	using System.Data.Entity.ModelConfiguration;
	
	using SELROTEC.GALMEREX.Fractal.Instruments;
	
	public sealed class AM6iMeasurementConfiguration : EntityTypeConfiguration<AM6iMeasurement>
	{
		public AM6iMeasurementConfiguration()
		{
	        // The key is the database-generated identity column "ID", so a new AM6i row gets its
	        // ID from the database when it is inserted.
	        this.HasKey(m => m.ID)
	        .Property(m => m.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity).HasColumnName("ID");

            // None of these ignored properties gets a column, so they are not saved and are not
            // filled in when a row is loaded.
            this.Ignore(m => m.DiffuseCoarseness);
            this.Ignore(m => m.Coarseness);
            this.Ignore(m => m.Glints25);
            this.Ignore(m => m.Glints45);
            this.Ignore(m => m.Glints75);
            this.Ignore(m => m.ImagesPath);
            this.Ignore(m => m.ImageDiffuse8);
            this.Ignore(m => m.Image15);
            this.Ignore(m => m.Image45);
            this.Ignore(m => m.Image75);
            this.Ignore(m => m.TextureData);
            
      		// Rows whose discriminator is "AM6i" are read back as AM6iMeasurement.
      		this.Map(m6 => { m6.Requires("InstrumentTypeDiscriminator").HasValue("AM6i"); });
		}
	}
}
