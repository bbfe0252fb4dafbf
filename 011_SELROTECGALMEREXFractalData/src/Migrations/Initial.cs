/*
 * Entity Framework 6 code-first migration that builds the application's first database schema in
 * the dbo schema, covering panels, barcodes, recipes, coating layers and toners, measurements with
 * instrument details, perception values and tags. Up creates fifteen tables with their primary
 * keys, foreign keys and indexes, and Down removes all of them again. The static UpdateHistoryOnly
 * flag is shared state read only by Up, so it must be set before the migrator runs Up to have any
 * effect.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        /// <summary>
        /// When true, Up returns before creating anything. Entity Framework still records the
        /// migration as applied once Up returns, so a database that already has these tables can be
        /// marked as migrated without any schema change. Down never reads this flag.
        /// </summary>
        internal static bool UpdateHistoryOnly;

        /// <summary>
        /// Each CreateTable call also registers the foreign keys and indexes chained onto it. A
        /// cascadeDelete of true adds ON DELETE CASCADE; without it, the database rejects deleting
        /// a parent row that is still referenced.
        /// </summary>
        public override void Up()
        {
            // Returns with no operations queued, so running Up makes no schema change at all.
            if (UpdateHistoryOnly)
                return;

            // The composite key (ID, Code) lets one panel hold several barcodes but each code only
            // once per panel; for example, panel 7 with codes "A1" and "B2" is stored as the rows
            // (7, "A1") and (7, "B2"). ID also references Panels, and deleting a panel deletes its
            // barcodes.
            CreateTable(
                "dbo.Barcodes",
                c => new
                    {
                        ID = c.Int(nullable: false),
                        Code = c.String(nullable: false, maxLength: 20),
                    })
                .PrimaryKey(t => new { t.ID, t.Code })
                .ForeignKey("dbo.Panels", t => t.ID, cascadeDelete: true)
                .Index(t => t.ID);
            
            CreateTable(
                "dbo.Layers",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        Weight = c.Single(),
                        Name = c.String(nullable: false, maxLength: 63),
                    })
                .PrimaryKey(t => t.ID);
            
            // Layer_ID is nullable and cascades, so deleting a layer deletes its toners, while
            // toners with a null Layer_ID belong to no layer and are never removed this way.
            CreateTable(
                "dbo.Toners",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 31),
                        PercentDeposition = c.Double(nullable: false),
                        Layer_ID = c.Int(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Layers", t => t.Layer_ID, cascadeDelete: true)
                .Index(t => t.Layer_ID);
            
            // Deleting a panel cascades to its measurements, but the recipe reference does not
            // cascade, so a recipe cannot be deleted while any measurement points to it. GamutMap
            // is required and limited to 8000 bytes.
            CreateTable(
                "dbo.Measurements",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        GamutMap = c.Binary(nullable: false, maxLength: 8000),
                        Geometry = c.Binary(maxLength: 100),
                        Instrument = c.String(nullable: false, maxLength: 31),
                        MeasurementPlaneGeometry = c.String(nullable: false, maxLength: 253),
                        MeasureTime = c.DateTime(nullable: false),
                        Mode = c.String(nullable: false, maxLength: 31),
                        ModeType = c.String(nullable: false, maxLength: 31),
                        SecondsUntilMeasurement = c.Boolean(nullable: false),
                        Panel_ID = c.Int(),
                        Recipe_ID = c.Int(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Panels", t => t.Panel_ID, cascadeDelete: true)
                .ForeignKey("dbo.Recipes", t => t.Recipe_ID)
                .Index(t => t.Panel_ID)
                .Index(t => t.Recipe_ID);
            
            // ID is both the primary key and a cascading foreign key to Measurements, so each
            // measurement has at most one instrument row, and that row is deleted with it. Every
            // column other than ID is nullable.
            CreateTable(
                "dbo.InstrumentInfo",
                c => new
                    {
                        ID = c.Int(nullable: false),
                        Model = c.String(maxLength: 256),
                        CalibrationDue = c.DateTime(),
                        CalibrationStepValue = c.Single(),
                        CalibrationStepNumber = c.Single(),
                        CalibrationRequired = c.Boolean(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Measurements", t => t.ID, cascadeDelete: true)
                .Index(t => t.ID);
            
            CreateTable(
                "dbo.Tags",
                c => new
                    {
                        TagID = c.Int(nullable: false, identity: true),
                        Value = c.String(nullable: false, maxLength: 31),
                    })
                .PrimaryKey(t => t.TagID);
            
            // Comments is non-nullable, so an empty panel comment must be stored as an empty
            // string rather than null. As with Measurements, the non-cascading recipe reference
            // blocks deleting a recipe that is still used by a panel.
            CreateTable(
                "dbo.Panels",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 31),
                        Comments = c.String(nullable: false, maxLength: 253),
                        CreatedTime = c.DateTime(nullable: false),
                        OrderNumber = c.String(maxLength: 127),
                        Originator = c.String(maxLength: 16),
                        PartNumber = c.String(maxLength: 32),
                        Produced = c.DateTime(),
                        ReferenceNumber = c.String(maxLength: 253),
                        RunNumber = c.String(maxLength: 31),
                        Width = c.Double(),
                        Height = c.Double(),
                        Thickness = c.Double(),
                        Recipe_ID = c.Int(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Recipes", t => t.Recipe_ID)
                .Index(t => t.Recipe_ID);
            
            // No foreign key or index is declared here, so the database does not check that
            // MeasurementID matches a measurement, and these rows stay behind when a measurement
            // is deleted. The key (Set, MeasurementID, Geometry) allows one row per geometry
            // within each set of a measurement.
            CreateTable(
                "dbo.Perceptions",
                c => new
                    {
                        Set = c.Int(nullable: false),
                        MeasurementID = c.Int(nullable: false),
                        Geometry = c.Int(nullable: false),
                        X = c.Double(nullable: false),
                        Y = c.Double(nullable: false),
                        Z = c.Double(nullable: false),
                        U = c.Double(nullable: false),
                        V = c.Double(nullable: false),
                    })
                .PrimaryKey(t => new { t.Set, t.MeasurementID, t.Geometry });
            
            // All three layer references point to Layers, but only Basecoat_ID is required and
            // cascades. Deleting a layer used as a basecoat deletes the recipe, while a layer used
            // only as primer or second coat cannot be deleted while it is referenced.
            CreateTable(
                "dbo.Recipes",
                c => new
                    {
                        ID = c.Int(nullable: false, identity: true),
                        Name = c.String(nullable: false, maxLength: 253),
                        Created = c.DateTime(nullable: false),
                        Sheen = c.String(maxLength: 31),
                        ColorSpace = c.String(maxLength: 127),
                        LightingProfile = c.String(maxLength: 31),
                        Basecoat_ID = c.Int(nullable: false),
                        Primer_ID = c.Int(),
                        Secondcoat_ID = c.Int(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Layers", t => t.Basecoat_ID, cascadeDelete: true)
                .ForeignKey("dbo.Layers", t => t.Primer_ID)
                .ForeignKey("dbo.Layers", t => t.Secondcoat_ID)
                .Index(t => t.Basecoat_ID)
                .Index(t => t.Primer_ID)
                .Index(t => t.Secondcoat_ID);
            
            // Link table between measurements and tags. The composite key rejects attaching the
            // same tag to one measurement twice, and a link row is deleted when either side is
            // deleted.
            CreateTable(
                "dbo.MeasurementTags",
                c => new
                    {
                        MeasurementID = c.Int(nullable: false),
                        TagID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.MeasurementID, t.TagID })
                .ForeignKey("dbo.Measurements", t => t.MeasurementID, cascadeDelete: true)
                .ForeignKey("dbo.Tags", t => t.TagID, cascadeDelete: true)
                .Index(t => t.MeasurementID)
                .Index(t => t.TagID);
            
            // Link table between panels and tags, following the same rules as MeasurementTags: one
            // row per pair, cascading from both sides.
            CreateTable(
                "dbo.PanelTags",
                c => new
                    {
                        PanelID = c.Int(nullable: false),
                        TagID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.PanelID, t.TagID })
                .ForeignKey("dbo.Panels", t => t.PanelID, cascadeDelete: true)
                .ForeignKey("dbo.Tags", t => t.TagID, cascadeDelete: true)
                .Index(t => t.PanelID)
                .Index(t => t.TagID);
            
            // Link table between recipes and tags, following the same rules as MeasurementTags:
            // one row per pair, cascading from both sides.
            CreateTable(
                "dbo.RecipeTags",
                c => new
                    {
                        RecipeID = c.Int(nullable: false),
                        TagID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.RecipeID, t.TagID })
                .ForeignKey("dbo.Recipes", t => t.RecipeID, cascadeDelete: true)
                .ForeignKey("dbo.Tags", t => t.TagID, cascadeDelete: true)
                .Index(t => t.RecipeID)
                .Index(t => t.TagID);
            
            // Extension table whose key is also a measurement's ID. Its foreign key does not
            // cascade, so this row must be removed before its Measurements row can be deleted.
            CreateTable(
                "dbo.MeasurementsCC",
                c => new
                    {
                        ID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Measurements", t => t.ID)
                .Index(t => t.ID);
            
            // Same one-to-one shape as MeasurementsCC. It holds only the shared ID, so a row here
            // marks which kind of measurement it is.
            CreateTable(
                "dbo.MeasurementsAM3",
                c => new
                    {
                        ID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Measurements", t => t.ID)
                .Index(t => t.ID);
            
            // Same one-to-one shape as MeasurementsCC, with optional gloss readings stored as
            // single-precision values and descriptive settings stored as bounded strings.
            CreateTable(
                "dbo.MeasurementsAM6i",
                c => new
                    {
                        ID = c.Int(nullable: false),
                        Gloss20 = c.Single(),
                        Gloss60 = c.Single(),
                        Gloss85 = c.Single(),
                        GlossDOI = c.Single(),
                        Gloss20D = c.Single(),
                        Lighting = c.String(maxLength: 248),
                        ObserverAngle = c.String(maxLength: 260),
                        TargetRight = c.String(maxLength: 260),
                        Surface = c.String(maxLength: 260),
                        Temperature = c.String(maxLength: 260),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Measurements", t => t.ID)
                .Index(t => t.ID);
            
        }
        
        /// <summary>
        /// Undoes Up in three phases: foreign keys, then indexes, then tables. It does not check
        /// UpdateHistoryOnly, so reverting drops these tables even when Up created none of them.
        /// </summary>
        public override void Down()
        {
            // Foreign keys are dropped first, because the database refuses to drop a table that
            // another table's constraint still references. Once they are all gone, the table drop
            // order below no longer matters.
            DropForeignKey("dbo.MeasurementsAM6i", "ID", "dbo.Measurements");
            DropForeignKey("dbo.MeasurementsAM3", "ID", "dbo.Measurements");
            DropForeignKey("dbo.MeasurementsCC", "ID", "dbo.Measurements");
            DropForeignKey("dbo.RecipeTags", "TagID", "dbo.Tags");
            DropForeignKey("dbo.RecipeTags", "RecipeID", "dbo.Recipes");
            DropForeignKey("dbo.Panels", "Recipe_ID", "dbo.Recipes");
            DropForeignKey("dbo.Recipes", "Secondcoat_ID", "dbo.Layers");
            DropForeignKey("dbo.Recipes", "Primer_ID", "dbo.Layers");
            DropForeignKey("dbo.Measurements", "Recipe_ID", "dbo.Recipes");
            DropForeignKey("dbo.Recipes", "Basecoat_ID", "dbo.Layers");
            DropForeignKey("dbo.PanelTags", "TagID", "dbo.Tags");
            DropForeignKey("dbo.PanelTags", "PanelID", "dbo.Panels");
            DropForeignKey("dbo.Measurements", "Panel_ID", "dbo.Panels");
            DropForeignKey("dbo.Barcodes", "ID", "dbo.Panels");
            DropForeignKey("dbo.MeasurementTags", "TagID", "dbo.Tags");
            DropForeignKey("dbo.MeasurementTags", "MeasurementID", "dbo.Measurements");
            DropForeignKey("dbo.InstrumentInfo", "ID", "dbo.Measurements");
            DropForeignKey("dbo.Toners", "Layer_ID", "dbo.Layers");
            // Removes the indexes that Up created on each foreign key column.
            DropIndex("dbo.MeasurementsAM6i", new[] { "ID" });
            DropIndex("dbo.MeasurementsAM3", new[] { "ID" });
            DropIndex("dbo.MeasurementsCC", new[] { "ID" });
            DropIndex("dbo.RecipeTags", new[] { "TagID" });
            DropIndex("dbo.RecipeTags", new[] { "RecipeID" });
            DropIndex("dbo.PanelTags", new[] { "TagID" });
            DropIndex("dbo.PanelTags", new[] { "PanelID" });
            DropIndex("dbo.MeasurementTags", new[] { "TagID" });
            DropIndex("dbo.MeasurementTags", new[] { "MeasurementID" });
            DropIndex("dbo.Recipes", new[] { "Secondcoat_ID" });
            DropIndex("dbo.Recipes", new[] { "Primer_ID" });
            DropIndex("dbo.Recipes", new[] { "Basecoat_ID" });
            DropIndex("dbo.Panels", new[] { "Recipe_ID" });
            DropIndex("dbo.InstrumentInfo", new[] { "ID" });
            DropIndex("dbo.Measurements", new[] { "Recipe_ID" });
            DropIndex("dbo.Measurements", new[] { "Panel_ID" });
            DropIndex("dbo.Toners", new[] { "Layer_ID" });
            DropIndex("dbo.Barcodes", new[] { "ID" });
            DropTable("dbo.MeasurementsAM6i");
            DropTable("dbo.MeasurementsAM3");
            DropTable("dbo.MeasurementsCC");
            DropTable("dbo.RecipeTags");
            DropTable("dbo.PanelTags");
            DropTable("dbo.MeasurementTags");
            DropTable("dbo.Recipes");
            // Perceptions had no foreign keys or indexes, so it appears only in this final phase.
            DropTable("dbo.Perceptions");
            DropTable("dbo.Panels");
            DropTable("dbo.Tags");
            DropTable("dbo.InstrumentInfo");
            DropTable("dbo.Measurements");
            DropTable("dbo.Toners");
            DropTable("dbo.Layers");
            DropTable("dbo.Barcodes");
        }
    }
}
