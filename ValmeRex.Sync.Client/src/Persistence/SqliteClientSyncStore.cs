/*
 * Keeps the client's sync bookkeeping in SQLite: queued local mutations, one pull cursor per
 * profile and tenant, and conflicts awaiting the user. Every public method except
 * EnqueueWithinTransactionAsync opens its own connection to the current database path; that one
 * writes on the caller's connection and transaction, so the outbox row commits with the entity
 * change. Sending runs BeginAttemptAsync to take the oldest entries and count the try, then
 * RemoveAsync for accepted ones or MarkAttemptFailedAsync to record an error. Every query is
 * filtered by the scope's profile and tenant.
 */
using System.Globalization;
using System.Text.Json;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Options;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Sync metadata in the encrypted client database: the outbox of local mutations, the pull
/// checkpoint of each scope and the conflicts awaiting the user. Guids are stored as "D" text and
/// instants as round-trip UTC text. Every statement takes its values as parameters.
/// </summary>
public sealed class SqliteClientSyncStore : IClientSyncStore
{
    /// <summary>
    /// Pending conflicts are matched by the enum member's name, the same text ToString writes when
    /// a conflict is stored.
    /// </summary>
    private const string PendingStatus = nameof(SyncConflictStatus.Pending);
    private readonly IEncryptedSqliteConnectionFactory _connections;
    private readonly ClientSyncOptions _options;
    private readonly TimeProvider _timeProvider;

