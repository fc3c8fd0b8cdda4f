/*
 * Configures Entity Framework Core option builders for PostgreSQL, SQL Server or SQLite, and lets
 * callers check which provider a context uses. UseClinicDatabase maps a provider name to one of
 * the server setups. Those setups attach a SyncChangeJournalInterceptor and route to
 * ServerProviders, which sets the migrations assembly and history table. The SQL Server and SQLite
 * setups first call ConfigureClinicData to ignore pending model change warnings.
 * DatabaseProviderChecks identifies the active provider by comparing provider name strings.
 */
using System;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Sqlite.Infrastructure.Internal;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace ValmeRex.Data.DbContext;

/// <summary>Database provider selection for the server and client contexts.</summary>
public static class ClinicDbContextOptionsExtensions
{
    /// <summary>
    /// PostgreSQL migrations are found through this fixed assembly name rather than through the
    /// assembly of a context type.
    /// </summary>
    public const string PostgreSqlMigrationsAssembly = "ValmeRex.Data.PostgreSqlMigrations";

    public static DbContextOptionsBuilder UseClinicDatabase(
        this DbContextOptionsBuilder optionsBuilder,
        string connectionString,
        string provider = "PostgreSql")
    {
        // The name is upper-cased invariantly, so "Postgres" or "npgsql" select PostgreSQL and
        // "SqlServer" becomes "SQLSERVER". Any other value, including an empty string, throws
        // ArgumentException, and a null provider throws NullReferenceException.
        return provider.ToUpperInvariant() switch
        {
            "POSTGRESQL" or "POSTGRES" or "NPGSQL" => optionsBuilder.UseClinicPostgreSql(connectionString),
            "SQLSERVER" => optionsBuilder.UseClinicSqlServer(connectionString),
            _ => throw new ArgumentException("Database:Provider must be PostgreSql or SqlServer.", nameof(provider))
        };
    }

    /// <summary>
    /// Only the PostgreSQL path registers the PostgreSqlUtcNowTranslation options extension.
    /// </summary>
    public static DbContextOptionsBuilder UseClinicPostgreSql(this DbContextOptionsBuilder optionsBuilder, string connectionString)
    {
        // AddInterceptors returns the same builder, so the interceptor is registered before the
        // Npgsql options are applied.
        ServerProviders.UseNpgsql(optionsBuilder.AddInterceptors(new SyncChangeJournalInterceptor()), connectionString);
        ((IDbContextOptionsBuilderInfrastructure)optionsBuilder).AddOrUpdateExtension(new PostgreSqlUtcNowTranslation());
        // The original builder is returned because the result of ServerProviders.UseNpgsql is
        // discarded.
        return optionsBuilder;
    }

