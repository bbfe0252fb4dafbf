using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    /// <summary>
    /// Non gloss replacement measurement, based on a gloss-included measurement.
    /// </summary>
    public class NonGlossyMeasurement : Measurement
    {
        /// <summary>
        /// LongName of this instrument type.
        /// </summary>
        public new const string LongName = "NonGlossyMeasurement";

        /// <summary>
        /// Copied from the SCI measurement in SetAperture. HasDefaultSettings returns it.
        /// </summary>
        private bool _usedDefaultSettings;

        /// <summary>
        /// Gets the aperture.
        /// </summary>
        /// <value>
        /// The aperture.
        /// </value>
        /// <returns>The aperture</returns>
        public Aperture Aperture { get; private set; }

        /// <summary>
        /// Gloss included measurement.
        /// </summary>
        public Measurement SpecularIncludedMeasurement { get; }

        /// <summary>
        /// Gloss excluded measurement.
        /// </summary>
        public Measurement SpecularExcludedMeasurement { get; }

        /// <summary>
        /// Gets the 60 degree gloss value scaled to JaltaVan 100 unit scale.
        /// </summary>
        /// <value>Gloss60.</value>
        public double Gloss60 { get; }

        /// <summary>
        /// Gets the Gloss Correction Factor.
        /// </summary>
        /// <value>The Gloss Correction Factor.</value>
        public double GlossCorrectionFactor { get; }

        /// <summary>
        /// Which method used to calculate Gloss60.
        /// </summary>
        public GlossCalculationMethod GlossCalculationMethod { get; }

        /// <summary>
        /// Used by AlgorithmGroup in the WeakNamespaceLoader.
        /// </summary>
        public NonGlossyMeasurement()
        {
            InstrumentType = LongName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonGlossyMeasurement"/> class.
        /// </summary>
        /// <param name="specularIncludedMeasurement">The specular included measurement.</param>
        /// <param name="specularExcludedMeasurement">The specular excluded measurement.</param>
        /// <param name="glossCalculationMethod">Which method to use for gloss calculation.</param>
        public NonGlossyMeasurement(Measurement specularIncludedMeasurement, Measurement specularExcludedMeasurement, GlossCalculationMethod glossCalculationMethod)
            : base(specularIncludedMeasurement.Name, LongName, specularIncludedMeasurement.InstrumentId, specularIncludedMeasurement.Calibrated, new Geometries<R>())
        {
            SpecularIncludedMeasurement = specularIncludedMeasurement;
            // SetAperture must run after SpecularIncludedMeasurement is assigned. It throws for
            // instruments that are not D/8 SCI, so construction fails before any gloss work.
            SetAperture();
            SpecularExcludedMeasurement = specularExcludedMeasurement;
            GlossCalculationMethod = glossCalculationMethod;
            // Both measurements must hold exactly one geometry; Single throws otherwise. XYZ is
            // computed for D65/10° over the included spectrum's range, so both are evaluated on
            // the same weights.
            var includedR = SpecularIncludedMeasurement.Geometries.Single().Value;
            var d65 = CMF.D65_10.GetRanged(includedR.Range);
            var d8geometry = new Geometry(0, 8, 0, 25, false, false);
            var xyzIncluded = includedR.XYZ(d8geometry, d65);
            var xyzExcluded = SpecularExcludedMeasurement.Geometries.Single().Value.XYZ(d8geometry, d65);

            Gloss60 = GlossCalculationExtensions.Gloss60(xyzIncluded, xyzExcluded, GlossCalculationMethod);
            GlossCorrectionFactor = GlossCalculationExtensions.GlossCorrectionFactor(Gloss60);
            CorrectTarget();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NonGlossyMeasurement"/> class.
        /// </summary>
        /// <param name="specularIncludedMeasurement">The specular included measurement.</param>
        /// <param name="gloss60">Measured gloss value.</param>
        public NonGlossyMeasurement(Measurement specularIncludedMeasurement, double gloss60)
            : base(specularIncludedMeasurement.Name, LongName, specularIncludedMeasurement.InstrumentId, specularIncludedMeasurement.Calibrated, new Geometries<R>())
        {
            SpecularIncludedMeasurement = specularIncludedMeasurement;
            SetAperture();
            // In this constructor, GlossCalculationMethod and SpecularExcludedMeasurement stay at
            // their defaults. The gloss is taken as given, with no method applied.
            Gloss60 = gloss60;
            GlossCorrectionFactor = GlossCalculationExtensions.GlossCorrectionFactor(Gloss60);
            CorrectTarget();
        }

        private void CorrectTarget()
        {
            // The same constant factor is subtracted from every reflectance value. This yields one
            // gloss-free geometry under the original key.
            var geometry = SpecularIncludedMeasurement.Geometries.Single();
            var values = geometry.Value.ToArray();
            for (var i = 0; i < values.Length; i++)
            {
                values[i] -= GlossCorrectionFactor;
            }

            Geometries.Add(geometry.Key, new R(0.0, geometry.Value.Range, values));
        }

        private void SetAperture()
        {
            // Only these SCI measurement types are supported. Each supplies its own aperture and
            // default-settings flag.
            if (SpecularIncludedMeasurement as DF100InMeasurement is DF100InMeasurement mDF100)
            {
                Aperture = mDF100.Aperture;
                _usedDefaultSettings = mDF100.HasDefaultSettings();
                return;
            }

            if (SpecularIncludedMeasurement is Selvera200InMeasurement m200In)
            {
                Aperture = m200In.Aperture;
                _usedDefaultSettings = m200In.HasDefaultSettings();
                return;
            }

            if (SpecularIncludedMeasurement is Selvera550InMeasurement m550In)
            {
                Aperture = m550In.Aperture;
                _usedDefaultSettings = m550In.HasDefaultSettings();
                return;
            }

            if (SpecularIncludedMeasurement is SF600InMeasurement mSF600)
            {
                Aperture = mSF600.Aperture;
                _usedDefaultSettings = mSF600.HasDefaultSettings();
                return;
            }

            if (SpecularIncludedMeasurement is Selvera800InMeasurement m800In)
            {
                Aperture = m800In.Aperture;
                _usedDefaultSettings = m800In.HasDefaultSettings();
                return;
            }

            if (SpecularIncludedMeasurement is CM3600DInMeasurement mm3600DIn)
            {
                Aperture = mm3600DIn.Aperture;
                _usedDefaultSettings = mm3600DIn.HasDefaultSettings();
                return;
            }

            throw new ArgumentException(string.Format("Instrument type {0} is not D/8 SCI", SpecularIncludedMeasurement.InstrumentType), "SpecularIncludedMeasurement");
        }

        /// <summary>
        /// Chosen default settings to use full spectrum.
        /// </summary>
        /// <returns>
        /// True if default shutter or SCE gloss setting.
        /// </returns>
        public override bool HasDefaultSettings()
        {
            return _usedDefaultSettings;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return LongName;
        }
    }
}
