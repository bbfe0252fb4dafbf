namespace SELROTEC.GALMEREX.Fractal {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using SELROTEC.GALMEREX.Fractal.Data;
    using SELROTEC.GALMEREX.Fractal.Helper;

    /// <summary>
    /// Interface representing a spectrophotometer.
    /// </summary>
    [InheritedExport()]
    public abstract class SpectrophotometerType : GeometriesTyped<Range> {
        /// <summary>
        /// Both registries are static and shared by every subclass, so a registration from any
        /// subclass affects CachedInstances and Guess for all of them.
        /// </summary>
        [NonSerialized]
        private static readonly Dictionary<string, SpectrophotometerType> spectrophotometerCache = new Dictionary<string, SpectrophotometerType>();

        [NonSerialized]
        private static readonly Dictionary<string, Type> registeredTypes = new Dictionary<string, Type>();

        /// <summary>
        /// The measurement angleable
        /// </summary>
        public readonly IDictionary<string, GeometriesBase<R>> References;

        /// <summary>
        /// Get LCH weights they're going to be set to common
        /// </summary>
        /// <value>
        /// The wade.
        /// </value>
        public abstract KeyValuePair<string, GeometriesTyped<LCHweights>> Wade { get; }

        /// <summary>
        /// Gets the black.
        /// </summary>
        /// <value>
        /// The black.
        /// </value>
        public abstract GeometriesBase<R> Background { get; }

        /// <summary>
        /// Gets the range of this instrument.
        /// </summary>
        /// <returns>The range.</returns>
        public abstract Range GetRange();

        /// <summary>
        /// Creates the sample measurement.
        /// </summary>
        /// <param name="name">Name of the measurement.</param>
        /// <param name="instrumentID">The identifier of the instrument that was used for the measurement.</param>
        /// <param name="calibrated">Whether this is after calibration.</param>
        /// <param name="geometries">The measurement.</param>
        /// <param name="gloss">The gloss value.</param>
        /// <param name="info">The additional instrument info.</param>
        /// <returns>
        /// A measurement data object containing all the important parameters.
        /// </returns>
        public abstract Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries,
            GeometriesBase<float> gloss = null, InstrumentInfo info = null);

        /// <summary>
        /// Restores data from ICO spectrophotometer.
        /// </summary>
        /// <typeparam name="T">Some number type</typeparam>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public abstract GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source);

        /// <summary>
        /// Converts the specified measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="gloss">The gloss.</param>
        /// <returns></returns>
        public abstract GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss);

        /// <summary>
        /// Gets the registered types of instruments.
        /// </summary>
        /// <value>
        /// The registered.
        /// </value>
        public static IReadOnlyDictionary<string, Type> Registered => new ReadOnlyDictionary<string, Type>(registeredTypes);

        /// <summary>
        /// Registers the specified spectrophotometer type.
        /// </summary>
        /// <typeparam name="T">Some spectrophotometer type</typeparam>
        /// <param name="name">The name.</param>
        /// <returns><c>true</c> if registered, or <c>false</c> if the name is already registered for another type</returns>
        protected static bool Register<T>(string name) where T : SpectrophotometerType {
            // A name already bound to a different type is rejected without changing the registry.
            if (registeredTypes.ContainsKey(name) && registeredTypes[name] != typeof(T)) {
                return false;
            }

            // Register this instrument
            registeredTypes[name] = typeof(T);
            return true;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="SpectrophotometerType"/> type.
        /// </summary>
        /// <param name="references">The actual measurement geometries.</param>
        /// <param name="geometries">The measurement geometries.</param>
        protected SpectrophotometerType(IDictionary<string, GeometriesBase<R>> references, GeometriesBase<Range> geometries) : base(geometries) {
            // The base constructor has already run with the geometries before references is
            // checked.
            if (references == null) {
                throw new ArgumentNullException(nameof(references));
            }

            // The caller's dictionary is stored as given, so later changes made through the
            // caller's reference show up in References.
            this.References = references;
        }

        /// <summary>
        /// Cached instances of this spectrophotomter types.
        /// </summary>
        /// <returns>A dictionary of name/instrument pairs.</returns>
        public static Dictionary<string, SpectrophotometerType> CachedInstances() {
            // The cache dictionary is locked so that concurrent callers do not rebuild it at the
            // same time.
            lock (spectrophotometerCache) {
                // The cache is rebuilt whenever its size differs from the number of registered
                // types, so a type registered after the first call is picked up on the next call.
                // When the counts match, the existing instances are reused.
                if (spectrophotometerCache.Count != registeredTypes.Count) {
                    spectrophotometerCache.Clear();
                    foreach (var type in registeredTypes) {
                        // Each registered type must have a public parameterless constructor.
                        // Otherwise GetConstructor returns null and the Invoke call fails.
                        var instance = type.Value.GetConstructor(Helpers.EmptyTypes).Invoke(Helpers.EmptyInstances) as SpectrophotometerType;
                        // Instances are keyed by their ToString result, not by the name they were
                        // registered under.
                        spectrophotometerCache.Add(instance.ToString(), instance);
                    }
                }
            }

            return spectrophotometerCache;
        }

        /// <summary>
        /// Guesses the specified measurement.
        /// </summary>
        /// <param name="subject">The instrument data.</param>
        /// <returns>Matching spectrophotometer types</returns>
        public static IEnumerable<SpectrophotometerType> Guess<U>(GeometriesBase<U> subject) {
            // Guess is an iterator, so this null check only runs when enumeration starts, not when
            // Guess is called.
            if (subject is null) {
                throw new ArgumentNullException(nameof(subject));
            }

            // This can build the instance cache, which constructs one instance of every registered
            // type.
            foreach (var possibleType in CachedInstances().Values) {
                // Only instruments whose geometries match the subject are yielded, in cache
                // enumeration order. An empty cache yields nothing.
                if (possibleType != null && subject.Is<Range>(possibleType)) {
                    yield return possibleType;
                }
            }
        }

        /// <summary>
        /// Re-creates an instance of the object.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="references">The references.</param>
        protected SpectrophotometerType(DecodeContext context, IDictionary<string, GeometriesBase<R>> references) : base(context) {
            // The base constructor has already been called with this context by the time it is
            // checked here.
            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }
            if (references == null) {
                throw new ArgumentNullException(nameof(references));
            }

            this.References = references;
        }
    }
}
