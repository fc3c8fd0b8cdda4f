/*
 * Reverts this migration by dropping the LabCases table, then the DentalLabs table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic;

public partial class DentalLabCases : Migration
{
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropped first, so any key it holds on DentalLabs is gone before that table drops.
        migrationBuilder.DropTable(name: "LabCases");
        migrationBuilder.DropTable(name: "DentalLabs");
    }
}
