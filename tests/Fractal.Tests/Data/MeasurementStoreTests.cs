/*
 * Round-trips measurements through the repository on a fresh SQLite file. It covers schema
 * creation, save and reload, update, delete, lookup by ids and by name and creator, and tag
 * handling. Most tests write in one context and read in a later one, so reloads see committed
 * rows, not tracked objects. Scalar then checks table contents directly with SQL.
 */
using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Data.Repositories;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Xunit;

namespace Fractal.Tests.Data
{
    public class MeasurementStoreTests : DataTestBase
    {
        [Fact]
        public void NewFileGetsTablesAndEveryPerformanceIndex()
        {
            // The first query sets up the file, creating the schema counted below.
            using (var context = Open())
                Assert.Equal(0, context.GetMeasurementRepository().Count());

            // Counts the twelve expected tables by name in sqlite_master.
            Assert.Equal(12, Scalar("SELECT count(*) FROM sqlite_master WHERE type='table' AND name IN ('Measurements','InstrumentInfo','Panels','Barcodes','Recipes','Layers','Toners','Perceptions','Tags','MeasurementTags','PanelTags','RecipeTags')"));
            // Index names repeat across tables in the first commit: SQLite stopped after five.
            Assert.Equal(11, Scalar("SELECT count(*) FROM sqlite_master WHERE type='index' AND name LIKE 'IX%'"));

            // A freshly created file records a single migration history row.
            Assert.Equal(1, Scalar("SELECT count(*) FROM __MigrationHistory"));
        }

        [Fact]
        public void StoresUpdatesAndDeletesMeasurements()
        {
            int id;
            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // M1 carries two tags and instrument info, which give rows in MeasurementTags and
                // InstrumentInfo that the delete must clear.
                id = repository.Save(Am6i("M1", 0.3, 0.2, "gloss", "blue")).ID;
                repository.Save(Am6i("M2", 0.5, 0.1));
            }

            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // FindMany loads the full graph of geometries, instrument info and tags.
                var m = repository.FindMany(id).Single();
                Assert.IsAssignableFrom<AM6iMeasurement>(m);
                Assert.Equal(6, m.Geometries.Count);
                // Spectral values survive exactly, compared with a freshly built spectrum of the
                // same level and tilt.
                Assert.Equal(Am6i("x", 0.3, 0.2).Geometries.First().Value.ToArray(), m.Geometries.First().Value.ToArray());
                Assert.Equal("driver 2.1", m.InstrumentInfo.DriverVersions);
                Assert.Equal(23.5f, m.InstrumentInfo.BodyTemperature);
                // Tags are sorted because their order after loading is not fixed.
                Assert.Equal(new[] { "blue", "gloss" }, m.Tags.Select(t => t.Name).OrderBy(n => n));

                // Saving an edited measurement updates it; the first commit inserted a copy.
                m.Name = "M1b";
                repository.Save(m);
            }

            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // Still two rows, so the save of the renamed M1 changed it in place.
                Assert.Equal(2, repository.Count());
                Assert.Equal("M1b", repository.Find(id).Name);

