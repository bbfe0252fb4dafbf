/*
 * Holds one R as Reflection and builds it from four kinds of input: an R taken directly, an
 * IDiffuse8ExMeasurement whose key/value pairs are turned back into a Range plus values, or a
 * Measurement or GeometriesBase<R> that must hold exactly one diffuse, gloss-excluded geometry.
 * GeoD8Ex reads Reflection back out as (range entry, value) pairs, the same shape the
 * interface-based constructor consumes.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class Diffuse8ExMeasurement : IDiffuse8ExMeasurement
    {

        public SELROTEC.GALMEREX.Fractal.R Reflection { get; }

        /// <summary>
        /// Lazy iterator: nothing is cached, and each enumeration re-reads Reflection.Range and
        /// pairs position i of the range with Reflection[i].
        /// </summary>
        public IEnumerable<KeyValuePair<int, double>> GeoD8Ex
        {
            get
            {
                var range = Reflection.Range;
                for (int index = 0; index < range.Count; index++)
                    yield return new KeyValuePair<int, double>(range[index], Reflection[index]);
            }
        }


        [Obsolete("IDiffuse8ExMeasurement will be removed soon.")]
        public Diffuse8ExMeasurement(IDiffuse8ExMeasurement measurement, double glossCorrection = 0.032)
        {
            // Start is the first key and the increment is the gap between the first two keys, so
            // the source needs at least two pairs or First throws. Keys 400, 410, 420 give start
            // 400, increment 10 and count 3. Convert.ToByte throws OverflowException for a gap
            // below 0 or above 255.
            var start = measurement.GeoD8Ex.First().Key;
            var increment = Convert.ToByte(measurement.GeoD8Ex.Skip(1).First().Key - start);

            Range range = new Range(start, measurement.GeoD8Ex.Count(), increment);

            Reflection = new SELROTEC.GALMEREX.Fractal.R(glossCorrection, range, measurement.GeoD8Ex.Select(m => m.Value).ToArray());

        }

        public Diffuse8ExMeasurement(SELROTEC.GALMEREX.Fractal.R measurement)
        {
            Reflection = measurement;
        }

        public Diffuse8ExMeasurement(Measurement measurement, double glossCorrection = 0.032)
        {

            // Checks run in the order count, diffuse illumination, gloss inclusion, so an input
            // with several geometries reports the count error even if it is also not diffuse.
            if (measurement.Geometries.Count != 1)
                throw new ArgumentException("Measurement does not have 1 geometry", "measurement");

            var geom = measurement.Geometries.Single();

            if (!geom.Key.DiffuseIllumination)
                throw new ArgumentException("Measurement is not diffuse", "measurement");

            if (geom.Key.GlossIncluded)
                throw new ArgumentException("Measurement is not gloss excluded (SCE)", "measurement");

            Reflection = new R(glossCorrection, geom.Value.Range, geom.Value.ToArray());

        }
        /// <summary>
        /// Same validation and construction as the Measurement constructor, applied to a bare
        /// geometries collection; the errors name the geometries parameter.
        /// </summary>
        public Diffuse8ExMeasurement(GeometriesBase<R> geometries, double glossCorrection = 0.032)
        {

            if (geometries.Count != 1)
                throw new ArgumentException("Measurement does not have 1 geometry", "geometries");

            var geom = geometries.Single();

            if (!geom.Key.DiffuseIllumination)
                throw new ArgumentException("Measurement is not diffuse", "geometries");

            if (geom.Key.GlossIncluded)
                throw new ArgumentException("Measurement is not gloss excluded (SCE)", "geometries");

            Reflection = new R(glossCorrection, geom.Value.Range, geom.Value.ToArray());

        }

    }
}