    public SqliteClientSyncStore(
        IEncryptedSqliteConnectionFactory connections,
        IOptions<ClientSyncOptions> options,
        TimeProvider timeProvider)
    {
        _connections = connections;
        _options = options.Value;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Creates the three tables when missing. The outbox keeps insertion order in Sequence, which
    /// is the order mutations are sent in.
    /// </summary>
    public static async Task InitializeSchemaAsync(SqliteConnection connection, CancellationToken cancellationToken = default)
    {
        await using var command = connection.CreateCommand();
        // Every statement is IF NOT EXISTS, so running this on each start leaves existing tables
        // and rows alone. AUTOINCREMENT keeps Sequence rising and never reuses a number after
        // deletes, so send order stays the order of insertion.
        command.CommandText =
            """
            CREATE TABLE IF NOT EXISTS "SyncOutbox" (
                "Sequence" INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                "MutationId" TEXT NOT NULL UNIQUE,
                "ServerProfileId" TEXT NOT NULL,
                "TenantId" TEXT NOT NULL,
                "EntityType" TEXT NOT NULL,
                "EntityId" TEXT NOT NULL,
                "Operation" TEXT NOT NULL,
                "BaseVersion" INTEGER NOT NULL,
                "PayloadJson" TEXT NOT NULL,
                "CreatedAt" TEXT NOT NULL,
                "ModifiedAt" TEXT NOT NULL,
                "AttemptCount" INTEGER NOT NULL DEFAULT 0,
                "LastError" TEXT NULL);
            CREATE INDEX IF NOT EXISTS "IX_SyncOutbox_Scope" ON "SyncOutbox" ("ServerProfileId", "TenantId", "Sequence");
            CREATE INDEX IF NOT EXISTS "IX_SyncOutbox_Entity" ON "SyncOutbox" ("ServerProfileId", "TenantId", "EntityType", "EntityId");
            CREATE TABLE IF NOT EXISTS "SyncCheckpoints" (
                "ServerProfileId" TEXT NOT NULL,
                "TenantId" TEXT NOT NULL,
                "Cursor" INTEGER NOT NULL,
                "LastSuccessAt" TEXT NULL,
                PRIMARY KEY ("ServerProfileId", "TenantId"));
            CREATE TABLE IF NOT EXISTS "SyncConflicts" (
                "Id" TEXT NOT NULL PRIMARY KEY,
                "ServerProfileId" TEXT NOT NULL,
                "TenantId" TEXT NOT NULL,
                "MutationId" TEXT NOT NULL,
                "EntityType" TEXT NOT NULL,
                "EntityId" TEXT NOT NULL,
                "LocalOperation" TEXT NOT NULL,
                "ClientBaseVersion" INTEGER NOT NULL,
                "ServerVersion" INTEGER NOT NULL,
                "LocalPayloadJson" TEXT NOT NULL,
                "AuthoritativePayloadJson" TEXT NOT NULL,
                "Reason" TEXT NULL,
                "CreatedAt" TEXT NOT NULL,
                "Status" TEXT NOT NULL,
                "ResolvedAt" TEXT NULL);
            CREATE INDEX IF NOT EXISTS "IX_SyncConflicts_Scope" ON "SyncConflicts" ("ServerProfileId", "TenantId", "Status");
            """;
        // The command text holds several statements, and ExecuteNonQueryAsync runs them in turn.
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        // Opens the database at its current path and creates any missing table there.
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await InitializeSchemaAsync(connection, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes one mutation inside the caller's transaction. A mutation for a row that already has
    /// a never-sent mutation in the outbox replaces that one's operation and payload and keeps its
    /// base version, so several local edits go to the server as one change. A row whose mutation
    /// was already sent at least once gets a new entry, since the server may hold the old one.
    /// Deleting a row whose only queued mutation is its unsent create removes that create.
    /// </summary>
    public async Task EnqueueWithinTransactionAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        ClientSyncScope scope,
        LocalSyncMutation mutation,
        CancellationToken cancellationToken = default)
    {
        // Both arguments are required; a null scope or mutation throws before any SQL runs.
        ArgumentNullException.ThrowIfNull(scope);
        ArgumentNullException.ThrowIfNull(mutation);
        // One timestamp serves as both CreatedAt and ModifiedAt of a new entry, and as ModifiedAt
        // of a merged one.
        var now = FormatInstant(_timeProvider.GetUtcNow());
        // A default JsonElement has kind Undefined and GetRawText cannot be called on it, so an
        // empty object is stored instead.
        var payload = mutation.Payload.ValueKind == JsonValueKind.Undefined ? "{}" : mutation.Payload.GetRawText();

        // Tried first for deletes only; when it drops nothing, the delete goes on to the merge or
        // insert below like any other mutation.
        if (mutation.Operation == LocalSyncOperation.Delete)
        {
            // A row created here and deleted before it was ever sent never reaches the server:
            // its queued create is dropped instead of sending a create and a delete.
            await using var drop = connection.CreateCommand();
            drop.Transaction = transaction;
            // BaseVersion 0 marks a row created on this client and AttemptCount 0 an entry never
            // sent; the NOT EXISTS guard keeps the create when any entry for the row has been
            // sent. Example: a create queued as Upsert with base 0, then edited and merged into
            // that entry, then deleted: the entry is removed and the method returns, leaving
            // nothing queued for the row.
            drop.CommandText =
                """
                DELETE FROM "SyncOutbox"
                WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant AND "EntityType" = $entityType
                  AND "EntityId" = $entityId AND "AttemptCount" = 0 AND "BaseVersion" = 0
                  AND NOT EXISTS (
                      SELECT 1 FROM "SyncOutbox" AS "Sent"
                      WHERE "Sent"."ServerProfileId" = $profile AND "Sent"."TenantId" = $tenant
                        AND "Sent"."EntityType" = $entityType AND "Sent"."EntityId" = $entityId AND "Sent"."AttemptCount" > 0);
                """;
            AddScope(drop, scope);
            drop.Parameters.AddWithValue("$entityType", mutation.EntityType);
            drop.Parameters.AddWithValue("$entityId", mutation.EntityId.ToString("D"));
            // Any removed entry means the create never reaches the server, so no Delete is queued
            // either.
            if (await drop.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) > 0)
                return;
        }

        // Merge step: reached by every upsert and by any delete that dropped nothing.
        await using (var update = connection.CreateCommand())
        {
            update.Transaction = transaction;
            // Only the newest unsent entry of the row changes; its Sequence and BaseVersion stay,
            // so the merged change keeps its place in send order and its original base. Example: a
            // row loaded at version 4 and edited twice before a sync: the first edit inserts an
            // entry with base 4, the second overwrites that entry's operation and payload.
            update.CommandText =
                """
                UPDATE "SyncOutbox" SET "Operation" = $operation, "PayloadJson" = $payload, "ModifiedAt" = $now
                WHERE "Sequence" = (
                    SELECT "Sequence" FROM "SyncOutbox"
                    WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant AND "EntityType" = $entityType
                      AND "EntityId" = $entityId AND "AttemptCount" = 0
                    ORDER BY "Sequence" DESC LIMIT 1);
                """;
            AddScope(update, scope);
            update.Parameters.AddWithValue("$entityType", mutation.EntityType);
            update.Parameters.AddWithValue("$entityId", mutation.EntityId.ToString("D"));
            update.Parameters.AddWithValue("$operation", mutation.Operation.ToString());
            update.Parameters.AddWithValue("$payload", payload);
            update.Parameters.AddWithValue("$now", now);
            // One changed row means the mutation was merged, so nothing new is inserted.
            if (await update.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) > 0)
                return;
        }

        // Reached when the row has no unsent entry, for instance while its earlier entry is being
        // sent; the new entry gets the next Sequence and goes out after that one.
        await using var insert = connection.CreateCommand();
        insert.Transaction = transaction;
        insert.CommandText =
            """
            INSERT INTO "SyncOutbox" ("MutationId", "ServerProfileId", "TenantId", "EntityType", "EntityId", "Operation",
                "BaseVersion", "PayloadJson", "CreatedAt", "ModifiedAt", "AttemptCount", "LastError")
            VALUES ($mutationId, $profile, $tenant, $entityType, $entityId, $operation, $baseVersion, $payload, $now, $now, 0, NULL);
            """;
        // A fresh id per entry; merges keep the existing entry's id, so the id names the entry
        // rather than each local edit.
        insert.Parameters.AddWithValue("$mutationId", Guid.NewGuid().ToString("D"));
        AddScope(insert, scope);
        insert.Parameters.AddWithValue("$entityType", mutation.EntityType);
        insert.Parameters.AddWithValue("$entityId", mutation.EntityId.ToString("D"));
        insert.Parameters.AddWithValue("$operation", mutation.Operation.ToString());
        insert.Parameters.AddWithValue("$baseVersion", mutation.BaseVersion);
        insert.Parameters.AddWithValue("$payload", payload);
        insert.Parameters.AddWithValue("$now", now);
        await insert.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Standalone form that opens its own connection and transaction, so the drop, merge and insert
    /// steps commit together or not at all.
    /// </summary>
    public async Task EnqueueAsync(ClientSyncScope scope, LocalSyncMutation mutation, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        await EnqueueWithinTransactionAsync(connection, transaction, scope, mutation, cancellationToken).ConfigureAwait(false);
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<SyncCheckpointRecord?> GetCheckpointAsync(ClientSyncScope scope, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText =
            """
            SELECT "Cursor", "LastSuccessAt" FROM "SyncCheckpoints"
            WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant;
            """;
        AddScope(command, scope);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        // No row for the scope means nothing has been pulled yet, returned as null rather than a
        // zero cursor.
        if (!await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            return null;
        return new SyncCheckpointRecord(
            scope,
            reader.GetInt64(0),
            reader.IsDBNull(1) ? null : ParseInstant(reader.GetString(1)));
    }

    public async Task SaveCheckpointAsync(ClientSyncScope scope, long cursor, DateTimeOffset successfulAt, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // Upsert on the scope key: the first save inserts and later saves replace both cursor and
        // time, so each scope has at most one row.
        command.CommandText =
            """
            INSERT INTO "SyncCheckpoints" ("ServerProfileId", "TenantId", "Cursor", "LastSuccessAt")
            VALUES ($profile, $tenant, $cursor, $successfulAt)
            ON CONFLICT ("ServerProfileId", "TenantId") DO UPDATE SET "Cursor" = excluded."Cursor", "LastSuccessAt" = excluded."LastSuccessAt";
            """;
        AddScope(command, scope);
        command.Parameters.AddWithValue("$cursor", cursor);
        command.Parameters.AddWithValue("$successfulAt", FormatInstant(successfulAt));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<SyncOutboxRecord>> GetPendingAsync(ClientSyncScope scope, int limit, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        // Reads without a transaction and leaves attempt counts unchanged, so it suits display;
        // BeginAttemptAsync is the read used before sending.
        return await ReadPendingAsync(connection, null, scope, limit, cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<SyncOutboxRecord>> BeginAttemptAsync(ClientSyncScope scope, int limit, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        // The read and the update run in one transaction, so the count is raised on exactly the
        // entries returned.
        var pending = await ReadPendingAsync(connection, transaction, scope, limit, cancellationToken).ConfigureAwait(false);
        if (pending.Count == 0)
        {
            // With nothing queued the empty transaction is committed and no update runs.
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            return pending;
        }

        var now = _timeProvider.GetUtcNow();
        await using (var command = connection.CreateCommand())
        {
            command.Transaction = transaction;
            // Raising AttemptCount above 0 takes these entries out of merging and out of the
            // create-drop shortcut in EnqueueWithinTransactionAsync, so later local edits to the
            // same rows get new entries.
            command.CommandText =
                $"""UPDATE "SyncOutbox" SET "AttemptCount" = "AttemptCount" + 1, "ModifiedAt" = $now WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant AND "MutationId" IN ({AddIds(command, pending.Select(item => item.MutationId).ToList())});""";
            AddScope(command, scope);
            command.Parameters.AddWithValue("$now", FormatInstant(now));
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        // The returned records are the rows as read with the just-written count and time applied
        // in memory, so no second read is needed.
        return pending.Select(item => item with { AttemptCount = item.AttemptCount + 1, ModifiedAt = now }).ToList();
    }

    public async Task<int> CountPendingAsync(ClientSyncScope scope, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // Counts every queued entry of the scope, both never-sent and already tried.
        command.CommandText = """SELECT COUNT(*) FROM "SyncOutbox" WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant;""";
        AddScope(command, scope);
        return Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture);
    }

    public async Task RemoveAsync(ClientSyncScope scope, IReadOnlyCollection<Guid> mutationIds, CancellationToken cancellationToken = default)
    {
        // An empty id list returns before any connection is opened.
        if (mutationIds.Count == 0)
            return;
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // AddIds adds one parameter per id and puts only their names into the IN list, so ids
        // never appear in the SQL text itself.
        command.CommandText =
            $"""DELETE FROM "SyncOutbox" WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant AND "MutationId" IN ({AddIds(command, mutationIds)});""";
        AddScope(command, scope);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task MarkAttemptFailedAsync(ClientSyncScope scope, IReadOnlyCollection<Guid> mutationIds, string? error, CancellationToken cancellationToken = default)
    {
        if (mutationIds.Count == 0)
            return;
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // Only LastError and ModifiedAt change; the entries stay queued with the AttemptCount
        // BeginAttemptAsync already raised and come back on the next read.
        command.CommandText =
            $"""UPDATE "SyncOutbox" SET "LastError" = $error, "ModifiedAt" = $now WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant AND "MutationId" IN ({AddIds(command, mutationIds)});""";
        AddScope(command, scope);
        // A null error is stored as SQL NULL, clearing any earlier message.
        command.Parameters.AddWithValue("$error", (object?)error ?? DBNull.Value);
        command.Parameters.AddWithValue("$now", FormatInstant(_timeProvider.GetUtcNow()));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task AddConflictAsync(SyncConflictRecord conflict, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(conflict);
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // ResolvedAt starts NULL and is set later by ResolveConflictAsync; inserting an Id that
        // already exists fails on the primary key.
        command.CommandText =
            """
            INSERT INTO "SyncConflicts" ("Id", "ServerProfileId", "TenantId", "MutationId", "EntityType", "EntityId", "LocalOperation",
                "ClientBaseVersion", "ServerVersion", "LocalPayloadJson", "AuthoritativePayloadJson", "Reason", "CreatedAt", "Status", "ResolvedAt")
            VALUES ($id, $profile, $tenant, $mutationId, $entityType, $entityId, $operation,
                $clientBaseVersion, $serverVersion, $localPayload, $authoritativePayload, $reason, $createdAt, $status, NULL);
            """;
        command.Parameters.AddWithValue("$id", conflict.Id.ToString("D"));
        AddScope(command, conflict.Scope);
        command.Parameters.AddWithValue("$mutationId", conflict.MutationId.ToString("D"));
        command.Parameters.AddWithValue("$entityType", conflict.EntityType);
        command.Parameters.AddWithValue("$entityId", conflict.EntityId.ToString("D"));
        command.Parameters.AddWithValue("$operation", conflict.LocalOperation.ToString());
        command.Parameters.AddWithValue("$clientBaseVersion", conflict.ClientBaseVersion);
        command.Parameters.AddWithValue("$serverVersion", conflict.ServerVersion);
        command.Parameters.AddWithValue("$localPayload", conflict.LocalPayloadJson);
        command.Parameters.AddWithValue("$authoritativePayload", conflict.AuthoritativePayloadJson);
        command.Parameters.AddWithValue("$reason", (object?)conflict.Reason ?? DBNull.Value);
        command.Parameters.AddWithValue("$createdAt", FormatInstant(conflict.CreatedAt));
        command.Parameters.AddWithValue("$status", conflict.Status.ToString());
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<SyncConflictRecord?> GetConflictAsync(ClientSyncScope scope, Guid conflictId, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // ConflictSelect ends inside its WHERE clause, so further conditions are appended with
        // AND.
        command.CommandText = ConflictSelect + """ AND "Id" = $id;""";
        AddScope(command, scope);
        command.Parameters.AddWithValue("$id", conflictId.ToString("D"));
        var conflicts = await ReadConflictsAsync(command, scope, cancellationToken).ConfigureAwait(false);
        // Ids are the primary key, so at most one row comes back; none gives null.
        return conflicts.Count == 0 ? null : conflicts[0];
    }

    public async Task<IReadOnlyList<SyncConflictRecord>> GetPendingConflictsAsync(ClientSyncScope scope, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // CreatedAt is always written by FormatInstant as UTC in one fixed-width layout, so text
        // order is time order; Id breaks ties.
        command.CommandText = ConflictSelect + """ AND "Status" = $status ORDER BY "CreatedAt", "Id";""";
        AddScope(command, scope);
        command.Parameters.AddWithValue("$status", PendingStatus);
        return await ReadConflictsAsync(command, scope, cancellationToken).ConfigureAwait(false);
    }

    public async Task<int> CountPendingConflictsAsync(ClientSyncScope scope, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """SELECT COUNT(*) FROM "SyncConflicts" WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant AND "Status" = $status;""";
        AddScope(command, scope);
        command.Parameters.AddWithValue("$status", PendingStatus);
        return Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false), CultureInfo.InvariantCulture);
    }

    public async Task ResolveConflictAsync(ClientSyncScope scope, Guid conflictId, SyncConflictStatus status, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // An unknown id or one outside the scope updates no row and raises no error; ResolvedAt is
        // set for any status given, including Pending.
        command.CommandText =
            """
            UPDATE "SyncConflicts" SET "Status" = $status, "ResolvedAt" = $now
            WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant AND "Id" = $id;
            """;
        AddScope(command, scope);
        command.Parameters.AddWithValue("$id", conflictId.ToString("D"));
        command.Parameters.AddWithValue("$status", status.ToString());
        command.Parameters.AddWithValue("$now", FormatInstant(_timeProvider.GetUtcNow()));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The column order here fixes the ordinals read in ReadConflictsAsync; changing one means
    /// changing the other.
    /// </summary>
    private const string ConflictSelect =
        """
        SELECT "Id", "MutationId", "EntityType", "EntityId", "LocalOperation", "ClientBaseVersion", "ServerVersion",
            "LocalPayloadJson", "AuthoritativePayloadJson", "Reason", "CreatedAt", "Status"
        FROM "SyncConflicts" WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant
        """;

    /// <summary>
    /// Scope is not read back from the row; the caller's scope is attached to each record, which
    /// matches because the query filters on it.
    /// </summary>
    private static async Task<IReadOnlyList<SyncConflictRecord>> ReadConflictsAsync(SqliteCommand command, ClientSyncScope scope, CancellationToken cancellationToken)
    {
        var result = new List<SyncConflictRecord>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // Ordinals follow ConflictSelect; Reason is the only nullable column read, and an
            // unknown operation or status text makes Enum.Parse throw.
            result.Add(new SyncConflictRecord(
                Guid.Parse(reader.GetString(0)),
                scope,
                Guid.Parse(reader.GetString(1)),
                reader.GetString(2),
                Guid.Parse(reader.GetString(3)),
                Enum.Parse<LocalSyncOperation>(reader.GetString(4)),
                reader.GetInt32(5),
                reader.GetInt32(6),
                reader.GetString(7),
                reader.GetString(8),
                reader.IsDBNull(9) ? null : reader.GetString(9),
                ParseInstant(reader.GetString(10)),
                Enum.Parse<SyncConflictStatus>(reader.GetString(11))));
        }
        return result;
    }

    /// <summary>
    /// Serves both the plain read and the attempt read; a null transaction runs the query outside
    /// any transaction.
    /// </summary>
    private static async Task<IReadOnlyList<SyncOutboxRecord>> ReadPendingAsync(
        SqliteConnection connection,
        SqliteTransaction? transaction,
        ClientSyncScope scope,
        int limit,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // Sequence order is insertion order, so the oldest entries come first and are sent in the
        // order they were made.
        command.CommandText =
            """
            SELECT "MutationId", "EntityType", "EntityId", "Operation", "BaseVersion", "PayloadJson", "CreatedAt", "ModifiedAt",
                "AttemptCount", "LastError"
            FROM "SyncOutbox" WHERE "ServerProfileId" = $profile AND "TenantId" = $tenant
            ORDER BY "Sequence" LIMIT $limit;
            """;
        AddScope(command, scope);
        // A negative limit becomes 0, and LIMIT 0 returns no rows.
        command.Parameters.AddWithValue("$limit", Math.Max(0, limit));
        var result = new List<SyncOutboxRecord>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            result.Add(new SyncOutboxRecord(
                Guid.Parse(reader.GetString(0)),
                scope,
                reader.GetString(1),
                Guid.Parse(reader.GetString(2)),
                ParseOperation(reader.GetString(3)),
                reader.GetInt32(4),
                reader.GetString(5),
                ParseInstant(reader.GetString(6)),
                ParseInstant(reader.GetString(7)),
                reader.GetInt32(8),
                reader.IsDBNull(9) ? null : reader.GetString(9)));
        }
        return result;
    }

    /// <summary>
    /// Case is ignored when the stored operation text is read back.
    /// </summary>
    private static LocalSyncOperation ParseOperation(string value) =>
        Enum.Parse<LocalSyncOperation>(value, ignoreCase: true);

    /// <summary>
    /// The path is looked up on every open, so a change to the current database path takes effect
    /// on the next call.
    /// </summary>
    private Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken) =>
        _connections.OpenAsync(ClientDatabaseLayout.CurrentPath(_options), cancellationToken);

    private static void AddScope(SqliteCommand command, ClientSyncScope scope)
    {
        // Every statement that calls this refers to $profile and $tenant by name.
        command.Parameters.AddWithValue("$profile", scope.ServerProfileId);
        command.Parameters.AddWithValue("$tenant", scope.TenantId.ToString("D"));
    }

    /// <summary>Adds one parameter per id and returns the comma-separated parameter names.</summary>
    private static string AddIds(SqliteCommand command, IReadOnlyCollection<Guid> ids)
    {
        // Example: two ids give parameters $id0 and $id1 and the returned text "$id0, $id1".
        var names = new List<string>(ids.Count);
        var index = 0;
        foreach (var id in ids)
        {
            var name = "$id" + index.ToString(CultureInfo.InvariantCulture);
            command.Parameters.AddWithValue(name, id.ToString("D"));
            names.Add(name);
            index++;
        }
        return string.Join(", ", names);
    }

    /// <summary>
    /// Converting to UTC first makes every stored instant carry the +00:00 offset, which keeps
    /// stored texts comparable with each other.
    /// </summary>
    private static string FormatInstant(DateTimeOffset value) =>
        value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);

    /// <summary>
    /// RoundtripKind reads back the offset that FormatInstant wrote.
    /// </summary>
    private static DateTimeOffset ParseInstant(string value) =>
        DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
}
