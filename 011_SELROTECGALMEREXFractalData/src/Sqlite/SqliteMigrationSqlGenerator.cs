using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Data
{
    /// <summary>
    /// Writes the SQLite statements that build a database: tables with their keys and foreign keys
    /// inline (SQLite cannot add a constraint later) and indexes named per table (SQLite index names
    /// are database-wide). The operations come from the store model of the context.
    /// </summary>
    public class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        /// <summary>
        /// The operations that create the tables of a store model: one table per entity set, a
        /// foreign key and an index per referential constraint.
        /// </summary>
        public IEnumerable<MigrationStatement> Generate(StoreItemCollection storeItemCollection)
        {
            var container = storeItemCollection.GetItems<EntityContainer>().Single();
            var operations = new List<MigrationOperation>();

            foreach (var set in container.BaseEntitySets.OfType<EntitySet>())
            {
                var table = new CreateTableOperation(set.Table ?? set.Name) { PrimaryKey = new AddPrimaryKeyOperation() };
                foreach (var property in set.ElementType.Properties)
                    table.Columns.Add(new ColumnModel(property.PrimitiveType.PrimitiveTypeKind, property.TypeUsage)
                    {
                        Name = property.Name,
                        StoreType = property.TypeName,
                        IsNullable = property.Nullable,
                        MaxLength = property.IsMaxLength ? null : property.MaxLength,
                        IsIdentity = property.IsStoreGeneratedIdentity
                    });
                foreach (var key in set.ElementType.KeyProperties)
                    table.PrimaryKey.Columns.Add(key.Name);
                operations.Add(table);
            }

            foreach (var set in container.BaseEntitySets.OfType<AssociationSet>().Where(a => a.ElementType.Constraint != null))
            {
                var constraint = set.ElementType.Constraint;
                var foreignKey = new AddForeignKeyOperation
                {
                    PrincipalTable = TableOf(set.AssociationSetEnds[constraint.FromRole.Name].EntitySet),
                    DependentTable = TableOf(set.AssociationSetEnds[constraint.ToRole.Name].EntitySet),
                    CascadeDelete = constraint.FromRole.DeleteBehavior == OperationAction.Cascade
                };
                foreach (var property in constraint.FromProperties) foreignKey.PrincipalColumns.Add(property.Name);
                foreach (var property in constraint.ToProperties) foreignKey.DependentColumns.Add(property.Name);
                operations.Add(foreignKey);
                operations.Add(foreignKey.CreateCreateIndexOperation());
            }

            return Generate(operations, null);
        }

        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            var operations = migrationOperations.ToList();
            var foreignKeys = operations.OfType<AddForeignKeyOperation>().ToList();
            var statements = new List<MigrationStatement>();

            foreach (var operation in operations)
            {
                if (operation is CreateTableOperation)
                    statements.Add(Statement(CreateTable((CreateTableOperation)operation, foreignKeys.Where(f => f.DependentTable == ((CreateTableOperation)operation).Name))));
                else if (operation is CreateIndexOperation)
                {
                    var index = (CreateIndexOperation)operation;
                    statements.Add(Statement(string.Format("CREATE {0}INDEX {1} ON {2} ({3})", index.IsUnique ? "UNIQUE " : "",
                        Quote(index.Table + "_" + index.Name), Quote(index.Table), string.Join(", ", index.Columns.Select(Quote)))));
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
                    Quote(fk.PrincipalTable), string.Join(", ", fk.PrincipalColumns.Select(Quote)), fk.CascadeDelete ? " ON DELETE CASCADE" : ""));
            return "CREATE TABLE " + Quote(table.Name) + " (" + string.Join(", ", lines) + ")";
        }

        /// <summary>
        /// The store type of the model (System.Data.SQLite reads values back by these declared
        /// names), with the length of a bounded text column. Text compares without case, as under
        /// SQL Server's default collation, which the queries expect.
        /// </summary>
        static string ColumnType(ColumnModel column)
        {
            if (column.Type != PrimitiveTypeKind.String) return column.StoreType;
            return (column.MaxLength.HasValue ? column.StoreType + "(" + column.MaxLength.Value + ")" : column.StoreType) + " COLLATE NOCASE";
        }

        static string TableOf(EntitySet set)
        {
            return set.Table ?? set.Name;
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
