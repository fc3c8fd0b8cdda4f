using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <summary>
    /// Applies default values to legacy NOT NULL columns on the SqlServerClinic schema.
    /// </summary>
    [DbContext(typeof(SqlServerClinicSchemaDbContext))]
    [Migration("20261022232300_DefaultLegacyNotNullColumns")]
    public partial class DefaultLegacyNotNullColumns : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The schema change lives entirely in this script. Down is empty, so rolling back past
            // this migration leaves its changes in place, and undoing them needs a new migration.
            migrationBuilder.Sql(LegacyColumnDefaults.Sql);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Intentionally empty: this only supplies missing defaults, there is no safe inverse.
        }
    }
}
