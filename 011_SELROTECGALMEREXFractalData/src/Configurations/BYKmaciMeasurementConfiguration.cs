/*
 * Configures how Entity Framework stores BYKmaciMeasurement: an identity key, a set of texture,
 * sparkle and image properties kept out of the database, and the discriminator value that marks
 * its rows in the shared instrument table.
 */
using System;
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using SELROTEC.GALMEREX.Fractal.Instruments;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Configurations
{
    public sealed class BYKmaciMeasurementConfiguration : EntityTypeConfiguration<BYKmaciMeasurement>
    {
        public BYKmaciMeasurementConfiguration()
        {
            // The database assigns ID on insert, so a new entity's ID is only meaningful after
            // SaveChanges.
            HasKey(m => m.ID);
            Property(m => m.ID).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity).HasColumnName("ID");

            // Ignored properties get no columns: values set on them are not saved, and loading a
            // measurement does not fill them.
            Ignore<Nullable<float>>(m => m.DiffuseCoarseness);
            Ignore<Nullable<float>>(m => m.Coarseness);
            Ignore<Nullable<float>>(m => m.Glints25);
            Ignore<Nullable<float>>(m => m.Glints45);
            Ignore<Nullable<float>>(m => m.Glints75);
            Ignore<Nullable<float>>(m => m.Graininess);
            Ignore<Nullable<float>>(m => m.SparklingGrade15);
            Ignore<Nullable<float>>(m => m.SparklingIntensity15);
            Ignore<Nullable<float>>(m => m.SparklingArea15);
            Ignore<Nullable<float>>(m => m.SparklingGrade45);
            Ignore<Nullable<float>>(m => m.SparklingIntensity45);
            Ignore<Nullable<float>>(m => m.SparklingArea45);
            Ignore<Nullable<float>>(m => m.SparklingGrade75);
            Ignore<Nullable<float>>(m => m.SparklingIntensity75);
            Ignore<Nullable<float>>(m => m.SparklingArea75);
            Ignore<Nullable<float>>(m => m.IntEmission);
            Ignore<BYKmacTextureData>(m => m.TextureData);

            // Image file paths are likewise kept out of the database.
            Ignore<string>(m => m.ImagesPath);
            Ignore<string>(m => m.ImageDiffuse8);
            Ignore<string>(m => m.Image15);
            Ignore<string>(m => m.Image45);
            Ignore<string>(m => m.Image75);

            // Rows whose discriminator reads "BYK-mac i" load as this type.
            Map<BYKmaciMeasurement>(bmi => { bmi.Requires("InstrumentTypeDiscriminator").HasValue("BYK-mac i"); });
        }
    }
}