                // Removal by id and removal by predicate are both staged and committed by the
                // single SaveChanges.
                repository.Remove(id);
                repository.Remove(m => m.Name == "M2");
                repository.SaveChanges();
                Assert.Equal(0, repository.Count());
            }
            // Deleting the measurements also removed their instrument info and tag links.
            Assert.Equal(0, Scalar("SELECT count(*) FROM InstrumentInfo"));
            Assert.Equal(0, Scalar("SELECT count(*) FROM MeasurementTags"));
        }

        [Fact]
        public void FindsByIdsAndByNameAndCreator()
        {
            int[] ids;
            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // Three hundred measurements named N0 to N299, at levels 0.200 to 0.499.
                repository.AddRange(Enumerable.Range(0, 300).Select(i => Am6i("N" + i, 0.2 + i / 1000.0, 0.1)));
                repository.SaveChanges();
                ids = repository.GetAll().Select(m => m.ID).ToArray();
            }

            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // 99999 matches no stored row here: four ids are asked for and three come back.
                Assert.Equal(3, repository.Find(ids[0], 99999, ids[1], ids[299]).Count());
                Assert.Equal(300, repository.Find(ids).Count());
                // Find hands more than 5000 ids to FindMany, which threw on the first id it could
                // not find, where Find skips it.
                Assert.Equal(new[] { ids[0], ids[5] }, repository.FindMany(ids[0], 99999, ids[5]).Select(m => m.ID));

                Assert.Equal("N7", repository.GetByParameters("N7").Single().Name);
                var creator = repository.Find(ids[0]).Creator;
                // Every measurement was saved with the same creator, so filtering by creator alone
                // returns all 300.
                Assert.Equal(300, repository.GetByParameters(null, creator).Count());
                Assert.Empty(repository.GetByParameters("N7", "somebody else"));
                // Name and creator compare without case, as the repository asks.
                Assert.Equal("N7", repository.GetByParameters("n7", creator.ToUpperInvariant()).Single().Name);
            }
        }

        [Fact]
        public void TagsAreAddedVerifiedSearchedAndCounted()
        {
            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // Tags so far: A has red and gloss, B has red, C has none, and D gets matt through
                // AddTag.
                repository.Save(Am6i("A", 0.3, 0.1, "red", "gloss"));
                var b = Am6i("B", 0.3, 0.1, "red");
                context.VerifyTags(b);
                repository.Save(b);
                repository.Save(Am6i("C", 0.3, 0.1));
                var d = Am6i("D", 0.3, 0.1);
                context.AddTag(d, "matt");
                repository.Save(d);
            }

            using (var context = Open())
            {
                // "new" is in no database; the first commit stopped there and left "gloss" a
                // second row.
                var e = Am6i("E", 0.3, 0.1, "new", "gloss");
                context.VerifyTags(e);
                context.GetMeasurementRepository().Save(e);
            }
            // gloss stays a single row, so E's gloss was mapped onto the stored tag even though
            // new was unknown.
            Assert.Equal(1, Scalar("SELECT count(*) FROM Tags WHERE Name = 'gloss'"));

            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                // Joins sorted names into one string, so result order does not matter.
                Func<IQueryable<Measurement>, string> names = q => string.Join(",", q.Select(m => m.Name).OrderBy(n => n));
                // Arguments are required tags, excluded tags and a flag. Compared with the false
                // case, the flag set to true drops the untagged C from the results.
                Assert.Equal("A", names(repository.SearchByTags(new[] { "red", "gloss" }, new string[0], false)));
                Assert.Equal("B", names(repository.SearchByTags(new[] { "red" }, new[] { "gloss" }, false)));
                Assert.Equal("B,C,D", names(repository.SearchByTags(new string[0], new[] { "gloss" }, false)));
                Assert.Equal("B,D", names(repository.SearchByTags(new string[0], new[] { "gloss" }, true)));
                Assert.Equal("A,B,D,E", names(repository.SearchByTags(new string[0], new string[0], true)));

                // SearchTags counts the other tags on measurements matching the filter: among the
                // red ones (A and B), gloss appears once.
                Assert.Equal("gloss:1", string.Join(";", repository.SearchTags(new[] { "red" }, new string[0]).ToList().Select(t => t.Name + ":" + t.Count)));
                // CountTags counts uses per name and leaves out names with none: gloss on A and E,
                // red on A and B, and none absent.
                Assert.Equal("gloss:2,red:2", string.Join(",", repository.CountTags(new[] { "red", "gloss", "none" }).ToList().OrderBy(t => t.Name).Select(t => t.Name + ":" + t.Count)));

                repository.Remove(m => m.Name == "D");
                repository.SaveChanges();
                // With D gone, verifying on the raw connection deletes tags no measurement uses:
                // matt goes, leaving red, gloss and new.
                FractalDbContext.VerifyTags(context.Database.Connection);
            }
            Assert.Equal(0, Scalar("SELECT count(*) FROM Tags WHERE Name = 'matt'"));
            Assert.Equal(3, Scalar("SELECT count(*) FROM Tags"));
        }
    }
}
