using System.Linq;
using System;
using System.Collections.Generic;
using SELROTEC.GALMEREX.Fractal.Exceptions;


namespace SELROTEC.GALMEREX.Fractal.Instruments {

using DT = Data;

    /// <summary>
    /// Represents a Xrite Exact Advanced geometries.
    /// </summary>
    /// <typeparam name="T">Type of geometry.</typeparam>
    [Serializable]
public class ExactAdvanced<T> : GeometriesTyped<T> {

    /// <summary>
    /// Initializes a new instance of the ExactAdvanced class.
    /// </summary>
    /// <param name="geometries">The geometries.</param>
    public ExactAdvanced(GeometriesBase<T> geometries) :
            base(geometries) {
        // Only a set that matches the factory's one 45/0 geometry is accepted, and this check runs
        // after the base constructor has already copied the data.
        if (!Is(ExactAdvancedFactory.Geometries)) {
            throw new ArgumentException(
                    "Supplied geometries don't match Xrite Exact Advanced geometries.",
                    nameof(geometries));
        }
    }

    /// <summary>
    /// Initializes a new instance of the ExactAdvanced class.
    /// </summary>
    /// <param name="context">The decode context.</param>
    protected ExactAdvanced(DecodeContext context) : base(context) {}

    /// <summary>
    /// Create an instance of the ExactAdvanced class from the DecodeContext.
    /// </summary>
    /// <param name="context">The decode context.</param>
    /// <returns>The decoded instance.</returns>
    public static new ExactAdvanced<T> Decode(DecodeContext context) {
        // A negative index means a new object follows in the stream; any other value is an index
        // of an object already decoded in this context.
        try {
            var index = context.ReadInt32();
            return index < 0
                ? new ExactAdvanced<T>(context)
                : (ExactAdvanced<T>) context[index];
        }
        catch (Exception e) {
            // A null context shows up only as the failed ReadInt32; it is reported as
            // ArgumentNullException with the original exception as the inner one.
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
        return "Xrite Exact Advanced";
    }

}

/// <summary>
/// Represents a Xrite Exact Advanced measurement factory.
/// </summary>
[Serializable]
public class ExactAdvancedFactory: SpectrophotometerType {

    /// <summary>
    /// The Xrite Exact Advanced name.
    /// </summary>
    public const string LongName = "Xrite Exact Advanced";

    /// <summary>
    /// The references.
    /// </summary>
    internal static readonly IDictionary<string, GeometriesBase<R>>
        references = new Dictionary<string, GeometriesBase<R>>();        

    /// <summary>
    /// The Xrite Exact Advanced range.
    /// </summary>
    public static readonly Range Range = new Range(400, 31, 10);
    
    /// <summary>
    /// The instrument wavelength range.
    /// </summary>
    public override Range GetRange() {
        // 400, 31, 10 covers 400 to 700 nm in 10 nm steps (400 + 30 × 10 = 700).
        return Range; 
    }

    /// <summary>
    /// The Xrite Exact Advanced geometry.
    /// </summary>
    public static readonly Geometry Geo = new Geometry(45, 0, 0, 6);

    /// <summary>
    /// The Xrite Exact Advanced geometries.
    /// </summary>
    public static readonly System.Collections.ObjectModel.ReadOnlyCollection<Geometry> Geometries
        = new System.Collections.ObjectModel.ReadOnlyCollection<Geometry>(new[] {Geo});

	/// <summary>
	/// Registration under LongName happens once per type, when the type is initialized; a failure
	/// throws here, which makes the type unusable.
	/// </summary>
	static ExactAdvancedFactory() {
        if (!Register<ExactAdvancedFactory>(LongName)) {
	        throw new FractalException("Could not register: " + LongName);
		}
	}

	/// <summary>
    /// Initializes a new instance of the <see cref="ExactAdvancedFactory" /> class.
    /// </summary>
	public ExactAdvancedFactory() : base(references, Create(Range)) {}

      
    /// <summary>
    /// The Xrite Exact Advanced Wade(2008) recipe.
    /// </summary>
    public static readonly GeometriesTyped<LCHweights> WadeExactAdvanced
        = Create(new LCHweights(1.0, 1.5, 1.0, 1.0));
                
	/// <summary>
	/// The instrument wadeValues.
	/// </summary>
	public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade {
			// A new pair is built on every get, but it always refers to the same shared weights
			// object.
			get { return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2008)", WadeExactAdvanced); }
	}

    /// <summary>
    /// Creates an Xrite Exact Advanced
    /// </summary>
    /// <typeparam name="T">The type of measurement data element.</typeparam>
    /// <param name="Geo">The geometry element.</param>
    /// <returns>The created Xrite Exact Advanced.</returns>
    public static ExactAdvanced<T> Create<T>(T Geo) {
        // Wraps a single element under Geo; the ExactAdvanced constructor then checks the set
        // against Geometries.
        return new ExactAdvanced<T>(
            new Geometries<T>(1) {{ ExactAdvancedFactory.Geo, Geo }});
    }

    /// <summary>
    /// There are 31 constant values, one per wavelength of Range; Range and the Geo field must
    /// already be set when this initializer runs.
    /// </summary>
    private static readonly ExactAdvanced<R> Bogus = Create(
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
    /// Creates Xrite Exact Advanced measurement.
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
        // Wrapping in ExactAdvanced<R> validates the geometry before the measurement is built.
        try {
            return new ExactAdvancedMeasurement(
                name, instrumentID, calibrated, new ExactAdvanced<R>(geometries), gloss,
                info);
        } catch (Exception e) {
            // A null geometries fails inside the construction; it is reported as
            // ArgumentNullException.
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
		// Rejects a source that does not match this type, so the constructor's own geometry check
		// should not fail after this.
		if (!source.Is(this)) {
			throw new ArgumentException("source is not an " + LongName);
		}
		return new ExactAdvanced<T>(source);
	}

    /// <summary>
    /// Converts specified measurement.
    /// </summary>
    /// <param name="measurement">The measurement to convert.</param>
    /// <param name="gloss">The gloss multiplier value.</param>
    /// <returns>Converted measurement</returns>
    public override GeometriesTyped<R> Convert(
            GeometriesTyped<R> measurement, double gloss) {
        // Returns null, not an exception, when the measurement is not already an ExactAdvanced<R>;
        // the gloss value is not used.
        return measurement as ExactAdvanced<R>;
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override string ToString() {
        return LongName;
    }

	/// <summary>
	/// Used by Decode when the stream holds a new factory instead of a back reference.
	/// </summary>
	protected ExactAdvancedFactory(DecodeContext context) : base(context, references) {}
	/// <summary>
	/// Decodes the DecodeContext into an instance.
	/// </summary>
	/// <param name="context">The context.</param>
	/// <returns>This decoded instance.</returns>
	public new static ExactAdvancedFactory Decode(DecodeContext context) {
		// Uses the same index scheme as ExactAdvanced<T>.Decode.
		try {
			var index = context.ReadInt32();
			return index < 0
					? new ExactAdvancedFactory(context)
					: (ExactAdvancedFactory)context[index];
		} catch (Exception e) {
			if (context == null) {
				throw new ArgumentNullException(nameof(context), e);
			}
			throw;
		}
	}
}

}
