/*
 * Defines a TeleFlash geometry set, which must match TeleFlashFactory.Geometries and is read back
 * from a DecodeContext. It also defines a measurement built on that geometry set and tagged with a
 * fixed instrument type string. Generic measurements carrying the same string can be wrapped
 * through the copy constructor or ConvertOrNull.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	[Serializable]
	public class TeleFlash<T>
		: GeometriesTyped<T>
	{
		public TeleFlash(GeometriesBase<T> geometries)
			: base(geometries)
		{
			if (!Is(TeleFlashFactory.Geometries)) throw new ArgumentException("Supplied geometries don't match Xrite TeleFlash geometries.", "geometries");
		}

		protected TeleFlash(DecodeContext context)
			: base(context)
		{
		}

		public static new TeleFlash<T> Decode(DecodeContext context)
		{
			try
			{
				// A negative marker means an inline object to decode now; any other value indexes
				// an object the context already holds, so shared instances decode once. A null
				// context fails on this read and is rethrown as ArgumentNullException wrapping
				// that failure.
				var data = context.ReadInt32();
				return data < 0
					? new TeleFlash<T>(context)
					: (TeleFlash<T>)context[data];
			}
			catch (Exception e)
			{
				if (context == null) throw new ArgumentNullException("context", e);
				throw;
			}
		}

		public override string ToString()
		{
			return "Xrite TeleFlash";
		}
	}

	#region TeleFlashMeasurement

	[Serializable]
	public class TeleFlashMeasurement
		: Measurement, ITeleFlashMeasurement
	{
		static TeleFlashMeasurement()
		{
			TeleFlashFactory.Create(0);
		}

		protected TeleFlashMeasurement()
		{
		}

		public TeleFlashMeasurement(string name, string instrumentID, bool calibrated, TeleFlash<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null, string creator = null, DateTime? created = null)
			: base(name, "Xrite TeleFlash", instrumentID, calibrated, geometries, gloss, info)
		{
			// A null creator is allowed and leaves Creator untouched; an empty or whitespace-only
			// one is rejected.
			if (creator != null && string.IsNullOrWhiteSpace(creator)) throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");

			if (created != null) Created = (DateTime)created;
			if (creator != null) Creator = creator;
		}

		public TeleFlashMeasurement(IMeasurement source)
			: base(source)
		{
			try
			{
				if (source.InstrumentType != "Xrite TeleFlash") throw new ArgumentException("Instrument type of source measurement is not Xrite TeleFlash.", "source");
			}
			catch(Exception e)
			{
				if (source == null) throw new ArgumentNullException("source", e);
				throw;
			}
		}

		public static TeleFlashMeasurement ConvertOrNull(IMeasurement measurement)
		{
			var tf = measurement as TeleFlashMeasurement;
			// An instance that is already typed returns as the same object; others are wrapped
			// only when their instrument type string matches, otherwise null.
			if (!(measurement is TeleFlashMeasurement))
			{
				if (measurement.InstrumentType != "Xrite TeleFlash") return null;
				tf = new TeleFlashMeasurement(measurement);
			}

			return tf;
		}

		/// <summary>
		/// Single throws unless exactly one geometry's name equals
		/// TeleFlashFactory.Geo.ToString(true).
		/// </summary>
		public IEnumerable<KeyValuePair<int, double>> Geo =>
			((IMeasurement)this).Geometries.Single(g => g.Geometry == TeleFlashFactory.Geo.ToString(true)).Values;
	}
	#endregion
}
