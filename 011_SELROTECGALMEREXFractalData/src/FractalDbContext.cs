namespace SELROTEC.GALMEREX.Fractal.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    using System.Linq.Expressions;

    using SELROTEC.GALMEREX.Fractal.Data.Base;
    using SELROTEC.GALMEREX.Fractal.Data.Repositories;
    using SELROTEC.GALMEREX.Fractal.Instruments;

    /// <summary>
    /// Defined a combined context for measurement database
    /// </summary>
    public class FractalDbContext : DbContextBase
    {
        /// <summary>
        /// Initialize database context using name or connection string
        /// </summary>
        /// <param name="nameOrConnectionString"></param>
        public FractalDbContext(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        /// <summary>
        /// Initialize database context using default name or connection string
        /// </summary>
        public FractalDbContext()
            : base("DefaultDatabase")
        {
        }

        /// <summary>
        /// Initialize database context using exising database connection and auto detec changes
        /// </summary>
        /// <param name="existingConnection"></param>
        /// <param name="autodetectchanges"></param>
        public FractalDbContext(DbConnection existingConnection, bool autodetectchanges = true)
            : base(existingConnection)
        {
            // Validation on save is turned off, so entity validation does not run when changes are
            // saved through this context.
            Configuration.AutoDetectChangesEnabled = autodetectchanges;
            Configuration.LazyLoadingEnabled = true;
            Configuration.ProxyCreationEnabled = true;
            Configuration.ValidateOnSaveEnabled = false;
        }

        /// <summary>
        /// Initialize database context using exising database connection
        /// </summary>
        /// <param name="existingConnection"></param>
        public FractalDbContext(DbConnection existingConnection)
            : base(existingConnection)
        {
            Configuration.AutoDetectChangesEnabled = true;
            Configuration.LazyLoadingEnabled = true;
            Configuration.ProxyCreationEnabled = true;
            Configuration.ValidateOnSaveEnabled = false;
        }

        /// <summary>
        /// Initialize database using this context
        /// </summary>
        /// <returns></returns>
        public FractalDbContext Initialize()
        {
            // Passing false runs the database initializer only if it has not already run for this
            // context type in this application domain.
            this.Database.Initialize(false);

            return this;
        }

        /// <summary>
        /// Builds the entity model from the configuration classes registered in CustomizeModel.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            FractalDbContext.CustomizeModel(modelBuilder);
        }

        /// <summary>
        /// Each entity type used by the sets below needs its configuration registered here before
        /// the model is built.
        /// </summary>
        private static void CustomizeModel(DbModelBuilder modelBuilder)
        {
            // Base measurement types
            modelBuilder.Configurations.Add(new Configurations.MeasurementConfiguration());

            // Instrument configuration
            modelBuilder.Configurations.Add(new Configurations.InstrumentInfoConfiguration());

            // Instrument measurement types
            modelBuilder.Configurations.Add(new Configurations.AM3MeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.AM6iMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.AutomatchicVisionMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.BYKmaciMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.CCMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.CM3600DInMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.CM3600DExMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.DF100InMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.DF100ExMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.Selvera200InMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.Selvera200ExMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.Selvera800InMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.Selvera800ExMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.ExactAdvancedMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.I1ProMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.LabScanXeMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.MA60MeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.MA91MeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.NonGlossyMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.SF600InMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.SF600ExMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.SP64MeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.SpectroEyeMeasurementConfiguration());
            modelBuilder.Configurations.Add(new Configurations.TeleFlashMeasurementConfiguration());

            // Recipe
            modelBuilder.Configurations.Add(new Configurations.RecipeConfiguration());

            // Layer
            modelBuilder.Configurations.Add(new Configurations.LayerConfiguration());

            // Toner
            modelBuilder.Configurations.Add(new Configurations.TonerConfiguration());

            // Panel
            modelBuilder.Configurations.Add(new Configurations.PanelConfiguration());

            // Barcode
            modelBuilder.Configurations.Add(new Configurations.BarcodeConfiguration());

            // Perception
            modelBuilder.Configurations.Add(new Configurations.PerceptionConfiguration());

            // Tag
            modelBuilder.Configurations.Add(new Configurations.TagConfiguration());

            // Texture readings are never a table of their own; the measurement types the model
            // takes in without a configuration (such as CALLABEX) would otherwise map them.
            modelBuilder.Ignore<BYKmacTextureData>();
        }

        /// <summary>
        /// Gets database name by parsing database connection
        /// </summary>
        /// <returns></returns>
        public string GetDatabaseName()
        {
            // An empty string is used when there is no database or connection, so this call never
            // throws on a missing connection.
            string source = (this.Database == null || this.Database.Connection == null) ? string.Empty : this.Database.Connection.DataSource;
            string catval = (this.Database == null || this.Database.Connection == null) ? string.Empty : this.Database.Connection.Database;

            // Some providers report the same value for data source and database, for example a
            // file-based database; the name is then shown once instead of as "x - x".
            return source == catval ? source : source + " - " + catval;
        }

        /// <summary>
        /// Loads a navigation property of an entity explicitly.
        /// The existing navigation property value will be overwritten by the loaded value from the database.
        /// </summary>
        /// <param name="entity">Any entity attached to this context.</param>
        /// <param name="navigationProperty">A string representing the navigation property name.</param>
        /// <exception cref="System.Data.Entity.Core.Objects.ObjectNotFoundException">If you are attempting to load navigation properties for objects that are detached from the context.</exception>
        public void LoadProperty(object entity, string navigationProperty)
        {
            // A null entity is ignored instead of being passed on to the object context.
            if (entity == null) return;

            // AppendOnly keeps entities already tracked by the context unchanged and only adds
            // ones that are not yet loaded.
            ObjectContext.LoadProperty(entity, navigationProperty, MergeOption.AppendOnly);
        }

        /// <summary>
        /// Loads a navigation property of an entity explicitly.
        /// The existing navigation property value will be overwritten by the loaded value from the database.
        /// </summary>
        /// <param name="entity">Any entity attached to this context.</param>
        /// <param name="navigationProperty">A string representing the navigation property name.</param>
        /// <param name="mergeOption">An enumeration value that describes how to perform the load operation.</param>
        /// <exception cref="System.Data.Entity.Core.Objects.ObjectNotFoundException">If you are attempting to load navigation properties for objects that are detached from the context.</exception>
        public void LoadProperty(object entity, string navigationProperty, MergeOption mergeOption)
        {
            if (entity == null) return;

            ObjectContext.LoadProperty(entity, navigationProperty, mergeOption);
        }

        /// <summary>
        /// Loads a navigation property of an entity explicitly.
        /// The existing navigation property value will be overwritten by the loaded value from the database.
        /// </summary>
        /// <typeparam name="TEntity">Type of the entity.</typeparam>
        /// <param name="entity">Any entity attached to this context.</param>
        /// <param name="selector">A selector that represents the navigation property.</param>
        /// <exception cref="System.Data.Entity.Core.Objects.ObjectNotFoundException">If you are attempting to load navigation properties for objects that are detached from the context.</exception>
        public void LoadProperty<TEntity>(TEntity entity, Expression<Func<TEntity, object>> selector)
            where TEntity : class
        {
            if (entity == null) return;

            // AppendOnly keeps entities already tracked by the context unchanged and only adds
            // ones that are not yet loaded.
            ObjectContext.LoadProperty(entity, selector, MergeOption.AppendOnly);
        }

        /// <summary>
        /// Loads a navigation property of an entity explicitly.
        /// The existing navigation property value will be overwritten by the loaded value from the database.
        /// </summary>
        /// <typeparam name="TEntity">Type of the entity.</typeparam>
        /// <param name="entity">Any entity attached to this context.</param>
        /// <param name="selector">A selector that represents the navigation property.</param>
        /// <param name="mergeOption">An enumeration value that describes how to perform the load operation.</param>
        /// <exception cref="System.Data.Entity.Core.Objects.ObjectNotFoundException">If you are attempting to load navigation properties for objects that are detached from the context.</exception>
        public void LoadProperty<TEntity>(TEntity entity, Expression<Func<TEntity, object>> selector, MergeOption mergeOption)
            where TEntity : class
        {
            if (entity == null) return;

            ObjectContext.LoadProperty(entity, selector, mergeOption);
        }

        /// <summary>
        /// Gets an existing tag by name or adds a new one to the context
        /// </summary>
        /// <param name="tagName"></param>
        public Tag AddTag(string tagName)
        {
            if (tagName == null) throw new ArgumentNullException("tagName");
            // Names longer than 31 characters are rejected here, before any lookup, so an
            // over-long name never reaches the database.
            if (tagName.Length > 31) throw new ArgumentException("tagName.Length must not exceed: " + 31);

            // The local cache is checked first so that a tag added earlier in this context, but
            // not yet saved, is reused instead of being added twice. SingleOrDefault throws if the
            // database already holds more than one tag with this name.
            Tag tag = this.TagSet.Local.FirstOrDefault(t => t.Name == tagName) ?? this.TagSet.SingleOrDefault(t => t.Name == tagName);
            if (tag != null) return tag;

            // Only reached when neither the context nor the database knows the name; the new tag
            // is saved with the next SaveChanges.
            tag = new Tag(tagName, null);

            this.TagSet.Add(tag);

            return tag;
        }

        /// <summary>
        /// Add a tag to an entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="tagName"></param>
        public Tag AddTag(ITaggedData entity, string tagName)
        {
            Tag tag = this.AddTag(tagName);

            // The tag is added to the entity's list without checking whether the entity already
            // carries it.
            entity.Tags.Add(tag);

            return tag;
        }

        /// <summary>
        /// Verify that tags are setup correctly by removing invalid data tags and bring them to some known state
        /// </summary>
        /// <param name="entities"></param>
        public void VerifyTags(params ITaggedData[] entities)
        {
            // Holds the distinct names of every valid tag found on the given entities, in order of
            // first appearance.
            List<string> names = new List<string>();

            foreach (ITaggedData entity in entities)
            {
                // Tags with a null or empty name are dropped from the entity before the names are
                // collected.
                entity.Tags.RemoveAll(tag => string.IsNullOrEmpty(tag.Name));

                foreach (Tag tag in entity.Tags)
                {
                    if (!names.Contains(tag.Name)) names.Add(tag.Name);
                }
            }

            foreach (string name in names)
            {
                // A tag already tracked by this context is used first, so that all the given
                // entities share one instance for each name.
                Tag cached = this.TagSet.Local.FirstOrDefault(ti => ti.Name == name);
                if (cached != null)
                {
                    foreach (ITaggedData entity in entities)
                    {
                        // Every tag instance with this name is removed and replaced by a single
                        // shared instance, which also removes repeated entries of the same name on
                        // one entity.
                        if (entity.Tags.RemoveAll(t => t.Name == name) > 0) entity.Tags.Add(cached);
                    }
                }
                else
                {
                    // Only reached when the context tracks no tag with this name, so the tag is
                    // looked up in the database.
                    Tag tag = this.TagSet.FirstOrDefault(ti => ti.Name == name);
                    // When the database has no tag of this name, the entities keep their own tag
                    // and the next name is processed.
                    if (tag == null) continue;

                    foreach (ITaggedData entity in entities)
                    {
                        if (entity.Tags.RemoveAll(t => t.Name == name) > 0) entity.Tags.Add(tag);
                    }
                }
            }
        }

        /// <summary>
        /// Verify that tags are setup correctly by removing invalid data tags and bring them to some known state
        /// </summary>
        public void VerifyTags()
        {
            // Same as the overload above, but applied to every measurement, panel and recipe that
            // this context currently tracks.
            List<string> names = new List<string>();

            foreach (Measurement entity in this.MeasurementSet.Local)
            {
                entity.Tags.RemoveAll(tag => string.IsNullOrEmpty(tag.Name));

                foreach (Tag tag in entity.Tags)
                {
                    if (!names.Contains(tag.Name)) names.Add(tag.Name);
                }
            }

            foreach (Panel entity in this.PanelSet.Local)
            {
                entity.Tags.RemoveAll(tag => string.IsNullOrEmpty(tag.Name));

                foreach (Tag tag in entity.Tags)
                {
                    if (!names.Contains(tag.Name)) names.Add(tag.Name);
                }
            }

            foreach (Recipe entity in this.RecipeSet.Local)
            {
                entity.Tags.RemoveAll(tag => string.IsNullOrEmpty(tag.Name));

                foreach (Tag tag in entity.Tags)
                {
                    if (!names.Contains(tag.Name)) names.Add(tag.Name);
                }
            }

            foreach (string name in names)
            {
                Tag cached = this.TagSet.Local.FirstOrDefault(ti => ti.Name == name);
                // Each tracked measurement, panel and recipe that carries this name gets the same
                // cached tag instance.
                if (cached != null)
                {
                    foreach (Measurement entity in this.MeasurementSet.Local)
                    {
                        if (entity.Tags.RemoveAll(t => t.Name == name) > 0) entity.Tags.Add(cached);
                    }

                    foreach (Panel entity in this.PanelSet.Local)
                    {
                        if (entity.Tags.RemoveAll(t => t.Name == name) > 0) entity.Tags.Add(cached);
                    }

                    foreach (Recipe entity in this.RecipeSet.Local)
                    {
                        if (entity.Tags.RemoveAll(t => t.Name == name) > 0) entity.Tags.Add(cached);
                    }
                }
                else
                {
                    // Only reached when the context tracks no tag with this name, so the tag is
                    // looked up in the database.
                    Tag tag = this.TagSet.FirstOrDefault(ti => ti.Name == name);
                    // When the database has no tag of this name, the entities keep their own tag
                    // and the next name is processed.
                    if (tag == null) continue;

                    foreach (Measurement entity in this.MeasurementSet.Local)
                    {
                        if (entity.Tags.RemoveAll(t => t.Name == name) > 0) entity.Tags.Add(tag);
                    }

                    foreach (Panel entity in this.PanelSet.Local)
                    {
                        if (entity.Tags.RemoveAll(t => t.Name == name) > 0) entity.Tags.Add(tag);
                    }

                    foreach (Recipe entity in this.RecipeSet.Local)
                    {
                        if (entity.Tags.RemoveAll(t => t.Name == name) > 0) entity.Tags.Add(tag);
                    }
                }
            }
        }
        
        /// <summary>
        /// Verify that tags are setup correctly by removing invalid data tags and bring them to some known state
        /// </summary>
        /// <param name="connection"></param>
        public static void VerifyTags(DbConnection connection)
        {
            // True when the caller passed a closed connection; the method then opens it here and
            // closes it again at the end, so a connection that arrived open is left open.
            bool opened = (connection.State & System.Data.ConnectionState.Open) == 0;

            if (opened) connection.Open();

            // Duplicate tags are merged only on SQL Server, since the UPDATE ... FROM with JOIN
            // form is used here; on any other provider, such as SQL Server Compact, only the
            // unused-tag cleanup below runs.
            if (connection is System.Data.SqlClient.SqlConnection)
            {
                // For every link row whose tag shares a name with a tag of lower TagID, repoint
                // the link to the lowest TagID of that name. Example: tags 4 and 9 are both named
                // "Gloss", so a link to 9 becomes a link to 4 and tag 9 is left with no links.
                string format = " UPDATE MT SET MT.TagID = T1.MinTagID FROM" +
                                "   {0} MT" +
                                "   JOIN {1} T ON MT.TagID = T.TagID" +
                                "   JOIN (select Name, MIN(TagID) as MinTagID FROM {1} GROUP BY Name) T1 ON T.Name = T1.Name" +
                                "   WHERE MT.TagID <> T1.MinTagID";

                // The same statement runs once per link table, so measurements, recipes and panels
                // all end up pointing at the surviving tag.
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format(format, "MeasurementTags", "Tags");
                    command.ExecuteNonQuery();
                }

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format(format, "RecipeTags", "Tags");
                    command.ExecuteNonQuery();
                }

                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format(format, "PanelTags", "Tags");
                    command.ExecuteNonQuery();
                }
            }

            // This must run after the merge, because merging is what leaves duplicate tags
            // unreferenced. Each nested level keeps only tags that have no row in one more link
            // table, so a tag is deleted only when no measurement, panel or recipe uses it.
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = "DELETE FROM Tags WHERE Tags.TagID IN" +
                                      "   (SELECT R3.TagID"+
                                      "       FROM (SELECT R2.TagID" +
                                      "             FROM (SELECT R1.TagID" +
                                      "                   FROM (SELECT Tags.TagID FROM Tags" +
                                      "                         LEFT JOIN MeasurementTags AS L1 ON L1.TagID = Tags.TagID" +
                                      "                         WHERE L1.TagID is NULL) AS R1" +
                                      "                   LEFT JOIN PanelTags AS L2 ON L2.TagID = R1.TagID" +
                                      "                   WHERE L2.TagID is NULL) AS R2" +
                                      "             LEFT JOIN RecipeTags AS L3 ON L3.TagID = R2.TagID" +
                                      "             WHERE L3.TagID is NULL) AS R3)";
                
                command.ExecuteNonQuery();
            }

            if (opened) connection.Close();
        }

        /// <summary>
        /// Gets or sets the collection of measurement recordsin the context
        /// </summary>
        public DbSet<Measurement> MeasurementSet { get; set; }

        /// <summary>
        /// Gets or sets the collection of recipe records in the context
        /// </summary>
        public DbSet<Recipe> RecipeSet { get; set; }

        /// <summary>
        /// Gets or sets the collection of layer records in the context
        /// </summary>
        public DbSet<Layer> LayerSet { get; set; }

        /// <summary>
        /// Gets or sets the collection of panel records in the context
        /// </summary>
        public DbSet<Panel> PanelSet { get; set; }

        /// <summary>
        /// Gets or sets the collection of perception records in the context
        /// </summary>
        public DbSet<Perception> PerceptionSet { get; set; }

        /// <summary>
        /// Gets or sets the collection of tag records in the context
        /// </summary>
        public DbSet<Tag> TagSet { get; set; }

        /// <summary>
        /// Gets or sets the collection of barcode records in the context
        /// </summary>
        public DbSet<Barcode> BarcodeSet { get; set; }
        
        /// <summary>
        /// Each call returns a new repository that is bound to this context.
        /// </summary>
        public MeasurementRepository GetMeasurementRepository()
        {
            return new MeasurementRepository(this);
        }
        
        public PanelRepository GetPanelRepository()
        {
            return new PanelRepository(this);
        }

        public RecipeRepository GetRecipeRepository()
        {
            return new RecipeRepository(this);
        }
    }
}
