/*
 * Changes the schema in two directions. Up removes the VitalSigns foreign key to Patients and
 * three VitalSigns indexes, then gives EmergencyCases a nullable link to InPatientAdmissionQueues
 * with its own index and foreign key. Down undoes these steps in reverse order. EF Core runs Up
 * when the migration is applied and Down when it is reverted, so the two bodies must stay mirror
 * images.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(global::ValmeRex.Data.DbContext.SqlServerClinicSchemaDbContext))]
    [Migration("20261024164126_RetireVitalSignTable")]
    public partial class RetireVitalSignTable : Migration
    {
        public RetireVitalSignTable()
        {
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The VitalSigns constraints are removed before EmergencyCases is touched, and Down
            // recreates them last, so each direction reverses the other step by step.
            migrationBuilder.DropForeignKey(
                name: "FK_VitalSigns_Patients_EmergencyCasePatientId",
                table: "VitalSigns");

            migrationBuilder.DropIndex(
                name: "IX_VitalSigns_EmergencyCasePatientId",
                table: "VitalSigns");

            migrationBuilder.DropIndex(
                name: "IX_VitalSigns_InPatientAdmissionQueueId_HasComplication",
                table: "VitalSigns");

            migrationBuilder.DropIndex(
                name: "IX_VitalSigns_OutpatientEventId_EventRequestId",
                table: "VitalSigns");

            // The column is nullable, so existing EmergencyCases rows get NULL and no default
            // value is needed.
            migrationBuilder.AddColumn<int>(
                name: "InPatientAdmissionQueueId",
                table: "EmergencyCases",
                type: "int",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_EmergencyCases_InPatientAdmissionQueueId",
                table: "EmergencyCases",
                column: "InPatientAdmissionQueueId");

            // With Restrict, deleting an InPatientAdmissionQueues row fails while any
            // EmergencyCases row still points at it. A NULL column value references nothing.
            migrationBuilder.AddForeignKey(
                name: "FK_EmergencyCases_InPatientAdmissionQueues_InPatientAdmissionQueueId",
                table: "EmergencyCases",
                column: "InPatientAdmissionQueueId",
                principalTable: "InPatientAdmissionQueues",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index go before the column, because SQL Server will not drop a
            // column that an index or constraint still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_EmergencyCases_InPatientAdmissionQueues_InPatientAdmissionQueueId",
                table: "EmergencyCases");

            migrationBuilder.DropIndex(
                name: "IX_EmergencyCases_InPatientAdmissionQueueId",
                table: "EmergencyCases");

            migrationBuilder.DropColumn(
                name: "InPatientAdmissionQueueId",
                table: "EmergencyCases");

            migrationBuilder.CreateIndex(
                name: "IX_VitalSigns_EmergencyCasePatientId",
                table: "VitalSigns",
                column: "EmergencyCasePatientId");

            // Only rows with HasComplication = 1 count toward uniqueness. Two rows with queue id 5
            // and HasComplication 0 are allowed, but two with 1 are rejected, and existing data
            // like that makes Down fail.
            migrationBuilder.CreateIndex(
                name: "IX_VitalSigns_InPatientAdmissionQueueId_HasComplication",
                table: "VitalSigns",
                columns: new[] { "InPatientAdmissionQueueId", "HasComplication" },
                unique: true,
                filter: "[HasComplication] = 1");

            migrationBuilder.CreateIndex(
                name: "IX_VitalSigns_OutpatientEventId_EventRequestId",
                table: "VitalSigns",
                columns: new[] { "OutpatientEventId", "EventRequestId" },
                unique: true,
                filter: "[HasComplication] = 1");

            // No onDelete is given, so the MigrationBuilder default of no action applies, unlike
            // the Restrict used in Up.
            migrationBuilder.AddForeignKey(
                name: "FK_VitalSigns_Patients_EmergencyCasePatientId",
                table: "VitalSigns",
                column: "EmergencyCasePatientId",
                principalTable: "Patients",
                principalColumn: "Id");
        }
    }
}
