/*
 * Holds the DF100 settings shown in a property grid, where Description, Category, DefaultValue and
 * Browsable set the labels, grouping and visibility. Status values can be set only inside this
 * assembly. ConfirmFinish and IgnoreCalibration are freely settable. The calibration interval and
 * the texture and picture answers are fixed.
 */
using System;
using System.ComponentModel;
using SELROTEC.GALMEREX.Fractal.Extensions;
using Geometry= SELROTEC.GALMEREX.Fractal.Geometry;
using Geometries= SELROTEC.GALMEREX.Fractal.Geometries<double>;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	public class DF100ExConfiguration
		: MeasureConfiguration
	{	
		public DF100ExConfiguration()
		{
			// Defaults applied at construction are a five-second lift timeout and an Average of 2.
			this.LiftTimeout = TimeSpan.FromSeconds( 5 );
			this.Average = 2;
		}

		[Description("Indication if the device is calibrated.")]
		[Category("Info")]
		public bool Calibrated
		{
			get;
			internal set;
		}

		[Description("Indication if the required reference file is stored on the system, if not contact the instrument specialist.")]
		[Category("Info")]
		public bool ReferenceAvailable
		{
			get;
			internal set;
		}

		/// <summary>
		/// DF100ExInstrument fills this with DateTime.MinValue when the base reports no
		/// calibration.
		/// </summary>
		[Description("The last calibration date, if no calibration was performed on this system the date is set to a low default.")]
		[Category("Requirements")]
		public DateTime LastCalibration
		{
			get;
			internal set;
		}

		[Description("Indication whether feedback should ask for confirmation from the user on completion of an operation before continuing.")]
		[Category("Feedback")]
		[DefaultValue( false )]
		public override bool ConfirmFinish
		{
			get;
			set;
		}

		[Browsable( false )]
		public DF100ExOutlierThresholds OutlierThresholds
		{
			get
			{
				// Returns the one shared default instance, so thresholds cannot differ between
				// configurations.
				return DF100ExOutlierThresholds.Default;
			}
		}

		public override bool IgnoreCalibration
		{
			get;
			set;
		}

		[Description("The calibration interval specified in days")]
		[Category("Calibration")]
		public override TimeSpan CalibrationInterval
		{
			get
			{
				// Read-only and always seven days.
				return TimeSpan.FromDays( 7 );
			}
		}

		public override bool TextureSupported
		{
			get
			{
				return false;
			}
		}

		public override bool PicturesSupported
		{
			get
			{
				return false;
			}
		}

		[Browsable(false)]
		public override bool Texture
		{
			get
			{
				return false;
			}
		}

		[Browsable(false)]
		public override bool Pictures
		{
			get
			{
				return false;
			}
		}
	}
}
