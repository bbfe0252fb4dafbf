/*
 * Collects the repeated readings of one Selvera 800 Ex measurement, builds their average and finds
 * readings whose colour strays from it. The originals array is sized from the configuration's
 * Average count and filled by the caller. UpdateAverage must run before the outlier methods,
 * because they compare each original with Average. FindLargestOutlier and TagOutliers both start
 * from the index list that FindOutliers returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Holds the averaged and the original measurements of a Selvera 800 Ex measurement.
    /// </summary>
    public class Selvera800ExMeasurementResult : IMeasurementResult<Selvera800ExMeasurement>, IDisposable
    {
        public Selvera800ExMeasurementResult(ICanMeasureConfiguration config)
        {
            // Slots stay null until filled, and UpdateAverage reads every one, so all
            // config.Average entries must be set first.
            Originals = new Selvera800ExMeasurement[config.Average];
        }
        /// <summary>
        /// The average measurement.
        /// </summary>
        public Selvera800ExMeasurement Average { get; private set; }
        /// <summary>
        /// The original measurements.
        /// </summary>
        public Selvera800ExMeasurement[] Originals { get; private set; }
        /// <summary>
        /// The pictures.
        /// </summary>
        public Dictionary<string, Bitmap>[] Pictures { get; private set; }

        /// <summary>
        /// Discard contained originals and set to null.
        /// </summary>
        public void ClearOriginals()
        {
            Originals = null;
        }
        /// <summary>
        /// Set to null.
        /// </summary>
        public void Dispose()
        {
            Originals = null;
        }
        #region public void UpdateAverage(string name, ICanMeasureConfiguration config)
        /// <summary>
        /// Updates the average for when multiple measurements are averaged.
        /// </summary>
        /// <param name="name">The new average name.</param>
        /// <param name="config">The <see cref="ICanMeasureConfiguration"/> used for the measurement.</param>
        public void UpdateAverage(string name, ICanMeasureConfiguration config)
        {
            // With one reading, the original itself becomes the average, so the given name is not
            // applied.
            if (config.Average == 1)
            {
                Average = Originals[0];
                return;
            }
            var c0 = Originals[0];
            var aperture = c0.Aperture;
            var geo = c0.Geometries;
            var corrTemp = c0.InstrumentInfo.BodyTemperature;
            var diffTemp = c0.InstrumentInfo.PanelTemperature;
            var calibrated = c0.Calibrated;
            var instrumentTime = c0.InstrumentInfo.InstrumentTime;
            var lastCalbrated = c0.InstrumentInfo.LastCalibrated;
            var calibratedUntil = c0.InstrumentInfo.CalibratedUntil;
            // calibrated is AND-ed in the loop's iterator, after the body, so inside the body it
            // covers only readings 0 to c-1.
            for (var c = 1; c < Originals.Length; calibrated &= Originals[c].Calibrated, c++)
            {
                var original = Originals[c];
                var info = original.InstrumentInfo;
                var cnt = c + 1;
                // Running mean: new = old + (x - old) / n. For values 2, 4 and 9 this gives 2,
                // then 2 + (4-2)/2 = 3, then 3 + (9-3)/3 = 5, the plain mean, without keeping a
                // sum.
                geo = geo.Add(original.Geometries.Subtract(geo).Divide(cnt));
                corrTemp += (info.BodyTemperature - corrTemp) / cnt;
                diffTemp += (info.PanelTemperature - diffTemp) / cnt;
                // we update the calibrated status when all measurements are calibrated
                // or the last measurement wasn't calibrated and the majority of the measurements were.
                // and update the time whenever the time of a less recent measurement compares the time of the other.
                if ((!calibrated || original.Calibrated) &&
                    (calibrated != original.Calibrated || !(info.InstrumentTime < instrumentTime))) continue;

                // The time and calibration dates come from this reading when the earlier readings
                // were all calibrated and this one is not, or when its calibration state matches
                // theirs and its instrument time is earlier; otherwise the values picked so far
                // stay.
                instrumentTime = info.InstrumentTime;
                lastCalbrated = info.LastCalibrated;
                calibratedUntil = info.CalibratedUntil;
            }
            // The averaged geometries are flattened back into one curve, geometry by geometry, so
            // Create can rebuild the reflectance from it.
            var curve = geo.SelectMany(c => c.Value.Select(r => r)).ToArray();

            var infoAve = new InstrumentInfo(c0.InstrumentInfo.DriverVersions,
                instrumentTime, lastCalbrated, calibratedUntil,
                corrTemp, diffTemp, true);
            Average = Selvera800ExInstrument.Create(name, c0.InstrumentId, calibrated, curve, aperture, info: infoAve);
        }
        #endregion
        #region public List<int> FindOutliers(ICanMeasureConfiguration config)
        public List<int> FindOutliers(ICanMeasureConfiguration config)
        {
            // The cast needs config to be a Selvera800ExConfiguration at run time; any other type
            // throws InvalidCastException.
            var thres = ((Selvera800ExConfiguration)(object)config).OutlierThresholds;
            System.Diagnostics.Trace.WriteLine($"Outlier detection...", Average.InstrumentId);
            var aveLab = Average.Geometries.XYZ(CMF.D65_10);
            var outliers = new List<int>(Originals.Length);
            for (var c = 0; c < Originals.Length; c++)
            {
                var estimated = Originals[c];
                var estimatedLab = estimated.Geometries.XYZ(CMF.D65_10);
                var diffLab = estimatedLab.dEab(aveLab);
                // Subtracting the threshold leaves a positive entry wherever the colour difference
                // exceeds its limit, and one such entry is enough to list the reading's index.
                var diff = diffLab.Subtract(thres.Color);

                if (!(diff.Max(d => d.Value) > 0)) continue;
                System.Diagnostics.Trace.WriteLine($"Outlier detected (color) for measurement #{c + 1}");
                outliers.Add(c);
            }
            return outliers;
        }
        #endregion
        #region public int FindLargestOutlier(ICanMeasureConfiguration config)
        public int FindLargestOutlier(ICanMeasureConfiguration config)
        {
            var outliers = this.FindOutliers(config);
            // With several outliers, the one with the largest Wade difference from the average
            // wins. Ties keep the earlier index, and if no difference is above zero the result
            // stays -1.
            if (outliers.Count > 1)
            {
                var lab = CMF.D65_10;
                var largest = 0.0;
                var largestOutl = -1;
                foreach (var outlIdx in outliers)
                {
                    var diff =
                        Originals[outlIdx].Geometries.XYZ(lab).Wade(Average.Geometries.XYZ(lab),
                            Selvera800ExFactory.WadeSelvera800Ex);
                    if (!(diff > largest)) continue;
                    largest = diff;
                    largestOutl = outlIdx;
                }

                return largestOutl;
            }
            // Zero or one outlier needs no ranking, so this returns the single index, or -1 when
            // there is none.
            return outliers.Count > 0 ? outliers[0] : -1;
        }
        #endregion
        #region public void TagOutliers(ICanMeasureConfiguration config)
        public void TagOutliers(ICanMeasureConfiguration config)
        {
            var outliers = this.FindOutliers(config);

            if (outliers.Count == 0) return;
            // One shared tag instance is added to the average and, only when config.Originals is
            // set, to each outlying reading.
            var outlier = new Data.Tag("Outlier");
            Average.Tags.Add(outlier);
            if (!config.Originals) return;

            foreach (var originalIdx in outliers)
            {
                Originals[originalIdx].Tags.Add(outlier);
            }
        }
        #endregion
    }
}
