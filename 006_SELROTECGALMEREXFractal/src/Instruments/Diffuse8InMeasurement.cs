/*
 * Wraps one diffuse, gloss-included reflectance curve (an R) and reads it back as wavelength/value
 * pairs. Each constructor produces that single R. A set with one geometry must be diffuse and
 * gloss included, and its values are rebuilt with the given gloss correction. A set with several
 * geometries is first converted to a diffuse one, and the conversion must yield exactly one
 * geometry. GeoD8In then reads Reflection lazily on each enumeration.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments {

/// <summary>
/// Represents a Hunter d8/in measurement.
/// </summary>
public class Diffuse8InMeasurement: IDiffuse8InMeasurement {

    /// <summary>
    /// Gets the hunter d8/in - with glossCorrection.
    /// </summary>
    public IEnumerable<KeyValuePair<int, double>> GeoD8In {
        // Pairs each wavelength of Reflection.Range with the value at the same index, so every
        // index below Range.Count must be readable from Reflection.
        get {
            var range = Reflection.Range;
            for (int i = 0; i < range.Count; i++) {
                yield return new KeyValuePair<int, double>(range[i], Reflection[i]);
            }
        }
    }

    /// <summary>
    /// Gets the reflection.
    /// </summary>
    public R Reflection { get; }

    /// <summary>
    /// Initializes a new instance of the Diffuse8InMeasurement class.
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    /// <param name="glossCorrection">The gloss correction.</param>
    [Obsolete("IDiffuse8InMeasurement will be removed soon.")]
    public Diffuse8InMeasurement(
            IDiffuse8InMeasurement measurement, double glossCorrection = 0.032) {
        // The first key is the start wavelength, and the step comes from the first two keys, so
        // the source needs at least two entries or First throws. Keys 400, 410, 420 give start 400
        // and step 10.
        var start = measurement.GeoD8In.First().Key;
        // Convert.ToByte throws an OverflowException for a negative step or one above 255.
        var step = Convert.ToByte(
                measurement.GeoD8In.Skip(1).First().Key - start);
        // Only the first two keys are read, so the range is correct only when every key follows
        // the same step.
        var range = new Range(
                start,
                measurement.GeoD8In.Count(),
                step);
        // Values are copied in enumeration order and must line up index for index with the range
        // built above.
        Reflection = new R(
                glossCorrection,
                range,
                measurement.GeoD8In.Select(m => m.Value).ToArray());
    }
    /// <summary>
    /// Initializes a new instance of the Diffuse8InMeasurement class.
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    public Diffuse8InMeasurement(
            R measurement) {
        // The given R is stored as is, with no diffuse or gloss check.
        Reflection = measurement;
    }

    /// <summary>
    /// Initializes a new instance of the Diffuse8InMeasurement class.
    /// </summary>
    /// <param name="measurement">The measurement.</param>
    /// <param name="glossCorrection">The gloss correction.</param>
    public Diffuse8InMeasurement(
            Data.Measurement measurement, double glossCorrection = 0.032) {
        if (measurement.Geometries.Count == 1) {
            var measurementKeyValue = measurement.Geometries.Single();
            if (!measurementKeyValue.Key.DiffuseIllumination) {
                throw new ArgumentException(
                        "Measurement is not diffuse",
                        nameof(measurement));
            }
            if (!measurementKeyValue.Key.GlossIncluded) {
                throw new ArgumentException(
                        "Measurement is not gloss included (SCI)",
                        nameof(measurement));
            }
            // The values are rebuilt under the caller's glossCorrection, replacing whatever
            // correction the source R carried.
            Reflection = new R(
                    glossCorrection,
                    measurementKeyValue.Value.Range,
                    measurementKeyValue.Value.ToArray());
        } else {
            // Any failure here is rethrown as an ArgumentException whose message ends with the
            // inner message. This includes Single throwing when the conversion does not give
            // exactly one geometry. The original exception is not kept as the inner exception.
            try {
                var maisai = MeasurementConversionFactory.MaisaiMeasurement(
                        measurement, glossCorrection);
                Reflection = maisai.Geometries.Single().Value;
            } catch (Exception e) {
                throw new ArgumentException(
                        "The provided measurement is not diffuse and neither can be converted to diffuse:" + e.Message,
                        nameof(measurement));
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the Diffuse8InMeasurement class.
    /// </summary>
    /// <param name="geometries">The geometries.</param>
    /// <param name="glossCorrection">The gloss correction.</param>
    public Diffuse8InMeasurement(
            GeometriesBase<R> geometries, double glossCorrection = 0.032) {
        // Follows the same checks as the Measurement constructor, but converts by testing the
        // runtime type of the geometry set.
        if (geometries.Count == 1) {
            var measurementKeyValue = geometries.Single();
            if (!measurementKeyValue.Key.DiffuseIllumination) {
                throw new ArgumentException(
                        "Measurement is not diffuse",
                        nameof(geometries));
            }
            if (!measurementKeyValue.Key.GlossIncluded) {
                throw new ArgumentException(
                        "Measurement is not gloss included (SCI)",
                        nameof(geometries));
            }
            Reflection = new R(
                    glossCorrection,
                    measurementKeyValue.Value.Range,
                    measurementKeyValue.Value.ToArray());
        } else {
            // The first type test that matches chooses the conversion, and the constructor then
            // returns at once. Each conversion must give exactly one geometry. Unlike the
            // Measurement constructor, exceptions thrown here propagate unwrapped.
            var am6i = geometries as AM6i<R>;
            if (am6i != null) {
                var diffuse = am6i.ToAM6iDiffuse8In(glossCorrection);
                Reflection = diffuse.Single().Value;
                return;
            }
            var bYKmaci = geometries as BYKmaci<R>;
            if (bYKmaci != null) {
                var diffuse = bYKmaci.ToBYKmaciDiffuse8In(glossCorrection);
                Reflection = diffuse.Single().Value;
                return;
            }
            var AutomatchicVision = geometries as AutomatchicVision<R>;
            if (AutomatchicVision != null) {
                var diffuse = AutomatchicVision.ToAutomatchicVisionDiffuse8In(glossCorrection);
                Reflection = diffuse.Single().Value;
                return;
            }
            var AM3 = geometries as AM3<R>;
            if (AM3 != null) {
                var diffuse = AM3.ToAM3Diffuse8In(glossCorrection);
                Reflection = diffuse.Single().Value;
                return;
            }

            var colorCheckerMk2 = geometries as ColorChecker<R>;
            if (colorCheckerMk2 != null) {
                var diffuse = colorCheckerMk2.ToColorCheckerDiffuse8In(glossCorrection);
                Reflection = diffuse.Single().Value;
                return;
            }
            var CALLABEX = geometries as CALLABEX<R>;
            if (CALLABEX != null) {
                var diffuse = CALLABEX.ToCALLABEXDiffuse8In(glossCorrection);
                Reflection = diffuse.Single().Value;
                return;
            }           
            // Reached by any multi-geometry set whose type matches none of the tests above. An
            // empty set also arrives here unless its type matches one of those tests.
            throw new ArgumentException(
                        "The provided measurement is not diffuse and neither can be converted to diffuse",
                        nameof(geometries));
        }
    }

}

}
