/*
 * Holds the repeated readings of one measurement, merges them into an average and flags readings
 * whose color strays from it. The constructor sizes Originals from the configured count, and
 * UpdateAverage must run after those slots are filled and before any outlier method, because
 * FindOutliers, FindLargestOutlier and TagOutliers all compare against Average. ClearOriginals and
 * Dispose drop the readings, after which the outlier methods can no longer index them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Data;

using Bitmap = System.Drawing.Bitmap;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class DF100InMeasurementResult : IMeasurementResult<DF100InMeasurement>, IDisposable
	{
		#region Constructors

		public DF100InMeasurementResult(ICanMeasureConfiguration config)
		{
			// One slot per repeated reading, filled by the caller before UpdateAverage reads them.
			Originals = new DF100InMeasurement[config.Average];				
		}

		#endregion

		#region Properties

		public DF100InMeasurement Average
		{
			get;

			private set;
		}

		public DF100InMeasurement[] Originals
		{
			get;

			private set;
		}

		public Dictionary<string, Bitmap>[] Pictures
		{
			get;

			private set;
		}

		#endregion

		#region Methods

		public void ClearOriginals()
		{
			Originals = null;
		}

		public void Dispose()
		{
			Originals = null;
		}

		public void UpdateAverage(string name, ICanMeasureConfiguration config)
		{
			// A single reading is its own average, so it is used as is, with its original
			// instrument info.
			if (config.Average == 1)
            {
                Average = Originals[0];
                return;
            }

			var og = Originals[0];
			var aperture = og.Aperture;
			var geometries = og.Geometries;
			var bodyTemperature = og.InstrumentInfo.BodyTemperature;
			var panelTemperature = og.InstrumentInfo.PanelTemperature;
			var calibrated = og.Calibrated;
			var instrumentTime = og.InstrumentInfo.InstrumentTime;
			var lastCalibrated = og.InstrumentInfo.LastCalibrated;
			var calibratedUntil = og.InstrumentInfo.CalibratedUntil;		

			for (var i = 1; i < Originals.Length; i++)
			{
				var o = Originals[i];
				var info = o.InstrumentInfo;

				var count = i + 1;
                // Increment average without overflowing
                geometries = geometries.Add((o.Geometries.Subtract(geometries)).Divide(count));
				// NOTE: average temperatures
				bodyTemperature += (info.BodyTemperature - bodyTemperature) / count;
				panelTemperature += (info.PanelTemperature - panelTemperature) / count;
				// Calibration dates follow the earliest instrument time and prefer uncalibrated
				// readings: an uncalibrated reading replaces a calibrated choice, and within the
				// same status the earlier time wins.
				if ((calibrated && !o.Calibrated) || (o.Calibrated == calibrated && info.InstrumentTime < instrumentTime))
				{
					instrumentTime = info.InstrumentTime;
					lastCalibrated = info.LastCalibrated;
					calibratedUntil = info.CalibratedUntil;
				}
				// The average counts as calibrated only if every reading was.
				calibrated &= o.Calibrated;
			}

			// Flattens the averaged geometries into one value array for the instrument factory.
			double[] values = geometries.SelectMany(c => c.Value.Select(r => r)).ToArray();

			var averageInfo = new InstrumentInfo(og.InstrumentInfo.DriverVersions, instrumentTime, lastCalibrated, calibratedUntil, bodyTemperature, panelTemperature, true);

			Average = DF100InInstrument.Create(name, og.InstrumentId, calibrated, values, aperture, null, averageInfo);
		}

		public List<Int32> FindOutliers(ICanMeasureConfiguration config)
		{
			var thresholds = ((DF100InConfiguration)config).OutlierThresholds;

			Trace.WriteLine("Outlier detection...", Average.InstrumentId);

			var averageRGB = Average.Geometries.XYZ(CMF.D65_10);
			var outliersIndices = new List<Int32>(Originals.Length);

			for (int i = 0; i < Originals.Length; i++)
			{
				var geometries = Originals[i];
				var rgb = geometries.Geometries.XYZ(CMF.D65_10);
				var comparison = rgb.dEab(averageRGB);
				// Each entry of the reading's color difference from the average is checked against
				// its threshold, and one entry above its threshold marks the whole reading.
				var differenceThresholds = comparison.Subtract(thresholds.Color);

				if (differenceThresholds.Max(d => d.Value) > 0.0)
				{
					Trace.WriteLine("Outlier detected (color) for measurement #" + (i + 1));

					outliersIndices.Add(i);
				}
			}

			return outliersIndices;
		}

		public int FindLargestOutlier(ICanMeasureConfiguration config)
		{
			var indices = FindOutliers(config);

            // With several outliers, the one furthest from the average by the Wade difference is
            // chosen; a single outlier is returned directly, and none gives -1.
            if (indices.Count > 1)
			{
				var averageRGB = Average.Geometries.XYZ(CMF.D65_10);

				double max = 0;
				var result = -1;

				foreach (var i in indices)
				{
					var die = Originals[i].Geometries.XYZ(CMF.D65_10).Wade(averageRGB, DF100InFactory.WadeDF100In);

					if (die > max)
					{
						max = die;

						result = i;
					}
				}

				return result;
			}

			return indices.Count == 0 ? -1 : indices[0];
		}

		public void TagOutliers(ICanMeasureConfiguration config)
		{
			var indices = FindOutliers(config);
		
			if (indices.Count == 0)	return;
			
			var tag = new Tag("Outlier");

			Average.Tags.Add(tag);

			// The average is tagged whenever any reading is an outlier, but the readings
			// themselves are tagged only when the configuration keeps originals.
			if (!config.Originals) return;

			foreach (var i in indices)
			{
				Originals[i].Tags.Add(tag);
			}
		}		

		#endregion
	}
}
