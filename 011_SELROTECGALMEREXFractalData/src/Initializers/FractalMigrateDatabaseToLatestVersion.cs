/*
 * Brings a Fractal database up to its latest migration. It points a migrations configuration at
 * the context's own connection and runs a DbMigrator on it. The provider name is worked out from
 * the live connection, so the migrator targets the same database and provider the context uses.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace SELROTEC.GALMEREX.Fractal.Data.Initializers
{
    public class FractalMigrateDatabaseToLatestVersion<TContext, TMigrationsConfiguration> : IDatabaseInitializer<TContext> where TContext : FractalDbContext where TMigrationsConfiguration : DbMigrationsConfiguration<TContext>, new()
    {
        /// <summary>
        /// Created once per initializer; its TargetDatabase is overwritten on each
        /// InitializeDatabase call.
        /// </summary>
        readonly DbMigrationsConfiguration _configuration;

        /// <summary>
        /// Internal, so only code in this assembly can create the initializer.
        /// </summary>
        internal FractalMigrateDatabaseToLatestVersion()
        {
            _configuration = new TMigrationsConfiguration();
        }

        public void InitializeDatabase(TContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            var initializer = new MigrateDatabaseToLatestVersion<TContext, TMigrationsConfiguration>(
                context.Database.Connection.ConnectionString);

            string connectionString = context.Database.Connection.ConnectionString;
            // Any other connection is named by the provider registered for its factory.
            string providerName = context.Database.Connection is System.Data.SqlClient.SqlConnection ? "System.Data.SqlClient" : DbConfiguration.DependencyResolver.GetService<IProviderInvariantName>(DbProviderFactories.GetFactory(context.Database.Connection)).Name;

            _configuration.TargetDatabase = 
                new DbConnectionInfo(connectionString, providerName);

            try
            {
                // Update with no target applies every pending migration. Any failure is rewrapped
                // as a MigrationsException, with the original as its inner exception.
                new DbMigrator(_configuration).Update();
            }
            catch (Exception ex)
            {
                throw new MigrationsException("Error performing custom migration logic.", ex);
            }
        }
    }
}
