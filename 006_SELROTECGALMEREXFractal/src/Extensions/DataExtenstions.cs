using SELROTEC.GALMEREX.Fractal.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    /// <summary>
    /// Represents an extension methods to resolve an entrown arg into anoter.
    /// </summary>
    public static class DataExtenstions
    {
        /// <summary>
        /// Resolves og generate the mixture, from a instance of ILayer.
        /// </summary>
        /// <param name="layer">Layer container that has information about the mixture.</param>
        /// <param name="product">
        /// Required by mixture, resolves the list of base resources that are allowed.
        /// </param>
        /// <returns>Mixture of recipey.</returns>
        /// <exception cref="ArgumentNullException">Occures when product is null.</exception>
        /// <exception cref="ArgumentException">
        /// The product name in layer and and the product reference does not match.
        /// </exception>
        public static Mixture ToFractal(this ILayer layer, IIngredientProvider product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }
            // Product names are compared case-insensitively, so a layer naming the product in
            // different casing still matches.
            if (!string.Equals(layer.ProductName, product.Product.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Name of the product does not match with the product mentioned in this layer");
            }
            // Names and concentrations come from two passes over the same toner list, so entry i
            // of both arrays belongs to the same toner.
            return new Mixture
            (
                product,
                layer.Toners.Select(t => ((INamed)t).Name).ToArray(),
                layer.Toners.Select(t => t.Concentration).ToArray(),
                Model.Units.Gravimetric
            );
        }

        /// <summary>
        /// Resolve the entrown blob array into and entity.
        /// </summary>
        /// <typeparam name="T">Type to resolve the blob into.</typeparam>
        /// <param name="coredata">Array of data resolbed into T output.</param>
        /// <returns>Resolved instance.</returns>
        public static T ToFractal<T>(this byte[] coredata)
        {
            T output;
            // The stream only lives for the decode, so the decoded value must not depend on
            // reading from it later.
            using (var stream = new MemoryStream(coredata))
            {
                new DecodeContext(stream).Decode(out output);
            }
            return output;
        }

        /// <summary>
        /// Resolve the entrown blob array into an enumerable of entity.
        /// </summary>
        /// <typeparam name="T">Type oto resolver each instance into.</typeparam>
        /// <param name="col">Collection of data to resolve.</param>
        /// <returns>Enumerable of entities.</returns>
        public static IEnumerable<T> ToFractal<T>(this IEnumerable<byte[]> col)
        {
            // Evaluation is deferred: each blob is decoded only when enumerated, and a null
            // collection throws on the first MoveNext, not at the call.
            foreach (var scan in col)
            {
                yield return scan.ToFractal<T>();
            }
            yield break;
        }

        /// <summary>
        /// Resolve the current list of measurment into their geometries.
        /// </summary>
        /// <param name="measurements">Measurements to resolve.</param>
        /// <returns>Enumerable of the geometries of each measurement.</returns>
        public static IEnumerable<GeometriesBase<R>> ToFractal(this IEnumerable<Measurement> measurements)
        {
            foreach (var measurement in measurements)
            {
                yield return measurement.Geometries;
            }
            yield break;
        }

        /// <summary>
        /// converts <paramref name="source"/> into Measurement
        /// </summary>
        /// <param name="source">measurement to convert</param>
        /// <returns>a measurement</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="source"/> has a geometry that is not supported.
        /// Add new geometries to <see cref="MeasurementGeometry.Geometries"/>.
        /// </exception>
        public static GeometriesBase<R> ToFractal(this IMeasurement source)
        {
            try
            {
                // A Measurement already holds the model geometries, so its own instance is
                // returned as is, without conversion.
                if (source is Measurement be)
                {
                    return be.Geometries;
                }
                Geometries<R> result = new Geometries<R>();
                foreach (var geo in source.Geometries)
                {
                    // Geometries with no values, or with fewer than two wavelengths, are skipped
                    // because no step can be derived from them.
                    if (geo is null || geo.Values is null)
                    {
                        continue;
                    }
                    var enumerator = geo.Values.GetEnumerator();
                    if (!enumerator.MoveNext())
                    {
                        continue;
                    }
                    var from = enumerator.Current.Key;
                    if (!enumerator.MoveNext())
                    {
                        continue;
                    }
                    // The step comes from the first two keys only, e.g. 400 and 410 give a step of
                    // 10.
                    var rawStep = enumerator.Current.Key - from;

                    // The step must fit the byte that Range takes. A zero, descending or oversized
                    // step skips the geometry without an error.
                    if (rawStep <= 0 || 255 < rawStep)
                    {
                        continue;
                    }
                    // get length of collection
                    var length = 2;
                    // Counting starts at 2 for the two keys already read. For 400, 410 … 700 this
                    // gives 31 points.
                    while (enumerator.MoveNext())
                    {
                        length++;
                    }
                    var wavelengths = new Range(from, length, (byte)rawStep, false);
                    var values = new double[length];
                    foreach (var kv in geo.Values)
                    {
                        // Every key must lie on the grid from the first key with the derived step.
                        // With step 10 from 400, a key of 405 throws.
                        if ((kv.Key - from) % rawStep != 0)
                        {
                            throw new ArgumentException("Geometry " + geo.Geometry + " in source.Geometries has an irregular wavelength interval.", "source")
                            {
                                Data = {
                                        { "values", geo.Values},
                                        { "wavelength",  kv.Key}
                                        }
                            };
                        }
                        // In the 400 to 700 example, 700 maps to index (700 - 400) / 10 = 30.
                        values[(kv.Key - from) / rawStep] = kv.Value;
                    }
                    var measures = new R(0d, wavelengths, values);

                    // One unregistered geometry aborts the whole conversion, and no partial result
                    // is returned.
                    if (MeasurementGeometry.Geometries.TryGetValue(geo.Geometry, out var gg))
                    {
                        result.Add(gg, measures);
                    }
                    else
                    {
                        throw new ArgumentException($"Geometry {geo.Geometry} is not registered for conversion. First, add it to: {nameof(MeasurementGeometry)}.{nameof(MeasurementGeometry.Geometries)}", "source");
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // A null source first fails inside the try, because the type test is false for
                // null. It is reported here as ArgumentNullException, with the original error kept
                // as the inner exception.
                if (source is null)
                {
                    throw new ArgumentNullException(nameof(source), ex);
                }
                throw ex;
            }

        }

        /// <summary>
        /// converts <paramref name="source"/> gloss into Measurement gloss
        /// </summary>
        /// <param name="source">measurement to convert</param>
        /// <returns>converted measurement</returns>
        /// <exception cref="ArgumentException">
        /// <paramref name="source"/> has a geometry that is not supported.
        /// Add new geometries to <see cref="MeasurementGeometry.Geometries"/>.
        /// </exception>
        public static GeometriesBase<float> ToFractalGloss(this IMeasurement source)
        {
            try
            {
                if (source is Measurement be)
                {
                    return be.Gloss;
                }
                Geometries<float> result = new Geometries<float>();
                foreach (var kv in source.Gloss)
                {
                    // Gloss keys go through the same geometry registry as spectral data, so
                    // unregistered keys fail here too.
                    if (MeasurementGeometry.Geometries.TryGetValue(kv.Key, out var gg))
                    {
                        result.Add(gg, kv.Value);
                    }
                    else
                    {
                        throw new ArgumentException($"Geometry {kv.Key} is not registered for conversion. First, add it to: {nameof(MeasurementGeometry)}.{nameof(MeasurementGeometry.Geometries)}", "source");
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                if (source is null)
                {
                    throw new ArgumentNullException(nameof(source), ex);
                }
                throw ex;
            }
        }

    }
}
