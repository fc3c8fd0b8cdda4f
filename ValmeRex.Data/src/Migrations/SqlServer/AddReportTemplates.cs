/*
 * Creates the ReportTemplates table and its composite index through raw SQL that checks for each
 * object first, so the migration also runs on databases where they already exist; rolling back
 * drops the table.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <summary>
    /// Hand-crafted migration for ReportTemplates table.
    /// Creates table and index idempotently with existence guards.
    /// </summary>
    [DbContextAttribute(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20260709152348_AddReportTemplates")]
    public partial class AddReportTemplates : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each CREATE has its own existence check, so a database holding the table without the
            // index still gets the index; the index lookup is tied to this table's object_id, so a
            // same-named index elsewhere doesn't count.
            migrationBuilder.Sql(@"
IF OBJECT_ID(N'[dbo].[ReportTemplates]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[ReportTemplates] (
        [Id] uniqueidentifier NOT NULL,
        [ReportType] nvarchar(100) NOT NULL,
        [Name] nvarchar(200) NOT NULL,
        [FrxContent] nvarchar(max) NOT NULL,
        [IsDefault] bit NOT NULL,
        [IsSystem] bit NOT NULL,
        [TenantId] uniqueidentifier NULL,
        [CreatedAt] datetime2 NOT NULL,
        [ModifiedAt] datetime2 NULL,
        [IsDeleted] bit NOT NULL,
        [Version] int NOT NULL,
        CONSTRAINT [PK_ReportTemplates] PRIMARY KEY ([Id])
    );
END

IF NOT EXISTS (
    SELECT 1 FROM sys.indexes
    WHERE name = N'IX_ReportTemplates_TenantId_ReportType_IsDefault'
      AND object_id = OBJECT_ID(N'[dbo].[ReportTemplates]'))
BEGIN
    CREATE INDEX [IX_ReportTemplates_TenantId_ReportType_IsDefault]
        ON [dbo].[ReportTemplates]([TenantId], [ReportType], [IsDefault]);
END");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its index.
            migrationBuilder.DropTable("ReportTemplates");
        }
    }
}
