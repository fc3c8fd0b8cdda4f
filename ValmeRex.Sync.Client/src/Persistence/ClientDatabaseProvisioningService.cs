/*
 * Decides, under a single-entry lock, what to do with the client SQLite file at the configured
 * path. It can create a new encrypted database, reuse an existing encrypted one and re-apply the
 * schema when its stamp is stale, or archive an unreadable file and start fresh. A readable
 * plaintext file is migrated: an encrypted copy is staged beside it, row counts are compared, the
 * sync outbox is seeded from rows changed since the legacy watermark, and a validated recovery
 * copy is taken before the staged file replaces the source. Schema application ends by validating
 * the database and writing a stamp built from two assembly module version IDs, which later runs
 * compare against. Connection pools are cleared before files are moved, copied or replaced.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>Prepares the encrypted client database and safely migrates an existing plaintext file.</summary>
public sealed class ClientDatabaseProvisioningService : IClientDatabaseProvisioningService
{
    /// <summary>
    /// Used only by SerializeScalars. Enum values are written as names rather than numbers, and
    /// because the payload is a dictionary, its keys keep the EF property names unchanged.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };
    /// <summary>
    /// Allows one EnsureReadyAsync at a time, so two callers never create, move or replace the
    /// database file concurrently.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// One-row table that holds the schema stamp inside the database itself.
    /// </summary>
    private const string SchemaStampTable = "__ValmeRexClientSchemaStamp";
    /// <summary>
    /// Two 32-digit hex module version IDs joined by '|'. It differs whenever either assembly's
    /// module version ID differs, so a changed data-model or client assembly makes
    /// IsSchemaCurrentAsync return false.
    /// </summary>
    private static readonly string SchemaStamp = string.Join(
        '|',
        typeof(ClientDbContext).Assembly.ManifestModule.ModuleVersionId.ToString("N"),
        typeof(ClientDatabaseProvisioningService).Assembly.ManifestModule.ModuleVersionId.ToString("N"));
    private readonly IEncryptedSqliteConnectionFactory _encryptedConnections;
    private readonly IClientDatabaseKeyProvider _databaseKeys;
    private readonly IClientProtocolActivationGate _protocolActivation;
    private readonly IClientDatabaseMigrationService _migration;
    /// <summary>
    /// Used by SeedLegacyOutboxAsync to enqueue mutations on the staged connection inside its
    /// transaction.
    /// </summary>
    private readonly SqliteClientSyncStore _syncStore;
    private readonly IServerProfileStore _profiles;
    private readonly ITenantAccessor _tenantAccessor;
    private readonly ClientSyncOptions _options;

    public ClientDatabaseProvisioningService(
        IEncryptedSqliteConnectionFactory encryptedConnections,
        IClientDatabaseKeyProvider databaseKeys,
        IClientProtocolActivationGate protocolActivation,
        IClientDatabaseMigrationService migration,
        SqliteClientSyncStore syncStore,
        IServerProfileStore profiles,
        ITenantAccessor tenantAccessor,
        IOptions<ClientSyncOptions> options)
    {
        _encryptedConnections = encryptedConnections;
        _databaseKeys = databaseKeys;
        _protocolActivation = protocolActivation;
        _migration = migration;
        _syncStore = syncStore;
        _profiles = profiles;
        _tenantAccessor = tenantAccessor;
        // Options are read once here, so later option changes do not affect this instance.
        _options = options.Value;
    }

    /// <summary>
    /// The checks run in a fixed order: missing file, then the encrypted open, then the plaintext
    /// read test. A watermark is needed only when a readable plaintext file is found; every other
    /// path ignores a null one.
    /// </summary>
    public async Task<ClientDatabaseProvisioningResult> EnsureReadyAsync(LegacyClientSyncWatermark? legacyWatermark = null, CancellationToken cancellationToken = default)
    {
        // The wait sits outside the try, so a cancelled wait throws without releasing a slot it
        // never took.
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var databasePath = ClientDatabaseLayout.CurrentPath(_options);
            // First run: there is nothing to migrate, so the encrypted file is created with the
            // current schema.
            if (!File.Exists(databasePath))
                return await CreateEncryptedAsync(databasePath, cancellationToken).ConfigureAwait(false);
            // A file that opens with the stored key is the existing encrypted cache. It is
            // activated against the server's protocol before use, and its schema is brought up to
            // date only when the stamp differs.
            if (await _databaseKeys.HasDatabaseKeyAsync(cancellationToken).ConfigureAwait(false) &&
                await TryOpenEncryptedAsync(databasePath, cancellationToken).ConfigureAwait(false) is { } encrypted)
            {
                await using (encrypted)
                {
                    // Activation runs on every start that finds an encrypted file, even when the
                    // schema stamp is already current.
                    await _protocolActivation.EnsureActivatedAsync(cancellationToken).ConfigureAwait(false);
                    if (!await IsSchemaCurrentAsync(encrypted, cancellationToken).ConfigureAwait(false))
                        await ApplySchemaAsync(encrypted, cancellationToken).ConfigureAwait(false);
                }
                // No recovery copy and zero seeded mutations, because nothing was migrated.
                return new ClientDatabaseProvisioningResult(ClientDatabaseProvisioningOutcome.AlreadyEncrypted, databasePath, null, 0);
            }
            // Reached when no key is stored or the file does not open with it. A file that also
            // fails the plaintext open and checks is treated as unreadable.
            if (!await IsValidPlaintextDatabaseAsync(databasePath, cancellationToken).ConfigureAwait(false))
                return await ReplaceUnreadableAsync(databasePath, cancellationToken).ConfigureAwait(false);

            // Throws before any file is touched when the watermark is null or lacks a tenant or
            // device, which is what makes the null-forgiving argument on the next line hold.
            ValidateLegacyWatermark(legacyWatermark);
            return await MigratePlaintextAsync(databasePath, legacyWatermark!, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Opens the new path through the encrypted factory and applies the full schema, stamp
    /// included.
    /// </summary>
    private async Task<ClientDatabaseProvisioningResult> CreateEncryptedAsync(string databasePath, CancellationToken cancellationToken)
    {
        var connection = await _encryptedConnections.OpenAsync(databasePath, cancellationToken).ConfigureAwait(false);
        await using (connection)
        {
            await ApplySchemaAsync(connection, cancellationToken).ConfigureAwait(false);
        }

        return new ClientDatabaseProvisioningResult(ClientDatabaseProvisioningOutcome.CreatedEncrypted, databasePath, null, 0);
    }

    /// <summary>
    /// Returns null when the file does not open with the stored key, as a plaintext or foreign
    /// file does not. A missing cipher extension still throws.
    /// </summary>
    private async Task<SqliteConnection?> TryOpenEncryptedAsync(string databasePath, CancellationToken cancellationToken)
    {
        try
        {
            // Only SqliteException is turned into null; any other failure from the factory
            // propagates to the caller.
            return await _encryptedConnections.OpenAsync(databasePath, cancellationToken).ConfigureAwait(false);
        }
        catch (SqliteException)
        {
            return null;
        }
    }

    /// <summary>
    /// The archive name is the database path plus ".unreadable-" plus the UTC time to the second,
    /// in yyyyMMddHHmmss form.
    /// </summary>
    private async Task<ClientDatabaseProvisioningResult> ReplaceUnreadableAsync(string databasePath, CancellationToken cancellationToken)
    {
        // Pooled handles are dropped first so nothing keeps the file open during the move.
        SqliteConnection.ClearAllPools();
        var archivePath = $"{databasePath}.unreadable-{DateTime.UtcNow:yyyyMMddHHmmss}";
        File.Move(databasePath, archivePath);
        // Journal, WAL and shared-memory files move with it, so the new database at the same path
        // is not paired with leftovers from the old file.
        foreach (var suffix in new[] { "-journal", "-wal", "-shm" })
        {
            var sidecar = databasePath + suffix;
            if (File.Exists(sidecar)) File.Move(sidecar, archivePath + suffix);
        }

        // Creates the replacement encrypted database at the original path.
        var connection = await _encryptedConnections.OpenAsync(databasePath, cancellationToken).ConfigureAwait(false);
        await using (connection)
        {
            await ApplySchemaAsync(connection, cancellationToken).ConfigureAwait(false);
        }

        return new ClientDatabaseProvisioningResult(ClientDatabaseProvisioningOutcome.ReplacedUnreadable, databasePath, null, 0);
    }

    private async Task<ClientDatabaseProvisioningResult> MigratePlaintextAsync(
        string sourcePath, LegacyClientSyncWatermark watermark, CancellationToken cancellationToken)
    {
        var directory = Path.GetDirectoryName(sourcePath) ?? throw new InvalidOperationException("The client database directory could not be resolved.");
        var fileName = Path.GetFileName(sourcePath);
        var identity = Guid.NewGuid().ToString("N");
        // Leading dot, file name, ".encrypted-staging-" and a 32-digit hex GUID, in the same
        // directory as the source so File.Replace works within one volume.
        var stagingPath = Path.Combine(directory, "." + fileName + ".encrypted-staging-" + identity);
        // Shares the staging GUID and adds a UTC timestamp, so each attempt gets its own recovery
        // name.
        var recoveryPath = Path.Combine(directory, $"{fileName}.encrypted-recovery-{DateTime.UtcNow:yyyyMMddHHmmss}-{identity}");
        // Set only after File.Replace succeeds. After that point the catch keeps the recovery
        // copy, because the source file has already been overwritten.
        var committed = false;

        try
        {
            await _migration.StageEncryptedCopyAsync(sourcePath, stagingPath, cancellationToken).ConfigureAwait(false);
            // Source counts are read from the plaintext file through a read-only, unpooled
            // connection.
            var sourceCounts = await ReadPlaintextTableCountsAsync(sourcePath, cancellationToken).ConfigureAwait(false);

            var staged = await _encryptedConnections.OpenAsync(stagingPath, cancellationToken).ConfigureAwait(false);
            await using (staged)
            {
                var copiedCounts = await ReadTableCountsAsync(staged, cancellationToken).ConfigureAwait(false);
                // Each source table must appear in the copy with exactly the same row count. Extra
                // tables in the copy are not checked.
                ValidateExactCounts(sourceCounts, copiedCounts, "encrypted backup");

                // Schema application may add tables or rows, so after it the check only requires
                // at least as many rows per source table.
                await ApplySchemaAsync(staged, cancellationToken).ConfigureAwait(false);
                var migratedCounts = await ReadTableCountsAsync(staged, cancellationToken).ConfigureAwait(false);
                ValidateRetainedCounts(sourceCounts, migratedCounts);
                // Seeding follows schema application so the sync store tables initialized there
                // already exist.
                var seedResult = await SeedLegacyOutboxAsync(staged, watermark, cancellationToken).ConfigureAwait(false);
                await ValidateDatabaseAsync(staged, cancellationToken).ConfigureAwait(false);
                // The outbox rows for the resolved tenant must equal the number just seeded. For
                // example, 12 seeded mutations require exactly 12 rows for that tenant.
                await ValidateSeedCountAsync(staged, seedResult.TenantId, seedResult.SeededMutations, cancellationToken).ConfigureAwait(false);
                // The staged connection is closed and pools are cleared so the file can be copied
                // and later replaced.
                await staged.CloseAsync().ConfigureAwait(false);
                SqliteConnection.ClearAllPools();

                // With overwrite false, the copy throws if a file with the recovery name already
                // exists.
                File.Copy(stagingPath, recoveryPath, overwrite: false);
                var recovery = await _encryptedConnections.OpenAsync(recoveryPath, cancellationToken).ConfigureAwait(false);
                // The recovery copy is opened with the key and checked, proving it is readable
                // before the source is replaced.
                await using (recovery) await ValidateDatabaseAsync(recovery, cancellationToken).ConfigureAwait(false);

                SqliteConnection.ClearAllPools();
                // Moves the staged file over the source without a backup, since the recovery copy
                // already exists. Afterwards the staging path no longer exists.
                File.Replace(stagingPath, sourcePath, destinationBackupFileName: null);
                committed = true;
                // Sidecar files of the old plaintext database are removed so they are not applied
                // to the encrypted file now at that path.
                DeleteSidecar(sourcePath, "-wal");
                DeleteSidecar(sourcePath, "-shm");
                DeleteSidecar(sourcePath, "-journal");
                return new ClientDatabaseProvisioningResult(ClientDatabaseProvisioningOutcome.MigratedPlaintext, sourcePath, recoveryPath, seedResult.SeededMutations);
            }
        }
        catch
        {
            // On any failure, pools are cleared and the staging file is removed. The recovery copy
            // is removed only before commit, and the original exception is rethrown.
            SqliteConnection.ClearAllPools();
            DeleteIfExists(stagingPath);
            if (!committed) DeleteIfExists(recoveryPath);
            throw;
        }
    }

    /// <summary>
    /// Runs in this order: tenant schema, sync store schema, validation, then the stamp. The stamp
    /// is written last, so a failure at any earlier step leaves the old stamp and the work is
    /// redone on the next run.
    /// </summary>
    private async Task ApplySchemaAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        var builder = new DbContextOptionsBuilder<ClientDbContext>();
        builder.UseClinicSqlite(connection, false);
        await using var context = new ClientDbContext(builder.Options, _tenantAccessor);
        await DatabaseSchemaBootstrapper.EnsureTenantSchemaAsync(context, cancellationToken).ConfigureAwait(false);
        await SqliteClientSyncStore.InitializeSchemaAsync(connection, cancellationToken).ConfigureAwait(false);
        await ValidateDatabaseAsync(connection, cancellationToken).ConfigureAwait(false);
        await WriteSchemaStampAsync(connection, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns false when the stamp table is absent, when it has no row 1 (the read stamp is null),
    /// or when the stored stamp differs in any character.
    /// </summary>
    private static async Task<bool> IsSchemaCurrentAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        await using var tableCommand = connection.CreateCommand();
        tableCommand.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $table;";
        tableCommand.Parameters.AddWithValue("$table", SchemaStampTable);
        // The existence check comes first so the stamp query never runs against a missing table.
        if (Convert.ToInt64(await tableCommand.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture) == 0)
            return false;
        await using var command = connection.CreateCommand();
        command.CommandText = $"SELECT \"Stamp\" FROM \"{SchemaStampTable}\" WHERE \"Id\" = 1;";
        var stamp = Convert.ToString(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture);
        return string.Equals(stamp, SchemaStamp, StringComparison.Ordinal);
    }

    private static async Task WriteSchemaStampAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        // The CHECK on Id allows only row 1, and the upsert overwrites that row's stamp on every
        // call.
        command.CommandText =
            $"CREATE TABLE IF NOT EXISTS \"{SchemaStampTable}\" (\r\n    \"Id\" INTEGER NOT NULL PRIMARY KEY CHECK (\"Id\" = 1),\r\n    \"Stamp\" TEXT NOT NULL);\r\n" +
            $"INSERT INTO \"{SchemaStampTable}\" (\"Id\", \"Stamp\") VALUES (1, $stamp)\r\n" +
            "ON CONFLICT(\"Id\") DO UPDATE SET \"Stamp\" = excluded.\"Stamp\";";
        command.Parameters.AddWithValue("$stamp", SchemaStamp);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    private sealed record LegacySeedResult(Guid TenantId, int SeededMutations);

    /// <summary>
    /// Needs an active server profile, which must pass validation. The tenant is looked up by
    /// TenantKey, ignoring query filters, when a key is given. If no tenant has that key, the
    /// watermark's TenantId is used.
    /// </summary>
    private async Task<LegacySeedResult> SeedLegacyOutboxAsync(SqliteConnection connection, LegacyClientSyncWatermark watermark, CancellationToken cancellationToken)
    {
        var profile = await _profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("A server profile is required before migrating a legacy client database.");
        profile.Validate(_options.AllowInsecureLoopback);
        var builder = new DbContextOptionsBuilder<ClientDbContext>();
        builder.UseClinicSqlite(connection, false);
        await using var context = new ClientDbContext(builder.Options, _tenantAccessor);
        var tenantId = watermark.TenantId;
        if (!string.IsNullOrWhiteSpace(watermark.TenantKey))
        {
            tenantId = await context.Tenants.IgnoreQueryFilters().Where(item => item.Key == watermark.TenantKey)
                .Select(item => item.Id).SingleOrDefaultAsync(cancellationToken).ConfigureAwait(false);
            if (tenantId == Guid.Empty) tenantId = watermark.TenantId;
        }

        // The cutoff is the later of the watermark's last successful sync and the device's stored
        // LastSyncTime. For example, 10:00 and 10:30 give 10:30. With neither value, every changed
        // row qualifies from DateTime.MinValue.
        var cutoff = watermark.LastSuccessfulSyncAt?.UtcDateTime ?? DateTime.MinValue;
        var pullCutoff = await context.DeviceSyncStates.IgnoreQueryFilters()
            .Where(item => item.TenantId == tenantId && item.DeviceId == watermark.DeviceId)
            .Select(item => (DateTime?)item.LastSyncTime).SingleOrDefaultAsync(cancellationToken).ConfigureAwait(false);
        if (pullCutoff.HasValue && pullCutoff.Value > cutoff) cutoff = pullCutoff.Value;
        // Each seeded mutation is scoped to the active profile and the resolved tenant.
        var scope = new ClientSyncScope(profile.Id, tenantId);
        var mutations = new List<LocalSyncMutation>();
        foreach (var descriptor in ClientSyncEntityCatalog.All.Where(item => item.Writable))
        {
            foreach (var entity in await descriptor.LoadChangedAsync(context, tenantId, cutoff, cancellationToken).ConfigureAwait(false))
            {
                if (entity.IsDeleted && entity.CreatedAt > cutoff) continue; // No server create or local sync ancestor.
                // Rows created after the cutoff get base version 0. Older rows use Version minus
                // one, floored at zero: Version 5 gives 4, and Version 0 gives 0.
                var baseVersion = entity.CreatedAt > cutoff ? 0 : Math.Max(0, entity.Version - 1);
                mutations.Add(new LocalSyncMutation(
                    descriptor.Name,
                    entity.Id,
                    entity.IsDeleted ? LocalSyncOperation.Delete : LocalSyncOperation.Upsert,
                    baseVersion,
                    SerializeScalars(context, descriptor, entity)));
            }
        }

        // All reads finish before this point. The enqueues then share one transaction, so either
        // every mutation is stored or none is.
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            foreach (var mutation in mutations)
                await _syncStore.EnqueueWithinTransactionAsync(connection, transaction, scope, mutation, cancellationToken).ConfigureAwait(false);
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            return new LegacySeedResult(tenantId, mutations.Count);
        }
        catch
        {
            // Rollback uses CancellationToken.None so an already-cancelled token cannot stop it.
            await transaction.RollbackAsync(CancellationToken.None).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Reads every EF-mapped property that has a CLR property. Shadow properties are skipped, and
    /// navigations are not part of GetProperties. Keys are case-insensitive, so of two names that
    /// differ only in case, the later one wins.
    /// </summary>
    private static JsonElement SerializeScalars(ClientDbContext context, ClientSyncEntityDescriptor descriptor, BaseEntity entity)
    {
        var type = context.Model.FindEntityType(descriptor.ClrType)
            ?? throw new InvalidOperationException("EF metadata for " + descriptor.Name + " is unavailable.");
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var property in type.GetProperties())
            if (property.PropertyInfo is not null)
                values[property.Name] = property.PropertyInfo.GetValue(entity);
        return JsonSerializer.SerializeToElement(values, JsonOptions);
    }

    /// <summary>
    /// Opens read-only with pooling off so no handle outlives the check. Returns false on SQLite
    /// errors or failed integrity and foreign-key checks, rethrows cancellation of this token, and
    /// lets other exceptions propagate.
    /// </summary>
    private static async Task<bool> IsValidPlaintextDatabaseAsync(string path, CancellationToken cancellationToken)
    {
        try
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false };
            await using var connection = new SqliteConnection(builder.ToString());
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            await ValidateDatabaseAsync(connection, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { throw; }
        catch (SqliteException) { return false; }
        catch (InvalidDataException) { return false; }
    }

    private static async Task<IReadOnlyDictionary<string, long>> ReadPlaintextTableCountsAsync(string path, CancellationToken cancellationToken)
    {
        var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false };
        await using var connection = new SqliteConnection(builder.ToString());
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return await ReadTableCountsAsync(connection, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Lists user tables, excluding SQLite's internal sqlite_ tables, in name order, then counts
    /// each one. Table names are quoted with embedded quotes doubled.
    /// </summary>
    private static async Task<IReadOnlyDictionary<string, long>> ReadTableCountsAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        var tables = new List<string>();
        await using (var tableCommand = connection.CreateCommand())
        {
            tableCommand.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name;";
            await using var reader = await tableCommand.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false)) tables.Add(reader.GetString(0));
        }

        // Keys are case-insensitive, matching how SQLite compares table names.
        var result = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        foreach (var table in tables)
        {
            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT COUNT(*) FROM \"" + table.Replace("\"", "\"\"") + "\";";
            result[table] = Convert.ToInt64(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture);
        }
        return result;
    }

    /// <summary>
    /// A missing table or any count difference throws. The stage text names the step in the
    /// message.
    /// </summary>
    private static void ValidateExactCounts(IReadOnlyDictionary<string, long> expected, IReadOnlyDictionary<string, long> actual, string stage)
    {
        foreach (var item in expected)
            if (!actual.TryGetValue(item.Key, out var count) || count != item.Value)
                throw new InvalidDataException($"Table {item.Key} row count changed during {stage}: expected {item.Value}, found {count}.");
    }

    private static void ValidateRetainedCounts(IReadOnlyDictionary<string, long> source, IReadOnlyDictionary<string, long> migrated)
    {
        foreach (var item in source)
            if (!migrated.TryGetValue(item.Key, out var count) || count < item.Value)
                throw new InvalidDataException($"Schema migration lost rows from table {item.Key}: expected at least {item.Value}, found {count}.");
    }

    /// <summary>
    /// quick_check returns a single "ok" row when the database is healthy. foreign_key_check
    /// returns one row per violation, so any row at all fails.
    /// </summary>
    private static async Task ValidateDatabaseAsync(SqliteConnection connection, CancellationToken cancellationToken)
    {
        await using (var integrity = connection.CreateCommand())
        {
            integrity.CommandText = "PRAGMA quick_check;";
            var result = Convert.ToString(await integrity.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false));
            if (!string.Equals(result, "ok", StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("SQLite integrity validation failed: " + (result ?? "no result") + ".");
        }
        await using (var foreignKeys = connection.CreateCommand())
        {
            foreignKeys.CommandText = "PRAGMA foreign_key_check;";
            await using var reader = await foreignKeys.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                throw new InvalidDataException("SQLite foreign-key validation failed after migration.");
        }
    }

    private static async Task ValidateSeedCountAsync(SqliteConnection connection, Guid tenantId, int expected, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM SyncOutbox WHERE TenantId = $tenant;";
        // TenantId is compared as hyphenated "D"-format text, the form this query expects in
        // SyncOutbox.
        command.Parameters.AddWithValue("$tenant", tenantId.ToString("D"));
        var actual = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture);
        if (actual != expected)
            throw new InvalidDataException($"Legacy outbox validation failed: expected {expected} mutations, found {actual}.");
    }

    private static void ValidateLegacyWatermark(LegacyClientSyncWatermark? watermark)
    {
        if (watermark is null)
            throw new InvalidOperationException("A tenant/device legacy watermark is required to migrate a plaintext client database.");
        if (watermark.TenantId == Guid.Empty || string.IsNullOrWhiteSpace(watermark.DeviceId))
            throw new InvalidOperationException("The legacy migration watermark requires a tenant ID and device ID.");
    }

    private static void DeleteSidecar(string databasePath, string suffix) => DeleteIfExists(databasePath + suffix);

    /// <summary>
    /// Does nothing when the file is missing.
    /// </summary>
    private static void DeleteIfExists(string path)
    {
        if (File.Exists(path)) File.Delete(path);
    }
}
