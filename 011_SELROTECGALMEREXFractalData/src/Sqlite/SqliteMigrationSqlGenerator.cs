using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Data
{
    /// <summary>
    /// Writes the SQLite statements for a database built from the current model: tables with their
    /// keys and foreign keys inline (SQLite cannot add a constraint later), indexes named per table
    /// (SQLite index names are database-wide), and the migration history rows.
    /// </summary>
    public class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var operations = migrationOperations.ToList();
            var foreignKeys = operations.OfType<AddForeignKeyOperation>().ToList();
            var services = DbConfiguration.DependencyResolver.GetService<DbProviderServices>("System.Data.SQLite");
            var manifest = services.GetProviderManifest(providerManifestToken);
            var statements = new List<MigrationStatement>();

            foreach (var operation in operations)
            {
                if (operation is CreateTableOperation)
                    statements.Add(Statement(CreateTable((CreateTableOperation)operation, foreignKeys.Where(f => f.DependentTable == ((CreateTableOperation)operation).Name))));
                else if (operation is CreateIndexOperation)
                {
                    var index = (CreateIndexOperation)operation;
                    statements.Add(Statement(string.Format("CREATE {0}INDEX {1} ON {2} ({3})", index.IsUnique ? "UNIQUE " : "",
                        Quote(Name(index.Table) + "_" + index.Name), Quote(Name(index.Table)), string.Join(", ", index.Columns.Select(Quote)))));
                }
                else if (operation is HistoryOperation)
                {
                    foreach (var tree in ((HistoryOperation)operation).CommandTrees)
                    {
                        DbCommand command = services.CreateCommandDefinition(manifest, tree).CreateCommand();
                        string sql = command.CommandText;
                        foreach (DbParameter parameter in command.Parameters.Cast<DbParameter>().OrderByDescending(p => p.ParameterName.Length))
                            sql = sql.Replace(parameter.ParameterName, Literal(parameter.Value));
                        statements.Add(Statement(sql));
                    }
                }
                else if (!(operation is AddForeignKeyOperation))
                    throw new NotSupportedException("SQLite migrations do not support " + operation.GetType().Name + ".");
            }

            return statements;
        }

        static string CreateTable(CreateTableOperation table, IEnumerable<AddForeignKeyOperation> foreignKeys)
        {
            var key = table.PrimaryKey == null ? new List<string>() : table.PrimaryKey.Columns.ToList();
            // An identity key must be declared INTEGER PRIMARY KEY to become the row id.
            bool rowid = key.Count == 1 && table.Columns.Single(c => c.Name == key[0]).IsIdentity;
            var lines = table.Columns.Select(c => Quote(c.Name) + " " + (rowid && c.Name == key[0] ? "INTEGER PRIMARY KEY AUTOINCREMENT" : ColumnType(c))
                + (c.IsNullable == false && !(rowid && c.Name == key[0]) ? " NOT NULL" : "")).ToList();
            if (key.Count > 0 && !rowid)
                lines.Add("PRIMARY KEY (" + string.Join(", ", key.Select(Quote)) + ")");
            foreach (var fk in foreignKeys)
                lines.Add(string.Format("FOREIGN KEY ({0}) REFERENCES {1} ({2}){3}", string.Join(", ", fk.DependentColumns.Select(Quote)),
                    Quote(Name(fk.PrincipalTable)), string.Join(", ", fk.PrincipalColumns.Select(Quote)), fk.CascadeDelete ? " ON DELETE CASCADE" : ""));
            return "CREATE TABLE " + Quote(Name(table.Name)) + " (" + string.Join(", ", lines) + ")";
        }

        /// <summary>
        /// Uses the store type a configuration names, else one the SQLite provider knows for the
        /// column's kind; System.Data.SQLite reads values back by these declared names.
        /// </summary>
        static string ColumnType(ColumnModel column)
        {
            string type = column.StoreType;
            if (string.IsNullOrEmpty(type))
            {
                switch (column.Type)
                {
                    case PrimitiveTypeKind.Boolean: type = "bit"; break;
                    case PrimitiveTypeKind.Byte: type = "tinyint"; break;
                    case PrimitiveTypeKind.Int16: type = "smallint"; break;
                    case PrimitiveTypeKind.Int32: type = "int"; break;
                    case PrimitiveTypeKind.Int64: type = "integer"; break;
                    case PrimitiveTypeKind.Single: type = "real"; break;
                    case PrimitiveTypeKind.Double: type = "float"; break;
                    case PrimitiveTypeKind.Decimal: type = "decimal"; break;
                    case PrimitiveTypeKind.DateTime: type = "datetime"; break;
                    case PrimitiveTypeKind.Guid: type = "uniqueidentifier"; break;
                    case PrimitiveTypeKind.Binary: type = "blob"; break;
                    default: type = "nvarchar"; break;
                }
            }
            return column.MaxLength.HasValue && column.Type == PrimitiveTypeKind.String ? type + "(" + column.MaxLength.Value + ")" : type;
        }

        static string Literal(object value)
        {
            if (value == null || value is DBNull) return "NULL";
            if (value is byte[]) return "X'" + string.Concat(((byte[])value).Select(b => b.ToString("X2"))) + "'";
            if (value is string) return "'" + ((string)value).Replace("'", "''") + "'";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static string Name(string table)
        {
            return table.StartsWith("dbo.") ? table.Substring(4) : table;
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static MigrationStatement Statement(string sql)
        {
            return new MigrationStatement { Sql = sql };
        }
    }
}
