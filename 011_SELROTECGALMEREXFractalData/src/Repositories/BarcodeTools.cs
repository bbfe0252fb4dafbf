/*
 * Filters panels or recipes to those whose panel barcodes match any of the given codes, or all of
 * them when exact is set. Each query flattens barcodes into rows of owner ID and code, inner-joins
 * them with the codes, groups by owner ID and joins the surviving keys back to the source set.
 * Owners with no match therefore never appear, and an empty code list yields nothing.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Repositories {
    public static class BarcodeTools {

        public static IQueryable<Panel> SearchByBarcode(IQueryable<Panel> panels, bool exact, params String[] barcodes)
        {
            var inCount = barcodes.Length;

            var searched =
                panels.SelectMany(
                    p => p.Barcodes, 
                    (p,bar) => new { ID = p.ID, Barcode = bar.Code}
                )
                .Join(
                    barcodes, 
                    bar => bar.Barcode, 
                    code => code,
                    (bar, code) => new { bar = bar, code = code }
                )
                .GroupBy(p => p.bar.ID, p => p.bar);
            // Example: codes A and B against a panel carrying A, B and C join to two rows, equal
            // to inCount 2, so the panel is kept; a panel carrying only A gives one row and is
            // dropped.
            if (exact)
                searched = searched.Where(g => g.Count() == inCount);
            return
                searched.Join(panels, g => g.Key, p => p.ID, (g, p) => p);
        }

        public static IQueryable<Recipe> SearchByBarcode(IQueryable<Recipe> recipes, bool exact, params String[] barcodes)
        {
            var inCount = barcodes.Length;

            var bbr = recipes.SelectMany(
                    p => p.Sprayouts,
                    (recipe, p) => new
                    {
                        r = recipe,
                        p = p
                    }
                ).SelectMany(
                    p => p.p.Barcodes,
                    (p, bar) => new { recipeID = p.r.ID, panelID = p.p.ID, Barcode = bar.Code }
                ).Join(
                    barcodes,
                    bar => bar.Barcode,
                    code => code,
                    (bar, code) => new { bar = bar, code = code }
                ).GroupBy(p => p.bar.recipeID, p => p.bar);
            // Exact counts each code once per recipe, even when it is found on several panels.
            if (exact)
                bbr = bbr.Where(g => g.Select(b => b.Barcode).Distinct().Count() == inCount);
            return bbr.Join(recipes, g => g.Key, r => r.ID, (g, r) => r);
        }
    }

}
