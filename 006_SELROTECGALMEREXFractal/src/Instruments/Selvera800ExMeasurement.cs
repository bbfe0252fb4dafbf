/*
 * Holds one Selvera 800 Ex measurement together with its aperture. An instance is built either
 * from Selvera800Ex<R> geometries or by copying an IMeasurement whose instrument type is the
 * literal "Selvera 800 Ex". ConvertOrNull returns the same instance, a copy, or null. The aperture
 * is kept as XML through one serializer shared by all instances: GetInstrumentSpecificData writes
 * it and SetInstrumentSpecificData reads it back.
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
	//Excluded instrument, made up of a collection of geometry-data pairs
	[Serializable]
	public class Selvera800ExMeasurement : Measurement
	{
		#region Serialization
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Diffuse8SpecificData));

		static Selvera800ExMeasurement()
		{
			// Calling a static method of Selvera800ExFactory forces that class's static
			// initialization before any measurement of this class is created. The returned set is
			// discarded.
			Selvera800ExFactory.Create(0);
		}

		protected Selvera800ExMeasurement()
		{
		}
		#endregion
		#region Construction

		public Selvera800ExMeasurement(string name, string instrumentID, bool calibrated, Selvera800Ex<R> geometries, Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
			: base(name, "Selvera 800 Ex", instrumentID, calibrated, geometries, gloss, info)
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
			// If the XML does not deserialize to Diffuse8SpecificData, Aperture is left unchanged.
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

		public Selvera800ExMeasurement(IMeasurement source) : base(source)
		{
			try
			{
				// This catch covers only the type check; errors from base(source) propagate as
				// they are.
				if (source.InstrumentType != "Selvera 800 Ex")
					throw new ArgumentException("Instrument type of source measurement is not Selvera 800 Ex.", nameof(source));
			}
			catch (Exception ex)
			{
				if (source == null)
					throw new ArgumentNullException(nameof(source), ex);
				throw;
			}
		}

		public static Selvera800ExMeasurement ConvertOrNull(IMeasurement measurement)
		{
			var mtt = measurement as Selvera800ExMeasurement;
			// Returns the same instance if it already has this class, a copy if the instrument
			// type matches, and null otherwise. A null argument fails when InstrumentType is read.
			if (mtt == null)
				if (measurement.InstrumentType != "Selvera 800 Ex")
					return null;
				else
					mtt = new Selvera800ExMeasurement(measurement);
			return mtt;
		}
		#endregion

		#region Extension

		public IEnumerable<KeyValuePair<int, double>> Geo
		{
			get
			{
				// Single throws InvalidOperationException unless exactly one geometry's name
				// matches Selvera800ExFactory.Geo.ToString(true).
				return ((IMeasurement)this).Geometries.Single(g => g.Geometry == Selvera800ExFactory.Geo.ToString(true)).Values;
			}
		}
		#endregion

		#region Default Settings

		public override bool HasDefaultSettings()
		{
			// True only when Aperture equals Selvera800ExFactory.DefaultAperture.
			return Aperture == Selvera800ExFactory.DefaultAperture;
		}
		#endregion
	}
}
