/*
 * Makes a measurement query also load each measurement's instrument info and tags in the same
 * database round trip.
 */
using System.Linq;
using System.Data.Entity;


namespace SELROTEC.GALMEREX.Fractal.Data
{
    public static class MeasurementExtenstionMethods
    {
        public static IQueryable<Measurement> IncludeAll(this IQueryable<Measurement> measurements)
        {
            return measurements.Include(m => m.InstrumentInfo).Include(m => m.Tags);
        }
    }
}
