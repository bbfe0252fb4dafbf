/*
 * Collects the repeated readings of one measurement, folds them into a single average and flags
 * readings whose color strays from it. The caller fills Originals, then calls UpdateAverage before
 * FindOutliers, FindLargestOutlier or TagOutliers, since all three compare against Average.
 * ClearOriginals and Dispose only drop the array reference.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments {
    using Extensions;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using Data;

    /// <summary>
    /// This class creates a simple field measurement, detects outliers and create a temporary measurement for proper feedback.
    /// </summary>
    /// <remarks>
    /// This class can be referred to from a host using the IInstrument interface.
    /// </remarks>
    /// <include file='../Documentation/Drivers.xml' path='drivers/driver/named[@name="Selvera200InMeasurementResult"]/*' />
    public class Selvera200InMeasurementResult : IMeasurementResult<Selvera200InMeasurement>, IDisposable {
        /// <summary>
        /// One slot per configured reading. An Average of 0 leaves an empty array, and
        /// UpdateAverage would then fail reading Originals[0].
        /// </summary>
        public Selvera200InMeasurementResult(ICanMeasureConfiguration config) {
            Originals = new Selvera200InMeasurement[config.Average];
        }

        public Selvera200InMeasurement Average { get; private set; }
        public Selvera200InMeasurement[] Originals { get; private set; }
        public Dictionary<string, Bitmap>[] Pictures { get; private set; }

        public void ClearOriginals() { Originals = null; }

        public void Dispose() {
            Originals = null;
        }

        public void UpdateAverage(string name, ICanMeasureConfiguration config) {
            // With a single reading, the average is that same reading object, not a new
            // measurement.
            if (config.Average == 1) {
                Average = Originals[0];
                return;
            }
            var first = Originals[0];
            var aperture = first.Aperture;
            var geometries = first.Geometries;

            var bodyOffset = first.InstrumentInfo.BodyTemperature;
            var panelOffset = first.InstrumentInfo.PanelTemperature;

            var corrected = first.Calibrated;
            var instrumentTime = first.InstrumentInfo.InstrumentTime;

            var lastCal = first.InstrumentInfo.LastCalibrated;
            var nextCal = first.InstrumentInfo.CalibratedUntil;
            // Each pass keeps a running mean by moving it (value − mean)/(i+1) toward the new
            // value. For body temperatures 20, 22, 24: 20+(22−20)/2=21, then 21+(24−21)/3=22, the
            // plain mean.
            for (var i = 1; i < Originals.Length; i++) {
                var o = Originals[i];
                var info = o.InstrumentInfo;
                var divider = i + 1;
                geometries = geometries.Add(o.Geometries.Subtract(geometries).Divide(divider));
                bodyOffset += (info.BodyTemperature - bodyOffset)/divider;
                panelOffset += (info.PanelTemperature - panelOffset)/divider;
                // Time and calibration dates come from a single chosen reading. An uncalibrated
                // reading displaces a calibrated pick, and among readings with equal state the
                // earliest InstrumentTime wins. So when any reading is uncalibrated, the earliest
                // uncalibrated one supplies them.
                if ((corrected && !o.Calibrated) || (corrected == o.Calibrated && info.InstrumentTime < instrumentTime)) {
                    instrumentTime = info.InstrumentTime;
                    lastCal = info.LastCalibrated;
                    nextCal = info.CalibratedUntil;
                }
                // The average counts as calibrated only if every reading is.
                corrected &= o.Calibrated;
            }
            // The averaged geometry values are flattened into one array, in enumeration order, as
            // the curve passed to Create.
            var geometry = geometries.SelectMany(c => c.Value.Select(r => r)).ToArray();
            // Driver versions come from the first reading; temperatures are the running means.
            var instrumentInfo = new InstrumentInfo(first.InstrumentInfo.DriverVersions, instrumentTime, lastCal, nextCal, bodyOffset, panelOffset, true);
            Average = Selvera200InInstrument.Create(name, first.InstrumentId, corrected, geometry, aperture, info: instrumentInfo);
        }

        /// <summary>
        /// Runs the outlier discovery and reports the list back.
        /// </summary>
        /// <param name="config">The configuration settings.</param>
        /// <returns>Collection of indexes of outliers.</returns>
        public List<int> FindOutliers(ICanMeasureConfiguration config) {
            // The cast throws if the configuration is not a Selvera200InConfiguration.
            var thresholds = ((Selvera200InConfiguration)config).OutlierThresholds;
            Trace.WriteLine("Outlier detection...", Average.InstrumentId);

            var cmf = CMF.D65_10;
            var averageXYZ = Average.Geometries.XYZ(cmf);
            var outlierList = new List<int>(Originals.Length);
            for (var i = 0; i < Originals.Length; i++) {
                var m = Originals[i];
                var originalXYZ = m.Geometries.XYZ(cmf);
                var interim = originalXYZ.dEab(averageXYZ);
                // Subtracting the per-geometry thresholds leaves a positive value wherever the
                // color difference exceeds its limit. For example, 1.1 against 0.8 gives 0.3, and
                // one such geometry is enough to flag the reading.
                var colorDiffs = interim.Subtract(thresholds.Color);
                if (colorDiffs.Max(d => d.Value) > 0) {
                    Trace.WriteLine("Outlier detected (color) for measurement #" + (i + 1));
                    outlierList.Add(i);
                }
            }
            return outlierList;
        }

        public int FindLargestOutlier(ICanMeasureConfiguration config) {
            var candidates = FindOutliers(config);
            // Zero or one candidate needs no ranking; -1 means no outlier.
            if (candidates.Count <= 1) {
                return candidates.Count == 0 ? -1 : candidates[0];
            }
            var cmf = CMF.D65_10;
            var averageXYZ = Average.Geometries.XYZ(cmf);
            // Because max starts at 0, -1 is returned even with outliers if no Wade difference is
            // above 0.
            var max = 0D;
            var maxIdx = -1;
            foreach (var i in candidates) {
                var m = Originals[i];
                var originalXYZ = m.Geometries.XYZ(cmf);
                var wade = originalXYZ.Wade(averageXYZ, Selvera200InFactory.WadeSelvera200In);
                if (wade > max) {
                    max = wade;
                    maxIdx = i;
                }
            }
            return maxIdx;
        }

       public void TagOutliers(ICanMeasureConfiguration config) {
            var outlierList = FindOutliers(config);
            if (outlierList.Count == 0) {
                return;
            }
            // Add tag to average:" Outlier",
            var outlierTag = new Tag("Outlier", null);
            Average.Tags.Add(outlierTag);
            // Once any outlier exists the average is always tagged, but the originals are tagged
            // only when config.Originals is set. They all share the one Tag instance.
            if (!config.Originals) {
                return;
            }
            foreach (var i in outlierList) {
                Originals[i].Tags.Add(outlierTag);
            }
        }
    }
}
