// Stand-in for the EntityFramework6.Npgsql package (EF6 provider for PostgreSQL), because the package
// registry here does not serve it. Writes the PostgreSQL DDL for the migration operations EF emits
// (schema, tables, columns, keys, foreign keys, indexes) and the __MigrationHistory rows.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Npgsql
{
    public sealed class NpgsqlMigrationSqlGenerator : MigrationSqlGenerator
    {
        private List<MigrationStatement> _statements;
        private HashSet<string> _schemas;

        /// <summary>
        /// This stub ignores providerManifestToken. The real generator reads the PostgreSQL server
        /// version from it and chooses some of its SQL by that version.
        /// </summary>
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            _statements = new List<MigrationStatement>();
            _schemas = new HashSet<string>();
            foreach (MigrationOperation operation in migrationOperations)
            {
                Generate(operation);
            }
            return _statements;
        }

        private void Add(string sql, bool suppressTransaction = false)
        {
            _statements.Add(new MigrationStatement { Sql = sql, SuppressTransaction = suppressTransaction });
        }

        private void Generate(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation create:
                {
                    EnsureSchema(Split(create.Name).Key);
                    var parts = create.Columns.Select(Column).ToList();
                    if (create.PrimaryKey != null)
                    {
                        parts.Add("CONSTRAINT " + Name(create.PrimaryKey.Name) + " PRIMARY KEY (" + Columns(create.PrimaryKey.Columns) + ")");
                    }
                    Add("CREATE TABLE " + Table(create.Name) + " (" + string.Join(", ", parts) + ")");
                    break;
                }
                case DropTableOperation drop:
                    Add("DROP TABLE " + Table(drop.Name));
                    break;
                case RenameTableOperation rename:
                    Add("ALTER TABLE " + Table(rename.Name) + " RENAME TO " + Quote(Split(rename.NewName).Value));
                    break;
                case MoveTableOperation move:
                    EnsureSchema(move.NewSchema);
                    Add("ALTER TABLE " + Table(move.Name) + " SET SCHEMA " + Quote(move.NewSchema));
                    break;
                case AddColumnOperation add:
                    Add("ALTER TABLE " + Table(add.Table) + " ADD COLUMN " + Column(add.Column, true));
                    break;
                case DropColumnOperation drop:
                    Add("ALTER TABLE " + Table(drop.Table) + " DROP COLUMN " + Quote(drop.Name));
                    break;
                case RenameColumnOperation rename:
                    Add("ALTER TABLE " + Table(rename.Table) + " RENAME COLUMN " + Quote(rename.Name) + " TO " + Quote(rename.NewName));
                    break;
                case AlterColumnOperation alter:
                    AlterColumn(alter);
                    break;
                case AddPrimaryKeyOperation add:
                    Add("ALTER TABLE " + Table(add.Table) + " ADD CONSTRAINT " + Name(add.Name) + " PRIMARY KEY (" + Columns(add.Columns) + ")");
                    break;
                case DropPrimaryKeyOperation drop:
                    Add("ALTER TABLE " + Table(drop.Table) + " DROP CONSTRAINT " + Name(drop.Name));
                    break;
                case AddForeignKeyOperation add:
                    Add("ALTER TABLE " + Table(add.DependentTable) + " ADD CONSTRAINT " + Name(add.Name)
                        + " FOREIGN KEY (" + Columns(add.DependentColumns) + ") REFERENCES " + Table(add.PrincipalTable)
                        + " (" + Columns(add.PrincipalColumns) + ")" + (add.CascadeDelete ? " ON DELETE CASCADE" : ""));
                    break;
                case DropForeignKeyOperation drop:
                    Add("ALTER TABLE " + Table(drop.DependentTable) + " DROP CONSTRAINT " + Name(drop.Name));
                    break;
                case CreateIndexOperation create:
                    Add("CREATE " + (create.IsUnique ? "UNIQUE " : "") + "INDEX " + Name(IndexName(create.Table, create.Name))
                        + " ON " + Table(create.Table) + " (" + Columns(create.Columns) + ")");
                    break;
                case DropIndexOperation drop:
                    Add("DROP INDEX " + Quote(Split(drop.Table).Key) + "." + Name(IndexName(drop.Table, drop.Name)));
                    break;
                case RenameIndexOperation rename:
                    Add("ALTER INDEX " + Quote(Split(rename.Table).Key) + "." + Name(IndexName(rename.Table, rename.Name))
                        + " RENAME TO " + Name(IndexName(rename.Table, rename.NewName)));
                    break;
                case HistoryOperation history:
                    foreach (var tree in history.CommandTrees)
                    {
                        Add(new NpgsqlSqlGenerator(true).Generate(tree));
                    }
                    break;
                case SqlOperation sql:
                    Add(sql.Sql, sql.SuppressTransaction);
                    break;
                case AlterTableOperation _:
                    // Only table annotations change; PostgreSQL has nothing to do for them.
                    break;
                default:
                    throw new NotSupportedException("Migration operation not supported: " + operation.GetType().Name);
            }
        }

        private void AlterColumn(AlterColumnOperation alter)
        {
            ColumnModel column = alter.Column;
            string table = Table(alter.Table);
            string name = Quote(column.Name);
            string type = StoreType(column);
            Add("ALTER TABLE " + table + " ALTER COLUMN " + name + " TYPE " + type + " USING " + name + "::" + type);
            string defaultValue = DefaultValue(column, false);
            Add("ALTER TABLE " + table + " ALTER COLUMN " + name + (defaultValue == null ? " DROP DEFAULT" : " SET DEFAULT " + defaultValue));
            if (column.IsNullable == false)
            {
                // Rows holding NULL get the type's default first, so the constraint can be set.
                Add("UPDATE " + table + " SET " + name + " = " + (defaultValue ?? TypeDefault(column)) + " WHERE " + name + " IS NULL");
                Add("ALTER TABLE " + table + " ALTER COLUMN " + name + " SET NOT NULL");
            }
            else
            {
                Add("ALTER TABLE " + table + " ALTER COLUMN " + name + " DROP NOT NULL");
            }
        }

        /// <summary>EF puts tables in "dbo", which PostgreSQL does not have until it is created.</summary>
        private void EnsureSchema(string schema)
        {
            if (_schemas.Add(schema)) Add("CREATE SCHEMA IF NOT EXISTS " + Quote(schema));
        }

        private string Column(ColumnModel column)
        {
            return Column(column, false);
        }

        /// <param name="adding">Column added to an existing table: a required column then gets its type's default for the rows already there.</param>
        private string Column(ColumnModel column, bool adding)
        {
            var sql = new StringBuilder(Quote(column.Name)).Append(" ").Append(StoreType(column));
            string defaultValue = DefaultValue(column, true);
            if (defaultValue == null && adding && column.IsNullable == false) defaultValue = TypeDefault(column);
            if (defaultValue != null) sql.Append(" DEFAULT ").Append(defaultValue);
            if (column.IsNullable == false) sql.Append(" NOT NULL");
            return sql.ToString();
        }

        private static string StoreType(ColumnModel column)
        {
            if (column.IsIdentity && column.StoreType == null)
            {
                if (column.Type == PrimitiveTypeKind.Int32) return "serial";
                if (column.Type == PrimitiveTypeKind.Int64) return "bigserial";
                if (column.Type == PrimitiveTypeKind.Int16) return "smallserial";
            }
            if (column.StoreType != null) return column.StoreType;
            switch (column.Type)
            {
                case PrimitiveTypeKind.String:
                    if (column.MaxLength.HasValue)
                    {
                        return (column.IsFixedLength == true ? "char(" : "varchar(") + column.MaxLength.Value.ToString(CultureInfo.InvariantCulture) + ")";
                    }
                    return "text";
                case PrimitiveTypeKind.Decimal:
                    return "numeric(" + (column.Precision ?? 18).ToString(CultureInfo.InvariantCulture) + ", " + (column.Scale ?? 2).ToString(CultureInfo.InvariantCulture) + ")";
                default:
                    return NpgsqlSqlGenerator.StoreTypeName(column.Type);
            }
        }

        /// <summary>The column's own default, or for an identity Guid a generated one.</summary>
        private string DefaultValue(ColumnModel column, bool withIdentity)
        {
            if (column.DefaultValueSql != null) return column.DefaultValueSql;
            if (column.DefaultValue != null) return Literal(column.DefaultValue);
            if (withIdentity && column.IsIdentity && column.Type == PrimitiveTypeKind.Guid) return "gen_random_uuid()";
            return null;
        }

        private static string TypeDefault(ColumnModel column)
        {
            switch (column.Type)
            {
                case PrimitiveTypeKind.String: return "''";
                case PrimitiveTypeKind.Binary: return "''::bytea";
                case PrimitiveTypeKind.Boolean: return "FALSE";
                case PrimitiveTypeKind.Guid: return "'00000000-0000-0000-0000-000000000000'::uuid";
                case PrimitiveTypeKind.DateTime: return "'0001-01-01 00:00:00'::timestamp";
                case PrimitiveTypeKind.DateTimeOffset: return "'0001-01-01 00:00:00+00'::timestamptz";
                case PrimitiveTypeKind.Time: return "'00:00:00'::interval";
                default: return "0";
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case bool b: return b ? "TRUE" : "FALSE";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case Guid g: return "'" + g.ToString("D") + "'::uuid";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'::timestamp";
                case byte[] bytes: return "decode('" + BitConverter.ToString(bytes).Replace("-", "") + "', 'hex')";
                case IFormattable number: return number.ToString(null, CultureInfo.InvariantCulture);
                default: throw new NotSupportedException("Default value not supported: " + value.GetType());
            }
        }

        /// <summary>Splits "schema.table" into its parts; a name without a schema is in "dbo".</summary>
        private static KeyValuePair<string, string> Split(string name)
        {
            int dot = name.IndexOf('.');
            return dot < 0 ? new KeyValuePair<string, string>("dbo", name) : new KeyValuePair<string, string>(name.Substring(0, dot), name.Substring(dot + 1));
        }

        private static string Table(string name)
        {
            KeyValuePair<string, string> parts = Split(name);
            return Quote(parts.Key) + "." + Quote(parts.Value);
        }

        /// <summary>
        /// Index names are unique per schema in PostgreSQL (per table in SQL Server), so the table
        /// name is made part of them.
        /// </summary>
        private static string IndexName(string table, string name)
        {
            return name + "_" + Split(table).Value;
        }

        /// <summary>
        /// A constraint or index name; names over PostgreSQL's 63 bytes are cut and given a hash of
        /// the full name, so two long names stay apart and the same name always maps the same way.
        /// </summary>
        private static string Name(string name)
        {
            if (Encoding.UTF8.GetByteCount(name) <= 63) return Quote(name);
            using (var sha = SHA1.Create())
            {
                string hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(name))).Replace("-", "").Substring(0, 8);
                return Quote(name.Substring(0, 40) + "_" + hash);
            }
        }

        private static string Columns(IEnumerable<string> columns)
        {
            return string.Join(", ", columns.Select(Quote));
        }

        private static string Quote(string name)
        {
            return NpgsqlSqlGenerator.Quote(name);
        }
    }
}
