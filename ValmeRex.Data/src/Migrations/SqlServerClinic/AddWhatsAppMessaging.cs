/*
 * Undoes the WhatsApp messaging migration by dropping its four tables: accounts, messages, webhook
 * events and contacts.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CS8981

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    public partial class AddWhatsAppMessaging : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each DropTable call deletes the named table with all its rows, and the four drops
            // run in the order written.
            migrationBuilder.DropTable(
                name: "WhatsAppAccounts");

            migrationBuilder.DropTable(
                name: "WhatsAppMessages");

            migrationBuilder.DropTable(
                name: "WhatsAppWebhookEvents");

            migrationBuilder.DropTable(
                name: "WhatsAppContacts");
        }
    }
}
