/*
 * Maps Toner with a required name of up to 31 characters and a required concentration; its
 * optional link to a layer is configured by the Layer mapping.
 */
using System.Data.Entity.ModelConfiguration;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class TonerConfiguration : EntityTypeConfiguration<Toner>
    {
        public TonerConfiguration()
        {
            // Define the model.
            // -- Properties
            // --- NVarChar
            this.Property(t => t.Name).IsRequired().HasColumnType("NVarChar")
                .HasMaxLength(31);
            // --- Float
            this.Property(t => t.Concentration).IsRequired();
        }
    }
}
