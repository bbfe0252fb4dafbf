/*
 * Collects repeated AM3 readings of one sample, averages them and flags readings that stray from
 * the average. The constructor sizes Originals, and the optional per-reading picture maps, from
 * the configured repeat count, and the slots are filled afterwards. UpdateAverage then builds
 * Average. FindOutliers, FindLargestOutlier and TagOutliers compare each original against that
 * Average, so UpdateAverage must run before them.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
   using System;
   using System.Collections.Generic;
   using System.Drawing;
   using System.Diagnostics;
   using System.Linq;
   using Extensions;

   /// <summary>
   /// AM3 measurement result.
   /// </summary>
   /// <seealso cref="SELROTEC.GALMEREX.Fractal.IMeasurementResult&lt;SELROTEC.GALMEREX.Fractal.Instruments.AM3Measurement&gt;" />
   /// <seealso cref="System.IDisposable" />
   public class AM3MeasurementResult : IMeasurementResult<AM3Measurement>, IDisposable
   {
      /// <summary>
      /// Gets the measurement.
      /// </summary>
      /// <value>
      /// The measurement.
      /// </value>
      public AM3Measurement Average { get; private set; }

      /// <summary>
      /// Gets the original results of each measurement before averaging.
      /// </summary>
      /// <value>
      /// The measurement.
      /// </value>
      public AM3Measurement[] Originals { get; private set; }

      /// <summary>
      /// Gets the pictures.
      /// </summary>
      /// <value>
      /// The pictures.
      /// </value>
      public Dictionary<string, Bitmap>[] Pictures { get; private set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="AM3MeasurementResult"/> class.
      /// </summary>
      /// <param name="config">The AM3 configuration.</param>
      public AM3MeasurementResult(AM3Configuration config)
      {
         // There is one slot per repeated reading, and every slot starts null. Each must hold a
         // measurement before averaging.
         this.Originals = new AM3Measurement[config.Average];
         // Pictures stays null when pictures are off, so callers must check it.
         if (config.Pictures)
         {
            this.Pictures = new Dictionary<string, Bitmap>[config.Average];
            for (var i = 0; i < config.Average; i++)
            {
               this.Pictures[i] = new Dictionary<string, Bitmap>();
            }
         }
      }

      /// <summary>
      /// Call this only after averaging and outlier work, since those methods index Originals.
      /// </summary>
      public void ClearOriginals()
      {
         this.Originals = null;
      }

      #region IDisposable Members

      /// <summary>
      /// Releases unmanaged and, optionally, managed resources.
      /// </summary>
      public void Dispose()
      {
         this.Originals = null;
      }

      #endregion

      /// <summary>
      /// Sets the measurement property to the average of all other measurements.
      /// </summary>
      public void UpdateAverage(string name, ICanMeasureConfiguration config)
      {
         // A single reading becomes the average itself, and no new instrument info is built.
         if (config.Average == 1)
         {
            this.Average = this.Originals[0];
            return;
         }

         var ma = this.Originals[0];

         // The running values start from the first reading. Fields that are not averaged below,
         // such as gloss, driver versions and instrument id, are taken from that reading alone.
         var g = ma.Geometries;
         float? bodyTemperature = ma.InstrumentInfo.BodyTemperature, panelTemperature = ma.InstrumentInfo.PanelTemperature;
         var calibrated = ma.Calibrated;
         var instrumentTime = ma.InstrumentInfo.InstrumentTime;
         var lastCalibrated = ma.InstrumentInfo.LastCalibrated;
         var calibratedUntil = ma.InstrumentInfo.CalibratedUntil;

         for (var i = 1; i < this.Originals.Length; i++)
         {
            var m = this.Originals[i];
            var info = m.InstrumentInfo;

            // https://en.wikipedia.org/wiki/Moving_average#Cumulative_moving_average
            var sampleNumber = i + 1;
            // This is a cumulative moving average: avg_n = avg_(n-1) + (x_n - avg_(n-1)) / n. For
            // readings 2 then 4, n = 2 gives 2 + (4 - 2) / 2 = 3.
            g = g.Add(m.Geometries.Subtract(g).Divide(sampleNumber));

            var t = bodyTemperature;
            var t_i = info.BodyTemperature;
            // The same running mean works on nullable values, so one null temperature makes the
            // result null from then on.
            bodyTemperature = t + (t_i - t) / sampleNumber;

            t = panelTemperature;
            t_i = info.PanelTemperature;
            panelTemperature = t + (t_i - t) / sampleNumber;

            // Combine the calibration status and keep the times that belong to it.

            var wasCalibrated = calibrated;
            // The average counts as calibrated only if every reading was.
            calibrated &= m.Calibrated;

            // Once the combined status is uncalibrated, a later calibrated reading cannot supply
            // the times.
            if (!wasCalibrated && m.Calibrated)
            {
               continue;
            }

            // When the status matches, only an earlier instrument time replaces the kept one. A
            // reading that turns the status uncalibrated always takes over. So the kept times come
            // from the earliest reading whose status matches the combined status.
            if (wasCalibrated == m.Calibrated && !(info.InstrumentTime < instrumentTime))
            {
               continue;
            }

            instrumentTime = info.InstrumentTime;
            lastCalibrated = info.LastCalibrated;
            calibratedUntil = info.CalibratedUntil;
         }

         var deviceInfo = new Data.InstrumentInfo(ma.InstrumentInfo.DriverVersions, instrumentTime, lastCalibrated, calibratedUntil, bodyTemperature, panelTemperature, true);
         this.Average = new AM3Measurement(name, ma.InstrumentId, calibrated, AM3Factory.Create(g[AM3Factory.Geo25], g[AM3Factory.Geo45], g[AM3Factory.Geo110]), ma.Gloss, deviceInfo);
      }

      /// <summary>
      /// Finds AM3 measurements outlying the average.
      /// </summary>
      /// <returns>
      /// The indexes of the outlying measurements.
      /// </returns>
      public List<int> FindOutliers(ICanMeasureConfiguration config)
      {
         // This throws InvalidCastException if config is not an AM3Configuration.
         var th = ((AM3Configuration)config).OutlierThresholds;

         Trace.WriteLineIf(Tracing.Switch.TraceInfo, "Outlier detection...", this.Average.InstrumentId);

         var q = this.Average.Geometries.XYZ(CMF.D65_10);
         var r = new List<int>(this.Originals.Length);
         for (var i = 0; i < this.Originals.Length; i++)
         {
            // For each geometry, this is the CIELAB difference from the average minus that
            // geometry's threshold. For example, a threshold of 0.4 and a difference of 0.5 leave
            // 0.1.
            var e = this.Originals[i].Geometries.XYZ(CMF.D65_10).dEab(q).Subtract(th.Color);
            // A reading is an outlier when any single geometry exceeds its threshold.
            if (e.Max(d => d.Value) > 0)
            {
               Trace.WriteLineIf(Tracing.Switch.TraceInfo, $"Outlier detected (color) for measurement #{i + 1}");
               r.Add(i);
            }
         }
         return r;
      }

      public int FindLargestOutlier(ICanMeasureConfiguration config)
      {
         var outliers = this.FindOutliers(config);
         if (outliers.Count == 0)
         {
            return -1;
         }
         if (outliers.Count == 1)
         {
            return outliers[0];
         }

         // Several outliers are ranked by the Wade difference with Wade2008 parameters, not by the
         // dEab used for detection. If no difference exceeds zero, the result stays -1.
         var cmf = CMF.D65_10;
         var avgXyz = this.Average.Geometries.XYZ(cmf);
         double max = 0;
         var maxIx = -1;
         foreach (var i in outliers)
         {
            var dE = this.Originals[i].Geometries.XYZ(cmf).Wade(avgXyz, AM3Factory.Wade2008);
            if (dE > max)
            {
               max = dE;
               maxIx = i;
            }
         }

         return maxIx;
      }

      /// <summary>
      /// Tag outlying AM3 measurements.
      /// </summary>
      public void TagOutliers(ICanMeasureConfiguration config)
      {
         var outliers = this.FindOutliers(config);
         if (outliers.Count == 0)
         {
            return;
         }

         // One shared tag instance goes on the average. If the configuration keeps originals, the
         // same instance also goes on each outlying original.
         var tag = new Data.Tag("Outlier");

         this.Average.Tags.Add(tag);
         if (!config.Originals)
         {
            return;
         }

         foreach (var i in outliers)
         {
            this.Originals[i].Tags.Add(tag);
         }
      }
   }
}
