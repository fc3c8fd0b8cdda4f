/*
 * Up adds an integer Priority column to VisitMedicalInvestigations and a nullable integer
 * TurnaroundHours column to MedicalInvestigations, and Down drops both again.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class VisitOrderPriority : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so rows that already exist need a value, and every one
            // of them gets 0.
            migrationBuilder.AddColumn<int>(
                name: "Priority",
                table: "VisitMedicalInvestigations",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Nullable and without a default, so existing rows hold NULL here.
            migrationBuilder.AddColumn<int>(
                name: "TurnaroundHours",
                table: "MedicalInvestigations",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored priorities, so a later Up resets every row to 0.
            migrationBuilder.DropColumn(
                name: "Priority",
                table: "VisitMedicalInvestigations");

            // Stored turnaround values are lost on rollback.
            migrationBuilder.DropColumn(
                name: "TurnaroundHours",
                table: "MedicalInvestigations");
        }
    }
}
