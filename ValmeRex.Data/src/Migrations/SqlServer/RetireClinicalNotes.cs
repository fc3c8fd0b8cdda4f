/*
 * Copies usable rows from ClinicalNoteTemplates into ClinicalSnippets as tenant-wide snippets,
 * then drops ClinicalNotes and ClinicalNoteTemplates. The copy runs only when ClinicalSnippets
 * exists. It takes templates that are not deleted, have a tenant, and have a non-blank name and
 * body. Each trigger is a dot plus the name with spaces removed, cut to 29 characters and
 * lowercased, so "Follow Up" becomes ".followup". Per tenant and trigger, only the earliest
 * template is copied, and it is skipped if a live tenant-wide snippet already has that trigger.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class RetireClinicalNotes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Move usable legacy template snippets into ClinicalSnippets before dropping them.
            migrationBuilder.Sql("""
IF OBJECT_ID(N'[dbo].[ClinicalSnippets]') IS NOT NULL
BEGIN
    WITH source AS (
        SELECT t.[TenantId], t.[BodyTemplate], t.[CreatedAt],
            N'.' + LOWER(LEFT(REPLACE(t.[Name], N' ', N''), 29)) AS [Trigger]
        FROM [dbo].[ClinicalNoteTemplates] t
        WHERE t.[IsDeleted] = 0 AND t.[TenantId] IS NOT NULL
            AND LTRIM(RTRIM(t.[Name])) <> N'' AND LTRIM(RTRIM(t.[BodyTemplate])) <> N''
    ), ranked AS (
        SELECT s.*, ROW_NUMBER() OVER (PARTITION BY s.[TenantId], s.[Trigger] ORDER BY s.[CreatedAt]) AS [Rank]
        FROM source s
    )
    INSERT INTO [dbo].[ClinicalSnippets] ([Id], [Trigger], [Body], [UserId], [TenantId], [CreatedAt], [ModifiedAt], [IsDeleted], [Version])
    SELECT NEWID(), r.[Trigger], r.[BodyTemplate], NULL, r.[TenantId], GETDATE(), NULL, 0, 1
    FROM ranked r
    WHERE r.[Rank] = 1
        AND NOT EXISTS (SELECT 1 FROM [dbo].[ClinicalSnippets] c
            WHERE c.[TenantId] = r.[TenantId] AND c.[UserId] IS NULL AND c.[Trigger] = r.[Trigger] AND c.[IsDeleted] = 0);
END
""");

            // ClinicalNotes rows are not copied anywhere before this drop.
            migrationBuilder.DropTable(name: "ClinicalNotes");

            // This drop must stay after the SQL step, which still selects from this table.
            migrationBuilder.DropTable(name: "ClinicalNoteTemplates");
        }
    }
}
