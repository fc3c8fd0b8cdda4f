/*
 * Reverses the SQLite client baseline by dropping its tables, so that rolling back leaves none of
 * them in the database. Down runs the drops as one fixed sequence through the migration builder,
 * which records each as an operation to be applied in the order written.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.Sqlite
{
    public partial class ClientBaseline : Migration
    {
        /// <summary>
        /// EF Core calls this when the migration is rolled back. It drops thirty tables and creates
        /// nothing, so any rows those tables hold are lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ClinicalRule");

            migrationBuilder.DropTable(
                name: "DeviceSyncStates");

            migrationBuilder.DropTable(
                name: "EnumerationFactories");

            migrationBuilder.DropTable(
                name: "ExaminationDiagnoses");

            migrationBuilder.DropTable(
                name: "ExaminationIcdCode");

            migrationBuilder.DropTable(
                name: "PatientChronics");

            migrationBuilder.DropTable(
                name: "Prescriptions");

            migrationBuilder.DropTable(
                name: "RecurringBookingRules");

            migrationBuilder.DropTable(
                name: "ReportTemplates");

            migrationBuilder.DropTable(
                name: "UserTenants");

            migrationBuilder.DropTable(
                name: "VisitInBodies");

            migrationBuilder.DropTable(
                name: "VisitMedicalInvestigations");

            // Diagnoses, IcdCodes, Chronics and the medication tables come after the examination,
            // patient and visit link tables above. If those link tables hold foreign keys to
            // these, nothing still points at them when they are dropped.
            migrationBuilder.DropTable(
                name: "Diagnoses");

            migrationBuilder.DropTable(
                name: "IcdCodes");

            migrationBuilder.DropTable(
                name: "Chronics");

            migrationBuilder.DropTable(
                name: "MedicationUsages");

            migrationBuilder.DropTable(
                name: "Medications");

            migrationBuilder.DropTable(
                name: "AppUsers");

            migrationBuilder.DropTable(
                name: "Tenants");

            migrationBuilder.DropTable(
                name: "Examinations");

            migrationBuilder.DropTable(
                name: "MedicalInvestigations");

            migrationBuilder.DropTable(
                name: "MedicationTypes");

            migrationBuilder.DropTable(
                name: "Employees");

            migrationBuilder.DropTable(
                name: "Bookings");

            migrationBuilder.DropTable(
                name: "Jobs");

            migrationBuilder.DropTable(
                name: "BookingResources");

            migrationBuilder.DropTable(
                name: "TreatmentSeries");

            migrationBuilder.DropTable(
                name: "Patients");

            migrationBuilder.DropTable(
                name: "BloodTypes");

            // Genders is dropped last, after Patients and every other table. Moving it earlier
            // would fail if a remaining table still referenced it through an enforced foreign key.
            migrationBuilder.DropTable(
                name: "Genders");
        }
    }
}
