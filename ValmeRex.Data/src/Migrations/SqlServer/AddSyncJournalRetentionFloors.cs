/*
 * Schema migration that, on upgrade, adds a non-null flag column to DeviceSyncStates, creates a
 * SyncJournalRetentionFloors table keyed by ScopeKey with a TenantId index, then seeds one global
 * row from the current identity value of SyncChanges.Cursor. Downgrade drops the table and then
 * the column, in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddSyncJournalRetentionFloors : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows take false through the default, so the column can be non-null without
            // a backfill.
            migrationBuilder.AddColumn<bool>(
                name: "SyncV2SnapshotCompleted",
                table: "DeviceSyncStates",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.CreateTable(
                name: "SyncJournalRetentionFloors",
                columns: table => new
                {
                    ScopeKey = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    TenantId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DeletedThroughCursor = table.Column<long>(type: "bigint", nullable: false),
                    UpdatedAtUtc = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // ScopeKey alone is the key, so each scope string holds at most one row.
                    table.PrimaryKey("PK_SyncJournalRetentionFloors", x => x.ScopeKey);
                });

            migrationBuilder.CreateIndex(
                name: "IX_SyncJournalRetentionFloors_TenantId",
                table: "SyncJournalRetentionFloors",
                column: "TenantId");

            // If SyncChanges has no Cursor identity or has never issued a value, the result is
            // NULL, COALESCE makes it 0 and nothing is inserted; with last_value 500 it inserts
            // ('global', NULL, 500, current UTC time).
            migrationBuilder.Sql(
                @"DECLARE @SyncJournalIdentityHighWater bigint =
(
    SELECT TRY_CONVERT(bigint, [last_value])
    FROM sys.identity_columns
    WHERE [object_id] = OBJECT_ID(N'[SyncChanges]') AND [name] = N'Cursor'
);

IF COALESCE(@SyncJournalIdentityHighWater, 0) > 0
    INSERT INTO [SyncJournalRetentionFloors]
        ([ScopeKey], [TenantId], [DeletedThroughCursor], [UpdatedAtUtc])
    VALUES
        (N'global', NULL, @SyncJournalIdentityHighWater, SYSUTCDATETIME());");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "SyncJournalRetentionFloors");

            migrationBuilder.DropColumn(
                name: "SyncV2SnapshotCompleted",
                table: "DeviceSyncStates");
        }
    }
}
