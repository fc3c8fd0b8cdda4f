/*
 * Reverses a SQL Server schema change by dropping a set of tables and then removing five columns
 * from PatientAllergies. Running it deletes every row in the dropped tables and every value in the
 * dropped columns, and Entity Framework Core does not keep a copy of that data.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class Batch4Features : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The tables are dropped one at a time in the order listed. Each DropTable call
            // removes the table's indexes and constraints along with the table.
            migrationBuilder.DropTable(
                name: "ClinicalTemplates");

            migrationBuilder.DropTable(
                name: "ExternalResultImports");

            migrationBuilder.DropTable(
                name: "IncidentReports");

            migrationBuilder.DropTable(
                name: "InfectionRecords");

            migrationBuilder.DropTable(
                name: "MaintenanceLogs");

            migrationBuilder.DropTable(
                name: "PatientCheckIns");

            migrationBuilder.DropTable(
                name: "PatientPathways");

            migrationBuilder.DropTable(
                name: "PatientRecalls");

            migrationBuilder.DropTable(
                name: "PlanInstallments");

            migrationBuilder.DropTable(
                name: "PriorAuthorizations");

            migrationBuilder.DropTable(
                name: "ProblemListEntries");

            migrationBuilder.DropTable(
                name: "ProcedureLogs");

            migrationBuilder.DropTable(
                name: "ProcurementOrderLines");

            migrationBuilder.DropTable(
                name: "QualityMeasures");

            migrationBuilder.DropTable(
                name: "ReferralRecords");

            migrationBuilder.DropTable(
                name: "RoomUtilizations");

            migrationBuilder.DropTable(
                name: "SdohScreenings");

            migrationBuilder.DropTable(
                name: "SecureMessages");

            migrationBuilder.DropTable(
                name: "TaskItems");

            // MedicalEquipments, ClinicalPathways, RecallCampaigns, PaymentPlans and
            // ProcurementOrders are dropped after MaintenanceLogs, PatientPathways,
            // PatientRecalls, PlanInstallments and ProcurementOrderLines. If the earlier tables
            // hold foreign keys to these later ones, moving these drops earlier would make SQL
            // Server reject them.
            migrationBuilder.DropTable(
                name: "MedicalEquipments");

            migrationBuilder.DropTable(
                name: "ClinicalPathways");

            migrationBuilder.DropTable(
                name: "RecallCampaigns");

            migrationBuilder.DropTable(
                name: "PaymentPlans");

            migrationBuilder.DropTable(
                name: "ProcurementOrders");

            // PatientAllergies itself is kept, so rows that existed before stay. Only the Notes,
            // ResolvedDate, Status, Type and VerifiedBy columns are removed.
            migrationBuilder.DropColumn(
                name: "Notes",
                table: "PatientAllergies");

            migrationBuilder.DropColumn(
                name: "ResolvedDate",
                table: "PatientAllergies");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "PatientAllergies");

            migrationBuilder.DropColumn(
                name: "Type",
                table: "PatientAllergies");

            migrationBuilder.DropColumn(
                name: "VerifiedBy",
                table: "PatientAllergies");
        }
    }
}
