/*
 * Moves texture readings for AM6i measurements out of the MeasurementsAM6i table into serialized
 * XML in the Measurements table. It also copies InstrumentType into InstrumentTypeDiscriminator
 * for three instrument types. Each public method takes a SqlClient path when given a SqlConnection
 * and a provider-neutral ADO.NET path otherwise; both run the same SQL, but the SqlClient path
 * qualifies tables with dbo. FractalDbMigrator reads before running migrations and writes after
 * them. Every method opens and closes the connection itself, so the connection must be passed in
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal.Data.Migrations
{
    /// <summary>
    /// Carries texture readings from the old MeasurementsAM6i table into the InstrumentSpecificData
    /// column of Measurements, on full SQL Server or, through plain ADO.NET, on any other
    /// connection (embedded SQL Server's connection is one).
    /// </summary>
    public class CopyAM6iSpecificData
    {
        /// <summary>
        /// Returns readings keyed by measurement ID.
        /// </summary>
        public static Dictionary<int, AM6iSpecificData> ReadTextureData(DbConnection connection)
        {
            // A SqlConnection takes the SqlClient path; any other DbConnection falls through to
            // the ADO.NET path.
            var sqlConnection = connection as SqlConnection;
            if (sqlConnection != null)
            {
                return ReadTextureData(sqlConnection);
            }

            return ReadTextureDataAdo(connection);
        }

        /// <summary>
        /// Writes one serialized AM6iSpecificData per dictionary entry into the Measurements row
        /// with that ID. An empty dictionary just opens and closes the connection.
        /// </summary>
        public static void WriteTextureData(DbConnection connection, Dictionary<int, AM6iSpecificData> textureData)
        {
            var sqlConnection = connection as SqlConnection;
            if (sqlConnection != null)
            {
                WriteTextureData(sqlConnection, textureData);
                return;
            }

            WriteTextureDataAdo(connection, textureData);
        }

        /// <summary>
        /// Sets InstrumentTypeDiscriminator from InstrumentType for rows whose type is AM3, AM6i or
        /// ColorChecker, and leaves all other rows untouched.
        /// </summary>
        public static void UpdateInstrumentTypeDiscriminator(DbConnection connection)
        {
            var sqlConnection = connection as SqlConnection;
            if (sqlConnection != null)
            {
                UpdateInstrumentTypeDiscriminator(sqlConnection);
                return;
            }

            UpdateInstrumentTypeDiscriminatorAdo(connection);
        }

        private static Dictionary<int, AM6iSpecificData> ReadTextureData(SqlConnection connection)
        {
            // Columns are read by position, so their order here must match the indexes used below:
            // 0 is ID, 1 to 5 are the five readings, and 6 to 10 are the five image strings.
            var command = new SqlCommand(@"
            SELECT ID, DiffuseCoarseness, Coarseness, Glints25, Glints45, Glints75, ImagesPath, ImageDiffuse8, Image15, Image45, Image75
            FROM dbo.MeasurementsAM6i");

            var textureData = new Dictionary<int, AM6iSpecificData>();
            command.Connection = connection;
            command.Connection.Open();
            // A typed null lets the conditional expressions below produce float? on both branches.
            float? nullable = null;

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var result = new object[11];
                    // GetValues copies at most the array length, so a count other than 11 means
                    // the query returned fewer columns than expected.
                    if (reader.GetValues(result) != result.Length)
                    {
                        throw new Exception("Invalid number of objects returned by SQL query");
                    }

                    var id = Convert.ToInt32(result[0]);
                    // Both null and DBNull become null; any other value is converted, so a stored
                    // 0.25 becomes 0.25f and a wider double loses precision in the narrowing.
                    var dc = result[1] != null && !(result[1] is DBNull) ? (float?) Convert.ToSingle(result[1]) : nullable;
                    var coarsness = result[2] != null && !(result[2] is DBNull) ? (float?) Convert.ToSingle(result[2]) : nullable;
                    var glints25 = result[3] != null && !(result[3] is DBNull) ? (float?) Convert.ToSingle(result[3]) : nullable;
                    var glints45 = result[4] != null && !(result[4] is DBNull) ? (float?) Convert.ToSingle(result[4]) : nullable;
                    var glints75 = result[5] != null && !(result[5] is DBNull) ? (float?) Convert.ToSingle(result[5]) : nullable;
                    // Text columns follow the same rule, with DBNull becoming a null string.
                    var imagePath = result[6] != null && !(result[6] is DBNull) ? Convert.ToString(result[6]) : null;
                    var imageDiffuse8 = result[7] != null && !(result[7] is DBNull) ? Convert.ToString(result[7]) : null;
                    var image15 = result[8] != null && !(result[8] is DBNull) ? Convert.ToString(result[8]) : null;
                    var image45 = result[9] != null && !(result[9] is DBNull) ? Convert.ToString(result[9]) : null;
                    var image75 = result[10] != null && !(result[10] is DBNull) ? Convert.ToString(result[10]) : null;

                    var data = new AM6iSpecificData
                    {
                        Coarseness = coarsness,
                        DiffuseCoarseness = dc,
                        Glints25 = glints25,
                        Glints45 = glints45,
                        Glints75 = glints75,
                        Image15 = image15,
                        Image45 = image45,
                        Image75 = image75,
                        ImageDiffuse8 = imageDiffuse8,
                        ImagesPath = imagePath
                    };

                    // Dictionary.Add throws on a repeated ID, so the read fails outright rather
                    // than keeping one of two rows.
                    textureData.Add(id, data);
                }
            }

            command.Connection.Close();
            return textureData;
        }

        /// <summary>
        /// Same query and mapping as the SqlClient path, but the table name is not
        /// schema-qualified.
        /// </summary>
        private static Dictionary<int, AM6iSpecificData> ReadTextureDataAdo(DbConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandText = @"
            SELECT ID, DiffuseCoarseness, Coarseness, Glints25, Glints45, Glints75, ImagesPath, ImageDiffuse8, Image15, Image45, Image75
            FROM MeasurementsAM6i";

            var textureData = new Dictionary<int, AM6iSpecificData>();
            command.Connection = connection;
            command.Connection.Open();
            float? nullable = null;

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var result = new object[11];
                    if (reader.GetValues(result) != result.Length)
                    {
                        throw new Exception("Invalid number of objects returned by SQL query");
                    }

                    var id = Convert.ToInt32(result[0]);
                    // Here only DBNull.Value counts as missing; the check compares against that
                    // single instance.
                    var dc = result[1] != DBNull.Value ? (float?) Convert.ToSingle(result[1]) : nullable;
                    var coarsness = result[2] != DBNull.Value ? (float?) Convert.ToSingle(result[2]) : nullable;
                    var glints25 = result[3] != DBNull.Value ? (float?) Convert.ToSingle(result[3]) : nullable;
                    var glints45 = result[4] != DBNull.Value ? (float?) Convert.ToSingle(result[4]) : nullable;
                    var glints75 = result[5] != DBNull.Value ? (float?) Convert.ToSingle(result[5]) : nullable;
                    var imagePath = result[6] != DBNull.Value ? Convert.ToString(result[6]) : null;
                    var imageDiffuse8 = result[7] != DBNull.Value ? Convert.ToString(result[7]) : null;
                    var image15 = result[8] != DBNull.Value ? Convert.ToString(result[8]) : null;
                    var image45 = result[9] != DBNull.Value ? Convert.ToString(result[9]) : null;
                    var image75 = result[10] != DBNull.Value ? Convert.ToString(result[10]) : null;

                    var data = new AM6iSpecificData
                    {
                        Coarseness = coarsness,
                        DiffuseCoarseness = dc,
                        Glints25 = glints25,
                        Glints45 = glints45,
                        Glints75 = glints75,
                        Image15 = image15,
                        Image45 = image45,
                        Image75 = image75,
                        ImageDiffuse8 = imageDiffuse8,
                        ImagesPath = imagePath
                    };

                    textureData.Add(id, data);
                }
            }

            command.Connection.Close();
            return textureData;
        }

        /// <summary>
        /// Built once for AM6iSpecificData and shared by both write paths, since constructing an
        /// XmlSerializer is costly.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof (AM6iSpecificData));

        private static void WriteTextureData(SqlConnection connection, Dictionary<int, AM6iSpecificData> textureData)
        {
            // One parameterized statement is reused for every entry, with its parameters cleared
            // and added again each time.
            var command = new SqlCommand(@"
            update dbo.Measurements
            set InstrumentSpecificData = @InstrumentSpecificData
            where ID = @id");
            command.Connection = connection;
            command.Connection.Open();

            foreach (var kv in textureData)
            {
                command.Parameters.Clear();
                // An ID with no matching row in Measurements updates nothing and raises no error,
                // because the affected-row count is not checked.
                command.Parameters.AddWithValue("@id", kv.Key);

                var builder = new StringBuilder();
                // Serializing into a StringWriter yields a string whose XML declaration states
                // utf-16, and that whole string is stored in the column.
                Serializer.Serialize(new StringWriter(builder), kv.Value);
                command.Parameters.AddWithValue("@InstrumentSpecificData", builder.ToString());
                command.ExecuteNonQuery();
            }

            command.Connection.Close();
        }

        private static void WriteTextureDataAdo(DbConnection connection, Dictionary<int, AM6iSpecificData> textureData)
        {
            // CreateCommand already binds the command to this connection, so the connection can be
            // opened through command.Connection.
            var command = connection.CreateCommand();
            command.CommandText = @"
            update Measurements
            set InstrumentSpecificData = @InstrumentSpecificData
            where ID = @id";
            command.Connection.Open();

            foreach (var kv in textureData)
            {
                command.Parameters.Clear();
                // DbCommand has no AddWithValue, so parameters go through AddParameter and the
                // provider infers their types from the values.
                AddParameter(command, "@id", kv.Key);

                var builder = new StringBuilder();
                Serializer.Serialize(new StringWriter(builder), kv.Value);
                AddParameter(command, "@InstrumentSpecificData", builder.ToString());

                command.ExecuteNonQuery();
            }

            command.Connection.Close();
        }

        private static void UpdateInstrumentTypeDiscriminator(SqlConnection connection)
        {
            // Rows of the three named types take their discriminator straight from InstrumentType;
            // an AM6i row, for example, ends up with the discriminator 'AM6i'.
            var command = new SqlCommand(@"
            update dbo.Measurements
            set InstrumentTypeDiscriminator = InstrumentType
            where InstrumentType IN ('AM3', 'AM6i', 'ColorChecker')") { Connection = connection };

            command.Connection.Open();
            command.ExecuteNonQuery();
            command.Connection.Close();
        }

        private static void UpdateInstrumentTypeDiscriminatorAdo(DbConnection connection)
        {
            var command = connection.CreateCommand();
            command.CommandText = @"
            update Measurements
            set InstrumentTypeDiscriminator = InstrumentType
            where InstrumentType IN ('AM3', 'AM6i', 'ColorChecker')";

            command.Connection.Open();
            command.ExecuteNonQuery();
            command.Connection.Close();
        }
    
        /// <summary>
        /// Creates a provider-specific parameter through the command, so the same code works for
        /// any ADO.NET provider; no type or size is set.
        /// </summary>
        private static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
