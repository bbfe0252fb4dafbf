/*
 * EF6 schema migration: Up adds nullable date-time columns InstrumentTime and CalibratedUntil to
 * dbo.InstrumentInfo, and Down removes them.
 */
namespace SELROTEC.GALMEREX.Fractal.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InstrumentInfo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.InstrumentInfo", "InstrumentTime", c => c.DateTime());
            AddColumn("dbo.InstrumentInfo", "CalibratedUntil", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse order of Up.
            DropColumn("dbo.InstrumentInfo", "CalibratedUntil");
            DropColumn("dbo.InstrumentInfo", "InstrumentTime");
        }
    }
}
