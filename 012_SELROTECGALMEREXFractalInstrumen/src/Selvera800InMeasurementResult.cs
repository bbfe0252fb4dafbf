/*
 * Collects the separate readings of one measurement and derives an averaged measurement and
 * outlier information from them. Originals is sized from config.Average and filled by other code;
 * UpdateAverage must run first, since FindOutliers, FindLargestOutlier and TagOutliers all compare
 * against Average. A reading counts as an outlier when its colour difference from the average
 * exceeds the threshold on any geometry. ClearOriginals and Dispose drop the readings, after which
 * the outlier methods would fail on the null array.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Extensions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class Selvera800InMeasurementResult : IMeasurementResult<Selvera800InMeasurement>
	{
		public Selvera800InMeasurementResult(Fractal.ICanMeasureConfiguration config)
		{
			// One slot per reading; the slots stay null until filled.
			Originals = new Selvera800InMeasurement[config.Average];
		}

		public Selvera800InMeasurement Average { get; private set; }

		public Selvera800InMeasurement[] Originals { get; private set; }
		public Dictionary<string, Bitmap>[] Pictures { get; private set; }

	    public void ClearOriginals()
	    {
            Originals = null;
	    }

		public void Dispose()
		{
			Originals = null;
		}

		/// <summary>
		/// Running mean: after reading n the value becomes mean + (x - mean) / n, e.g. 10 then 14
		/// gives 10 + 4/2 = 12. Geometries and both temperatures are averaged; instrument time and
		/// calibration dates are taken from one chosen reading.
		/// </summary>
		public void UpdateAverage(string name, ICanMeasureConfiguration config)
		{
			if(config.Average == 1)
			{
				Average = Originals[0];
				return;
			}
			var current = Originals[0];
			var aperture = current.Aperture;
			var geometries = current.Geometries;
			var bodyTemperature = current.InstrumentInfo.BodyTemperature;
			var panelTemperature = current.InstrumentInfo.PanelTemperature;
			var calibrated = current.Calibrated;
			var instrumentTime = current.InstrumentInfo.InstrumentTime;
			var lastCalibrated = current.InstrumentInfo.LastCalibrated;
			var calibratedUntil = current.InstrumentInfo.CalibratedUntil;
			// The &= in the iterator runs after each body, so at the end calibrated is the AND of
			// every reading's flag, while inside the body it still excludes the current reading.
			for (int i = 1; i < Originals.Length; calibrated &= current.Calibrated, i++)
			{
				current = Originals[i];
				var instrumentInfo = current.InstrumentInfo;
				var n = i + 1;
				geometries = geometries.Add(current.Geometries.Subtract(geometries).Divide(n));
				bodyTemperature = bodyTemperature + (instrumentInfo.BodyTemperature - bodyTemperature) / n;
				panelTemperature = panelTemperature + (instrumentInfo.PanelTemperature - panelTemperature) / n;

				// calibration of average is false when one or more are false
				if (calibrated == current.Calibrated)
				{
					// With matching state, a reading with an earlier instrument time replaces the
					// kept time and dates; a later or equal one is skipped.
					if (!(instrumentInfo.InstrumentTime < instrumentTime))
						continue;
				}
				else if (current.Calibrated)
					// continue when current is calibrated
					continue;
				// Reached for an earlier reading of the same state or an uncalibrated reading
				// after calibrated ones; the three values always come together from one reading.
				instrumentTime = instrumentInfo.InstrumentTime;
				lastCalibrated = instrumentInfo.LastCalibrated;
				calibratedUntil = instrumentInfo.CalibratedUntil;
			}
			// Flattens the averaged geometries back into one curve so Create can rebuild the
			// measurement through the factory.
			var values = geometries.SelectMany(c => from r in c.Value select r).ToArray();
			var instrumentInfoAverage = new Data.InstrumentInfo(Originals[0].InstrumentInfo.DriverVersions, instrumentTime, lastCalibrated, calibratedUntil, bodyTemperature, panelTemperature, true);
			// The averaged measurement carries no gloss, creator or creation time.
			Average = Selvera800InInstrument.Create(name, Originals[0].InstrumentId, calibrated, values, aperture, null, instrumentInfoAverage, null, null);
		}

	    /// <summary>
	    /// The cast throws InvalidCastException for any other configuration type. Each reading and
	    /// the average are converted to XYZ under D65_10, dEab is taken per geometry and the
	    /// threshold subtracted, e.g. with 0.8 a dEab of 1.1 leaves 0.3 &gt; 0 and marks the
	    /// reading.
	    /// </summary>
	    public List<int> FindOutliers(ICanMeasureConfiguration config)
	    {
            var dc800Config = (Selvera800InConfiguration)config;
	        var thresholds = dc800Config.OutlierThresholds;
            Trace.WriteLine("Outlier detection...", Average.InstrumentId);
	        var averageXYZ = Average.Geometries.XYZ(CMF.D65_10);
            var original = new List<int>(Originals.Length);
            
	        for (int index = 0; index < Originals.Length; index++)
	        {
                var omj = Originals[index];
	            var originalXYZ = omj.Geometries.XYZ(CMF.D65_10);
	            var dEab = originalXYZ.dEab(averageXYZ);
                var d = dEab.Subtract(thresholds.Color);
	            // One geometry above its limit is enough; returned indices are zero-based and
	            // ascending, while the trace numbers readings from one.
	            if (d.Max(v => v.Value) > 0)
	            {
	                Trace.WriteLine("Outlier detected (color) for measurement #" + (index +1));
                    original.Add(index);
	            }
	        }
	        return original;
	    }

        /// <summary>
        /// Returns -1 with no outliers and the only index with one. With several, the largest Wade
        /// difference to the average wins; ties keep the earlier index, and -1 results if no Wade
        /// value exceeds 0.
        /// </summary>
        public int FindLargestOutlier(ICanMeasureConfiguration config)
        {
            List<int> outliers = FindOutliers(config);
            if (outliers.Count > 1)
            {
                var cmf = CMF.D65_10;
                double largestWade = 0;
                int originalIndex = -1;
                foreach (var index in outliers)
                {
                    var wade = Originals[index].Geometries.XYZ(cmf).Wade(Average.Geometries.XYZ(cmf), Selvera800InFactory.WadeSelvera800In);
                    if (wade > largestWade)
                    {
                        largestWade = wade;
                        originalIndex = index;
                    }
                }
                return originalIndex;
            }
            return outliers.Count > 0 ? outliers[0] : -1;
        }

        public void TagOutliers(ICanMeasureConfiguration config)
	    {
	        var outliers = FindOutliers(config);

            if (outliers.Count == 0)
            {
                return;
            }
	        // The same Tag instance goes on the average and, when config.Originals is set, on each
	        // outlying reading.
	        var tag = new Data.Tag("Outlier");
	        Average.Tags.Add(tag);

            if (!config.Originals)
            {
                return;
            }
	        foreach (var outlier in outliers)
	        {
	            Originals[outlier].Tags.Add(tag);
	        }
	    }
	}
}
