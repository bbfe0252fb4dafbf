/*
 * Adds a nullable binary column for core texture data to the Measurements table, stored as SQL
 * Server "image", and removes it again on rollback.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddCoreTextureData : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Measurements", "CoreTextureData", c => c.Binary(storeType: "image"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Measurements", "CoreTextureData");
        }
    }
}
