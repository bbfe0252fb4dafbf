/*
 * Extends the Entity Framework migrator with two safeguards and a data copy. At construction it
 * counts the target database's tables and how many of them carry known Fractal names. The
 * pending-migration list uses those counts to refuse foreign databases, and to mark the initial
 * migration as history-only for databases that already hold Fractal tables. When the
 * AddInstruments migration is pending, Update reads the AM6i texture data before migrating, then
 * writes it back and updates the discriminator afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Data.Migrations
{
    public class FractalDbMigrator : DbMigrator
    {
        /// <summary>
        /// A snapshot taken in the constructor and not refreshed after migrations run.
        /// </summary>
        int _fractalTableCount;
        int _tableCount;
        /// <summary>
        /// When true, the foreign-database check in GetPendingMigrations is skipped.
        /// </summary>
        readonly bool _force;

        void UpdateTableCounts()
        {
            // Builds a context of the configured type against TargetDatabase when one is set, or
            // against its default connection otherwise.
            using (var context = ((Configuration.TargetDatabase == null)
                ? new DbContextInfo(Configuration.ContextType)
                : new DbContextInfo(Configuration.ContextType, Configuration.TargetDatabase)).CreateInstance())
            {
                _tableCount = 0;
                _fractalTableCount = 0;
                // A database that does not exist leaves both counts at zero, which lets every
                // pending migration through unchanged.
                if (!context.Database.Exists())
                {
                    return;
                }

                // Counts every INFORMATION_SCHEMA.TABLES entry except the migration history table.
                _tableCount = context.Database.SqlQuery<int>("SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME <> '__MigrationHistory'").Single();
                // Counts how many of these fifteen known Fractal table names are present.
                _fractalTableCount = context.Database.SqlQuery<int>(@"SELECT count(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME in ('Barcodes', 'Layers', 'Toners', 'Measurements', 'InstrumentInfo', 'Tags', 'Panels', 'Perceptions', 'Recipes', 'MeasurementTags', 'PanelTags', 'RecipeTags', 'MeasurementsCC', 'MeasurementsAM3', 'MeasurementsAM6i')").Single();
            }
        }

        /// <summary>
        /// The supplied connection info becomes the configuration's TargetDatabase, so both the
        /// table counts and the migrations work on that database.
        /// </summary>
        public FractalDbMigrator(DbConnectionInfo info, bool force = false) : 
            base(new Configuration {TargetDatabase = info})
        {
            UpdateTableCounts();
            _force = force;
        }

        /// <summary>
        /// Filters lazily, so the checks run again on each enumeration. Example: 20 tables with
        /// none of the Fractal names gives 20 &gt; 0, so without force the list ends before the
        /// initial migration and everything after it. A database of 15 tables, all with Fractal
        /// names, passes and marks the initial migration history-only.
        /// </summary>
        public override IEnumerable<string> GetPendingMigrations()
        {
            foreach (var migration in base.GetPendingMigrations())
            {
                if (migration == "201409080637554_Initial")
                {
                    if (_tableCount > _fractalTableCount && !_force)
                    {
                        // user created an empty database, but there are other tables.
                        // This is not a Fractal database, so abort.
                        yield break;
                    }

                    if (_fractalTableCount > 0)
                    {
                        // This is an Oxygen database that was created by EF; stamp the
                        // fist migration as complete, we know later steps will apply.
                        Initial.UpdateHistoryOnly = true;
                    }
                }

                yield return migration;
            }
        }

        public override void Update(string targetMigration)
        {
            // Returns without touching the database when nothing is pending.
            if (!GetPendingMigrations().Any())
            {
                return;
            }

            // if database is new, updated to AM6i specific version we may need to 
            // migrate the texture data to the new table and update the instrument
            // type discriminator column.
            var firstMigration = GetPendingMigrations().FirstOrDefault(m => m == "201505061427012_AddInstruments");
            if (firstMigration != null)
            {
                // Names the stage in progress so a failure message reports where it stopped, for
                // example "Error in migration step read texture data: ...".
                var step = "set connection";
                try
                {
                    // A separate connection from a fresh context, still closed at this point; the
                    // copy helpers open and close it around each step.
                    var connection = ((Configuration.TargetDatabase == null)
                    ? new DbContextInfo(Configuration.ContextType)
                    : new DbContextInfo(Configuration.ContextType, Configuration.TargetDatabase)).CreateInstance().Database.Connection;

                    step = "read texture data";
                    // Read before base.Update, so the data comes from MeasurementsAM6i as it
                    // stands before the pending migrations run.
                    Dictionary<int, AM6iSpecificData> textureData = CopyAM6iSpecificData.ReadTextureData(connection);

                    step = "migration";
                    base.Update(targetMigration);

                    step = "write  texture data";
                    // Written only after every pending migration has been applied, and the
                    // discriminator is updated last.
                    CopyAM6iSpecificData.WriteTextureData(connection, textureData);

                    step = "update discriminator";
                    CopyAM6iSpecificData.UpdateInstrumentTypeDiscriminator(connection);
                }
                catch (Exception ex)
                {
                    // The new exception carries the step name and the original message.
                    throw new Exception(string.Format("Error in migration step {0}: {1}", step, ex.Message));
                }
            }
            else
            {
                base.Update(targetMigration);
            }
        }
    }
}
