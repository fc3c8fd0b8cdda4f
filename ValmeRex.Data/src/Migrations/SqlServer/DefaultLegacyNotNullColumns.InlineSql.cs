using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <summary>
    /// Default the legacy-only NOT NULL columns that were pre-existing evolution
    /// debt: they are written by no current code/route (the reschedule flow
    /// supersedes the old appointment and the corrected-vitals flow supersedes
    /// the old vital sign, instead of UPDATE-ing these columns). Keys/geography/
    /// money/clinical data stay NOT NULL; domain/polarity flags already default;
    /// these audit references + the reschedule date/actor get the explicit
    /// "no value" sentinels the rest of the schema uses.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261022232240_DefaultLegacyNotNullColumns")]
    public partial class DefaultLegacyNotNullColumns : Migration
    {
        /// <summary>
        /// Only adds defaults: the columns stay NOT NULL and existing rows keep their values, so
        /// inserts that omit these columns now succeed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // These constraints are unnamed, so SQL Server generates their names, and dropping
            // them later means looking those names up first.
            migrationBuilder.Sql("""
ALTER TABLE dbo.Appointments ADD DEFAULT '0001-01-01T00:00:00.0000000+00:00' FOR RescheduledFrom;
ALTER TABLE dbo.Appointments ADD DEFAULT N'' FOR RescheduledByNodeId;
ALTER TABLE dbo.VitalSigns ADD DEFAULT CAST(0x0000000000000000 AS UNIQUEIDENTIFIER) FOR CorrectedByVitalSignLogId;
""");
        }
    }
}
