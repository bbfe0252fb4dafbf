/*
 * Holds one reading from the SF600 Ex type together with its aperture setting. The aperture
 * travels as XML written by GetInstrumentSpecificData and read back by SetInstrumentSpecificData.
 * A measurement from another source is accepted only when its InstrumentType equals
 * SF600ExFactory.LongName, either through the copy constructor or through ConvertOrNull.
 */
namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	using Data;
	using Helper;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml.Serialization;
	
	[Serializable]
	public class SF600ExMeasurement : Measurement
	{
		protected SF600ExMeasurement() { }
		
		public SF600ExMeasurement(string name, string instrumentID, bool calibrated, SF600Ex<R> geometries, Diffuse8.Aperture aperture, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
			: base(name, "Selvera SF600 Ex", instrumentID, calibrated, geometries, gloss, info)
		{
			Aperture = aperture;
			
			// A null creator keeps whatever the base holds, while an empty or whitespace-only
			// creator is rejected.
			if (creator != null && string.IsNullOrWhiteSpace(creator))
			{ throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator"); }
			if (created .HasValue)
			{ Created = created.Value; }
			if (creator !=  null)
			{ Creator = creator      ; }
		}

		public  Diffuse8.Aperture Aperture { get; protected set; }
		
		public override IReadOnlyDictionary<string, object> SpecificData
		{ get { return new ReadOnlyDictionary<string, object>(new Dictionary<string, object>(1) { { "Aperture", Aperture } }); } }
		
		static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Diffuse8.Diffuse8SpecificData));
		
		/// <summary>
		/// Calling into SF600ExFactory forces its static constructor to run, so the type is
		/// registered before any measurement of it is used.
		/// </summary>
		static SF600ExMeasurement() { SF600ExFactory.Create(0); }
		
		internal override void SetInstrumentSpecificData()
		{
			var deser = Serializer.Deserialize(new StringReader(InstrumentSpecificData)) as Diffuse8.Diffuse8SpecificData;
			// Data that does not deserialize to Diffuse8SpecificData leaves Aperture unchanged.
			if (deser == null)
			{ return; }
			Aperture = deser.Aperture;
		}
		
		internal override string GetInstrumentSpecificData()
		{
			var builder = new StringBuilder();
			Serializer.Serialize(new StringWriter(builder), new Diffuse8.Diffuse8SpecificData { Aperture = Aperture });
			return builder.ToString();
		}

		public	SF600ExMeasurement(IMeasurement source) : base(source)
		{try					   { if (source.InstrumentType	!= SF600ExFactory.LongName)
		{ throw new ArgumentException("Instrument type of source measurement is not " + SF600ExFactory.LongName + ".", "source"); } } catch (Exception x) { throw source == null ? new		   ArgumentNullException("source", x) : x; }}
		
		public  static  SF600ExMeasurement ConvertOrNull(IMeasurement measurement)
		{
			var convertedMeasurement = measurement as SF600ExMeasurement;
		    // Returns the same object when it already has this type, null when the instrument type
		    // differs, and a converted copy otherwise.
		    if  (measurement	is SF600ExMeasurement) { return convertedMeasurement; } if (measurement.InstrumentType != SF600ExFactory.LongName)
		    { return null; } return new  SF600ExMeasurement(measurement);
		}
		
		public IEnumerable<KeyValuePair<int, double>> Geo
		{ get { return ((IMeasurement)this).Geometries.Single(g => { return g.Geometry == SF600ExFactory.Geo.ToString(true); }).Values; } }
		
		public override bool HasDefaultSettings()
		{ return Aperture == SF600ExFactory.DefaultAperture; }
	}
}
