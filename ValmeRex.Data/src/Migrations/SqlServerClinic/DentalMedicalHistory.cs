/*
 * Rolls this migration back by removing the PatientMedicalHistories table from the clinic
 * database.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    public partial class DentalMedicalHistory : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also discards every row it holds.
            migrationBuilder.DropTable(
                name: "PatientMedicalHistories");
        }
    }
}
