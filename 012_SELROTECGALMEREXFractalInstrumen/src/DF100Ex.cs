using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Represents various supported measurement outputs of the DF100Ex instrument.
    /// </summary>
    public class DF100ExMeasurementResult : IMeasurementResult<DF100ExMeasurement>, IDisposable
    {
        /// <summary>
        /// Initialzes the measurement result.
        /// </summary>
        /// <param name="config">Provides the configuration for instrument</param>
        public DF100ExMeasurementResult( ICanMeasureConfiguration config )
        {
            // The array length follows the configured number of readings, so UpdateAverage and the
            // outlier methods assume it has been filled with exactly that many measurements.
            Originals = new DF100ExMeasurement[config.Average];
        }

        /// <summary>
        /// Returnsthe calculated average <see cref="Measurement"/> of all measurements.
        /// </summary>
        public DF100ExMeasurement Average
        {
            get;private set;
        }

        /// <summary>
        /// Returns the individual measurements that make up the <see cref="Average"/>.
        /// </summary>
        public DF100ExMeasurement[] Originals
        {
            get;private set;
        }

        /// <summary>
        /// Provides the optionally captured pictures.
        /// </summary>
        public Dictionary<string, System.Drawing.Bitmap>[] Pictures
        {
            get; private set;
        }

        /// <summary>
        /// Clears the individual measurements that make up the result.
        /// </summary>
        public void ClearOriginals()
        {
            Originals = null;
        }

        /// <summary>
        /// Cleans up the memoery used by the individual measurements.
        /// </summary>
        public void Dispose()
        {
            Originals = null;
        }

        /// <summary>
        /// Updates the avaerage measurement using the individual measurements.
        /// </summary>
        public void UpdateAverage( string name,ICanMeasureConfiguration config )
        {
            // A single reading is used as the average as is, without building a new measurement or
            // combined instrument info.
            if( config.Average == 1 )
            {
                Average = Originals[0];
                return;
            }

            // Calculate average curve 
            var insId = Originals[0].Aperture;
            // Index zero seeds every running value and the loop starts at one, so at least one
            // original must be present.
            var avgCurve = Originals[0].Geometries;
            var avgBodyT = Originals[0].InstrumentInfo.BodyTemperature;
            var avgPanT = Originals[0].InstrumentInfo.PanelTemperature;
            var calibrated = Originals[0].Calibrated;
            var instrumentTime = Originals[0].InstrumentInfo.InstrumentTime;
            var lastCalibrated = Originals[0].InstrumentInfo.LastCalibrated;
            var calibratedUntil = Originals[0].InstrumentInfo.CalibratedUntil;

            // Skip first.
            for( var i = 1; i < Originals.Length; calibrated = calibrated && Originals[i].Calibrated, i++ )
            {
                var curve = Originals[i];
                var dic = curve.InstrumentInfo;
                // Incremental mean: the new average is old plus (value minus old) divided by the
                // count, e.g. 20 then 22 gives 20 + 2/2 = 21.
                var divisor = i + 1;

                // Diff curve / divisior it to average
                avgCurve = avgCurve.Add( curve.Geometries.Subtract( avgCurve ).Divide( divisor ) );
                avgBodyT += (dic.BodyTemperature - avgBodyT) / divisor;
                avgPanT += (dic.PanelTemperature - avgPanT) / divisor;

                // Keep track of the instrument time and the calibration dates.
                if( !calibrated || curve.Calibrated )
                {
                    // A calibrated reading never replaces the dates once the running flag has
                    // turned false.
                    if( calibrated != curve.Calibrated )
                        continue;

                    // Written as a negated less-than so equal times keep the reading already
                    // chosen.
                    if( !( dic.InstrumentTime < instrumentTime ) )
                        continue;
                }

                instrumentTime = dic.InstrumentTime;
                lastCalibrated = dic.LastCalibrated;
                calibratedUntil = dic.CalibratedUntil;
            }
            // The averaged geometries are flattened back into one value array in dictionary order,
            // which Create expects as the curve.
            var texL = avgCurve.SelectMany( c => c.Value.Select( r => r ) ).ToArray();

            // Create combined info
            var info = new Data.InstrumentInfo( Originals[0].InstrumentInfo.DriverVersions,
                instrumentTime,
                lastCalibrated,
                calibratedUntil,
                avgBodyT,
                avgPanT,
                true );

            // Create average measurement
            Average = DF100ExInstrument.Create( name,Originals[0].InstrumentId,
                calibrated,texL,insId,info:info );
        }

        /// <summary>
        /// Finds and tags outliers in a multiple measurement process.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public List<int> FindOutliers( ICanMeasureConfiguration config )
        {
            // The cast requires the configuration to be a DF100ExConfiguration; any other type
            // throws here.
            var outlierThreshold = ( (DF100ExConfiguration)config ).OutlierThresholds;

            // Average must already be set by UpdateAverage, or this dereference fails.
            System.Diagnostics.Trace.WriteLine( "Outlier detection...",Average.InstrumentId );

            // Convert average to XYZ (color) for comparison
            var avgXYZ = Average.Geometries.XYZ( CMF.D65_10 );

            // Create a container for the possible outliers
            var outlierPossible = new List<int>( Originals.Length );

            // Compare individual measurements for possible outliers
            for( var i = 0; i < Originals.Length; i++ )
            {
                var curve = Originals[i];

                // Convert individual measurement to XYZ (color) 
                var curveXYZ = curve.Geometries.XYZ( CMF.D65_10 );

                // Calculate the colors deltaAB between the Average and individual measurement
                var dEab = curveXYZ.dEab( avgXYZ );

                // Each colour difference is reduced by its threshold, so a positive remainder
                // means that value exceeds the limit.
                var color = dEab.Subtract( outlierThreshold.Color );

                // Is one of measurement at tolerance and ignore spectrum and texture
                if( color.Max( d => d.Value ) > 0 )
                {
                    System.Diagnostics.Trace.WriteLine( "Outlier detected (color) for measurement #" + ( i + 1 ) );
                    outlierPossible.Add( i );
                }

            }
            // Indices are zero based into Originals, in ascending order; an empty list means no
            // outliers.
            return outlierPossible;
        }

        /// <summary>
        /// Finds the largest outlier using a weighted comparison.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public int FindLargestOutlier( ICanMeasureConfiguration config )
        {
            var olp = FindOutliers( config );
            // With none or one candidate no weighting is needed; -1 signals that no outlier
            // exists.
            if( olp.Count <= 1 )
                return olp.Count == 0 ? -1 : olp[0];

            // Get light source
            var illuminant = CMF.D65_10;

            // Keep track of the largest outlier
            var largestValue = 0d;
            var largestOutlier = -1;

            // Compare the outliers with the average using weighted comparison 
            foreach( var o in olp )
            {
                var deltao = Originals[o].Geometries.XYZ( illuminant )
                    .Wade( Average.Geometries.XYZ( illuminant ),
                        DF100ExFactory.WadeDF100Ex );

                // Strictly greater, so on a tie the earlier index stays, and a Wade value of zero
                // or less never gets picked.
                if( !( deltao > largestValue ) )
                    continue;

                largestValue = deltao;
                largestOutlier = o;
            }
            // Return largeste found outlier
            return largestOutlier;
        }

        /// <summary>
        /// Tags possible outliers using <see cref="FindOutliers(ICanMeasureConfiguration)"/>
        /// </summary>
        /// <param name="config"></param>
        public void TagOutliers( ICanMeasureConfiguration config )
        {
            var olp = FindOutliers( config );
            if( olp.Count == 0 )
                return;

            var outlierTag = new Tag( "Outlier" );
            // The same tag instance is shared by the average and every tagged original.
            Average.Tags.Add( outlierTag );

            // Individual readings are tagged only when the configuration keeps originals.
            if( !config.Originals )
                return;

            foreach( var o in olp )
                Originals[o].Tags.Add( outlierTag );
        }
    }

    public class DF100ExOutlierThresholds
    {
        /// <summary>Gets the <see cref="DF100ExOutlierThresholds"/>  information.</summary>
        /// <value>The <see cref="DF100ExOutlierThresholds"/>  information.</value>
        public static DF100ExOutlierThresholds Default { get { return @default; } }

        private static readonly DF100ExOutlierThresholds @default = new DF100ExOutlierThresholds();

        /// <summary>
        /// Gets the instruments color delta threshold.
        /// </summary>
        public DF100Ex<double> Color { get { return _color; } }
        /// <summary>
        /// Every component of the colour threshold is 0.8, shared by all configurations through
        /// Default.
        /// </summary>
        private readonly DF100Ex<double> _color = DF100ExFactory.Create( 0.8 );
    }
}
