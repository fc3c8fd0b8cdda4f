/*
 * Undoes the specialty-modules schema change by dropping eighteen tables through EF Core's
 * MigrationBuilder when this migration is rolled back. Each DropTable call is queued and run in
 * the order written, so the sequence decides which tables go first.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddSpecialtyModules : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server refuses to drop a table that another table still references by foreign
            // key, so any referencing table must appear above the table it points to.
            migrationBuilder.DropTable(
                name: "AntenatalVisits");

            migrationBuilder.DropTable(
                name: "AssessmentResults");

            migrationBuilder.DropTable(
                name: "CarePlanMetrics");

            migrationBuilder.DropTable(
                name: "DentalProcedures");

            migrationBuilder.DropTable(
                name: "DrugInteractions");

            migrationBuilder.DropTable(
                name: "ImagingOrders");

            migrationBuilder.DropTable(
                name: "LensOrders");

            migrationBuilder.DropTable(
                name: "PatientAllergies");

            migrationBuilder.DropTable(
                name: "PatientConsents");

            migrationBuilder.DropTable(
                name: "SatisfactionSurveys");

            migrationBuilder.DropTable(
                name: "TherapyGoals");

            // The last seven tables come after the first eleven. Moving one of them earlier breaks
            // the rollback if a table above still references it.
            migrationBuilder.DropTable(
                name: "Pregnancies");

            migrationBuilder.DropTable(
                name: "AssessmentScaleDefinitions");

            migrationBuilder.DropTable(
                name: "CarePlans");

            migrationBuilder.DropTable(
                name: "ToothRecords");

            migrationBuilder.DropTable(
                name: "EyePrescriptions");

            migrationBuilder.DropTable(
                name: "ConsentFormTemplates");

            migrationBuilder.DropTable(
                name: "TherapySessions");
        }
    }
}
