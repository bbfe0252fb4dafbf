/*
 * Maps recipes with length limits on the text columns. A recipe must have a basecoat, may have a
 * primer and a second coat, has collections of predictions and sprayouts, and links to tags
 * through RecipeTags. Its table name is left to the conventions.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Configurations 
{
    using System.Data.Entity.ModelConfiguration;

    using SELROTEC.GALMEREX.Fractal.Instruments;

	public sealed class RecipeConfiguration : EntityTypeConfiguration<Recipe>
	{
		public RecipeConfiguration()
		{
			// Name has no IsRequired call here, so a recipe can be stored without one.
			Property(r => r.Name).HasColumnType("NVarChar").HasMaxLength(31);

			Property(r => r.Creator).IsRequired()
                .HasColumnType("NVarChar").HasMaxLength(253);

			Property(r => r.Created).IsRequired().HasColumnType("DateTime");
            
            Property(r => r.Remarks).IsOptional().HasColumnType("NVarChar").HasMaxLength(127);

			Property(r => r.Background).IsOptional().HasColumnType("NVarChar").HasMaxLength(31);

			// Only the recipe side of each link is configured here, so the foreign key columns
			// come from conventions.
			HasOptional(r => r.Primer);
			
			
			// The basecoat is required, so a recipe without one cannot be saved.
			HasRequired(r => r.Basecoat);
			
			
			HasOptional(r => r.Secondcoat);
			
			
			HasMany(r => r.Predictions);
			
			
			HasMany(r => r.Sprayouts);
			
			// RecipeTags pairs a RecipeID with a TagID.
			HasMany(m => m.Tags).WithMany().Map(map =>
			{
				map.ToTable("RecipeTags").MapRightKey("TagID").MapLeftKey("RecipeID");
			});
		}
	}
}
