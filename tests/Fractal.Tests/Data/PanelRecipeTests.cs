/*
 * Round-trips panels and recipes through their repositories. It covers barcode and toner searches,
 * full graph loading, updates made by saving again, and cascading deletes. Data is written in one
 * context and read in a later one, so the checks see stored rows. Scalar then counts what remains
 * in the tables after the deletes.
 */
using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Data.Repositories;
using Xunit;

namespace Fractal.Tests.Data
{
    using Recipe = SELROTEC.GALMEREX.Fractal.Data.Recipe;

    public class PanelRecipeTests : DataTestBase
    {
        [Fact]
        public void StoresFindsSearchesAndDeletesPanels()
        {
            using (var context = Open())
            {
                var repository = context.GetPanelRepository();
                var p1 = Sprayout("P1", "A", "B");
                p1.Measurements.Add(Am6i("M1", 0.3, 0.1, "gloss"));
                // Saving the panel stores M1 with it, tags included.
                repository.Save(p1);
                repository.Save(Sprayout("P2", "B", "C"));

                // Adding to a stored panel is an update.
                p1.Measurements.Add(Am6i("M2", 0.4, 0.1));
                repository.Save(p1);
            }

            using (var context = Open())
            {
                var repository = context.GetPanelRepository();
                Func<IQueryable<Panel>, string> names = q => string.Join(",", q.Select(p => p.Name).OrderBy(n => n));
                // With false, a panel carrying any listed barcode matches; with true, it needs all
                // of them.
                Assert.Equal("P1,P2", names(repository.SearchByBarcode(false, "B")));
                Assert.Equal("P1", names(repository.SearchByBarcode(true, "A", "B")));
                Assert.Equal("", names(repository.SearchByBarcode(true, "A", "C")));

                // GetAll supplies the id, and FindMany loads barcodes, measurements and their
                // tags.
                var p1 = repository.FindMany(repository.GetAll().Single(p => p.Name == "P1").ID).Single();
                Assert.Equal(new[] { "A", "B" }, p1.Barcodes.Select(b => b.Code).OrderBy(c => c));
                Assert.Equal(new[] { "M1", "M2" }, p1.Measurements.Select(m => m.Name).OrderBy(n => n));
                Assert.Equal("gloss", p1.Measurements.Single(m => m.Name == "M1").Tags.Single().Name);

                // Removing P1 deletes its two measurements and its barcodes, so of the four
                // barcode rows only P2's two remain.
                repository.Remove(p1);
                repository.SaveChanges();
                Assert.Equal(1, repository.Count());
                Assert.Equal(0, context.GetMeasurementRepository().Count());
            }
            Assert.Equal(2, Scalar("SELECT count(*) FROM Barcodes"));
        }

        [Fact]
        public void StoresFindsSearchesAndDeletesRecipes()
        {
            int id;
            using (var context = Open())
            {
                var repository = context.GetRecipeRepository();
                // R1 gets basecoat, second coat and primer layers, a prediction, two sprayouts
                // both carrying barcode A, and a tag.
                var r1 = new Recipe("R1", Coat("BC", "white", "blue"), Coat("CC", "clear"), Coat("PR", "grey"), remarks: "first");
                r1.Predictions.Add(Am6i("pred", 0.3, 0.1));
                var s1 = Sprayout("S1", "A");
                s1.Measurements.Add(Am6i("S1-m", 0.3, 0.1, "gloss"));
                r1.Sprayouts.Add(s1);
                r1.Sprayouts.Add(Sprayout("S2", "A"));
                r1.Tags.Add(new Tag("fleet"));
                id = repository.Save(r1).ID;
                // R2 and R3 have only a basecoat; the null takes the second coat's place.
                repository.Save(new Recipe("R2", Coat("BC", "white", "red", "blue"), null));
                repository.Save(new Recipe("R3", Coat("BC", "white"), null));
            }

            using (var context = Open())
            {
                var repository = context.GetRecipeRepository();
                Func<IQueryable<Recipe>, string> names = q => string.Join(",", q.Select(r => r.Name).OrderBy(n => n));
                // R3 lacks blue and drops out of the first search. The exact search leaves out R2
                // for its extra red toner but keeps R3 with white alone.
                Assert.Equal("R1,R2", names(repository.SearchByToners("blue", "white")));
                Assert.Equal("R1,R3", names(repository.SearchByExactToners("white", "blue")));
                Assert.Equal("R2", names(repository.SearchByAnyToner("red")));
                Assert.Equal("R1", names(repository.SearchByTags(new[] { "fleet" }, new string[0], false)));

                // BarcodeTools reaches recipes through the barcodes of their sprayouts.
                Assert.Equal("R1", names(BarcodeTools.SearchByBarcode(repository.GetAll(), false, "A")));
                // "A" sits on both sprayouts; the first commit counted it twice and found R1 with B
                // missing.
                Assert.Equal("", names(BarcodeTools.SearchByBarcode(repository.GetAll(), true, "A", "B")));

                // IncludeAll in one query needed APPLY joins, which SQLite rejects.
                var r1 = repository.FindMany(id).Single();
                // Names and concentrations come back per layer; 10 and 20 follow from the toners'
                // positions in Coat.
                Assert.Equal(new[] { "blue", "white" }, r1.Basecoat.Toners.Select(t => t.Name).OrderBy(n => n));
                Assert.Equal(new[] { 10.0, 20.0 }, r1.Basecoat.Toners.Select(t => t.Concentration).OrderBy(c => c));
                Assert.Equal("clear", r1.Secondcoat.Toners.Single().Name);
                Assert.Equal("grey", r1.Primer.Toners.Single().Name);
                Assert.Equal("pred", r1.Predictions.Single().Name);
                Assert.Equal("gloss", r1.Sprayouts.Single(s => s.Name == "S1").Measurements.Single().Tags.Single().Name);
                Assert.Equal("A", r1.Sprayouts.Single(s => s.Name == "S2").Barcodes.Single().Code);

                // Saving the loaded recipe with a new prediction adds that measurement beside the
                // existing one.
                r1.Predictions.Add(Am6i("pred2", 0.3, 0.1));
                repository.Save(r1);
                Assert.Equal(2, context.GetMeasurementRepository().Count(m => m.Name.StartsWith("pred")));

                // Removing R1 deletes its layers, toners, sprayouts and measurements: R2 and R3
                // keep one basecoat each, with three plus one toners.
                repository.Remove(r1);
                repository.SaveChanges();
            }

            // The first commit left the second coat and its toner behind.
            Assert.Equal(2, Scalar("SELECT count(*) FROM Layers"));
            Assert.Equal(4, Scalar("SELECT count(*) FROM Toners"));
            Assert.Equal(0, Scalar("SELECT count(*) FROM Panels"));
            Assert.Equal(0, Scalar("SELECT count(*) FROM Measurements"));
        }
    }
}
