/*
 * Holds one DF100 Ex measurement together with its aperture. An instance is built either from
 * DF100Ex<R> geometries or by copying another IMeasurement whose instrument type equals
 * DF100ExFactory.LongName. ConvertOrNull chooses between returning the same instance and making
 * such a copy. The aperture is kept as XML through one serializer shared by all instances:
 * GetInstrumentSpecificData writes it and SetInstrumentSpecificData reads it back.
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
	//Class representing measurements done with a Selvera DF100
	//Excluded instrument, made up of a collection of geometry-data pairs
	[Serializable]
	public class DF100ExMeasurement : Measurement
	{
		#region Serialization
		private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Diffuse8SpecificData));

		static DF100ExMeasurement()
		{
			// Calling a static method of DF100ExFactory runs its static constructor, which
			// registers the instrument type before any measurement of this class exists. The
			// returned set is discarded.
			DF100ExFactory.Create(0);
		}

		protected DF100ExMeasurement()
		{
		}
		#endregion
		#region Construction

		public DF100ExMeasurement(string name, string instrumentID, bool calibrated, DF100Ex<R> geometries, Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
			: base(name, DF100ExFactory.LongName, instrumentID, calibrated, geometries, gloss, info)
		{
			this.Aperture = aperture;

			// A null creator keeps the value set by the base class. An empty or whitespace-only
			// creator, such as "" or "  ", throws, but only after the base constructor has run and
			// Aperture has been assigned.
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
			// If the XML deserializes to anything other than Diffuse8SpecificData, Aperture keeps
			// its current value.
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

		public DF100ExMeasurement(IMeasurement source) : base(source)
		{
			try
			{
				// This catch covers only the type check; anything thrown by base(source)
				// propagates unchanged.
				if (source.InstrumentType != DF100ExFactory.LongName)
					throw new ArgumentException("Instrument type of source measurement is not " + DF100ExFactory.LongName + ".", nameof(source));
			}
			catch (Exception ex)
			{
				if (source == null)
					throw new ArgumentNullException(nameof(source), ex);
				throw;
			}
		}

		public static DF100ExMeasurement ConvertOrNull(IMeasurement measurement)
		{
			var mtt = measurement as DF100ExMeasurement;
			// An existing DF100ExMeasurement is returned as the same instance. A measurement of
			// another class with a matching instrument type is copied. Every other measurement
			// yields null, and a null argument fails when InstrumentType is read.
			if (mtt == null)
				if (measurement.InstrumentType != DF100ExFactory.LongName)
					return null;
				else
					mtt = new DF100ExMeasurement(measurement);
			return mtt;
		}
		#endregion

		#region Extension

		public IEnumerable<KeyValuePair<int, double>> Geo
		{
			get
			{
				// Single throws InvalidOperationException unless exactly one geometry's name
				// equals the Ex geometry's ToString(true) text.
				return ((IMeasurement)this).Geometries.Single(g => g.Geometry == DF100ExFactory.Geo.ToString(true)).Values;
			}
		}
		#endregion

		#region Default Settings

		public override bool HasDefaultSettings()
		{
			// Compares against DefaultAperture (LAV) only. DF100ExFactory.CreateMeasurement sets
			// Aperture.Undefined instead.
			return Aperture == DF100ExFactory.DefaultAperture;
		}
		#endregion
	}
}
