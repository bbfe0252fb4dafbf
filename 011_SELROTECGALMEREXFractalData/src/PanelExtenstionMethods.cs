/*
 * Builds Entity Framework Include chains for panel queries. IncludeAll fetches barcodes, tags and
 * measurements, each measurement with its tags and instrument info.
 */
using System.Linq;
using System.Data.Entity;


namespace SELROTEC.GALMEREX.Fractal.Data
{
    public static class PanelExtenstionMethods
    {
        public static IQueryable<Panel> IncludeAll(this IQueryable<Panel> panels)
        {
            return panels.Include(p => p.Barcodes).Include(p => p.Tags).Include(p => p.Measurements)
                .Include(p => p.Measurements.Select(m => m.Tags)).Include(p => p.Measurements.Select(m => m.InstrumentInfo));
        }

        /// <summary>
        /// Loads the same measurement subtree as IncludeAll, but not the panel's own barcodes and
        /// tags.
        /// </summary>
        public static IQueryable<Panel> IncludeMeasurements(this IQueryable<Panel> panels)
        {
            return panels.Include(p => p.Measurements)
                .Include(p => p.Measurements.Select(m => m.Tags)).Include(p => p.Measurements.Select(m => m.InstrumentInfo));
        }
    }
}
