/*
 * Rolls this migration back by dropping four tables in sequence: ClientRefreshTokens, SyncChanges,
 * SyncMutationReceipts and WebHandoffTickets.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddSyncV2ServerJournal : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also deletes every row in it, so rolling back loses all data held
            // in these four tables.
            migrationBuilder.DropTable(
                name: "ClientRefreshTokens");

            migrationBuilder.DropTable(
                name: "SyncChanges");

            migrationBuilder.DropTable(
                name: "SyncMutationReceipts");

            migrationBuilder.DropTable(
                name: "WebHandoffTickets");
        }
    }
}
