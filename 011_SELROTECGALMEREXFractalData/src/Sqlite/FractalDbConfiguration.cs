using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Data
{
    /// <summary>
    /// Registers the SQLite provider in code, since there is no app.config to name it. EF finds this
    /// class in the context's assembly; SqlClient stays registered by default. No migration SQL
    /// generator is registered for SQLite: EF would then build a new database by running the code
    /// migrations, which are for SQL Server; the provider services below build it from the model.
    /// </summary>
    public class FractalDbConfiguration : DbConfiguration
    {
        public FractalDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderServices("System.Data.SQLite", new SqliteFileProviderServices((DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices))));
        }
    }

    /// <summary>
    /// The SQLite provider services, plus what they lack for a file database: a database exists when
    /// its file holds data, and creating one creates the file with the tables of the model (what
    /// Database.Create and CreateIfNotExists ask for). Everything else goes to the provider.
    /// </summary>
    internal sealed class SqliteFileProviderServices : DbProviderServices
    {
        readonly DbProviderServices _inner;

        public SqliteFileProviderServices(DbProviderServices inner)
        {
            _inner = inner;
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return _inner.CreateCommandDefinition(providerManifest, commandTree);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return _inner.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return _inner.GetProviderManifest(manifestToken);
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            string file = FileOf(connection);
            return file == null || (File.Exists(file) && new FileInfo(file).Length > 0);
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            string file = FileOf(connection);
            if (file != null && !File.Exists(file)) SQLiteConnection.CreateFile(file);

            bool opened = connection.State != System.Data.ConnectionState.Open;
            if (opened) connection.Open();
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = DbCreateDatabaseScript(null, storeItemCollection);
                command.ExecuteNonQuery();
            }
            if (opened) connection.Close();
        }

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            return string.Join(";\n", new SqliteMigrationSqlGenerator().Generate(storeItemCollection).Select(s => s.Sql)) + ";";
        }

        /// <summary>
        /// The database file, or null for an in-memory database.
        /// </summary>
        static string FileOf(DbConnection connection)
        {
            string source = new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;
            return string.IsNullOrEmpty(source) || source == ":memory:" ? null : source;
        }
    }
}
