/*
 * Holds a read-only snapshot of instrument status: driver versions, instrument clock, calibration
 * dates, two temperatures and a panel contact flag. Instances come from two paths, copying any
 * IInstrumentInfo or taking explicit values, and both enforce the same 256-character limit on
 * DriverVersions before assigning anything. Every other value is nullable, so an unknown reading
 * stays null rather than being given a placeholder. All setters are protected, so after
 * construction only this class or a subclass can change a value.
 */
namespace SELROTEC.GALMEREX.Fractal.Data
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;

	public class InstrumentInfo : IInstrumentInfo
	{
		/// <summary>
		/// Needed by ORM.
		/// </summary>
		protected InstrumentInfo()
		{
		}

		/// <summary>
		/// Copies every interface property as-is, which also turns a foreign IInstrumentInfo
		/// implementation into this concrete type.
		/// </summary>
		public InstrumentInfo(IInstrumentInfo source)
		{
			if (source.DriverVersions.Length > 256)
			{
				throw new ArgumentException("source.DriverVersions.Length must not exceed " + 256);
			}

			this.DriverVersions = source.DriverVersions;
			this.InstrumentTime = source.InstrumentTime;
			this.LastCalibrated = source.LastCalibrated;
			this.CalibratedUntil = source.CalibratedUntil;
			this.BodyTemperature = source.BodyTemperature;
			this.PanelTemperature = source.PanelTemperature;
			this.PanelContactOkay = source.PanelContactOkay;
		}

		/// <summary>
		/// Only driverVersions is required; each reading omitted by the caller stays null, e.g.
		/// passing just a version string yields an instance with no times, temperatures or contact
		/// flag.
		/// </summary>
		public InstrumentInfo(string driverVersions,
			DateTime? instrumentTime = null,
			DateTime? lastCalibrated = null,
			DateTime? calibratedUntil = null,
			float? bodyTemperature = null,
			float? panelTemperature = null,
			bool? panelContactOkay = null)
		{
			// The length check runs first, so a 257-character string throws and no field is
			// assigned.
			if (driverVersions.Length > 256)
			{
				throw new ArgumentException("driverVersions.Length must not exceed " + 256);
			}

			this.DriverVersions = driverVersions;
			this.InstrumentTime = instrumentTime;
			this.LastCalibrated = lastCalibrated;
			this.CalibratedUntil = calibratedUntil;
			this.BodyTemperature = bodyTemperature;
			this.PanelTemperature = panelTemperature;
			this.PanelContactOkay = panelContactOkay;
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public int ID
		{
			get;
			protected set;
		}

		public string DriverVersions
		{
			get;
			protected set;
		}

		public DateTime? InstrumentTime
		{
			get;
			protected set;
		}

		public DateTime? LastCalibrated
		{
			get;
			protected set;
		}

		public DateTime? CalibratedUntil
		{
			get;
			protected set;
		}

		public float? BodyTemperature
		{
			get;
			protected set;
		}

		public float? PanelTemperature
		{
			get;
			protected set;
		}

		public bool? PanelContactOkay
		{
			get;
			protected set;
		}
	}
}
