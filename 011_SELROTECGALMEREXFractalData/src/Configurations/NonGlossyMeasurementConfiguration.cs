/*
 * Maps NonGlossyMeasurement into the shared measurement table. Its aperture, specular component
 * and gloss members get no columns, and its rows are tagged with the type's own class name.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration;
using SELROTEC.GALMEREX.Fractal.Instruments;
using SELROTEC.GALMEREX.Fractal.Instruments.Diffuse8;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class NonGlossyMeasurementConfiguration : EntityTypeConfiguration<NonGlossyMeasurement>
    {
        public NonGlossyMeasurementConfiguration()
        {
            // None of these six members is stored, so any values set on them are lost after a
            // round trip through the database.
            Ignore<Aperture>(m => m.Aperture);
            Ignore<Measurement>(m => m.SpecularIncludedMeasurement);
            Ignore<Measurement>(m => m.SpecularExcludedMeasurement);
            Ignore<double>(m => m.Gloss60);
            Ignore<double>(m => m.GlossCorrectionFactor);
            Ignore<GlossCalculationMethod>(m => m.GlossCalculationMethod);

            Map<NonGlossyMeasurement>(m =>
            {
                // The discriminator is the short type name "NonGlossyMeasurement", so renaming the
                // class changes the stored value and existing rows would no longer match it.
                m.Requires("InstrumentTypeDiscriminator").HasValue(typeof(NonGlossyMeasurement).Name);
            });
        }
    }
}
