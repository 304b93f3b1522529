// Stand-in for the EntityFramework6.Npgsql package (EF6 provider for PostgreSQL), because the package
// registry here does not serve it. Own code on top of Npgsql, covering what TournamentContext needs:
// the provider services (manifest, commands, create/exists/delete database) registered under the
// invariant name "Npgsql", together with its migration SQL generator and table-existence check.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.Linq;
using NpgsqlTypes;

namespace Npgsql
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        public const string InvariantName = "Npgsql";

        /// <summary>Manifest token: the PostgreSQL major version the SQL is written for.</summary>
        public const string ManifestToken = "15";

        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        private NpgsqlServices()
        {
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(
                () => new NpgsqlMigrationSqlGenerator(), InvariantName));
            AddDependencyResolver(new SingletonDependencyResolver<TableExistenceChecker>(
                new NpgsqlTableExistenceChecker(), InvariantName));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return ManifestToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var generator = new NpgsqlSqlGenerator(false);
            var command = new NpgsqlCommand { CommandText = generator.Generate(commandTree) };
            foreach (KeyValuePair<string, TypeUsage> parameter in commandTree.Parameters)
            {
                command.Parameters.Add(CreateParameter(parameter.Key, parameter.Value, null));
            }
            command.Parameters.AddRange(generator.Parameters.ToArray());
            return CreateCommandDefinition(command);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            parameter.Value = ToStoreValue(value);
        }

        public override DbConnection CloneDbConnection(DbConnection connection, DbProviderFactory factory)
        {
            // Npgsql drops the password from ConnectionString once a connection was opened;
            // CloneWith keeps it.
            return connection is NpgsqlConnection npgsql ? npgsql.CloneWith(npgsql.ConnectionString) : base.CloneDbConnection(connection, factory);
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            // Tables are created by migrations, so only the database itself is made here.
            ExecuteOnMaintenanceDatabase(connection, commandTimeout, "CREATE DATABASE " + NpgsqlSqlGenerator.Quote(DatabaseName(connection)));
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            object result = ExecuteOnMaintenanceDatabase(connection, commandTimeout, "SELECT COUNT(*) FROM pg_database WHERE datname = @name",
                new NpgsqlParameter("name", NpgsqlDbType.Text) { Value = DatabaseName(connection) });
            return Convert.ToInt64(result) > 0;
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, Lazy<StoreItemCollection> storeItemCollection)
        {
            return DbDatabaseExists(connection, commandTimeout, (StoreItemCollection)null);
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            NpgsqlConnection.ClearPool((NpgsqlConnection)connection);
            ExecuteOnMaintenanceDatabase(connection, commandTimeout, "DROP DATABASE IF EXISTS " + NpgsqlSqlGenerator.Quote(DatabaseName(connection)) + " WITH (FORCE)");
        }

        private static string DatabaseName(DbConnection connection)
        {
            return new NpgsqlConnectionStringBuilder(connection.ConnectionString).Database;
        }

        /// <summary>
        /// Runs one statement on the "postgres" database of the same server, since the target
        /// database may not exist.
        /// </summary>
        private static object ExecuteOnMaintenanceDatabase(DbConnection connection, int? commandTimeout, string sql, params NpgsqlParameter[] parameters)
        {
            var npgsql = (NpgsqlConnection)connection;
            var builder = new NpgsqlConnectionStringBuilder(npgsql.ConnectionString) { Database = "postgres", Pooling = false };
            using (NpgsqlConnection maintenance = npgsql.CloneWith(builder.ToString()))
            {
                maintenance.Open();
                using (var command = new NpgsqlCommand(sql, maintenance))
                {
                    if (commandTimeout.HasValue) command.CommandTimeout = commandTimeout.Value;
                    command.Parameters.AddRange(parameters);
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Parameter typed from the EDM type. A value given here is final (constants of the
        /// command tree); EF sets the values of the tree's own parameters later.
        /// </summary>
        internal static NpgsqlParameter CreateParameter(string name, TypeUsage type, object value)
        {
            var parameter = new NpgsqlParameter { ParameterName = name, Value = ToStoreValue(value) ?? DBNull.Value };
            if (type.EdmType is PrimitiveType primitive)
            {
                parameter.NpgsqlDbType = DbTypeOf(primitive.PrimitiveTypeKind);
            }
            return parameter;
        }

        private static NpgsqlDbType DbTypeOf(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case PrimitiveTypeKind.Time: return NpgsqlDbType.Interval;
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                default: throw new NotSupportedException("No PostgreSQL type for " + kind);
            }
        }

        /// <summary>
        /// Enums go in as their underlying number; bytes go to smallint columns as Int16. DateTime goes to "timestamp" columns with its
        /// clock value as given, whatever its Kind (as SQL Server's datetime would keep it).
        /// </summary>
        private static object ToStoreValue(object value)
        {
            if (value is Enum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            }
            switch (value)
            {
                case byte b: return (short)b;
                case sbyte sb: return (short)sb;
                case DateTime d: return d.Kind == DateTimeKind.Unspecified ? d : DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
                default: return value;
            }
        }
    }

    /// <summary>
    /// Tells EF whether any of the model's tables are already there, by asking
    /// information_schema.tables.
    /// </summary>
    internal sealed class NpgsqlTableExistenceChecker : TableExistenceChecker
    {
        public override bool AnyModelTableExistsInDatabase(ObjectContext context, DbConnection connection, IEnumerable<EntitySet> modelTables, string edmMetadataContextTableName)
        {
            List<EntitySet> tables = modelTables.ToList();
            if (tables.Count == 0) return false;

            bool opened = false;
            if (connection.State != System.Data.ConnectionState.Open)
            {
                connection.Open();
                opened = true;
            }
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    var conditions = new List<string>();
                    for (int i = 0; i < tables.Count; i++)
                    {
                        conditions.Add($"(table_schema = @s{i} AND table_name = @t{i})");
                        command.Parameters.Add(new NpgsqlParameter("s" + i, NpgsqlDbType.Text) { Value = tables[i].Schema ?? "dbo" });
                        command.Parameters.Add(new NpgsqlParameter("t" + i, NpgsqlDbType.Text) { Value = tables[i].Table ?? tables[i].Name });
                    }
                    command.CommandText = "SELECT COUNT(*) FROM information_schema.tables WHERE " + string.Join(" OR ", conditions);
                    return Convert.ToInt64(command.ExecuteScalar()) > 0;
                }
            }
            finally
            {
                if (opened) connection.Close();
            }
        }
    }
}
