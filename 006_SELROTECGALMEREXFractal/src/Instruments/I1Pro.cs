using System.Linq;
using System;
using System.Collections.Generic;
using SELROTEC.GALMEREX.Fractal.Exceptions;


namespace SELROTEC.GALMEREX.Fractal.Instruments {

using DT = Data;

    /// <summary>
    /// Represents a Xrite i1 Pro geometries.
    /// </summary>
    /// <typeparam name="T">Type of geometry.</typeparam>
    [Serializable]
public class I1Pro<T> : GeometriesTyped<T> {

    /// <summary>
    /// Initializes a new instance of the I1Pro class.
    /// </summary>
    /// <param name="geometries">The geometries.</param>
    public I1Pro(GeometriesBase<T> geometries) :
            base(geometries) {
        // Only a set that matches the factory's one 45/0 geometry is accepted.
        if (!Is(I1ProFactory.Geometries)) {
            throw new ArgumentException(
                    "Supplied geometries don't match Xrite i1 Pro geometries.",
                    nameof(geometries));
        }
    }

    /// <summary>
    /// Initializes a new instance of the I1Pro class.
    /// </summary>
    /// <param name="context">The decode context.</param>
    protected I1Pro(DecodeContext context) : base(context) {}

    /// <summary>
    /// Create an instance of the I1Pro class from the DecodeContext.
    /// </summary>
    /// <param name="context">The decode context.</param>
    /// <returns>The decoded instance.</returns>
    public static new I1Pro<T> Decode(DecodeContext context) {
        // A negative index means a new object follows; any other value refers back to an object
        // already decoded.
        try {
            var index = context.ReadInt32();
            return index < 0
                ? new I1Pro<T>(context)
                : (I1Pro<T>) context[index];
        }
        catch (Exception e) {
            // A null context shows up only as the failed read and is reported as
            // ArgumentNullException.
            if (context == null) {
                throw new ArgumentNullException(nameof(context), e);
            }
            throw;
        }
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString() {
        return "Xrite i1 Pro";
    }

}

/// <summary>
/// Represents a Xrite i1 Pro measurement factory.
/// </summary>
[Serializable]
public class I1ProFactory: SpectrophotometerType {

    /// <summary>
    /// The Xrite i1 Pro name.
    /// </summary>
    public const string LongName = "Xrite i1 Pro";

    /// <summary>
    /// The references.
    /// </summary>
    internal static readonly IDictionary<string, GeometriesBase<R>>
        references = new Dictionary<string, GeometriesBase<R>>();        

    /// <summary>
    /// The Xrite i1 Pro range.
    /// </summary>
    public static readonly Range Range = new Range(400, 31, 10);
    
    /// <summary>
    /// The instrument wavelength range.
    /// </summary>
    public override Range GetRange() {
        // Same 400 to 700 nm in 10 nm steps as Exact Advanced, 31 values.
        return Range; 
    }

    /// <summary>
    /// The Xrite i1 Pro geometry.
    /// </summary>
    public static readonly Geometry Geo = new Geometry(45, 0, 0, 4);

    /// <summary>
    /// The Xrite i1 Pro geometries.
    /// </summary>
    public static readonly System.Collections.ObjectModel.ReadOnlyCollection<Geometry> Geometries
        = new System.Collections.ObjectModel.ReadOnlyCollection<Geometry>(new[] {Geo});

	/// <summary>
	/// Registers under LongName when the type is initialized; a failure throws and makes the type
	/// unusable.
	/// </summary>
	static I1ProFactory() {
        if (!Register<I1ProFactory>(LongName)) {
	        throw new FractalException("Could not register: " + LongName);
		}
	}

	/// <summary>
    /// Initializes a new instance of the <see cref="I1ProFactory" /> class.
    /// </summary>
	public I1ProFactory() : base(references, Create(Range)) {}

      
    /// <summary>
    /// The Xrite i1 Pro Wade(2008) recipe.
    /// </summary>
    public static readonly GeometriesTyped<LCHweights> WadeI1Pro
        = Create(new LCHweights(1.0, 1.5, 1.0, 1.0));
                
