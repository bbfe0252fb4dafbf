/*
 * Stores and retrieves recipes. The three toner searches each build a query for layer ids and pass
 * it to one helper. That helper matches recipes on their basecoat only. Removal deletes
 * predictions, then sprayout panels with their measurements, then the recipe's layers, and only
 * then the recipe. FindMany loads each recipe and its sprayouts in two queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Repositories
{
    public class RecipeRepository : TaggedRepositoryBase<Recipe>
    {
        public RecipeRepository(FractalDbContext fractalDbContext) : base(fractalDbContext)
        {
           
        }

        /// <summary>
        /// basecoatIds stays an IQueryable, so Contains becomes a subquery in the database and the
        /// ids are never loaded into memory. Primer and secondcoat layers are not checked.
        /// </summary>
        private IQueryable<Recipe> QueryRecipesHavingMixtures(IQueryable<int> basecoatIds)
        {
            return this.DatabaseContext.RecipeSet.Where((r) => basecoatIds.Contains(r.Basecoat.ID));
        }
        public IQueryable<Recipe> SearchByToners(params string[] tonernames)
        {

            // A layer matches when it holds every given name: for {A,B}, a layer with toners A, B
            // and C matches, but one with only A does not. An empty name list matches every layer.
            var basecoatIds = this.DatabaseContext.LayerSet.Where((m) => tonernames.All((string n) => m.Toners.Select((Toner t) => t.Name).Contains(n))).Select((m) => m.ID);

            return QueryRecipesHavingMixtures(basecoatIds);

        }

        public IQueryable<Recipe> SearchByExactToners(params string[] tonernames)
        {

            // A layer matches when each of its toners is in the list: for {A,B}, a layer with only
            // A matches, but one with A and C does not. A layer with no toners matches any list.
            var basecoatIds = this.DatabaseContext.LayerSet.Where((m) => m.Toners.All((Toner t) => tonernames.Contains(t.Name))).Select((m) => m.ID);
            
            return QueryRecipesHavingMixtures(basecoatIds);

        }

        public IQueryable<Recipe> SearchByAnyToner(params string[] tonernames)
        {

            // At least one toner of the layer must be named, so an empty list matches no layer.
            var basecoatIds = this.DatabaseContext.LayerSet.Where((m) => m.Toners.Any((Toner t) => tonernames.Contains(t.Name))).Select((m) => m.ID);

            return QueryRecipesHavingMixtures(basecoatIds);

        }
        
        public override void Remove(Recipe entity)
        {

            if (entity.Predictions != null)
                foreach(var prediction in entity.Predictions.ToArray())
                    this.DatabaseContext.MeasurementSet.Remove(prediction);

            // Sprayouts are panels and go through the same steps as PanelRepository.Remove:
            // barcodes unlinked, measurements deleted, then the panel itself.
            if (entity.Sprayouts != null)
                foreach (var sprayout in entity.Sprayouts.ToArray())
                {
                    if (sprayout.Barcodes != null)
                        sprayout.Barcodes.Clear();

                    foreach (var measurement in sprayout.Measurements.ToArray())
                        this.DatabaseContext.MeasurementSet.Remove(measurement);

                    this.DatabaseContext.PanelSet.Remove(sprayout);
                }

            // Layers are removed with the recipe, so no layer may be shared by another recipe. All
            // three are read first: removing one makes EF clear the recipe's other layer references.
            var layers = new[] { entity.Primer, entity.Basecoat, entity.Secondcoat };
            foreach (var layer in layers)
                if (layer != null)
                    this.DatabaseContext.LayerSet.Remove(layer);

            base.Remove(entity);
        }

        public override IEnumerable<Recipe> FindMany(params int[] id)
        {
            // Same lazy, skipping behaviour as PanelRepository.FindMany. The sprayouts and their
            // children come in a second query, since one query for all of them needs APPLY joins,
            // which SQLite does not support.
            foreach (var i in id)
            {
                var recipe = DatabaseContext.RecipeSet.IncludeAll().FirstOrDefault(r => r.ID == i);
                if (recipe == null) continue;
                // Load brings the sprayouts into the context, and EF attaches them to the tracked
                // recipe's Sprayouts collection.
                DatabaseContext.RecipeSet.Where(r => r.ID == i).SelectMany(r => r.Sprayouts).IncludeAll().Load();
                yield return recipe;
            }
        }
    }
}
