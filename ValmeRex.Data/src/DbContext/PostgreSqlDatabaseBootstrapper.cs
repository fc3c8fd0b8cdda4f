/*
 * Runs database startup under a PostgreSQL session-level advisory lock, so concurrent instances
 * take turns instead of migrating at the same time. The order is fixed: validate the target
 * database, open a dedicated connection, acquire the lock, migrate through a separate schema
 * context, reload types, seed global lookups, and run the caller's callback. The lock is released
 * in a finally block on that same connection.
 */
namespace ValmeRex.Data.DbContext;

using Microsoft.EntityFrameworkCore;
using Npgsql;

internal static class PostgreSqlDatabaseBootstrapper
{
    /// <summary>
    /// A fixed key shared by every bootstrapping process, so all of them contend for one lock.
    /// </summary>
    private const long StartupLock = 0x49434C494E4943;
    public static async Task RunAsync(
        ServerDbContext context,
        Func<CancellationToken, Task> afterSchema,
        CancellationToken cancellationToken)
    {
        var connectionString = context.Database.GetConnectionString()
            ?? throw new InvalidOperationException("The PostgreSQL connection string is not configured.");

        var builder = new NpgsqlConnectionStringBuilder(connectionString);
        var database = builder.Database;
        // System and template databases are rejected outright, so migrations only ever run against
        // a dedicated application database.
        if (string.IsNullOrWhiteSpace(database) ||
            new[] { "postgres", "template0", "template1" }.Contains(database, StringComparer.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Use a dedicated application database for PostgreSQL migrations.");
        }

        await using var connection = new NpgsqlConnection(connectionString);
        await connection.OpenAsync(cancellationToken);

        // pg_advisory_lock blocks until the lock is free. The 600-second timeout bounds how long
        // one instance waits for another's migration to finish.
        await using var acquire = new NpgsqlCommand("SELECT pg_advisory_lock(@key)", connection)
        {
            CommandTimeout = 600
        };
        acquire.Parameters.AddWithValue("key", StartupLock);
        await acquire.ExecuteNonQueryAsync(cancellationToken);

        try
        {
            var optionsBuilder = new DbContextOptionsBuilder<PostgreSqlSchemaDbContext>();
            optionsBuilder.UseClinicPostgreSql(connectionString);
            await using var schema = new PostgreSqlSchemaDbContext(optionsBuilder.Options);
            await schema.Database.MigrateAsync(cancellationToken);
            // Types created by the migrations are unknown to this already-open connection until
            // its type information is reloaded.
            await connection.ReloadTypesAsync(cancellationToken);
            await LookupDataBootstrapper.EnsureGlobalLookupsAsync(context, cancellationToken);
            await afterSchema(cancellationToken);
        }
        finally
        {
            // The unlock must be issued on the same connection that took the session lock.
            await using var release = new NpgsqlCommand("SELECT pg_advisory_unlock(@key)", connection);
            release.Parameters.AddWithValue("key", StartupLock);
            // CancellationToken.None ensures the release still runs when the startup token has
            // already been cancelled.
            await release.ExecuteNonQueryAsync(CancellationToken.None);
        }
    }
}
