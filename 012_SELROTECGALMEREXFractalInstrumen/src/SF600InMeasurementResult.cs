/*
 * Collects repeated SF600In readings of one sample, combines them into an average and flags
 * readings whose colour strays too far from it. Originals is sized from config.Average and its
 * slots start empty, so they must all be filled before UpdateAverage runs. UpdateAverage must run
 * before the outlier methods because they all compare against Average. FindLargestOutlier and
 * TagOutliers both build on FindOutliers. ClearOriginals and Dispose set the array to null, after
 * which averaging and outlier search cannot run.
 */
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class SF600InMeasurementResult : IMeasurementResult<SF600InMeasurement>, IDisposable
	{
		public SF600InMeasurementResult(ICanMeasureConfiguration config)
		{
			// One slot per configured repeat, all null until assigned.
			this.Originals = new SF600InMeasurement[config.Average];
		}

		/// <summary>
		/// Get the average measurement.
		/// </summary>
		public SF600InMeasurement Average { get; private set; }

		/// <summary>
		/// Get the original measurements.
		/// </summary>
		public SF600InMeasurement[] Originals { get; private set; }

		/// <summary>
		/// Get the pictures captured.
		/// </summary>
		public Dictionary<string, Bitmap>[] Pictures { get; private set; }

		/// <summary>
		/// Clear the original measurements.
		/// </summary>
		public void ClearOriginals()
		{
			this.Originals = null;
		}

		public void Dispose()
		{
			this.Originals = null;
		}

		/// <summary>
		/// Update the average measurent from the originals, the average measured may be incorrect.
		/// </summary>
		/// <param name="name">The name of the new measurement.</param>
        public void UpdateAverage(string name, ICanMeasureConfiguration config)
        {
            if (config.Average == 1)
            {
                // With one repeat, the average is that same reading object, not a new measurement.
                this.Average = this.Originals[0];
            }
            else
            {
                var Orig1 = this.Originals[0];

                var ap = Orig1.Aperture;

                var dic = Orig1.Geometries;
                Single? l = Orig1.InstrumentInfo.BodyTemperature,
                    p = Orig1.InstrumentInfo.PanelTemperature;

                bool calib = Orig1.Calibrated;

                DateTime? instrtime = Orig1.InstrumentInfo.InstrumentTime;

                DateTime? lastcalib = Orig1.InstrumentInfo.LastCalibrated;

                DateTime? calibuntil = Orig1.InstrumentInfo.CalibratedUntil;

                SF600InMeasurement orig; for (int i = 1; i < this.Originals.Length; i++)
                {
                    orig = this.Originals[i];

                    var info = orig.InstrumentInfo;

                    var counter = i + 1;

                    // Running mean: new = old + (x - old) / n. For readings 2, 4 and 9, the first
                    // step with n = 2 gives 2 + (4 - 2) / 2 = 3, and the next with n = 3 gives 3 +
                    // (9 - 3) / 3 = 5, the mean of all three.
                    dic = dic.Add(orig.Geometries.Subtract(dic).Divide(counter));

                    // Lifted nullable arithmetic makes a temperature null once any reading lacks
                    // it, and it stays null from then on.
                    l = l + (info.BodyTemperature - l) / counter;
                    p = p + (info.PanelTemperature - p) / counter;

                    // Timestamps switch to the first uncalibrated reading once one appears.
                    // Otherwise they follow the earliest reading that shares the current
                    // calibration state, so a calibrated reading never replaces an uncalibrated
                    // one.
                    if (calib && !orig.Calibrated)
                    {
                        instrtime = info.InstrumentTime;
                        lastcalib = info.LastCalibrated;
                        calibuntil = info.CalibratedUntil;
                    }
                    else if (calib == orig.Calibrated && info.InstrumentTime < instrtime)
                    {
                        instrtime = info.InstrumentTime;
                        lastcalib = info.LastCalibrated;
                        calibuntil = info.CalibratedUntil;
                    }

                    // The average counts as calibrated only if every reading is.
                    calib &= orig.Calibrated;
                }

                // Geometry values are flattened in dictionary order into the single curve that
                // Create expects.
                var curve = dic.SelectMany(c => c.Value.Select(r => (double)r)).ToArray();

                var info2 = new InstrumentInfo(
                    Orig1.InstrumentInfo.DriverVersions,
                    instrtime, lastcalib, calibuntil,
                    l, p,
                    true);

                // No gloss is passed, so the averaged measurement carries none.
                this.Average = SF600InInstrument.Create(name, Orig1.InstrumentId, calib, curve, ap, null, info2);
            }
        }

		/// <summary>
		/// Returns a list of indexes to the outliers.
		/// </summary>
		public List<int> FindOutliers(ICanMeasureConfiguration config)
		{
			var threshold = ((SF600InConfiguration)config).OutlierThresholds;

			#region Color outliers

			Trace.WriteLine("Outlier detection...", this.Average.InstrumentId);

			var dics = this.Originals.Length;
			var avgxyz = this.Average.Geometries.XYZ(CMF.D65_10);

			var colrs = new List<int>(dics);

			for (int i = 0; i < dics; i++)
			{
				var orig = this.Originals[i];
				var origxyz = orig.Geometries.XYZ(CMF.D65_10);

				// Colour differences are taken per geometry under CMF.D65_10, and the threshold is
				// subtracted from each; a positive remainder means that geometry exceeds the
				// limit.
				var obs = origxyz.dEab(avgxyz);
				var noo = obs.Subtract(threshold.Color);
				// The test is strict, so a difference exactly at the threshold is not an outlier.
				if (noo.Max(d => d.Value) > 0)
				{
					Trace.WriteLine("Outlier detected (color) for measurement #" + (i + 1));
					colrs.Add(i);
				}
			}

			var outliers = colrs;

			#endregion

			return outliers;
		}

		/// <summary>
		/// Find the largest outlier in the measurement result.
		/// </summary>
		/// <param name="config">The measurement configuration.</param>
		/// <returns>Return the index to the largest outlier in the list, or -1 if no outliers exists.</returns>
        public int FindLargestOutlier(ICanMeasureConfiguration config)
        {
            var list = this.FindOutliers(config);

            // With several outliers, the one with the largest Wade distance from the average wins,
            // and a tie keeps the earlier index. Because the search starts at 0, a list whose Wade
            // values are all 0 or less returns -1.
            if (list.Count > 1)
            {
                var ill = CMF.D65_10;
                var orig = 0d;
                var final = -1;
                foreach (var item in list)
                {
                    var val = this.Originals[item].Geometries.XYZ(ill).Wade(this.Average.Geometries.XYZ(ill), SF600InFactory.WadeSF600In);
                    if (val > orig)
                    {
                        orig = val;
                        final = item;
                    }
                }
                return final;
            }
            else if (list.Count > 0)
            {
                return list[0];
            }
            else
            {
                return -1;
            }
        }

		/// <summary>
		/// Tags outliers in the measurement result.
		/// </summary>
		/// <param name="config">The measurement configuration.</param>
        public void TagOutliers(ICanMeasureConfiguration config)
        {
            var list = this.FindOutliers(config);

            if (list.Count == 0)
            {
                return;
            }

            // A single Tag instance is shared by the average and every tagged original.
            var tag = new Tag("Outlier");

            // The average is tagged whenever any outlier exists, but originals are tagged only
            // when config.Originals is set.
            this.Average.Tags.Add(tag);

            if (!config.Originals)
            {
                return;
            }

            foreach (var item in list)
            {
                this.Originals[item].Tags.Add(tag);
            }
        }
	}
}
