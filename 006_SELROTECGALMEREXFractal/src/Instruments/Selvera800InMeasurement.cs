/*
 * Holds one Selvera 800 In measurement together with its aperture. An instance is built from
 * Selvera800In<R> geometries or copied from an IMeasurement whose instrument type equals
 * Selvera800InFactory.LongName. ConvertOrNull returns the same instance, a copy, or null. The
 * aperture is stored as XML through one serializer shared by all instances:
 * GetInstrumentSpecificData writes it and SetInstrumentSpecificData restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	//Class representing measurements done with a Selvera 800
	//Included instrument, made up of a collection of geometry-data pairs
	[Serializable]
	public class Selvera800InMeasurement : Measurement
	{
		#region Serialization
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Diffuse8SpecificData));

		static Selvera800InMeasurement()
		{
			// Calling a static method of Selvera800InFactory runs its static constructor, so the
			// instrument type is registered before any measurement of this class exists. The
			// returned set is discarded.
			Selvera800InFactory.Create(0);
		}

		protected Selvera800InMeasurement()
		{
		}
		#endregion
		#region Construction

		public Selvera800InMeasurement(string name, string instrumentID, bool calibrated, Selvera800In<R> geometries, Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
			: base(name, Selvera800InFactory.LongName, instrumentID, calibrated, geometries, gloss, info)
		{
			this.Aperture = aperture;

			// A null creator keeps the base value. An empty or whitespace-only string throws, but
			// only after the base constructor and the Aperture assignment have run.
			if (creator != null && string.IsNullOrWhiteSpace(creator))
				throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", nameof(creator));
			if (created != null)
				this.Created = created.Value;
			if (creator != null)
				this.Creator = creator;
		}
		#endregion

		#region Public members

		public Aperture Aperture { get; protected set; }
		#endregion

		#region Instrument possibilities

		public override IReadOnlyDictionary<string, object> SpecificData => new ReadOnlyDictionary<string, object>(new Dictionary<string, object> { ["Aperture"] = Aperture });

		internal override void SetInstrumentSpecificData()
		{
			var data = Serializer.Deserialize(new StringReader(this.InstrumentSpecificData)) as Diffuse8SpecificData;
			// A document that deserializes to something other than Diffuse8SpecificData leaves
			// Aperture unchanged.
			if (data == null)
				return;
			this.Aperture = data.Aperture;
		}

		internal override string GetInstrumentSpecificData()
		{
			StringBuilder xml = new StringBuilder();
			Serializer.Serialize(new StringWriter(xml), new Diffuse8SpecificData { Aperture = this.Aperture });
			return xml.ToString();
		}
		#endregion

		#region Conversion

		public Selvera800InMeasurement(IMeasurement source) : base(source)
		{
			try
			{
				// This catch covers only the type check; anything thrown by base(source)
				// propagates unchanged.
				if (source.InstrumentType != Selvera800InFactory.LongName)
					throw new ArgumentException("Instrument type of source measurement is not " + Selvera800InFactory.LongName + ".", nameof(source));
			}
			catch (Exception ex)
			{
				if (source == null)
					throw new ArgumentNullException(nameof(source), ex);
				throw;
			}
		}

		public static Selvera800InMeasurement ConvertOrNull(IMeasurement measurement)
		{
			var mtt = measurement as Selvera800InMeasurement;
			// An existing Selvera800InMeasurement is returned as the same instance. A matching
			// instrument type is copied, and every other type yields null. A null argument fails
			// when InstrumentType is read.
			if (mtt == null)
				if (measurement.InstrumentType != Selvera800InFactory.LongName)
					return null;
				else
					mtt = new Selvera800InMeasurement(measurement);
			return mtt;
		}
		#endregion

		#region Extension

		public IEnumerable<KeyValuePair<int, double>> Geo
		{
			get
			{
				// Single throws InvalidOperationException unless exactly one geometry's name
				// equals Selvera800InFactory.Geo.ToString(true).
				return ((IMeasurement)this).Geometries.Single(g => g.Geometry == Selvera800InFactory.Geo.ToString(true)).Values;
			}
		}
		#endregion

		#region Default Settings

		public override bool HasDefaultSettings()
		{
			// Compares against DefaultAperture (LAV) only. Selvera800InFactory.CreateMeasurement
			// sets Aperture.Undefined instead.
			return Aperture == Selvera800InFactory.DefaultAperture;
		}
		#endregion
	}
}
