/*
 * Holds a measurement tied to the SP64Factory instrument type. It is built either from an SP64<R>
 * set or by copying another IMeasurement whose InstrumentType equals SP64Factory.LongName.
 * ConvertOrNull chooses between reusing, copying and returning null, and Geo exposes the values of
 * the single geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELROTEC.GALMEREX.Fractal.Data;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Serializable()]
	public class SP64Measurement : SELROTEC.GALMEREX.Fractal.Data.Measurement
	{
		static SP64Measurement()
		{
			// Calling Create makes SP64Factory's static constructor, including its registration,
			// run before this type is used. The returned set is discarded.
			SP64Factory.Create(0);
		}

		protected SP64Measurement()
		{}

		public SP64Measurement(string name, string instrumentID, bool calibrated, SP64<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = default(string), DateTime? created = default(DateTime?))
			: base(name, SP64Factory.LongName, instrumentID, calibrated, geometries, gloss, info)
		{
			// A null creator is allowed, but an empty or whitespace-only creator throws. The
			// created and creator values replace what the base sets only when they are supplied.
			if (creator != null && String.IsNullOrWhiteSpace(creator))
			{
				throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");
			}

			if (created != default(DateTime?))
			{
				this.Created = created.Value;
			}

			if (creator != default(string))
			{
				this.Creator = creator;
			}
		}

		public SP64Measurement(IMeasurement source) : base(source)
		{
			try
			{
				// The mismatch exception is caught below and rethrown, because source is not null
				// at that point.
				if (source.InstrumentType != SP64Factory.LongName)
				{
					throw new ArgumentException("Instrument type of source measurement is not " + SP64Factory.LongName + ".", "source");
				}
			}
			catch (Exception e)
			{
				if ((object)source == null)
				{
					throw new ArgumentNullException("source", e);
				}
				throw e;
			}
		}

		/// <summary>
		/// An SP64Measurement is returned as is. Another measurement with the matching
		/// InstrumentType is copied through the constructor above. Any other measurement gives
		/// null.
		/// </summary>
		public static SP64Measurement ConvertOrNull(IMeasurement measurement)
		{
			SP64Measurement g = measurement as SP64Measurement;
			if (!(measurement is SP64Measurement))
			{
				if (measurement.InstrumentType != SP64Factory.LongName)
				{
					return null;
				}
				g = new SP64Measurement(measurement);			
			}
            return g;
		}

		public IEnumerable<KeyValuePair<int, double>> Geo
		{
			get 
			{
				// Single throws unless exactly one geometry's name equals
				// SP64Factory.Geo.ToString(true).
				return ((IMeasurement)this).Geometries.Single(g => g.Geometry == SP64Factory.Geo.ToString(true)).Values;
			}
		}
	}
}
