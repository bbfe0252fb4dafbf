using System.Data.Entity.Migrations;

namespace SELROTEC.GALMEREX.Fractal.Data.Migrations
{
    /// <summary>
    /// Kept as internal for now, should not be used outside Fractal 
    /// Specication by Example team until a proper workflow has been 
    /// defined for migration use.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<FractalDbContext>
    {
        /// <summary>
        /// Migrations run only when called explicitly; with automatic migrations off, model changes
        /// without a migration class are not applied.
        /// </summary>
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            // The context key ties rows in the migration history table to this context type, so
            // renaming the type separates it from its history.
            ContextKey = typeof(FractalDbContext).ToString();
        }

        protected override void Seed(FractalDbContext context)
        {
        }
    }
}
