/*
 * Represents a measurement whose color geometries come from TAM<R> and which also carries a
 * dictionary of non-color values. The static constructor registers the 45° geometry under a fixed
 * name before the type is first used. Each typed property scans that dictionary for a matching key
 * segment, and IsFine and IsCoarse combine those properties. The dictionary is written to a string
 * by GetInstrumentSpecificData and read back by SetInstrumentSpecificData after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	#region TAM

	[Serializable]
	public class TotalAppearanceMeasurement
		: Measurement
	{
		static TotalAppearanceMeasurement()
		{
			TAMFactory.Create(0);

			MeasurementGeometry.Geometries.Add("TotalAppearanceMeasurement 45°", TAMFactory.Geo45);
		}

		protected TotalAppearanceMeasurement()
		{
		}

		/// <summary>
		/// Chains with an empty dictionary, so NonColorValues is non-null and every typed property
		/// returns null.
		/// </summary>
		public TotalAppearanceMeasurement(string name, string instrumentID, bool calibrated, TAM<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null)
			: this(name, instrumentID, calibrated, geometries
			, new Dictionary<string, object>()
			, gloss, info)
		{
		}

		public TotalAppearanceMeasurement(string name, string instrumentID, bool calibrated, TAM<R> geometries
			, IDictionary<string, object> totalAppearanceValues, GeometriesBase<float> gloss = null, InstrumentInfo info = null
			, string creator = null, DateTime? created = null, string imagesPath = null)
			: base(name, "TotalAppearanceMeasurement", instrumentID, calibrated, geometries, gloss, info)
		{
			// A whitespace-only creator is rejected; a null creator or created leaves Creator and
			// Created untouched.
			if (creator != null && string.IsNullOrWhiteSpace(creator)) throw new ArgumentException("Creator can be null, but should otherwise contain non-whitespace characters.", "creator");
			NonColorValues = new ReadOnlyDictionary<string, object>(totalAppearanceValues);
			ImagesPath = imagesPath;

			if (created != null) Created = (DateTime)created;
			if (creator != null) Creator = creator;
		}

		public TotalAppearanceMeasurement(IMeasurement source)
			: base(source)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (source.InstrumentType != "TotalAppearanceMeasurement") throw new ArgumentException("Instrument type of source measurement is not TotalAppearanceMeasurement.", "source");
		}

		public static TotalAppearanceMeasurement ConvertOrNull(IMeasurement measurement)
		{
			var tam = measurement as TotalAppearanceMeasurement;
			// An instance that is already typed returns as the same object; others are wrapped
			// only when the instrument type string matches, otherwise null.
			if (!(measurement is TotalAppearanceMeasurement))
			{
				if (measurement.InstrumentType != "TotalAppearanceMeasurement") return null;
				tam = new TotalAppearanceMeasurement(measurement);
			}

			return tam;
		}

		public IReadOnlyDictionary<string, object> NonColorValues { get; private set; }

		public bool? IsFluorescent
		{
			get
			{
				if (NonColorValues == null) return null;

				// Each key is split on '.', and one segment must equal the name exactly:
				// "A.IsFluorescent" matches, "IsFluorescentFlag" does not. The first match in
				// enumeration order wins. The dynamic value is converted to bool? on return, so a
				// null value gives null and an incompatible type throws at run time.
				foreach (var kp in NonColorValues)
				{
					var explodedKey = kp.Key.Split('.');
					if (explodedKey.Any(k => k == "IsFluorescent"))
					{
					dynamic value = kp.Value;
					return value;
				}
			}

				return null;
			}
		}

		public double? MeanPeakDistance
		{
			get
			{
				if (NonColorValues == null) return null;

				// Uses the same segment match as IsFluorescent; an int value converts implicitly
				// to double?, while a string value throws at run time.
				foreach (var kp in NonColorValues)
				{
					var explodedKey = kp.Key.Split('.');
					if (explodedKey.Any(k => k == "MeanPeakDistance"))
					{
						dynamic value = kp.Value;
						return value;
					}
				}

				return null;
			}
		}

		public double? MeanLocalAmplitude
		{
			get
			{
				if (NonColorValues == null) return null;

				foreach (var kp in NonColorValues)
				{
					var explodedKey = kp.Key.Split('.');
					if (explodedKey.Any(k => k == "MeanLocalAmplitude"))
					{
						dynamic value = kp.Value;
						return value;
					}
				}

				return null;
			}
		}

		public double? MeanCellSize
		{
			get
			{
				if (NonColorValues == null) return null;

				foreach (var kp in NonColorValues)
				{
					var explodedKey = kp.Key.Split('.');
					if (explodedKey.Any(k => k == "MeanCellSize"))
					{
						dynamic value = kp.Value;
						return value;
					}
				}

				return null;
			}
		}

		public double? MeanCellAmplitude
		{
			get
			{
				if (NonColorValues == null) return null;

				foreach (var kp in NonColorValues)
				{
					var explodedKey = kp.Key.Split('.');
					if (explodedKey.Any(k => k == "MeanCellAmplitude"))
					{
						dynamic value = kp.Value;
						return value;
					}
				}

				return null;
			}
		}

		public double? Zheight
		{
			get
			{
				if (NonColorValues == null) return null;

				foreach (var kp in NonColorValues)
				{
					var explodedKey = kp.Key.Split('.');
					if (explodedKey.Any(k => k == "Zheight"))
					{
						dynamic value = kp.Value;
						return value;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Both values must be present and non-null. Each access rescans the dictionary, and a
		/// measurement can be both fine and coarse.
		/// </summary>
		public bool IsFine => MeanPeakDistance != null && MeanLocalAmplitude != null;

		public bool IsCoarse => MeanCellSize != null && MeanCellAmplitude != null;

		public string ImagesPath { get; protected set; }

		/// <summary>
		/// Null unless a constructor or derived class set ImagesPath.
		/// </summary>
		public override string PictureStorage => ImagesPath;

		public override IReadOnlyDictionary<string, object> SpecificData => NonColorValues;

        /// <summary>
        /// Sets the instrument specific data, used right after deserialization.
        /// </summary>
        internal override void SetInstrumentSpecificData()
	    {
		    // Init the fields
		    NonColorValues = InstrumentSpecificData.Deserialize();
	    }

        /// <summary>
        /// Gets a serialized string object which is a representation of the 
        /// instrument specific data.
        /// </summary>
	    internal override string GetInstrumentSpecificData()
	    {
		    // An absent dictionary is written as the empty string; SetInstrumentSpecificData reads
		    // the stored form back into NonColorValues.
		    return NonColorValues == null ? string.Empty : NonColorValues.Serialize();
	    }
	}

	#endregion
}
