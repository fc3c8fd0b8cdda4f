/*
 * Schema migration for the SQL Server context that, when applied, drops four tables along with
 * every row they hold.
 */
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261024172543_RetireDuplicateFeatureTables")]
    public partial class RetireDuplicateFeatureTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each DropTable deletes its table and data outright, and SQL Server rejects the drop
            // while another table still has a foreign key referencing it.
            migrationBuilder.DropTable(name: "AppointmentWaitlists");

            migrationBuilder.DropTable(name: "EquipmentMaintenanceLogs");

            migrationBuilder.DropTable(name: "PatientCheckIns");

            migrationBuilder.DropTable(name: "TaskItems");
        }
    }
}