	/// <summary>
	/// The instrument wadeValues.
	/// </summary>
	public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade {
			// A new pair is built on every get, but it refers to the shared weights.
			get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeI1Pro); }
	}

    /// <summary>
    /// Creates an Xrite i1 Pro
    /// </summary>
    /// <typeparam name="T">The type of measurement data element.</typeparam>
    /// <param name="Geo">The geometry element.</param>
    /// <returns>The created Xrite i1 Pro.</returns>
    public static I1Pro<T> Create<T>(T Geo) {
        // The I1Pro constructor checks the single-entry set against Geometries.
        return new I1Pro<T>(
            new Geometries<T>(1) {{ I1ProFactory.Geo, Geo }});
    }

    /// <summary>
    /// There are 31 constant values matching Range; Range and Geo must already be set when this
    /// initializer runs.
    /// </summary>
    private static readonly I1Pro<R> Bogus = Create(
        new R(
            GALMEREX.Fractal.R.DefaultGlossCorrection,
            Range,
            new double[] {0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5}
        )
    );

    /// <summary>
    /// Returns a bogus instrument with 45/0 geometry having constant response of 0.5.
    /// </summary>
    public override GeometriesBase<R> Background {
		get {
		    return Bogus;
		}
	}

    /// <summary>
    /// Creates Xrite i1 Pro measurement.
    /// </summary>
    /// <param name="name">The measurement name.</param>
    /// <param name="instrumentID">The Instrument ID.</param>
    /// <param name="calibrated">If true than was calibrated.</param>
    /// <param name="geometries">The measurement data.</param>
    /// <param name="gloss">CIE Gloss.</param>
    /// <param name="info">The Instrument information.</param>
    /// <returns>The created measurement.</returns>
    public override DT.Measurement CreateMeasurement(
            string name, string instrumentID, bool calibrated,
            GeometriesBase<R> geometries,
            GeometriesBase<float> gloss = null,
            DT.InstrumentInfo info = null) {
        try {
            return new I1ProMeasurement(
                name, instrumentID, calibrated, new I1Pro<R>(geometries), gloss,
                info);
        } catch (Exception e) {
            // A null geometries fails in the constructor and is reported as ArgumentNullException.
            if (geometries == null) {
                throw new ArgumentNullException(nameof(geometries), e);
            }
            throw;
        }
    }

	/// <summary>
	///     Re-creates measurement with geometries of this SpectrophotometerType. Uses conversions
	///     and removes diffuse illuminations if needed.
	/// </summary>
	/// <typeparam name="T">Type of geometry.</typeparam>
	/// <param name="source">The source geometries.</param>
	/// <returns><see cref="GeometriesTyped{T}" /> of this SpectrophotometerType.</returns>
	public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source) {
		// Rejects a source of another type before it is wrapped.
		if (!source.Is(this)) {
			throw new ArgumentException("source is not an " + LongName);
		}
		return new I1Pro<T>(source);
	}

    /// <summary>
    /// Converts specified measurement.
    /// </summary>
    /// <param name="measurement">The measurement to convert.</param>
    /// <param name="gloss">The gloss multiplier value.</param>
    /// <returns>Converted measurement</returns>
    public override GeometriesTyped<R> Convert(
            GeometriesTyped<R> measurement, double gloss) {
        // Returns null for anything that is not already an I1Pro<R>; the gloss value is ignored.
        return measurement as I1Pro<R>;
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString() {
        return LongName;
    }

	/// <summary>
	/// Used by Decode for a new factory in the stream.
	/// </summary>
	protected I1ProFactory(DecodeContext context) : base(context, references) {}
	/// <summary>
	/// Decodes the DecodeContext into an instance.
	/// </summary>
	/// <param name="context">The context.</param>
	/// <returns>This decoded instance.</returns>
	public new static I1ProFactory Decode(DecodeContext context) {
		// Uses the same index scheme as I1Pro<T>.Decode.
		try {
			var index = context.ReadInt32();
			return index < 0
					? new I1ProFactory(context)
					: (I1ProFactory)context[index];
		} catch (Exception e) {
			if (context == null) {
				throw new ArgumentNullException(nameof(context), e);
			}
			throw;
		}
	}
}

}