    /// <summary>
    /// Ignoring RelationalEventId.PendingModelChangesWarning means a model that differs from the
    /// migration snapshot is neither logged nor raised through this event.
    /// </summary>
    public static DbContextOptionsBuilder ConfigureClinicData(this DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.ConfigureWarnings(static w => w.Ignore(RelationalEventId.PendingModelChangesWarning));

    /// <summary>
    /// Migrations come from the assembly that holds ServerDbContext and are recorded in the default
    /// history table.
    /// </summary>
    public static DbContextOptionsBuilder UseClinicSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        => ServerProviders.UseSqlServer(optionsBuilder.ConfigureClinicData().AddInterceptors(new SyncChangeJournalInterceptor()), connectionString, typeof(ServerDbContext), HistoryRepository.DefaultTableName);

    /// <summary>Uses a dedicated migrations history table for the clinic schema context.</summary>
    public static DbContextOptionsBuilder UseClinicSqlServerSchema(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        => ServerProviders.UseSqlServer(optionsBuilder.ConfigureClinicData().ReplaceService<IMigrationsSqlGenerator, GuardedSqlServerMigrationsSqlGenerator>(), connectionString, typeof(SqlServerClinicSchemaDbContext), "__EFClinicSchemaMigrationsHistory");

    /// <summary>
    /// This SQLite overload takes a connection string, reads migrations from the assembly that
    /// holds ClientDbContext and adds no interceptor.
    /// </summary>
    public static DbContextOptionsBuilder UseClinicSqlite(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        => optionsBuilder.ConfigureClinicData().UseSqlite(connectionString, static sqlite => sqlite.MigrationsAssembly(typeof(ClientDbContext).Assembly.GetName().Name).MigrationsHistoryTable(HistoryRepository.DefaultTableName));

    /// <summary>
    /// With contextOwnsConnection true, the context disposes the connection. Pass false to keep a
    /// shared connection, such as an in-memory one, alive beyond the context. With
    /// interceptPendingChanges true, saved changes are also journalled by SyncChangeJournalInterceptor
    /// as on the server providers; the offline client leaves it false and adds its own interceptor.
    /// </summary>
    public static DbContextOptionsBuilder UseClinicSqlite(this DbContextOptionsBuilder optionsBuilder, DbConnection connection, bool contextOwnsConnection = true, bool interceptPendingChanges = false)
    {
        // The journalling interceptor is added only when the caller opts in, so the default call
        // leaves journalling to the caller.
        if (interceptPendingChanges)
            optionsBuilder.AddInterceptors(new SyncChangeJournalInterceptor());
        // contextOwnsConnection is passed through unchanged, so with false the caller must dispose
        // the connection.
        return optionsBuilder.ConfigureClinicData().UseSqlite(connection, contextOwnsConnection, static sqlite => sqlite.MigrationsAssembly(typeof(ClientDbContext).Assembly.GetName().Name).MigrationsHistoryTable(HistoryRepository.DefaultTableName));
    }

    /// <summary>
    /// Holds the provider calls shared by the PostgreSQL and SQL Server paths above.
    /// </summary>
    private static class ServerProviders
    {
        /// <summary>
        /// SetPostgresVersion(16, 0) fixes the server version used for SQL generation instead of
        /// leaving it to the provider's default.
        /// </summary>
        public static DbContextOptionsBuilder UseNpgsql(DbContextOptionsBuilder optionsBuilder, string connectionString)
            => optionsBuilder.UseNpgsql(connectionString, static postgres => postgres
                .SetPostgresVersion(16, 0)
                .MigrationsAssembly(PostgreSqlMigrationsAssembly)
                .MigrationsHistoryTable(HistoryRepository.DefaultTableName));

        /// <summary>
        /// migrationsContext is used only for its assembly name, and a distinct history table keeps
        /// the schema context's migration records apart from those of ServerDbContext.
        /// </summary>
        public static DbContextOptionsBuilder UseSqlServer(DbContextOptionsBuilder optionsBuilder, string connectionString, Type migrationsContext, string migrationsHistoryTable)
            => optionsBuilder.UseSqlServer(connectionString, sql => sql
                .MigrationsAssembly(migrationsContext.Assembly.GetName().Name)
                .MigrationsHistoryTable(migrationsHistoryTable));
    }
}

/// <summary>Server provider checks kept free of Microsoft.EntityFrameworkCore.SqlServer types.</summary>
public static class DatabaseProviderChecks
{
    /// <summary>
    /// Compared ordinally against DatabaseFacade.ProviderName, so the case must match exactly.
    /// </summary>
    public const string SqlServerProvider = "Microsoft.EntityFrameworkCore.SqlServer";
    public const string PostgreSqlProvider = "Npgsql.EntityFrameworkCore.PostgreSQL";

    /// <summary>
    /// The check compares strings, so it needs no SQL Server provider types at run time.
    /// </summary>
    public static bool IsSqlServerProvider(this DatabaseFacade database)
        => string.Equals(database.ProviderName, SqlServerProvider, StringComparison.Ordinal);

    public static bool IsPostgreSqlProvider(this DatabaseFacade database)
        => string.Equals(database.ProviderName, PostgreSqlProvider, StringComparison.Ordinal);
}
