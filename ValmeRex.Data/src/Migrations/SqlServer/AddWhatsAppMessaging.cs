/*
 * Reverts this migration's schema changes when EF Core rolls it back. Down drops two tables, then
 * two indexes on CommunicationLogs, then the provider columns of CommunicationTemplates, six
 * columns of CommunicationLogs, and CountryCode and TimeZoneId of ClinicProfiles. Any data held in
 * these tables and columns is discarded.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddWhatsAppMessaging : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each table is removed outright, together with every row it holds.
            migrationBuilder.DropTable(
                name: "TenantAddOns");

            migrationBuilder.DropTable(
                name: "AddOnProducts");

            // Indexes are dropped before the columns because SQL Server will not drop a column
            // that an index still references; by its name this index covers BookingId and
            // Category, both dropped below.
            migrationBuilder.DropIndex(
                name: "IX_CommunicationLogs_BookingId_Category",
                table: "CommunicationLogs");

            // This index must likewise go before NextAttemptAt is dropped.
            migrationBuilder.DropIndex(
                name: "IX_CommunicationLogs_Status_Type_NextAttemptAt",
                table: "CommunicationLogs");

            migrationBuilder.DropColumn(
                name: "ProviderCategory",
                table: "CommunicationTemplates");

            migrationBuilder.DropColumn(
                name: "ProviderStatus",
                table: "CommunicationTemplates");

            migrationBuilder.DropColumn(
                name: "ProviderStatusReason",
                table: "CommunicationTemplates");

            migrationBuilder.DropColumn(
                name: "ProviderSyncedAt",
                table: "CommunicationTemplates");

            migrationBuilder.DropColumn(
                name: "ProviderTemplateId",
                table: "CommunicationTemplates");

            migrationBuilder.DropColumn(
                name: "ProviderTemplateName",
                table: "CommunicationTemplates");

            // Status and Type are kept, so only the index over them disappears, not the columns
            // themselves.
            migrationBuilder.DropColumn(
                name: "AttemptCount",
                table: "CommunicationLogs");

            migrationBuilder.DropColumn(
                name: "BookingId",
                table: "CommunicationLogs");

            migrationBuilder.DropColumn(
                name: "Category",
                table: "CommunicationLogs");

            migrationBuilder.DropColumn(
                name: "ErrorCode",
                table: "CommunicationLogs");

            migrationBuilder.DropColumn(
                name: "NextAttemptAt",
                table: "CommunicationLogs");

            migrationBuilder.DropColumn(
                name: "PlaceholderValuesJson",
                table: "CommunicationLogs");

            // ClinicProfiles has no index dropped here, so its columns go directly.
            migrationBuilder.DropColumn(
                name: "CountryCode",
                table: "ClinicProfiles");

            migrationBuilder.DropColumn(
                name: "TimeZoneId",
                table: "ClinicProfiles");
        }
    }
}
