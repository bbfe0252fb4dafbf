/*
 * Stores and retrieves panels. Barcode search hands the base queryable to a shared helper. Removal
 * unlinks barcodes and deletes measurements before the base class removes the panel. FindMany
 * loads each id's panel with all includes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Repositories
{
    public class PanelRepository : TaggedRepositoryBase<Panel>
    {
        public PanelRepository(FractalDbContext fractalDbContext) : base(fractalDbContext)
        {
        }

        public IQueryable<Panel> SearchByBarcode(bool exact, params string[] barcodes)
        {
           
            return BarcodeTools.SearchByBarcode(GetQueryable(), exact, barcodes);
            
        }

        public override void Remove(Panel entity)
        {
            if (entity.Barcodes != null)
                entity.Barcodes.Clear();

            // ToArray copies the measurements first, so removing one from the set cannot change
            // the collection while it is being enumerated.
            if (entity.Measurements != null)
                foreach (var measurement in entity.Measurements.ToArray())
                    DatabaseContext.MeasurementSet.Remove(measurement);

            // Dependent rows are handled first, so the base removal runs last.
            base.Remove(entity);
        }

        /// <summary>
        /// Lazy: each id runs its own query only when enumerated; an id with no panel is skipped,
        /// as Find skips it.
        /// </summary>
        public override IEnumerable<Panel> FindMany(params int[] id)
        {
            foreach (var i in id)
            {
                var panel = DatabaseContext.PanelSet.IncludeAll().FirstOrDefault(r => r.ID == i);
                if (panel != null) yield return panel;
            }
        }
    }
}
