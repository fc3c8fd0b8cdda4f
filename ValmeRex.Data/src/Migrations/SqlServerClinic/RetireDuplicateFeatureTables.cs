/*
 * An Entity Framework Core migration whose upgrade step drops the PatientMessages and
 * PreAuthorizations tables.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ValmeRex.Data.DbContext;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    public partial class RetireDuplicateFeatureTables : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a table deletes every row in it, so applying this migration discards that
            // stored data.
            migrationBuilder.DropTable(
                name: "PatientMessages");

            migrationBuilder.DropTable(
                name: "PreAuthorizations");
        }
    }
}
