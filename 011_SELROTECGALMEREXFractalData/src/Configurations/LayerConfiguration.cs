/*
 * Entity Framework fluent mapping for Layer: a required product name of up to 63 characters,
 * optional thickness and product numbers, and a one-to-many link to toners that are deleted with
 * their layer.
 */
using System.Data.Entity.ModelConfiguration;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class LayerConfiguration : EntityTypeConfiguration<Layer>
    {
        public LayerConfiguration()
        {
            // Define the model.
            // -- Properties
            // --- NVarChar
            this.Property(m => m.ProductName).IsRequired().HasColumnType("NVarChar")
                .HasMaxLength(63);
            // No column type is set here, so the type comes from the property's CLR type.
            this.Property(m => m.LayerThickness).IsOptional();
            // --- Int
            this.Property(m => m.ProductFamilyNr).HasColumnType("int").IsOptional();
            this.Property(m => m.ProductNr).HasColumnType("int").IsOptional();

            // -- Relations
            this.HasMany(m => m.Toners).WithOptional().WillCascadeOnDelete();

        }
    }
}
