/*
 * Collects one SF600 measurement per reading, merges them into an averaged measurement, and flags
 * readings whose color lies too far from it. UpdateAverage must run first, because the outlier
 * methods read Average. All of them need Originals, which ClearOriginals and Dispose drop.
 */
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using SELROTEC.GALMEREX.Fractal.Extensions;
using Geometry = SELROTEC.GALMEREX.Fractal.Geometry;
using Geometries = SELROTEC.GALMEREX.Fractal.Geometries<double>;
using Trace= System.Diagnostics.Trace;

using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class SF600ExMeasurementResult
		: IMeasurementResult<SF600ExMeasurement>
	{
		public SF600ExMeasurementResult( ICanMeasureConfiguration config )
		{
			// One slot per reading, sized by config.Average. UpdateAverage reads every slot, so
			// each must be filled before it runs.
			this.Originals = new SF600ExMeasurement[config.Average];
		}

		public SF600ExMeasurement Average
		{
			get;
			private set;
		}

		public SF600ExMeasurement[] Originals
		{
			get;
			private set;
		}

		public Dictionary<string, Bitmap>[] Pictures
		{
			get;
			private set;
		}

		public void ClearOriginals()
		{
			this.Originals = null;
		}

		public void Dispose()
		{
			this.Originals = null;
		}

		public void UpdateAverage(string name, ICanMeasureConfiguration config)
		{
			// With a single reading, Average is that same object.
			if ( config.Average == 1 )
			{
				this.Average = Originals[0];
				return;
			}

			var first = Originals[0];
			var aperture= first.Aperture;
			var geoSum = first.Geometries;
			var temp1 = first.InstrumentInfo.BodyTemperature;
			var temp2 = first.InstrumentInfo.PanelTemperature;
			var cal = first.Calibrated;
			var tstamp = first.InstrumentInfo.InstrumentTime;
			var lcal = first.InstrumentInfo.LastCalibrated;
			var cuntil = first.InstrumentInfo.CalibratedUntil;
			// The cal update runs after each body, so inside the body cal covers only earlier
			// readings; once false, it stays false.
			for ( var i = 1; i < Originals.Length; cal &= Originals[i].Calibrated, i++ )
			{
				var current = Originals[i];
				var info = current.InstrumentInfo;
				var count = i + 1;

				// Running mean, mean += (x − mean) / count. For values 10, 20 and 30 this gives 15
				// after the second and 20 after the third.
				geoSum = geoSum.Add( current.Geometries.Subtract( geoSum ).Divide( count ) );
				temp1 = temp1 + ( ( info.BodyTemperature - temp1 ) / count );
				temp2 = temp2 + ( ( info.PanelTemperature - temp2 ) / count );

				// The first uncalibrated reading after calibrated ones replaces the timestamp and
				// calibration dates; among readings with equal status the earliest instrument time
				// is kept.
				if ( !cal || current.Calibrated )
				{
					if ( cal != current.Calibrated )
						continue;
					if ( !( info.InstrumentTime < tstamp ) )
						continue;
				}

				tstamp = info.InstrumentTime;
				lcal = info.LastCalibrated;
				cuntil = info.CalibratedUntil;
			}
			// Flattens every geometry's values, in enumeration order, into the single curve that
			// Create turns back into a measurement.
			var curve = geoSum
							.SelectMany( c => ( c.Value.Select( r => r ) ) )
							.ToArray();

			var instrInfo = new InstrumentInfo(first.InstrumentInfo.DriverVersions, tstamp, lcal, cuntil, temp1, temp2, true);
			this.Average = SF600ExInstrument.Create( name, first.InstrumentId, cal, curve, aperture, null, instrInfo);
		}

		public List<int> FindOutliers( ICanMeasureConfiguration config )
		{
			// The cast throws if the configuration is not an SF600ExConfiguration.
			SF600ExOutlierThresholds thresholds= ((SF600ExConfiguration)config).OutlierThresholds;
			Trace.WriteLine( "Outlier detection...", this.Average.InstrumentId );

			var cmf= CMF.D65_10;
			var xyz = this.Average.Geometries.XYZ( cmf );

			var outliers = new List<int>( this.Originals.Length );
			for ( var i = 0; i < Originals.Length; i++ )
			{
				var original = Originals[i];
				var xyzOriginal = original.Geometries.XYZ( cmf );

				var de = xyzOriginal.dEab( xyz );
				// A positive difference means some geometry's color difference exceeds its limit;
				// for example, 1.1 against 0.8 leaves 0.3 and marks the reading.
				var diffs= de.Subtract( thresholds.Color );

				var max = diffs.Max( d => d.Value );
				if ( max > 0 )
				{
					Trace.WriteLine( "Outlier detected (color) for measurement #" + ( i + 1 ) );
					outliers.Add( i );
				}
			}

			return outliers;
		}

		public int FindLargestOutlier( ICanMeasureConfiguration config )
		{
			var outliers = this.FindOutliers( config );
			// Returns -1 when there are no outliers, and the only index, without computing
			// distances, when there is one.
			if ( outliers.Count == 0 )
				return -1;
			if ( outliers.Count == 1 )
				return outliers[0];

			var cmf= CMF.D65_10;
			var density= 0d;
			var outlier= -1;

			foreach ( var outl in outliers )
			{
				var xyzOriginal = Originals[outl].Geometries.XYZ( cmf );
				var xyzAverage= Average.Geometries.XYZ( cmf );
				var d= xyzOriginal.Wade( xyzAverage, SF600ExFactory.WadeSF600Ex );
				// The strict comparison keeps the first of equal distances; if no distance is
				// above zero, the result stays -1.
				if ( d > density )
				{
					density= d;
					outlier= outl;
				}
			}

			return outlier;
		}

		public void TagOutliers( ICanMeasureConfiguration config )
		{
			var outliers = this.FindOutliers( config );
			if ( outliers.Count == 0 )
				return;

			// One Tag instance is shared by the average and every tagged original; originals are
			// tagged only when config.Originals is set.
			var tag = new Tag ("Outlier", null);
			this.Average.Tags.Add (tag);

			if ( !config.Originals )
				return;

			foreach ( var outlier in outliers )
				this.Originals[outlier].Tags.Add( tag );
		}
	}
}
