/*
 * Holds a fixed number of repeated readings from one instrument, in corrected and uncorrected
 * form, with an optional picture dictionary for each reading. It reduces those readings to
 * averaged measurements and then flags readings that stray from the average. Each average is a
 * running mean of the geometry values, and UpdateAverage also averages temperatures and texture
 * values and picks one reading's calibration and time data. The reading arrays must be filled
 * before the Update methods run. FindOutliers, FindLargestOutlier and TagOutliers all read
 * Average, so UpdateAverage must come first.
 */
using System;
using AN.Drivers.BYK;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Every array here is sized by config.Average, and the averaging loops rely on that length.
	/// Dispose frees the picture bitmaps; the measurement arrays are only dropped.
	/// </summary>
	public class BYKmaciMeasurementResult: IMeasurementResult<BYKmaciMeasurement>, IDisposable
	{
        /// <summary>
        /// Stays null until UpdateAverage runs. When only one reading is configured it is the same
        /// object as Originals[0], not a copy.
        /// </summary>
        public BYKmaciMeasurement Average { get; private set; }
        /// <summary>
        /// The constructor allocates this array with null elements. This class only reads them, so
        /// every slot must be set before averaging or outlier detection.
        /// </summary>
        public BYKmaciMeasurement[] Originals { get; private set; }
        public BYKmaciMeasurement UncorrectedAverage { get; private set; }
        public BYKmaciMeasurement[] UncorrectedOriginals { get; private set; }
        /// <summary>
        /// Null unless config.Pictures was set at construction; otherwise one empty dictionary per
        /// reading.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Drawing.Bitmap>[] Pictures { get; private set; }

		public BYKmaciMeasurementResult(BYKmaciConfiguration config)
		{
			this.Originals = new BYKmaciMeasurement[config.Average];
			this.UncorrectedOriginals = new BYKmaciMeasurement[config.Average];
			if (config.Pictures) 
			{
				this.Pictures = new Dictionary<String, System.Drawing.Bitmap>[config.Average];
				for (int i = 0; i < config.Average; i++)
				{
					this.Pictures[i] = new Dictionary<string, System.Drawing.Bitmap>();
				}
			}
		}

        /// <summary>
        /// After this call, any method that indexes Originals or UncorrectedOriginals will
        /// dereference null.
        /// </summary>
        public void ClearOriginals()
        {
            Originals = null;
            UncorrectedOriginals = null;
        }

		/// <summary>
		/// Pictures is set to null after its bitmaps are disposed, so a second call skips that
		/// step.
		/// </summary>
		public void Dispose()
		{
			if (Pictures != null) 
			{
				PictureSupport.Dispose(Pictures);
				Pictures = null;
			}
			Originals = null;
			UncorrectedOriginals = null;
		}

        /// <summary>
        /// Builds the mean with the running update m = m + (x - m) / (i + 1), which needs no
        /// separate sum. For values 10, 12 and 17 it goes 10, then 11, then 11 + 6/3 = 13, the
        /// plain mean. The loop runs over the array's length, while the single-reading shortcut
        /// checks config.Average.
        /// </summary>
        public void UpdateUncorrectedAverage(String name, BYKmaciConfiguration config)
        {
            if (config.Average == 1)
            {
                UncorrectedAverage = UncorrectedOriginals[0];
                return;
            }
            BYKmaciMeasurement first = UncorrectedOriginals[0];
            var arith = first.Geometries;
            for (int i = 1; i < UncorrectedOriginals.Length; i++)
            {
                var original = UncorrectedOriginals[i];
                arith = arith.Add(original.Geometries.Subtract(arith).Divide(1 + i));
            }
            // Only these six geometry entries, picked by the factory keys, go into the averaged
            // source; any other entries of the mean are dropped.
            var source = BYKmaciFactory.Create(arith[BYKmaciFactory.GeoMin15], arith[BYKmaciFactory.GeoPlus15], arith[BYKmaciFactory.Geo25], arith[BYKmaciFactory.Geo45], arith[BYKmaciFactory.Geo75], arith[BYKmaciFactory.Geo110]);
            // The averaged uncorrected result gets the " Uncorrected" suffix and a calibrated flag
            // of true, whatever the readings reported.
            UncorrectedAverage = new BYKmaciMeasurement(name + " Uncorrected", first.InstrumentId, true, source, null, null);
        }

        /// <summary>
        /// Uses the same running mean as UpdateUncorrectedAverage for the geometries, both
        /// temperatures and, when Texture is on, every texture value. Temperatures use lifted
        /// nullable arithmetic, so one reading with a null temperature makes that average null from
        /// then on.
        /// </summary>
        public void UpdateAverage(String name, ICanMeasureConfiguration config)
        {
            if (config.Average == 1)
            {
                Average = Originals[0];
                return;
            }

            BYKmaciMeasurement first = Originals[0];
            GeometriesBase<R> arith = first.Geometries;
            // The temperatures and time fields start from the first reading; the loop from index 1
            // folds in the rest.
            float? bodyTemp = first.InstrumentInfo.BodyTemperature;
            float? panelTemp = first.InstrumentInfo.PanelTemperature;
            bool calibratied = first.Calibrated;
            DateTime? time = first.InstrumentInfo.InstrumentTime;
            DateTime? lastCalibrated = first.InstrumentInfo.LastCalibrated;
            DateTime? calibratedUntil = first.InstrumentInfo.CalibratedUntil;

            // Init Texture
            float? graininess = 0F;
            float? intEmission = 0F;
            float? sparklingArea15 = 0F;
            float? sparkingGrade15 = 0F;
            float? sparkIntensity15 = 0F;
            float? sparkArea45 = 0F;
            float? sparkGrade45 = 0F;
            float? sparkIntensity45 = 0F;
            float? sparkArea75 = 0F;
            float? sparkGrade75 = 0F;
            float? sparkIntensity75 = 0F;
            float? diffuseCoarseness = 0F;
            float? coarseness = 0F;
            float? glints25 = 0F;
            float? glints45 = 0F;
            float? glints75 = 0F;

            if (config.Texture)
            {
                // Missing texture values become NaN, and NaN carries through the running mean. One
                // missing value in any reading makes that averaged value NaN.
                diffuseCoarseness = first.DiffuseCoarseness.GetValueOrDefault(float.NaN);
                coarseness = first.Coarseness.GetValueOrDefault(float.NaN);
                glints25 = first.Glints25.GetValueOrDefault(float.NaN);
                glints45 = first.Glints45.GetValueOrDefault(float.NaN);
                glints75 = first.Glints75.GetValueOrDefault(float.NaN);
                graininess = first.Graininess.GetValueOrDefault(float.NaN);
                intEmission = first.IntEmission.GetValueOrDefault(float.NaN);
                sparklingArea15 = first.SparklingArea15.GetValueOrDefault(float.NaN);
                sparkingGrade15 = first.SparklingGrade15.GetValueOrDefault(float.NaN);
                sparkIntensity15 = first.SparklingIntensity15.GetValueOrDefault(float.NaN);
                sparkArea45 = first.SparklingArea45.GetValueOrDefault(float.NaN);
                sparkGrade45 = first.SparklingGrade45.GetValueOrDefault(float.NaN);
                sparkIntensity45 = first.SparklingIntensity45.GetValueOrDefault(float.NaN);
                sparkArea75 = first.SparklingArea75.GetValueOrDefault(float.NaN);
                sparkGrade75 = first.SparklingGrade75.GetValueOrDefault(float.NaN);
                sparkIntensity75 = first.SparklingIntensity75.GetValueOrDefault(float.NaN);
            }

            // Init pictures

            String[] images8 = null;
            String[] images15 = null;
            String[] images45 = null;
            String[] images75 = null;
            if (config.Pictures)
            {
                images8 = new String[Originals.Length];
                images15 = new String[Originals.Length];
                images45 = new String[Originals.Length];
                images75 = new String[Originals.Length];
                images8[0] = first.ImageDiffuse8 ?? String.Empty;
                images15[0] = first.Image15 ?? String.Empty;
                images45[0] = first.Image45 ?? String.Empty;
                images75[0] = first.Image75 ?? String.Empty;
            }
            for (int i = 1; i < Originals.Length; i++) 
			{
				var original = Originals[i];
                var instrumentInfo = original.InstrumentInfo;
				// Same running-mean step as UpdateUncorrectedAverage, here for the corrected
				// geometries.
				arith = arith.Add(original.Geometries.Subtract(arith).Divide(1 + i));

                bodyTemp = bodyTemp + ((instrumentInfo.BodyTemperature - bodyTemp) / (1 + i));
                panelTemp = panelTemp + ((instrumentInfo.PanelTemperature - panelTemp) / (1 + i));
                // Picks whose time and calibration dates describe the average. An uncalibrated
                // reading replaces a calibrated choice, and among readings of equal status the
                // earliest InstrumentTime wins. A comparison with a null time is false, so a
                // reading with no time never replaces the choice through the second clause.
                if ((calibratied && !original.Calibrated) || (calibratied == original.Calibrated && (instrumentInfo.InstrumentTime < time)))
                {
                    time = instrumentInfo.InstrumentTime;
                    lastCalibrated = instrumentInfo.LastCalibrated;
                    calibratedUntil = instrumentInfo.CalibratedUntil;
                }
                // The average counts as calibrated only if every reading was.
                calibratied &= original.Calibrated;

                if (config.Texture)
                {
                    diffuseCoarseness = diffuseCoarseness + ((original.DiffuseCoarseness.GetValueOrDefault(float.NaN) - diffuseCoarseness) / (1 + i));
                    coarseness = coarseness + ((original.Coarseness.GetValueOrDefault(float.NaN) - coarseness) / (1 + i));
                    glints25 = glints25 + ((original.Glints25.GetValueOrDefault(float.NaN) - glints25) / (1 + i));
                    glints45 = glints45 + ((original.Glints45.GetValueOrDefault(float.NaN) - glints45) / (1 + i));
                    glints75 = glints75 + ((original.Glints75.GetValueOrDefault(float.NaN) - glints75) / (1 + i));
                    graininess = graininess + ((original.Graininess.GetValueOrDefault(float.NaN) - graininess) / (1 + i));
                    intEmission = intEmission + ((original.IntEmission.GetValueOrDefault(float.NaN) - intEmission) / (1 + i));
                    sparklingArea15 = sparklingArea15 + ((original.SparklingArea15.GetValueOrDefault(float.NaN) - sparklingArea15) / (1 + i));
                    sparkingGrade15 = sparkingGrade15 + ((original.SparklingGrade15.GetValueOrDefault(float.NaN) - sparkingGrade15) / (1 + i));
                    sparkIntensity15 = sparkIntensity15 + ((original.SparklingIntensity15.GetValueOrDefault(float.NaN) - sparkIntensity15) / (1 + i));
                    sparkArea45 = sparkArea45 + ((original.SparklingArea45.GetValueOrDefault(float.NaN) - sparkArea45) / (1 + i));
                    sparkGrade45 = sparkGrade45 + ((original.SparklingGrade45.GetValueOrDefault(float.NaN) - sparkGrade45) / (1 + i));
                    sparkIntensity45 = sparkIntensity45 + ((original.SparklingIntensity45.GetValueOrDefault(float.NaN) - sparkIntensity45) / (1 + i));
                    sparkArea75 = sparkArea75 + ((original.SparklingArea75.GetValueOrDefault(float.NaN) - sparkArea75) / (1 + i));
                    sparkGrade75 = sparkGrade75 + ((original.SparklingGrade75.GetValueOrDefault(float.NaN) - sparkGrade75) / (1 + i));
                    sparkIntensity75 = sparkIntensity75 + ((original.SparklingIntensity75.GetValueOrDefault(float.NaN) - sparkIntensity75) / (1 + i));
                }
                if (config.Pictures)
                {
                    images8[i] = original.ImageDiffuse8 ?? String.Empty;
                    images15[i] = original.Image15 ?? String.Empty;
                    images45[i] = original.Image45 ?? String.Empty;
                    images75[i] = original.Image75 ?? String.Empty;
                }
            }
            // Driver versions come from the first reading; the other fields are the ones chosen or
            // averaged above.
            var instrumentInfoAvg = new InstrumentInfo(first.InstrumentInfo.DriverVersions, time, lastCalibrated, calibratedUntil, bodyTemp, panelTemp, true);
            var source = BYKmaciFactory.Create(arith[BYKmaciFactory.GeoMin15], arith[BYKmaciFactory.GeoPlus15], arith[BYKmaciFactory.Geo25], arith[BYKmaciFactory.Geo45], arith[BYKmaciFactory.Geo75], arith[BYKmaciFactory.Geo110]);
            if (config.Texture)
            {
                // Texture data is taken from the first reading alone, not averaged.
                Average = new BYKmaciMeasurement(name, first.InstrumentId, calibratied, source, diffuseCoarseness, coarseness, glints25, glints45, glints75, 
                                                        graininess, sparkingGrade15, sparkIntensity15, sparklingArea15, sparkGrade45, sparkIntensity45, sparkArea45, 
                                                        sparkGrade75, sparkIntensity75, sparkArea75, intEmission, first.ImagesPath, 
                                                        config.Pictures ? String.Join("|", images8) : null, config.Pictures ? String.Join("|", images15) : null, 
                                                        config.Pictures ? String.Join("|", images45) : null, config.Pictures ? String.Join("|", images75) : null,
                                                        !config.Texture ? null : first.TextureData, 
                                                        null, instrumentInfoAvg);
            }
            else
            {
                // With Texture off, every texture value is passed as null and no texture data is
                // attached.
                Average = new BYKmaciMeasurement(name, first.InstrumentId, calibratied, source, null, null, null, null, null, null, null, null, null, null, null, null, null, null, 
                                                    null, null, first.ImagesPath, 
                                                    config.Pictures ? String.Join("|", images8) : null, config.Pictures ? String.Join("|", images15) : null, 
                                                    config.Pictures ? String.Join("|", images45) : null, config.Pictures ? String.Join("|", images75) : null,
                                                    !config.Texture ? null : first.TextureData, 
                                                    null, instrumentInfoAvg);
            }
        }

		/// <summary>
		/// Needs Average to be set and config to be a BYKmaciConfiguration; the cast throws for any
		/// other type. Returns zero-based indexes, while the trace text numbers readings from 1.
		/// </summary>
		public List<int> FindOutliers(ICanMeasureConfiguration config)
		{
			var thresholds = ((BYKmaciConfiguration)config).OutlierThresholds;
			Trace.WriteLineIf(true, "Outlier detection...", Average.InstrumentId);

			// Color
			var avgXYZ = Average.Geometries.XYZ(CMF.D65_10);
			var list = new List<int>(Originals.Length);
			for (int i = 0; i < Originals.Length; i++) 
			{
				var target = Originals[i];
				// Each color difference is reduced by the color threshold, and the reading is
				// flagged when the largest remainder is positive. With a threshold of 1.0,
				// differences 0.4 and 1.3 give -0.6 and 0.3, so the reading is flagged.
				if (target.Geometries.XYZ(CMF.D65_10).dEab(avgXYZ).Subtract(thresholds.Color).Max(d => d.Value) > 0) {
					Trace.WriteLineIf(true, "Outlier detected (color) for measurement #" + (i + 1));
					list.Add(i);
				} else if (config.Texture) {
					// Flags the reading if any one texture difference exceeds its own threshold. A
					// NaN on either side makes that comparison false, so missing texture values
					// never flag a reading.
					if ((Math.Abs(this.Average.Graininess.GetValueOrDefault(float.NaN) - target.Graininess.GetValueOrDefault(float.NaN)) > thresholds.Graininess) ||
						(Math.Abs(this.Average.IntEmission.GetValueOrDefault(float.NaN) - target.IntEmission.GetValueOrDefault(float.NaN)) > thresholds.IntEmission) ||
						(Math.Abs(this.Average.SparklingArea15.GetValueOrDefault(float.NaN) - target.SparklingArea15.GetValueOrDefault(float.NaN)) > thresholds.SparklingArea15) ||
						(Math.Abs(this.Average.SparklingArea45.GetValueOrDefault(float.NaN) - target.SparklingArea45.GetValueOrDefault(float.NaN)) > thresholds.SparklingArea45) ||
						(Math.Abs(this.Average.SparklingArea75.GetValueOrDefault(float.NaN) - target.SparklingArea75.GetValueOrDefault(float.NaN)) > thresholds.SparklingArea75) ||
						(Math.Abs(this.Average.SparklingGrade15.GetValueOrDefault(float.NaN) - target.SparklingGrade15.GetValueOrDefault(float.NaN)) > thresholds.SparklingGrade15) ||
						(Math.Abs(this.Average.SparklingGrade45.GetValueOrDefault(float.NaN) - target.SparklingGrade45.GetValueOrDefault(float.NaN)) > thresholds.SparklingGrade45) ||
						(Math.Abs(this.Average.SparklingGrade75.GetValueOrDefault(float.NaN) - target.SparklingGrade75.GetValueOrDefault(float.NaN)) > thresholds.SparklingGrade75) ||
						(Math.Abs(this.Average.SparklingIntensity15.GetValueOrDefault(float.NaN) - target.SparklingIntensity15.GetValueOrDefault(float.NaN)) > thresholds.SparklingIntensity15) ||
						(Math.Abs(this.Average.SparklingIntensity45.GetValueOrDefault(float.NaN) - target.SparklingIntensity45.GetValueOrDefault(float.NaN)) > thresholds.SparklingIntensity45) ||
						(Math.Abs(this.Average.SparklingIntensity75.GetValueOrDefault(float.NaN) - target.SparklingIntensity75.GetValueOrDefault(float.NaN)) > thresholds.SparklingIntensity75) ||
						(Math.Abs(this.Average.Coarseness.GetValueOrDefault(float.NaN) - target.Coarseness.GetValueOrDefault(float.NaN)) > thresholds.Coarseness) ||
						(Math.Abs(this.Average.DiffuseCoarseness.GetValueOrDefault(float.NaN) - target.DiffuseCoarseness.GetValueOrDefault(float.NaN)) > thresholds.DiffuseCoarseness) ||
						(Math.Abs(this.Average.Glints25.GetValueOrDefault(float.NaN) - target.Glints25.GetValueOrDefault(float.NaN)) > thresholds.Glints25) ||
						(Math.Abs(this.Average.Glints45.GetValueOrDefault(float.NaN) - target.Glints45.GetValueOrDefault(float.NaN)) > thresholds.Glints45) ||
						(Math.Abs(this.Average.Glints75.GetValueOrDefault(float.NaN) - target.Glints75.GetValueOrDefault(float.NaN)) > thresholds.Glints75))
					{
						Trace.WriteLineIf(true, "Outlier detected (texture) for measurement #" + (i + 1));
						list.Add(i);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Returns -1 when no reading is flagged, and the only index when one is. With several, it
		/// returns the flagged reading with the largest Wade2008 distance from the average.
		/// </summary>
		public int FindLargestOutlier(ICanMeasureConfiguration config)
		{
			var list = FindOutliers(config);
			if (list.Count > 1)
			{
				var observer = CMF.D65_10;
				// The maximum starts at 0 and only a strictly larger distance replaces it. If no
				// flagged reading has a positive distance, the result stays -1.
				double wadeMax = 0;
				int iWadeMax = -1;
				foreach (var i in list)
				{
					// The average's XYZ is computed again on every pass; it does not change
					// between passes.
					var wade2008 = Originals[i].Geometries.XYZ(observer).Wade(Average.Geometries.XYZ(observer), BYKmaciFactory.Wade2008);
					if (wade2008 > wadeMax)
					{
						wadeMax = wade2008;
						iWadeMax = i;
					}
				}
				return iWadeMax;
			}
			else if (list.Count != 0) 
			{
				return list[0];
			}
			return -1;
		}
		/// <summary>
		/// Tags the average when any reading is flagged. The flagged originals are tagged too only
		/// if config.Originals is set. All of them share one Tag instance.
		/// </summary>
		public void TagOutliers(ICanMeasureConfiguration config)
		{
			var outliers = FindOutliers(config);
			if (outliers.Count == 0)
			{
				return;
			}
			var outlierTag = new Tag("Outlier");
			Average.Tags.Add(outlierTag);			
			if (!config.Originals)
			{
				return;
			}
			foreach (var outlier in outliers)
			{
				Originals[outlier].Tags.Add(outlierTag);
			}
		}
    }
}
