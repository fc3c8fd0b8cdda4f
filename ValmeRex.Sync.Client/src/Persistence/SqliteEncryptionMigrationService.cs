/*
 * Copies an unencrypted SQLite database into a new encrypted staging file and leaves the source
 * unchanged. StageEncryptedCopyAsync first requires an active server profile whose reported
 * capabilities pass validation. It then checks both paths, runs quick_check on the source, copies
 * it with the SQLite backup API into a connection from the encrypted factory, and checks the copy.
 * Finally it tries to read the copy without a key: success fails the migration, while a
 * SqliteException is the expected outcome and yields the staged result.
 */
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Services;
using ValmeRex.Sync.Client.Transport;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;

namespace ValmeRex.Sync.Client.Persistence;

public sealed class SqliteEncryptionMigrationService(
    IEncryptedSqliteConnectionFactory encryptedConnections,
    IServerProfileStore profiles,
    ISyncV2Transport transport,
    IOptions<ClientSyncOptions> options) : IClientDatabaseMigrationService
{
    private readonly ClientSyncOptions _options = options.Value;

    public async Task<StagedDatabaseMigration> StageEncryptedCopyAsync(
        string plaintextSourcePath,
        string encryptedStagingPath,
        CancellationToken cancellationToken = default)
    {
        // Both paths are normalized and compared ignoring case, so "C:\x\a.db" and "c:\X\A.db"
        // count as the same file and are rejected.
        var sourcePath = Path.GetFullPath(plaintextSourcePath);
        var stagingPath = Path.GetFullPath(encryptedStagingPath);
        if (string.Equals(sourcePath, stagingPath, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("The encrypted staging path must differ from the source path.", nameof(encryptedStagingPath));
        }

        // Runs before any file check, so a missing profile or a failed capability check stops the
        // migration with nothing created.
        await VerifyServerCapabilitiesAsync(cancellationToken).ConfigureAwait(false);
        if (!File.Exists(sourcePath))
        {
            throw new FileNotFoundException("The plaintext source database was not found.", sourcePath);
        }
        // This check sits outside the try below, so an existing staging file is reported but never
        // deleted by the cleanup.
        if (File.Exists(stagingPath))
        {
            throw new IOException("The encrypted staging path already exists; refusing to overwrite it.");
        }

        Directory.CreateDirectory(Path.GetDirectoryName(stagingPath) ?? throw new InvalidOperationException("The staging directory could not be resolved."));

        try
        {
            var sourceBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = sourcePath,
                Mode = SqliteOpenMode.ReadOnly,
                Pooling = false
            };
            // The source is opened read-only and unpooled, so the copy cannot write to it and no
            // handle to it stays open once it is disposed.
            await using (var source = new SqliteConnection(sourceBuilder.ToString()))
            {
                await source.OpenAsync(cancellationToken).ConfigureAwait(false);
                await VerifyIntegrityAsync(source, cancellationToken).ConfigureAwait(false);
                await using var destination = await encryptedConnections.OpenAsync(stagingPath, cancellationToken).ConfigureAwait(false);
                // The backup API copies every page of the source into the destination connection,
                // which the factory has already keyed and checked.
                source.BackupDatabase(destination);
                await VerifyIntegrityAsync(destination, cancellationToken).ConfigureAwait(false);
            }

            var destinationBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = stagingPath,
                Mode = SqliteOpenMode.ReadOnly,
                Pooling = false
            };
            // Opening the staging file with no password must fail; a SqliteException here is the
            // success path, while a clean read falls through to the throw below.
            try
            {
                await using var probe = new SqliteConnection(destinationBuilder.ToString());
                await probe.OpenAsync(cancellationToken).ConfigureAwait(false);
                await VerifyIntegrityAsync(probe, cancellationToken).ConfigureAwait(false);
            }
            catch (SqliteException)
            {
                // Reports the normalized paths and both files' sizes in bytes as measured after
                // the copy.
                return new StagedDatabaseMigration(sourcePath, stagingPath, new FileInfo(sourcePath).Length, new FileInfo(stagingPath).Length);
            }

            // Thrown inside the outer try, so it also triggers deletion of the staging copy that
            // could be read without a key.
            throw new ClientDatabaseEncryptionUnavailableException("The staged database can be read without its key; refusing to treat it as encrypted.");
        }
        catch (Exception ex)
        {
            // Closes idle pooled connections, such as the pooled one the encrypted factory opened,
            // so no open handle blocks deleting the staging file.
            SqliteConnection.ClearAllPools();
            try
            {
                if (File.Exists(stagingPath))
                {
                    File.Delete(stagingPath);
                }
            }
            catch (Exception cleanupException) when (cleanupException is IOException or UnauthorizedAccessException)
            {
                // When deletion fails, the original failure and the cleanup failure are raised
                // together; otherwise the original exception is rethrown unchanged.
                throw new AggregateException(
                    "Encrypted migration failed and its staging file could not be removed; the plaintext source remains untouched.",
                    ex,
                    cleanupException);
            }
            throw;
        }
    }

    public async Task VerifyServerCapabilitiesAsync(CancellationToken cancellationToken = default)
    {
        // Options are validated first, then the active profile, which throws when absent, then the
        // capabilities the transport reports for that profile.
        _options.Validate();
        var profile = await profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("A server profile is required before migrating an offline database.");
        profile.Validate(_options.AllowInsecureLoopback);
        ClientProtocolActivationGate.ValidateCapabilities(
            await transport.GetCapabilitiesAsync(profile, cancellationToken).ConfigureAwait(false),
            _options);
    }

    private static async Task VerifyIntegrityAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        // quick_check returns a single row reading ok when it finds no problems; otherwise
        // ExecuteScalar returns the first problem row, which goes into the exception message.
        command.CommandText = "PRAGMA quick_check;";
        var result = Convert.ToString(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
        if (!string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidDataException($"SQLite integrity validation failed: {result ?? "no result"}.");
        }
    }
}
