/*
 * Creates a missing Fractal database, adds lookup indexes and seed data to it, and then hands
 * control to an optional wrapped initializer. Creation, indexing and seeding happen only on the
 * call that finds no database. The wrapped initializer runs on every call, existing databases
 * included. A failure in either stage is rethrown as an InvalidOperationException, with the
 * original as its inner exception.
 */
using System;
using System.Transactions;
using System.Data.Entity;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Data.Initializers
{
    /// <summary>
    /// Subclasses supply data by overriding Seed, and may replace or extend the index set by
    /// overriding AddPerformanceIndexes.
    /// </summary>
    public class FractalDatabaseInitializer<TDbContext> : IDatabaseInitializer<TDbContext> where TDbContext : FractalDbContext
    {
        /// <summary>
        /// Null when the parameterless constructor is used; in that case only the create-if-missing
        /// step runs.
        /// </summary>
        readonly IDatabaseInitializer<TDbContext> _initializer;

        public FractalDatabaseInitializer()
        {
        }

        public FractalDatabaseInitializer(IDatabaseInitializer<TDbContext> initializer)
        {
            _initializer = initializer;
        }

        public void InitializeDatabase(TDbContext context)
        {
            try
            {
                // Suppressing the ambient transaction keeps database creation and the index
                // commands out of any transaction the caller has open, since SQL Server does not
                // allow CREATE DATABASE inside one.
                using (new TransactionScope(TransactionScopeOption.Suppress))
                {
                    if (!context.Database.Exists())
                    {
                        // Indexes are added after creation so the tables they reference exist.
                        // Seeding follows, so that the single SaveChanges stores whatever Seed
                        // added to the context.
                        context.Database.CreateIfNotExists();
                        AddPerformanceIndexes(context);
                        Seed(context);
                        context.SaveChanges();
                    }
                }

                // This runs outside the suppressed scope, so the wrapped initializer takes part in
                // any ambient transaction.
                if (_initializer != null)
                {
                    _initializer.InitializeDatabase(context);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error initializing database, please check inner exception for more details.", ex);
            }
        }

        /// <summary>
        /// Empty by default. Entities added here are saved by the SaveChanges that follows, and
        /// only for a newly created database.
        /// </summary>
        protected virtual void Seed(TDbContext context)
        {
        }

        /// <summary>
        /// One failed index stops the rest, since all share a single try and the failure is
        /// ignored. Index names carry the table name, as some databases need them unique.
        /// </summary>
        public virtual void AddPerformanceIndexes(TDbContext context)
        {
            // Each statement has the form CREATE INDEX IX_Table_Column ON Table (Column); for
            // example, "Measurements" and "Name" give CREATE INDEX IX_Measurements_Name ON
            // Measurements (Name);.
            try
            {
                // measurements
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Measurements", "Name"));
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Measurements", "Creator"));
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Measurements", "Created"));
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Measurements", "InstrumentType"));
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Measurements", "InstrumentID"));

                // panels
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Panels", "Name"));
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Panels", "Creator"));
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Panels", "Created"));

                // recipes
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Recipes", "Creator"));
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Recipes", "Created"));

                // toners
                context.Database.ExecuteSqlCommand(string.Format("CREATE INDEX IX_{0}_{1} ON {0} ({1});", "Toners", "Name"));
            }
            catch
            {
                // ignore since some SQL CE deployments do not support indexing
            }
        }
    }
}
