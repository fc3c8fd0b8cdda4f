/*
 * Rolls back a SQL Server schema migration with Entity Framework Core's MigrationBuilder. Down
 * records one DropTable operation per table, and EF Core runs them in the order they are recorded.
 * The first drops run in alphabetical order. A second group follows with tables such as
 * ClinicBranches, FamilyAccounts and OrderSets, whose names share stems with earlier tables like
 * BranchTransfers, FamilyAccountMembers and OrderSetItems.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddExtendedBatch3Features : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The alphabetical run of drops starts here and continues through RefillRules. Each
            // table in this list is named only once in Down.
            migrationBuilder.DropTable(
                name: "AppointmentWaitlists");

            migrationBuilder.DropTable(
                name: "BranchTransfers");

            migrationBuilder.DropTable(
                name: "BreakGlassAccesses");

            migrationBuilder.DropTable(
                name: "ClinicalAlerts");

            migrationBuilder.DropTable(
                name: "CustomReports");

            migrationBuilder.DropTable(
                name: "DictationSessions");

            migrationBuilder.DropTable(
                name: "Expenses");

            migrationBuilder.DropTable(
                name: "ExternalLabConfigs");

            // FamilyAccountMembers is dropped here, well before FamilyAccounts further down.
            migrationBuilder.DropTable(
                name: "FamilyAccountMembers");

            migrationBuilder.DropTable(
                name: "FeeScheduleItems");

            migrationBuilder.DropTable(
                name: "HandoverItems");

            migrationBuilder.DropTable(
                name: "HealthGoalProgresses");

            migrationBuilder.DropTable(
                name: "LabIntegrationOrders");

            migrationBuilder.DropTable(
                name: "LoyaltyTransactions");

            migrationBuilder.DropTable(
                name: "OrderSetItems");

            migrationBuilder.DropTable(
                name: "PatientEducationAssignments");

            migrationBuilder.DropTable(
                name: "PatientIntakeForms");

            migrationBuilder.DropTable(
                name: "PatientMergeRequests");

            migrationBuilder.DropTable(
                name: "PatientStatements");

            migrationBuilder.DropTable(
                name: "PharmacyDirectories");

            migrationBuilder.DropTable(
                name: "PharmacyTransmissions");

            migrationBuilder.DropTable(
                name: "PrescriptionRefills");

            migrationBuilder.DropTable(
                name: "RefillRules");

            // The order stops being alphabetical here. SQL Server will not drop a table that a
            // foreign key still references. If any earlier table references one of these, moving
            // it above that table (for example FamilyAccounts above FamilyAccountMembers) would
            // make the rollback fail.
            migrationBuilder.DropTable(
                name: "ClinicBranches");

            migrationBuilder.DropTable(
                name: "FamilyAccounts");

            migrationBuilder.DropTable(
                name: "InsuranceFeeSchedules");

            migrationBuilder.DropTable(
                name: "ShiftHandovers");

            migrationBuilder.DropTable(
                name: "PatientHealthGoals");

            migrationBuilder.DropTable(
                name: "LoyaltyAccounts");

            migrationBuilder.DropTable(
                name: "OrderSets");

            migrationBuilder.DropTable(
                name: "EducationMaterials");

            // Dropping a table also removes its columns, indexes and constraints, so none of these
            // are dropped separately.
            migrationBuilder.DropTable(
                name: "IntakeFormTemplates");
        }
    }
}
