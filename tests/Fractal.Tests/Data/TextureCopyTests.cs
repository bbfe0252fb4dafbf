/*
 * Runs the AM6i texture copy steps of CopyAM6iSpecificData on a hand-built pair of tables. The
 * steps read the texture rows, write them into Measurements as serialised data, then set the
 * discriminator. The three calls share one connection and run in that order after the setup has
 * closed it. Results are checked by counts and by deserialising the stored XML.
 */
using System.IO;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Data.Migrations;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Xunit;

namespace Fractal.Tests.Data
{
    public class TextureCopyTests : DataTestBase
    {
        /// <summary>
        /// The AM6i texture copy of the migrations, through plain ADO.NET (the path embedded SQL
        /// Server took), on an old-layout database.
        /// </summary>
        [Fact]
        public void CopiesAM6iTextureDataIntoTheMeasurementAndFixesTheDiscriminator()
        {
            using (var connection = Connection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // Measurement 4 has AM6i texture values with nulls mixed in. Measurement 5 has
                    // no texture row, so it must stay untouched.
                    command.CommandText =
                        "CREATE TABLE MeasurementsAM6i (ID int, DiffuseCoarseness real, Coarseness real, Glints25 real, Glints45 real, Glints75 real, ImagesPath nvarchar, ImageDiffuse8 nvarchar, Image15 nvarchar, Image45 nvarchar, Image75 nvarchar);" +
                        "CREATE TABLE Measurements (ID int, InstrumentType nvarchar, InstrumentTypeDiscriminator nvarchar, InstrumentSpecificData nvarchar);" +
                        "INSERT INTO MeasurementsAM6i VALUES (4, 2.5, NULL, 1.5, 0, 3, '/img', 'd8.png', NULL, NULL, NULL);" +
                        "INSERT INTO Measurements VALUES (4, 'AM6i', NULL, NULL), (5, 'BYK-mac i', NULL, NULL);";
                    command.ExecuteNonQuery();
                }
                // The setup closes the connection, so the copy calls receive it closed.
                connection.Close();

                var texture = CopyAM6iSpecificData.ReadTextureData(connection);
                CopyAM6iSpecificData.WriteTextureData(connection, texture);
                CopyAM6iSpecificData.UpdateInstrumentTypeDiscriminator(connection);
            }

            // Only row 4 gets the AM6i discriminator.
            Assert.Equal(1, Scalar("SELECT count(*) FROM Measurements WHERE InstrumentTypeDiscriminator = 'AM6i'"));
            Assert.Equal(0, Scalar("SELECT count(*) FROM Measurements WHERE ID = 5 AND (InstrumentTypeDiscriminator IS NOT NULL OR InstrumentSpecificData IS NOT NULL)"));
            using (var connection = Connection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT InstrumentSpecificData FROM Measurements WHERE ID = 4";
                    // The stored text is the XmlSerializer form of AM6iSpecificData.
                    var data = (AM6iSpecificData)new XmlSerializer(typeof(AM6iSpecificData)).Deserialize(new StringReader((string)command.ExecuteScalar()));
                    // Reals come back as floats, SQL NULL stays null, and image names pass through
                    // unchanged.
                    Assert.Equal(2.5f, data.DiffuseCoarseness);
                    Assert.Null(data.Coarseness);
                    Assert.Equal(1.5f, data.Glints25);
                    Assert.Equal("d8.png", data.ImageDiffuse8);
                    Assert.Null(data.Image15);
                }
            }
        }
    }
}
