/*
 * Tests the data layer on unusual input: a file that is not a database, a search whose reference
 * was never saved, and deleting a panel that a recipe uses as a sprayout. Each test works on the
 * per-instance SQLite file from DataTestBase. The last test spreads its steps over three contexts,
 * so each check reads what the previous one committed.
 */
using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Data.Repositories;
using Xunit;

namespace Fractal.Tests.Data
{
    using Recipe = SELROTEC.GALMEREX.Fractal.Data.Recipe;

    public class DatabaseErrorTests : DataTestBase
    {
        [Fact]
        public void FileThatIsNotAFractalDatabaseIsLeftAloneAndFailsOnFirstUse()
        {
            // The file holds plain text before any context touches it.
            System.IO.File.WriteAllText(File, "colour notes, not a database");
            using (var context = Open())
            {
                // Opening and initialising the context does not throw; the failure comes with the
                // first query, and its innermost message names the problem.
                var error = Assert.ThrowsAny<Exception>(() => context.GetMeasurementRepository().Count());
                Assert.Contains("not a database", error.GetBaseException().Message);
            }
            // The text must be unchanged, so initialisation did not overwrite the file.
            Assert.Equal("colour notes, not a database", System.IO.File.ReadAllText(File));
        }

        [Fact]
        public void SearchWithAnUnsavedReferenceFindsNothing()
        {
            using (var context = Open())
            {
                var repository = context.GetMeasurementRepository();
                repository.Save(Am6i("stored", 0.3, 0.1));
                repository.PrepareSearch(CMF.D65_10);

                // Its perceptions are only compared in memory, never stored, so the query has no
                // reference rows to join.
                var unsaved = Am6i("unsaved", 0.3, 0.1);
                Assert.Empty(repository.SearchByDeltaEab(unsaved, CMF.D65_10, 5.0, MeasurementRepository.Aggregator.Mean));
                // The search must not save the reference as a side effect; it keeps ID 0.
                Assert.Equal(0, unsaved.ID);
            }
        }

        [Fact]
        public void DeletingASprayoutAppliedInARecipeLeavesTheRecipe()
        {
            int id;
            using (var context = Open())
            {
                var recipe = new Recipe("R1", Coat("BC", "white"), null);
                recipe.Sprayouts.Add(Sprayout("S1", "A"));
                recipe.Sprayouts.Add(Sprayout("S2", "B"));
                // Saving the recipe also stores both sprayouts and their barcodes.
                id = context.GetRecipeRepository().Save(recipe).ID;
            }

            using (var context = Open())
            {
                var panels = context.GetPanelRepository();
                // S1 is found through its barcode A and removed.
                panels.Remove(panels.SearchByBarcode(true, "A").Single());
                panels.SaveChanges();
            }

            // A fresh context still finds the recipe, with S2 as its only sprayout.
            using (var context = Open())
                Assert.Equal("S2", context.GetRecipeRepository().FindMany(id).Single().Sprayouts.Single().Name);
        }
    }
}
