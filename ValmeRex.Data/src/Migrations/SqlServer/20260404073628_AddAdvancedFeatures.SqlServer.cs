#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer
{
    using Microsoft.EntityFrameworkCore.Migrations;

    /// <inheritdoc />
    public partial class AddAdvancedFeatures : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This goes first because SQL Server will not drop the PatientId column while a
            // foreign key constraint still uses it. Running the column drop before this step would
            // fail.
            migrationBuilder.DropForeignKey(
                name: "FK_AppointmentReminders_Patients_PatientId",
                table: "AppointmentReminders");

            // These twenty-three tables are dropped before the six that follow. If any of them
            // holds a foreign key to those later tables, that key is gone before its target table
            // is dropped.
            migrationBuilder.DropTable(
                name: "AiDiagnosisSuggestions");

            migrationBuilder.DropTable(
                name: "BarcodeRegistrations");

            migrationBuilder.DropTable(
                name: "CdsAlerts");

            migrationBuilder.DropTable(
                name: "ChronicDiseaseRegistries");

            migrationBuilder.DropTable(
                name: "ClaimScrubLogs");

            migrationBuilder.DropTable(
                name: "ClinicalNotes");

            migrationBuilder.DropTable(
                name: "ClinicalTranslations");

            migrationBuilder.DropTable(
                name: "EncounterCodes");

            migrationBuilder.DropTable(
                name: "EPrescriptions");

            migrationBuilder.DropTable(
                name: "FhirExportLogs");

            migrationBuilder.DropTable(
                name: "LowStockAlerts");

            migrationBuilder.DropTable(
                name: "MedicalCertificates");

            migrationBuilder.DropTable(
                name: "OnlinePayments");

            migrationBuilder.DropTable(
                name: "PatientTimelineEvents");

            migrationBuilder.DropTable(
                name: "PaymentGatewayConfigs");

            migrationBuilder.DropTable(
                name: "PortalMessages");

            migrationBuilder.DropTable(
                name: "QueueDisplayConfigs");

            migrationBuilder.DropTable(
                name: "ReminderTemplates");

            migrationBuilder.DropTable(
                name: "ScannedDocuments");

            migrationBuilder.DropTable(
                name: "StaffSchedules");

            migrationBuilder.DropTable(
                name: "TelehealthSessions");

            migrationBuilder.DropTable(
                name: "VitalSigns");

            migrationBuilder.DropTable(
                name: "WearableReadings");

            // These six are dropped after the tables above. SQL Server rejects DROP TABLE on a
            // table that a foreign key still references, so moving them earlier could fail if any
            // earlier table points at them.
            migrationBuilder.DropTable(
                name: "CdsRules");

            migrationBuilder.DropTable(
                name: "ClaimScrubRules");

            migrationBuilder.DropTable(
                name: "CptCodes");

            migrationBuilder.DropTable(
                name: "IcdCodes");

            migrationBuilder.DropTable(
                name: "PatientPortalAccounts");

            migrationBuilder.DropTable(
                name: "WearableDevices");

            // The index on PatientId has to be removed before the column itself can be dropped.
            migrationBuilder.DropIndex(
                name: "IX_AppointmentReminders_PatientId",
                table: "AppointmentReminders");

            // These eight column drops return AppointmentReminders to the shape it had before the
            // matching Up step. Any data stored in these columns is lost.
            migrationBuilder.DropColumn(
                name: "Channel",
                table: "AppointmentReminders");

            migrationBuilder.DropColumn(
                name: "DeliveredAt",
                table: "AppointmentReminders");

            migrationBuilder.DropColumn(
                name: "ExternalMessageId",
                table: "AppointmentReminders");

            migrationBuilder.DropColumn(
                name: "FailureReason",
                table: "AppointmentReminders");

            migrationBuilder.DropColumn(
                name: "MessageText",
                table: "AppointmentReminders");

            // This is safe to run only after the foreign key and index drops above, which both
            // depend on PatientId.
            migrationBuilder.DropColumn(
                name: "PatientId",
                table: "AppointmentReminders");

            migrationBuilder.DropColumn(
                name: "ScheduledSendTime",
                table: "AppointmentReminders");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "AppointmentReminders");
        }
    }
}
