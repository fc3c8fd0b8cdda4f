using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <summary>
    /// Drops the legacy <c>IX_ClinicBranches_TenantId_Code</c> index on <c>ClinicBranches</c>.
    ///
    /// This migration is fully guarded with an existence check so it is a strict no-op on
    /// every environment that either (a) never created the index, or (b) has already had it
    /// dropped manually.
    /// </summary>
    public partial class DropLegacyBranchCodeIndex : Migration
    {
        /// <summary>
        /// Idempotent DROP — only fires when the index is actually present on this DB.
        /// Safe to re-run.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Index names are unique only per table, so the object_id filter restricts the check
            // to ClinicBranches; if that table is absent, OBJECT_ID returns NULL and nothing is
            // dropped. The statement runs inside the migration transaction, so a failed drop rolls
            // back.
            migrationBuilder.Sql(@"IF EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_ClinicBranches_TenantId_Code' AND object_id = OBJECT_ID(N'[dbo].[ClinicBranches]'))
    DROP INDEX [IX_ClinicBranches_TenantId_Code] ON [dbo].[ClinicBranches];",
                suppressTransaction: false);
        }

        /// <summary>
        /// Intentionally a no-op; the legacy index is not re-created.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
