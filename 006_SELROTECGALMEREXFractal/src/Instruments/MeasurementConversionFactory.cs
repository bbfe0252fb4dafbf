/*
 * Maps a pair of instrument types to a conversion object and uses it to turn measurements from one
 * instrument into another instrument's measurements. GetMeasurementConversion chooses the
 * converter by testing the source factory type first and then the target factory type. It throws
 * ArgumentException when the pair has no converter. UpdatePanels, ConvertMeasurement and
 * MaisaiMeasurement each call it and then call Convert with the given gloss. UpdatePanels and
 * ConvertMeasurement also copy tags onto the result. No state is kept between calls, and every
 * lookup creates a new converter instance.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SELROTEC.GALMEREX.Fractal.Data;

    /// <summary>
    /// A static class with no fields, which also holds the extension methods for strings and
    /// measurements, so every method depends only on its arguments.
    /// </summary>
    public static class MeasurementConversionFactory
    {
        /// <summary>
        /// Dispatch uses `is` tests on concrete factory types, so an object that matches a factory
        /// type (including a derived type) takes the first matching branch. Inside a source branch,
        /// a target with no converter ends at that branch's throw and never reaches later source
        /// branches.
        /// </summary>
        public static IMeasurementConversion GetMeasurementConversion(SpectrophotometerType source, SpectrophotometerType target)
        {
            // An AM6i source has the widest set of targets here: its diffuse variant,
            // ColorChecker, AM3, both BYK types, Selvera800In, SF600In, TeleFlash and LabScanXe.
            if (source is AM6iFactory)
            {
                if (target is AM6iDiffuse8InFactory)
                {
                    return new MeasurementConversionAM6iToAM6iDiffuse8In();
                }

                if (target is ColorCheckerFactory)
                {
                    return new MeasurementConversionAM6iToColorChecker();
                }

                if (target is AM3Factory)
                {
                    return new MeasurementConversionAM6iToAM3();
                }

                if (target is BYKmaciFactory)
                {
                    return new MeasurementConversionAM6iToBykmaci();
                }

                if (target is BYKSolid45Factory)
                {
                    return new MeasurementConversionAM6iToBykSolid45();
                }

                if (target is Selvera800InFactory)
                {
                    return new MeasurementConversionAM6iToSelvera800In();
                }

                if (target is SF600InFactory)
                {
                    return new MeasurementConversionAM6iToSF600In();
                }

                if (target is TeleFlashFactory)
                {
                    return new MeasurementConversionAM6iToTeleflash();
                }

                if (target is LabScanXeFactory)
                {
                    return new MeasurementConversionAM6iToLabScanXe();
                }

                // Each branch's message names the source family in text and adds the target's
                // runtime type name. For example, an AM6i source with an AM3Diffuse8InFactory
                // target gives "No conversions from AM6i to AM3Diffuse8InFactory".
                throw new ArgumentException($"No conversions from AM6i to {target.GetType().Name}");
            }

            // An AM3 source converts only to its diffuse variant, ColorChecker, AM6i or
            // BYKSolid45.
            if (source is AM3Factory)
            {
                if (target is AM3Diffuse8InFactory)
                {
                    return new MeasurementConversionAM3ToAM3Diffuse8In();
                }

                if (target is ColorCheckerFactory)
                {
                    return new MeasurementConversionAM3ToColorChecker();
                }

                if (target is AM6iFactory)
                {
                    return new MeasurementConversionAM3ToAM6i();
                }

                if (target is BYKSolid45Factory)
                {
                    return new MeasurementConversionAM3ToBykSolid45();
                }

                throw new ArgumentException($"No conversions from AM3 to {target.GetType().Name}");
            }

            // ColorChecker sources convert only to their diffuse variant, AM3 or AM6i.
            if (source is ColorCheckerFactory)
            {
                if (target is ColorCheckerDiffuse8InFactory)
                {
                    return new MeasurementConversionColorCheckerToColorCheckerDiffuse8In();
                }
                
                if (target is AM3Factory)
                {
                    return new MeasurementConversionColorCheckerToAM3();
                }

                if (target is AM6iFactory)
                {
                    return new MeasurementConversionColorCheckerToAM6i();
                }

                throw new ArgumentException($"No conversions from ColorChecker to {target.GetType().Name}");
            }

            if (source is BYKmaciFactory)
            {
                if (target is BYKmaciDiffuse8InFactory)
                {
                    return new MeasurementConversionBykmaciToBykmaciDiffuse8In();
                }

                if (target is AM6iFactory)
                {
                    // This is the only converter in the dispatch that is built with a constructor
                    // argument.
                    return new MeasurementConversionBykmaciToAM6i(2f);
                }

                if (target is BYKSolid45Factory)
                {
                    return new MeasurementConversionBykmaciToBykSolid45();
                }

                if (target is TeleFlashFactory)
                {
                    return new MeasurementConversionBykmaciToTeleflash();
                }

                if (target is Selvera800InFactory)
                {
                    return new MeasurementConversionBykmaciToSelvera800In();
                }

                if (target is SF600InFactory)
                {
                    return new MeasurementConversionBykmaciToSF600In();
                }

                if (target is LabScanXeFactory)
                {
                    return new MeasurementConversionBykmaciToLabScanXe();
                }

                throw new ArgumentException($"No conversions from BYKmaci to {target.GetType().Name}");
            }

            // The message text in this branch says "Automatchic", not the full factory name.
            if (source is AutomatchicVisionFactory)
            {
                if (target is AutomatchicVisionDiffuse8InFactory)
                {
                    return new MeasurementConversionAutomatchicVisionToAutomatchicVisionDiffuse8In();
                }

                if (target is BYKSolid45Factory)
                {
                    return new MeasurementConversionAutomatchicVisionToBykSolid45();
                }

                if (target is Selvera800InFactory)
                {
                    return new MeasurementConversionAutomatchicVisionToSelvera800In();
                }

                if (target is SF600InFactory)
                {
                    return new MeasurementConversionAutomatchicVisionToSF600In();
                }

                if (target is AM6iFactory)
                {
                    return new MeasurementConversionAutomatchicVisionToAM6i();
                }

                throw new ArgumentException($"No conversions from Automatchic to {target.GetType().Name}");
            }

            // Selvera800In sources convert only to SF600In and to the diffuse variants of AM6i,
            // AutomatchicVision and BYKmaci.
            if (source is Selvera800InFactory)
            {
                if (target is SF600InFactory)
                {
                    return new MeasurementConversionSelvera800InTo600In();
                }

                if (target is AM6iDiffuse8InFactory)
                {
                    return new MeasurementConversionSelvera800InToAM6iDiffuse8In();
                }

                if (target is AutomatchicVisionDiffuse8InFactory)
                {
                    return new MeasurementConversionSelvera800InToAutomatchicVisionDiffuse8In();
                }

                if (target is BYKmaciDiffuse8InFactory)
                {
                    return new MeasurementConversionSelvera800InToBykmaciDiffuse8In();
                }

                throw new ArgumentException($"No conversions from Selvera 800 SCI to {target.GetType().Name}");
            }

            // Selvera800Ex has one target, SF600Ex; the converter keeps the source aperture.
            if (source is Selvera800ExFactory)
            {
                if (target is SF600ExFactory)
                {
                    return new MeasurementConversionSelvera800ExTo600Ex();
                }

                throw new ArgumentException($"No conversions from Selvera 800 SCE to {target.GetType().Name}");
            }

            if (source is SF600InFactory)
            {
                if (target is AM6iDiffuse8InFactory)
                {
                    return new MeasurementConversionSF600InToAM6iDiffuse8In();
                }

                if (target is AutomatchicVisionDiffuse8InFactory)
                {
                    return new MeasurementConversionSF600InToAutomatchicVisionDiffuse8In();
                }

                if (target is BYKmaciDiffuse8InFactory)
                {
                    return new MeasurementConversionSF600InToBykmaciDiffuse8In();
                }

                // This message says Selvera 800 SCI even though the source here is SF600In, so
                // the text alone does not tell the two branches apart.
                throw new ArgumentException($"No conversions from Selvera 800 SCI to {target.GetType().Name}");
            }

            if (source is MA60Factory)
            {
                if (target is BYKmaciDiffuse8InFactory)
                {
                    return new MeasurementConversionMA60ToBykmaciDiffuse8In();
                }

                if (target is BYKmaciFactory)
                {
                    return new MeasurementConversionMA60ToBykmaci();
                }

                throw new ArgumentException($"No conversions from MA60 to {target.GetType().Name}");
            }

            // MA60Geo45 has its own branch with one target and does not fall back to the MA60
            // branch.
            if (source is MA60Geo45Factory)
            {
                if (target is BYKmaciDiffuse8InFactory)
                {
                    return new MeasurementConversionMA60Geo45ToBykmaciDiffuse8In();
                }

                throw new ArgumentException($"No conversions from MA60Geo45 to {target.GetType().Name}");
            }

            if (source is MA91Factory)
            {
                if (target is BYKmaciDiffuse8InFactory)
                {
                    return new MeasurementConversionMA91ToBykmaciDiffuse8In();
                }

                if (target is BYKmaciFactory)
                {
                    return new MeasurementConversionMA91ToBykmaci();
                }

                throw new ArgumentException($"No conversions from MA91 to {target.GetType().Name}");
            }

            if (source is CALLABEXFactory)
            {
                if (target is CALLABEXDiffuse8InFactory)
                {
                    return new MeasurementConversionCALLABEXToCALLABEXDiffuse8In();
                }

                throw new ArgumentException($"No conversions from CALLABEX to {target.GetType().Name}");
            }

            // Reached only when the source matches none of the families above. If source is null,
            // every `is` test is false, and source.GetType() here then throws
            // NullReferenceException.
            throw new ArgumentException($"No conversions for {source.GetType().Name}");
        }

        /// <summary>
        /// Update measurements on panels to target instrument type.
        /// </summary>
        /// <param name="source">
        /// The source instrument type.
        /// </param>
        /// <param name="target">
        /// The target instrument type.
        /// </param>
        /// <param name="panels">
        /// The panels with source instrument type measurements to convert.
        /// </param>
        /// <param name="gloss">
        /// The gloss value to USe for conversions.
        /// </param>
        /// <returns>
        /// Message for the user.  If no errors it will return Total Panels and Converted Panels.
        /// </returns>
        public static string UpdatePanels(SpectrophotometerType source, SpectrophotometerType target, IEnumerable<Panel> panels, double gloss)
        {
            // The converter is resolved once, before any panel is touched. An unsupported pair
            // therefore returns without changing any panel.
            IMeasurementConversion routine;
            try
            {
                routine = GetMeasurementConversion(source, target);
            }
            catch (Exception e)
            {
                // Only lookup failures become a returned message. Exceptions thrown by
                // routine.Convert inside the loop are not caught and leave earlier panels already
                // changed.
                return e.Message;
            }

            var totalPanels = 0;
            var measurementCount = 0;
            foreach (var panel in panels)
            {
                // Every panel is counted, including panels where nothing matched.
                totalPanels++;
                // Count is read again on each pass, and Add below appends to the same list.
                // Appended measurements are therefore visited too, but they are converted again
                // only if their InstrumentType also matches source.
                for (int index = 0; index < panel.Measurements.Count; index++)
                {
                    var measurement = panel.Measurements[index];
                    // This match ignores case. ConvertMeasurement and ToSpectrophotometerType
                    // compare names with a case-sensitive ==.
                    if (string.Equals(measurement.InstrumentType, source.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        var returnMeasurement = routine.Convert(measurement, gloss);
                        // The converters build new measurements without tags, so tags are copied
                        // here. The original measurement stays in the list, and the panel ends up
                        // holding both.
                        foreach (var tag in measurement.Tags)
                        {
                            returnMeasurement.Tags.Add(tag);
                        }

                        panel.Measurements.Add(returnMeasurement);
                        measurementCount++;
                    }                
                }
            }

            // With 3 panels and 4 matching measurements in total, the message reads "Processed 3
            // panels and converted 4 measurements."
            var message = $"Processed {totalPanels} panels and converted {measurementCount} measurements.";
            return message;
        }


        /// <summary>
        /// Returns the first registered instrument whose ToString equals the string exactly, or
        /// null when none does.
        /// </summary>
        public static SpectrophotometerType ToSpectrophotometerType(this string instrumentType)
        {
            return Streamable.RegisterAllInstruments().FirstOrDefault(x => x.ToString() == instrumentType);
        }

        public static Measurement ConvertMeasurement(
            this Measurement sourceMeasurement,
            SpectrophotometerType targetInstrumentType,
            double gloss)
        {
            // When the types already match, the same instance is returned unchanged, with no
            // conversion and no tag copy.
            if (sourceMeasurement.InstrumentType == targetInstrumentType.ToString())
            {
                return sourceMeasurement;
            }

            // The source type is resolved from the measurement's InstrumentType string. An
            // unsupported pair throws ArgumentException from GetMeasurementConversion and is not
            // caught here.
            var mapping = GetMeasurementConversion(sourceMeasurement.InstrumentType.ToSpectrophotometerType(), targetInstrumentType);
            var newMeasurement = mapping.Convert(sourceMeasurement, gloss);
            // Tags are added after Convert because the conversion builds its result only from
            // name, instrument id, calibration and geometry.
            foreach (var tag in sourceMeasurement.Tags)
            {
                newMeasurement.Tags.Add(tag);
            }

            return newMeasurement;
        }

        /// <summary>
        /// Convert the measurement to MAISAI.  TPM varies by instrument type so the Measurement Level and geo will varry.  Gloss may too.
        /// </summary>
        /// <param name="measurement">
        /// The instrument type for measuremetn is used to look up the MAISAI for that instrument.
        /// </param>
        /// <param name="gloss">
        /// Gloss to use during the conversion.  The MADAISAI may or may not need this.
        /// </param>
        /// <returns>
        /// MAISAI equivalent Measurement.
        /// </returns>
        public static Measurement MaisaiMeasurement(
            this Measurement measurement,
            double gloss)
        {
            // The table is rebuilt on every call. Its keys are factory instances, but the lookup
            // below compares ToString values and does not depend on key equality. MA60 and MA91
            // both map to BYKmaciDiffuse8In. Other sources have no entry here, including
            // MA60Geo45, Selvera and SF600.
            var pair = new Dictionary<SpectrophotometerType, SpectrophotometerType>
            {
                { new AM6iFactory(), new AM6iDiffuse8InFactory()},
                { new BYKmaciFactory(), new BYKmaciDiffuse8InFactory() },
                { new AM3Factory(), new AM3Diffuse8InFactory() },
                { new ColorCheckerFactory(), new ColorCheckerDiffuse8InFactory() },
                { new AutomatchicVisionFactory(), new AutomatchicVisionDiffuse8InFactory() },
                { new MA60Factory(), new BYKmaciDiffuse8InFactory() },
                { new MA91Factory(), new BYKmaciDiffuse8InFactory() },
                { new CALLABEXFactory(), new CALLABEXDiffuse8InFactory() }
            };

            // FirstOrDefault on a dictionary yields a default KeyValuePair when nothing matches.
            // That pair has a null Key, which is why Key is the value tested.
            var map = pair.FirstOrDefault(p => p.Key.ToString() == measurement.InstrumentType);
            if (map.Key is null)
            {
                throw new ArgumentException($"There is no MAISAI for {measurement.InstrumentType}");
            }

            // The pair goes through the normal dispatch. For example, an MA60 measurement selects
            // the MA60 branch and then the BYKmaciDiffuse8In target, which gives
            // MeasurementConversionMA60ToBykmaciDiffuse8In. Unlike ConvertMeasurement, this path
            // does not copy tags.
            return GetMeasurementConversion(map.Key, map.Value).Convert(measurement, gloss);
        }
    }
}
