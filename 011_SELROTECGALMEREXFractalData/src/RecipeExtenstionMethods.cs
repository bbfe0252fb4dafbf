/*
 * Extension methods for recipe queries. One converts stored layers into Fractal mixtures through
 * the ILayer interface; the others add Entity Framework Include chains. IncludeAll leaves
 * sprayouts out, and IncludeSprayouts supplies them for a separate query. IncludePredictions and
 * IncludeMixtures each load only one part of what IncludeAll loads.
 */
using System.Data.Entity;

namespace SELROTEC.GALMEREX.Fractal.Data
{
    using System.Collections.Generic;
    using System.Linq;
    using SELROTEC.GALMEREX.Fractal.Extensions;


    public static class RecipeExtenstionMethods
    {
        /// <summary>
        /// Deferred: the query runs only when the result is enumerated, and each layer is cast to
        /// ILayer and converted with the given ingredient provider.
        /// </summary>
        public static IEnumerable<SELROTEC.GALMEREX.Fractal.Mixture> ToFractal(this IQueryable<Layer> layers, SELROTEC.GALMEREX.Fractal.IIngredientProvider product)
        {
            foreach (var l in layers)
                yield return ((SELROTEC.GALMEREX.Fractal.ILayer)l).ToFractal(product);
        }

        public static IQueryable<Recipe> IncludeAll(this IQueryable<Recipe> recipes)
        {
            // Every related set a recipe can show is fetched in one query, except the sprayouts:
            // with them the query needs APPLY joins, which SQLite does not support, so
            // RecipeRepository.FindMany loads them with their children in a second query.
            return recipes
                .Include(r => r.Tags).Include(r => r.Primer.Toners).Include(r => r.Basecoat.Toners).Include(r => r.Secondcoat.Toners)
                .Include(r => r.Predictions.Select(m => m.Tags)).Include(r => r.Predictions.Select(m => m.InstrumentInfo));
        }

        /// <summary>
        /// Loads each sprayout's tags, barcodes and measurements, plus each measurement's tags and
        /// instrument info; this is the part that IncludeAll omits.
        /// </summary>
        public static IQueryable<Recipe> IncludeSprayouts(this IQueryable<Recipe> recipes)
        {
            return recipes
                .Include(r => r.Sprayouts.Select(s => s.Tags)).Include(r => r.Sprayouts.Select(s => s.Barcodes))
                .Include(r => r.Sprayouts.Select(s => s.Measurements))
                .Include(r => r.Sprayouts.Select(s => s.Measurements.Select(m => m.Tags))).Include(r => r.Sprayouts.Select(s => s.Measurements.Select(m => m.InstrumentInfo)));
        }

        public static IQueryable<Recipe> IncludePredictions(this IQueryable<Recipe> recipes)
        {
            return recipes.Include(r => r.Predictions.Select(m => m.Tags)).Include(r => r.Predictions.Select(m => m.InstrumentInfo));
        }

        public static IQueryable<Recipe> IncludeMixtures(this IQueryable<Recipe> recipes)
        {
            return recipes.Include(r => r.Primer.Toners).Include(r => r.Basecoat.Toners).Include(r => r.Secondcoat.Toners);
        }

    }
}
