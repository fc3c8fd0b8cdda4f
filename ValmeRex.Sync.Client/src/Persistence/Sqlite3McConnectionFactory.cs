/*
 * Opens SQLite connections to encrypted database files and refuses any connection that would work
 * without encryption. OpenAsync gets the key from the key provider, opens or creates the file,
 * confirms the SQLite3 Multiple Ciphers extension answers, enables foreign keys and a busy
 * timeout, and proves the key by reading the schema. Only then does it record the connection
 * string under the file's full path. OpenInitialized is the synchronous path and works only for a
 * path that an earlier successful OpenAsync on the same instance has recorded.
 */
using System.Collections.Concurrent;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Data.Sqlite;

namespace ValmeRex.Sync.Client.Persistence;

public sealed class Sqlite3McConnectionFactory(IClientDatabaseKeyProvider keyProvider) : IEncryptedSqliteConnectionFactory
{
    /// <summary>
    /// Maps a normalized full path to the connection string, key included, that passed every check
    /// in OpenAsync; lookups ignore case, so "C:\Data\a.db" and "c:\data\A.DB" share one entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _validatedConnectionStrings = new(StringComparer.OrdinalIgnoreCase);

    public async Task<SqliteConnection> OpenAsync(string databasePath, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(databasePath) || !Path.IsPathFullyQualified(databasePath))
        {
            throw new ArgumentException("An absolute database path is required.", nameof(databasePath));
        }

        // The key is fetched on each call, and a blank key stops the call before any directory or
        // file is created.
        var key = await keyProvider.GetDatabaseKeyAsync(cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ClientDatabaseEncryptionUnavailableException("The secure database key is unavailable.");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(databasePath) ?? throw new InvalidOperationException("The database directory could not be resolved."));
        // Password supplies the key when the connection opens; pooling lets later opens with this
        // identical string reuse native handles.
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Password = key,
            Pooling = true,
            DefaultTimeout = 30
        }.ToString();
        var connection = new SqliteConnection(connectionString);
        try
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

            await using (var cipherCommand = connection.CreateCommand())
            {
                // If the cipher extension is not loaded, this function does not exist and the
                // query throws; a blank result is treated the same way, so a plain SQLite build
                // never serves this file.
                cipherCommand.CommandText = "SELECT sqlite3mc_version();";
                if (string.IsNullOrWhiteSpace(Convert.ToString(await cipherCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false))))
                {
                    throw new ClientDatabaseEncryptionUnavailableException("SQLite3 Multiple Ciphers is not active; plaintext fallback is forbidden.");
                }
            }

            await using (var pragmaCommand = connection.CreateCommand())
            {
                pragmaCommand.CommandText = "PRAGMA foreign_keys = ON; PRAGMA busy_timeout = 30000;";
                await pragmaCommand.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

                // Reading sqlite_master forces the database's first page to be read; with a wrong
                // key this throws, so the count is ignored and only success matters.
                await using var keyProbe = connection.CreateCommand();
                keyProbe.CommandText = "SELECT COUNT(*) FROM sqlite_master;";
                await keyProbe.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
                // Recorded only after the probe succeeds, so OpenInitialized never reuses a string
                // whose key failed.
                _validatedConnectionStrings[Path.GetFullPath(databasePath)] = connectionString;
                return connection;
            }
        }
        catch
        {
            // Any failure, cancellation included, disposes the partly set-up connection before
            // rethrowing, so callers only receive connections that passed every check.
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Opens a database that was already opened and validated through
    /// <see cref="OpenAsync"/>, reusing its validated connection settings.
    /// </summary>
    public SqliteConnection OpenInitialized(string databasePath)
    {
        if (string.IsNullOrWhiteSpace(databasePath) || !Path.IsPathFullyQualified(databasePath))
        {
            throw new ArgumentException("An absolute database path is required.", nameof(databasePath));
        }

        // Keyed through GetFullPath, so "C:\db\..\db\a.db" finds the entry stored for
        // "C:\db\a.db"; a path never opened by OpenAsync on this instance throws, and this method
        // never calls the key provider.
        if (!_validatedConnectionStrings.TryGetValue(Path.GetFullPath(databasePath), out var connectionString))
        {
            throw new InvalidOperationException("The encrypted database must be provisioned asynchronously before resolving a client database context.");
        }

        var connection = new SqliteConnection(connectionString);
        try
        {
            connection.Open();
            using (var cipherCommand = connection.CreateCommand())
            {
                cipherCommand.CommandText = "SELECT sqlite3mc_version();";
                if (string.IsNullOrWhiteSpace(Convert.ToString(cipherCommand.ExecuteScalar())))
                {
                    throw new ClientDatabaseEncryptionUnavailableException("SQLite3 Multiple Ciphers is not active; plaintext fallback is forbidden.");
                }
            }
            using (var pragmaCommand = connection.CreateCommand())
            {
                pragmaCommand.CommandText = "PRAGMA foreign_keys = ON; PRAGMA busy_timeout = 30000;";
                pragmaCommand.ExecuteNonQuery();
            }
            using (var keyProbe = connection.CreateCommand())
            {
                keyProbe.CommandText = "SELECT COUNT(*) FROM sqlite_master;";
                keyProbe.ExecuteScalar();
            }
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }
}
