/*
 * Holds the repeated readings of one measurement, combines them into a single averaged result, and
 * flags readings that stray from it. Originals is sized from the configured repeat count. Once it
 * is filled, UpdateAverage must run before FindOutliers, FindLargestOutlier or TagOutliers, since
 * all three read Average. Outliers are detected with a per-entry dEab colour difference under
 * D65_10 against the configured thresholds, but the largest one is ranked by a Wade difference
 * instead. ClearOriginals and Dispose drop the readings, after which these methods can no longer
 * index Originals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using System.Drawing;
using SELROTEC.GALMEREX.Fractal.Extensions;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    public class Selvera200ExMeasurementResult : IMeasurementResult<Selvera200ExMeasurement>
    {
        #region Constructor

        public Selvera200ExMeasurementResult(ICanMeasureConfiguration config)
        {
            // There is one slot per repeated reading, and UpdateAverage and the outlier methods
            // read every slot, so all slots must be filled first.
            Originals = new Selvera200ExMeasurement[config.Average];
        }

        #endregion

        #region Properties

        /// <summary>
        /// The single "result" of the measurement, as a combination
        /// of the original measurements
        /// </summary>
        public Selvera200ExMeasurement Average { get; private set; }


        /// <summary>
        /// All the original measurements
        /// </summary>
        public Selvera200ExMeasurement[] Originals { get; private set; }

        /// <summary>
        /// All the pictures captured by the instrument during the measurement
        /// </summary>
        public Dictionary<string, Bitmap>[] Pictures { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Allow for the disposal of large subobjects
        /// </summary>
        public void ClearOriginals()
        {
            this.Originals = null;
        }

        public void Dispose()
        {
            Originals = null;
        }

        public void UpdateAverage(string name, ICanMeasureConfiguration config)
        {
            // A single reading is its own average and is kept as is, with its own info and tags,
            // rather than rebuilt through Create.
            if (config.Average == 1)
            {
                Average = Originals[0];
                return;
            }

            Selvera200ExMeasurement measurement = Originals[0];
            Diffuse8.Aperture aperture = measurement.Aperture;

            //Process the average
            GeometriesBase<R> accumulator = measurement.Geometries;

            // These are nullable floats, so if any reading lacks a temperature, the lifted
            // arithmetic makes the result null from then on.
            float? calibratedTemperatureBody = measurement.InstrumentInfo.BodyTemperature,
                calibratedTemperaturePanel = measurement.InstrumentInfo.PanelTemperature;

            bool calibrated = measurement.Calibrated;

            DateTime? calibratedInstrumenTime = measurement.InstrumentInfo.InstrumentTime;
            DateTime? calibratedDateTimeLastCalibrated = measurement.InstrumentInfo.LastCalibrated;
            DateTime? calibratedDateTimeCalibratedUntil = measurement.InstrumentInfo.CalibratedUntil;

            // This is a running mean: each step moves the mean toward reading i by (x -
            // mean)/(i+1). For values 2, 4, 9 it goes 2, then 2 + (4-2)/2 = 3, then 3 + (9-3)/3 =
            // 5, the plain mean. The temperatures use the same update.
            for (int i = 1; i < Originals.Length; i++)
            {
                var original = Originals[i];
                var y = original.InstrumentInfo;
                int cnt = i + 1;

                //average value to be taken
                accumulator = accumulator.Add(original.Geometries.Subtract(accumulator).Divide(cnt));

                calibratedTemperatureBody = calibratedTemperatureBody +
                                            (y.BodyTemperature - calibratedTemperatureBody) / cnt;

                calibratedTemperaturePanel = calibratedTemperaturePanel +
                                            (y.PanelTemperature - calibratedTemperaturePanel) / cnt;

                // The date fields follow calibration. While every reading so far is calibrated,
                // the earliest InstrumentTime wins. The first uncalibrated reading replaces the
                // dates outright, and after that only earlier uncalibrated readings do, while
                // calibrated ones are ignored.
                bool wasCalibrated = calibrated;
                calibrated &= original.Calibrated;

                if (!wasCalibrated || original.Calibrated)
                {
                    if (wasCalibrated != original.Calibrated) continue;

                    // A null time on either side makes < false, so that reading's dates are not
                    // taken.
                    if (!(y.InstrumentTime < calibratedInstrumenTime)) continue;
                }

                calibratedInstrumenTime = y.InstrumentTime;
                calibratedDateTimeLastCalibrated = y.LastCalibrated;
                calibratedDateTimeCalibratedUntil = y.CalibratedUntil;
            }

            // Flattens the averaged values of each geometry, in enumeration order, into one array
            // for Create.
            double[] wavelengthAverage = accumulator.SelectMany(p => p.Value.Select(r => r)).ToArray();

            // Driver versions come from the first reading only.
            var info = new InstrumentInfo(measurement.InstrumentInfo.DriverVersions,
                                          calibratedInstrumenTime, calibratedDateTimeLastCalibrated,
                                          calibratedDateTimeCalibratedUntil,
                                          calibratedTemperatureBody,
                                          calibratedTemperaturePanel,
                                          true);

            Average = Selvera200ExInstrument.Create(name, measurement.InstrumentId, calibrated, wavelengthAverage, aperture, null, info);
        }




        /// <summary>
        /// Find outliers in originals
        /// </summary>
        /// <param name="config"></param>
        /// <returns>The list of outlier's indexes</returns>
        public List<int> FindOutliers(ICanMeasureConfiguration config)
        {
            // Throws if the configuration is not a Selvera200ExConfiguration. UpdateAverage must
            // have run first, since Average is read here.
            var thresholds = ((Selvera200ExConfiguration)config).OutlierThresholds;

            // Uses the instrument id as the trace category.
            Trace.WriteLine("Outlier detection...", Average.InstrumentId);
            var avgXYZ = Average.Geometries.XYZ(CMF.D65_10);
            List<int> result = new List<int>(Originals.Length);
            for (int i = 0; i < Originals.Length; i++)
            {
                var measurement = Originals[i];
                var orgXYZ = measurement.Geometries.XYZ(CMF.D65_10);
                var diffEab = orgXYZ.dEab(avgXYZ);
                // This gives the per-entry margin over the threshold. For example, dEab values 0.5
                // and 1.1 against 0.8 give -0.3 and 0.3, and the positive maximum marks reading i
                // as an outlier.
                var diff = diffEab.Subtract(thresholds.Color);

                if (diff.Max(d => d.Value) > 0)
                {
                    Trace.WriteLine("Outlier detected (color) for measurement #" + (i + 1));
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Find out which of the measurements is the largest outlier
        /// </summary>
        /// <param name="config"></param>
        /// <returns>the index of the largest outlier, -1 if none detected</returns>
        public int FindLargestOutlier(ICanMeasureConfiguration config)
        {
            List<int> outliers = this.FindOutliers(config);
            // With several outliers, they are ranked by a Wade difference against the average, not
            // by the dEab used to detect them.
            if (outliers.Count > 1)
            {
                var cmf = CMF.D65_10;
                double diff = 0;
                int result = -1;
                foreach (int i in outliers)
                {
                    Selvera200ExMeasurement measurement = Originals[i];
                    double dE = measurement.Geometries.XYZ(cmf).Wade(Average.Geometries.XYZ(cmf), Selvera200ExFactory.WadeSelvera200Ex);
                    // The comparison is strict, so ties keep the earlier index, and if no Wade
                    // difference exceeds 0 the result stays -1 even though outliers exist.
                    if (dE > diff)
                    {
                        diff = dE;
                        result = i;
                    }
                }
                return result;
            }
            else if (outliers.Count == 1)
                return outliers[0];
            return -1;
        }

        public void TagOutliers(ICanMeasureConfiguration config)
        {
            List<int> outliers = this.FindOutliers(config);
            if (outliers.Count == 0)
                return;

            // One shared Tag instance marks the average and each outlier reading.
            Tag tag = new Tag("Outlier");
            this.Average.Tags.Add(tag);

            // Outlier readings are tagged only when the configuration keeps originals.
            if (!config.Originals)
                return;

            foreach (var i in outliers)
                this.Originals[i].Tags.Add(tag);
        }

        #endregion
    }
}
