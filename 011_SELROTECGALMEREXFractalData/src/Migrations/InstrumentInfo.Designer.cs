namespace SELROTEC.GALMEREX.Fractal.Data.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class InstrumentInfo : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(InstrumentInfo));
        
        string IMigrationMetadata.Id
        {
            get { return "201409080744145_InstrumentInfo"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
