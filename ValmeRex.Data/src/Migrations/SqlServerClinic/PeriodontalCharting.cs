/*
 * Undoes the periodontal charting schema change by dropping its two tables, measurements first and
 * exams second.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    public partial class PeriodontalCharting : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Names must match the existing tables exactly, since dropping a table that does not
            // exist makes the rollback fail.
            migrationBuilder.DropTable(
                name: "PerioToothMeasurements");

            migrationBuilder.DropTable(
                name: "PerioExams");
        }
    }
}
