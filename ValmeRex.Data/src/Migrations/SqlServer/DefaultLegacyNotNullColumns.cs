using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261022232240_DefaultLegacyNotNullColumns")]
    /// <summary>
    /// Kein Schema-Update: sondern Defaults für alle NOT NULL-Spalten mit alter Datenbank aus ValmeRexV1
    /// </summary>
    public partial class DefaultLegacyNotNullColumns : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only runs the prepared default-values script; the table structure stays unchanged.
            migrationBuilder.Sql(LegacyColumnDefaults.Sql);
        }

        /// <summary>
        /// Empty on purpose: rolling back this migration leaves the filled-in default values in the
        /// data.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {}
    }
}
