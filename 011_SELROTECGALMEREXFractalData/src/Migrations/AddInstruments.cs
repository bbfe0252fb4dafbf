/*
 * Replaces the three per-instrument measurement tables with two generic columns on Measurements,
 * one for serialized instrument data and one for the instrument type. It also adds product numbers
 * to Layers and a category to Tags, and narrows the Panels climate columns from Double to Single.
 * Down rebuilds the old schema in roughly reverse order, but only its structure: rows from the
 * dropped tables are not restored.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddInstruments : DbMigration
    {
        public override void Up()
        {
            // The foreign keys go first, then the indexes on the same ID columns, so that no
            // constraint still depends on a table when the tables are dropped at the end of Up.
            DropForeignKey("dbo.MeasurementsCC", "ID", "dbo.Measurements");
            DropForeignKey("dbo.MeasurementsAM3", "ID", "dbo.Measurements");
            DropForeignKey("dbo.MeasurementsAM6i", "ID", "dbo.Measurements");
            DropIndex("dbo.MeasurementsCC", new[] { "ID" });
            DropIndex("dbo.MeasurementsAM3", new[] { "ID" });
            DropIndex("dbo.MeasurementsAM6i", new[] { "ID" });
            // These are non-nullable, so rows already in Layers must receive a value when the
            // columns are added.
            AddColumn("dbo.Layers", "ProductFamilyNr", c => c.Int(nullable: false));
            AddColumn("dbo.Layers", "ProductNr", c => c.Int(nullable: false));
            AddColumn("dbo.Measurements", "InstrumentSpecificData", c => c.String(maxLength: 4000));
            AddColumn("dbo.Measurements", "InstrumentTypeDiscriminator", c => c.String(maxLength: 128));
            AddColumn("dbo.Tags", "Category", c => c.String(maxLength: 31));
            // Down shows these were Double, so this narrowing loses precision in existing values.
            AlterColumn("dbo.Panels", "VisualCoarseness", c => c.Single());
            AlterColumn("dbo.Panels", "Temperature", c => c.Single());
            AlterColumn("dbo.Panels", "Humidity", c => c.Single());
            // The tables are dropped without copying their rows into the new Measurements columns.
            DropTable("dbo.MeasurementsCC");
            DropTable("dbo.MeasurementsAM3");
            DropTable("dbo.MeasurementsAM6i");
        }
        
        public override void Down()
        {
            // Every AM6i value column is nullable, and only ID is required; the AM3 and CC tables
            // hold nothing but the key.
            CreateTable(
                "dbo.MeasurementsAM6i",
                c => new
                    {
                        ID = c.Int(nullable: false),
                        Gloss = c.Single(),
                        Haze = c.Single(),
                        DoI = c.Single(),
                        OrangePeel = c.Single(),
                        DullnessAngle = c.Single(),
                        TextureName = c.String(maxLength: 248),
                        IlluminationPicture = c.String(maxLength: 260),
                        ReflectivePicture = c.String(maxLength: 260),
                        DullnessPicture = c.String(maxLength: 260),
                        SparkleStars = c.String(maxLength: 260),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.MeasurementsAM3",
                c => new
                    {
                        ID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.MeasurementsCC",
                c => new
                    {
                        ID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            // Widening back to Double cannot recover the precision lost in Up.
            AlterColumn("dbo.Panels", "Humidity", c => c.Double());
            AlterColumn("dbo.Panels", "Temperature", c => c.Double());
            AlterColumn("dbo.Panels", "VisualCoarseness", c => c.Double());
            DropColumn("dbo.Tags", "Category");
            DropColumn("dbo.Measurements", "InstrumentTypeDiscriminator");
            DropColumn("dbo.Measurements", "InstrumentSpecificData");
            DropColumn("dbo.Layers", "ProductNr");
            DropColumn("dbo.Layers", "ProductFamilyNr");
            // Indexes and foreign keys are restored only after the tables exist again.
            CreateIndex("dbo.MeasurementsAM6i", "ID");
            CreateIndex("dbo.MeasurementsAM3", "ID");
            CreateIndex("dbo.MeasurementsCC", "ID");
            AddForeignKey("dbo.MeasurementsAM6i", "ID", "dbo.Measurements", "ID");
            AddForeignKey("dbo.MeasurementsAM3", "ID", "dbo.Measurements", "ID");
            AddForeignKey("dbo.MeasurementsCC", "ID", "dbo.Measurements", "ID");
        }
    }
}
