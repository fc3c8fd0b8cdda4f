/*
 * Brings a SQL Server database up to the Sync V2 schema by sending one T-SQL batch in which every
 * statement first checks whether its column, table or index already exists. Because of these
 * guards the batch can run against a fresh database, a partly upgraded one or an already complete
 * one, and a second run does nothing. For any provider other than SQL Server, the method returns
 * without touching the database.
 */
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.DbContext;

/// <summary>
/// Makes Sync V2's change journal and upgraded device-state columns available on
/// SQL Server databases, adding only what is missing.
/// </summary>
public static class SyncV2SchemaBootstrapper
{
    /// <summary>
    /// Sends the whole batch in a single ExecuteSqlRawAsync call, and the token is passed through
    /// so a caller can cancel while the batch is running.
    /// </summary>
    public static async Task EnsureSchemaAsync(
        ClinicDbContext context,
        CancellationToken cancellationToken = default)
    {
        // Only SQL Server is handled, because the batch uses T-SQL and the catalog views
        // COL_LENGTH, OBJECT_ID, sys.indexes and sys.identity_columns.
        if (!DatabaseProviderChecks.IsSqlServerProvider(context.Database))
            return;

        // The order of the statements inside the batch matters: SyncChanges is created before the
        // retention-floor block reads its identity. The floor row is seeded only inside the BEGIN
        // block that creates SyncJournalRetentionFloors, so seeding runs at most once. For
        // example, if the last Cursor value is 500, the batch inserts a 'global' floor with
        // DeletedThroughCursor 500; if the identity was never used, last_value is NULL, COALESCE
        // gives 0 and no row is inserted. Columns added to existing tables have defaults so that
        // rows already present get values: 0 for SyncV2SnapshotCompleted and an empty string for
        // RequestHash. The unique index makes the database reject a second receipt with the same
        // TenantId, DeviceId and MutationId.
        await context.Database.ExecuteSqlRawAsync(
            """
            IF COL_LENGTH(N'[DeviceSyncStates]', N'SyncV2SnapshotCompleted') IS NULL
                ALTER TABLE [DeviceSyncStates]
                    ADD [SyncV2SnapshotCompleted] bit NOT NULL
                        CONSTRAINT [DF_DeviceSyncStates_SyncV2SnapshotCompleted] DEFAULT CAST(0 AS bit);

            IF OBJECT_ID(N'[SyncChanges]', N'U') IS NULL
            BEGIN
                CREATE TABLE [SyncChanges]
                (
                    [Cursor] bigint IDENTITY(1,1) NOT NULL CONSTRAINT [PK_SyncChanges] PRIMARY KEY,
                    [TenantId] uniqueidentifier NULL,
                    [EntityType] nvarchar(100) NOT NULL,
                    [EntityId] uniqueidentifier NOT NULL,
                    [Operation] nvarchar(20) NOT NULL,
                    [Version] int NOT NULL,
                    [OccurredAtUtc] datetime2 NOT NULL,
                    [SourceDeviceId] nvarchar(200) NULL,
                    [PayloadJson] nvarchar(max) NOT NULL
                );
            END;

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_SyncChanges_TenantId_Cursor' AND object_id = OBJECT_ID(N'[SyncChanges]'))
                CREATE INDEX [IX_SyncChanges_TenantId_Cursor] ON [SyncChanges] ([TenantId], [Cursor]);

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_SyncChanges_OccurredAtUtc' AND object_id = OBJECT_ID(N'[SyncChanges]'))
                CREATE INDEX [IX_SyncChanges_OccurredAtUtc] ON [SyncChanges] ([OccurredAtUtc]);

            IF OBJECT_ID(N'[SyncJournalRetentionFloors]', N'U') IS NULL
            BEGIN
                CREATE TABLE [SyncJournalRetentionFloors]
                (
                    [ScopeKey] nvarchar(64) NOT NULL CONSTRAINT [PK_SyncJournalRetentionFloors] PRIMARY KEY,
                    [TenantId] uniqueidentifier NULL,
                    [DeletedThroughCursor] bigint NOT NULL,
                    [UpdatedAtUtc] datetime2 NOT NULL
                );

                -- Older Sync V2 deployments may already have deleted journal rows without a
                -- checkpoint. The identity's last generated value is the only durable evidence
                -- of that history, so conservatively force one snapshot on upgrade. last_value
                -- is NULL for a never-used identity and therefore does not skip the first row.
                DECLARE @SyncJournalIdentityHighWater bigint =
                (
                    SELECT TRY_CONVERT(bigint, [last_value])
                    FROM sys.identity_columns
                    WHERE [object_id] = OBJECT_ID(N'[SyncChanges]') AND [name] = N'Cursor'
                );

                IF COALESCE(@SyncJournalIdentityHighWater, 0) > 0
                    INSERT INTO [SyncJournalRetentionFloors]
                        ([ScopeKey], [TenantId], [DeletedThroughCursor], [UpdatedAtUtc])
                    VALUES
                        (N'global', NULL, @SyncJournalIdentityHighWater, SYSUTCDATETIME());
            END;

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_SyncJournalRetentionFloors_TenantId' AND object_id = OBJECT_ID(N'[SyncJournalRetentionFloors]'))
                CREATE INDEX [IX_SyncJournalRetentionFloors_TenantId] ON [SyncJournalRetentionFloors] ([TenantId]);

            IF OBJECT_ID(N'[SyncMutationReceipts]', N'U') IS NULL
            BEGIN
                CREATE TABLE [SyncMutationReceipts]
                (
                    [Id] uniqueidentifier NOT NULL CONSTRAINT [PK_SyncMutationReceipts] PRIMARY KEY,
                    [TenantId] uniqueidentifier NOT NULL,
                    [DeviceId] nvarchar(200) NOT NULL,
                    [MutationId] uniqueidentifier NOT NULL,
                    [RequestHash] nvarchar(64) NOT NULL,
                    [CreatedAtUtc] datetime2 NOT NULL,
                    [ResultJson] nvarchar(max) NOT NULL
                );
            END;

            IF COL_LENGTH(N'[SyncMutationReceipts]', N'RequestHash') IS NULL
                ALTER TABLE [SyncMutationReceipts]
                    ADD [RequestHash] nvarchar(64) NOT NULL
                        CONSTRAINT [DF_SyncMutationReceipts_RequestHash] DEFAULT N'';

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_SyncMutationReceipts_TenantId_DeviceId_MutationId' AND object_id = OBJECT_ID(N'[SyncMutationReceipts]'))
                CREATE UNIQUE INDEX [IX_SyncMutationReceipts_TenantId_DeviceId_MutationId]
                    ON [SyncMutationReceipts] ([TenantId], [DeviceId], [MutationId]);

            IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_SyncMutationReceipts_CreatedAtUtc' AND object_id = OBJECT_ID(N'[SyncMutationReceipts]'))
                CREATE INDEX [IX_SyncMutationReceipts_CreatedAtUtc] ON [SyncMutationReceipts] ([CreatedAtUtc]);
            """,
            cancellationToken);
    }
}
