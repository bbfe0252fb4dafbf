/*
 * Maps Tag to the Tags table with a database-generated identity key in the TagID column, a
 * required name and an optional category, each capped at 31 characters.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class TagConfiguration : EntityTypeConfiguration<Tag>
    {
        public TagConfiguration()
        {
            // Define the model.
            // -- Primary Key
            this.HasKey(t => t.ID);

            // -- Properties
            // --- ID
            this.Property(t => t.ID).HasColumnName("TagID").HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // --- NVarChar
            this.Property(t => t.Name).IsRequired().HasColumnType("NVarChar").HasMaxLength(31);
            // IsOptional makes this column nullable, so a tag may have no category, while Name
            // must be present on save.
            this.Property(t => t.Category).IsOptional().HasColumnType("NVarChar").HasMaxLength(31);

            // -- Table
            this.ToTable("Tags");
        }
    }
}
