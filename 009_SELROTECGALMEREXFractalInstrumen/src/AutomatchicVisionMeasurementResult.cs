/*
 * Holds the repeated readings of one AutomatchicVision measurement and derives a combined result
 * from them. Originals has one slot per configured reading. UpdateAverage builds Average from
 * those readings. FindOutliers compares each reading with Average, so UpdateAverage must run
 * first. FindLargestOutlier and TagOutliers both use FindOutliers to pick or mark deviating
 * readings. Pictures is only cleared here, by Dispose.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class AutomatchicVisionMeasurementResult
        : IMeasurementResult<AutomatchicVisionMeasurement>
    {
        public AutomatchicVisionMeasurementResult(AutomatchicVisionConfiguration config)
        {
            // The slots start as null. They must all be filled before UpdateAverage or
            // FindOutliers reads them.
            Originals = new AutomatchicVisionMeasurement[config.Average];
        }

        public AutomatchicVisionMeasurement Average { get; private set; }

        public AutomatchicVisionMeasurement[] Originals
        {
            get;
            private set;
        }

        public Dictionary<string, Bitmap>[] Pictures { get; private set; 
        }
        #region Dispose
        /// <summary>
        /// This drops only the array reference. Average is kept.
        /// </summary>
        public void ClearOriginals()
        {
            Originals = null;
        }

        public void Dispose()
        {
            Pictures = null;
            Originals = null;
        }
        #endregion

        public void UpdateAverage(string name, ICanMeasureConfiguration config)
        {
            // With a single reading, Average is the same object as that reading, not a copy.
            if (config.Average == 1)
            {
                Average = Originals[0];
            }
            else
            {
                AutomatchicVisionMeasurement m0 = Originals[0];
                GeometriesBase<R> geometries = m0.Geometries;
                float? temp = m0.InstrumentInfo.BodyTemperature;
                float? panelTemp = m0.InstrumentInfo.PanelTemperature;
                bool calibrated = m0.Calibrated;
                DateTime? time = m0.InstrumentInfo.InstrumentTime;
                DateTime? lastCalibrated = m0.InstrumentInfo.LastCalibrated;
                DateTime? calibratedUntil = m0.InstrumentInfo.CalibratedUntil;

                // Geometries and temperatures use a running mean, mean_k = mean_(k-1) + (x_k -
                // mean_(k-1)) / k. For the temperatures 10, 20, 30, the mean becomes 15 after the
                // second reading and 20 after the third. If any temperature is null, the nullable
                // arithmetic makes the result null from then on.
                for (int i = 1; i < Originals.Length; i++)
                {
                    AutomatchicVisionMeasurement m = Originals[i];
                    InstrumentInfo inf = m.InstrumentInfo;
                    int count = i + 1;

                    geometries = geometries.Add(m.Geometries.Subtract(geometries).Divide(count));

                    temp = temp + (inf.BodyTemperature - temp) / count;
                    panelTemp = panelTemp + (inf.PanelTemperature - panelTemp)/ count;

                    // The time and calibration dates come from one reading. An uncalibrated
                    // reading always takes over from calibrated ones. Among readings with the same
                    // status, the one with the earlier instrument time wins. A null time never
                    // compares as earlier.
                    if (calibrated && !m.Calibrated
                        || calibrated == m.Calibrated
                            && inf.InstrumentTime < time)
                    {
                        time = inf.InstrumentTime;
                        lastCalibrated = inf.LastCalibrated;
                        calibratedUntil = inf.CalibratedUntil;
                    }

                    // calibrated ends true only when every reading is calibrated.
                    calibrated &= m.Calibrated;
                }

                InstrumentInfo info = new InstrumentInfo(m0.InstrumentInfo.DriverVersions, time, lastCalibrated, calibratedUntil, temp, panelTemp, true);

                // The combined measurement gets new instrument info, built from the first
                // reading's driver versions, and it is created without pictures.
                Average = AutomatchicVisionInstrument.CreateMeasurement(name, m0.InstrumentId, calibrated, geometries, null, info, null, null);
            }
        }

        /// <summary>
        /// A reading counts as an outlier when any of its color differences from Average, with
        /// D65/10° XYZ, exceeds the matching color threshold. Subtracting the thresholds makes any
        /// exceedance positive. The config must be an AutomatchicVisionConfiguration, or the cast
        /// throws.
        /// </summary>
        public List<int> FindOutliers(ICanMeasureConfiguration config)
        {
            AutomatchicVisionOutlierThresholds thresholds = ((AutomatchicVisionConfiguration)config).OutlierThresholds;
            Trace.WriteLine("Outlier detection...", Average.InstrumentId);

            // calculate the max distance for the distance between each measurement and the Average measurement

            var avgXYZ = Average.Geometries.XYZ(CMF.D65_10);
            List<int> outliers = new List<int>(Originals.Length);
            for (int i = 0; i < Originals.Length; i++)
            {
                AutomatchicVisionMeasurement m = Originals[i];
                double maxDiff = m.Geometries.XYZ(CMF.D65_10).dEab(avgXYZ)
                .Subtract(thresholds.Color).Max(d => d.Value);
                if (maxDiff > 0)
                {
                    Trace.WriteLine("Outlier detected (color) for measurement #" + (i + 1));
                    outliers.Add(i);
                }
            }
            return outliers;
        }

        public int FindLargestOutlier(ICanMeasureConfiguration config)
        {
            var outliers = FindOutliers(config);
            // With zero or one outlier, there is no need to compute any distance.
            switch (outliers.Count)
            {
                case 1:
                    return outliers[0];
                case 0:
                    return -1;
            }

            var cmf = CMF.D65_10;
            // Because maxDist starts at 0, -1 is returned if no outlier has a positive distance.
            double maxDist = 0;
            int maxIndex = -1;
            foreach (int i in outliers)
            {
                double dist = Originals[i].Geometries.XYZ(cmf).Wade(Average.Geometries.XYZ(cmf), AutomatchicVisionFactory.Wade2008);
                if (dist > maxDist)
                {
                    maxDist = dist;
                    maxIndex = i;
                }
            }

            return maxIndex;
        }

        public void TagOutliers(ICanMeasureConfiguration config)
        {
            var outliers = FindOutliers(config);
            if (outliers.Count == 0)
                return;

            // A single Tag instance is shared by Average and every tagged reading.
            Tag tag = new Tag("Outlier", null);
            Average.Tags.Add(tag);
            // Individual readings are tagged only when the configuration keeps originals.
            if (!config.Originals)
                return;

            foreach (int i in outliers)
            {
                Originals[i].Tags.Add(tag);
            }
        }
    }
}
