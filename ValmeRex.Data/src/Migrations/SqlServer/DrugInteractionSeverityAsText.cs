#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;
using ValmeRex.Data.DbContext;

namespace ValmeRex.Data.Migrations.SqlServer;

/// <summary>
/// Converts DrugInteractions.Severity from the old integer enum to text. When the
/// column is still an int, it is altered to nvarchar(max) and the old enum values
/// are remapped in place to their names (Minor, Moderate, Major, Contraindicated),
/// preserving the existing rows.
/// </summary>
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ServerDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20261117121059_DrugInteractionSeverityAsText")]
public partial class DrugInteractionSeverityAsText : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The UPDATE goes through EXEC so it compiles after the ALTER makes the column text, not
        // against the old int type. Values outside 0-3 stay as digit text. Nothing runs once the
        // column is no longer int.
        migrationBuilder.Sql(
            @"IF EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
           WHERE TABLE_NAME = N'DrugInteractions' AND COLUMN_NAME = N'Severity' AND DATA_TYPE = N'int')
BEGIN
    ALTER TABLE [DrugInteractions] ALTER COLUMN [Severity] nvarchar(max) NOT NULL;
    EXEC(N'UPDATE [DrugInteractions] SET [Severity] = CASE [Severity]
        WHEN N''0'' THEN N''Minor'' WHEN N''1'' THEN N''Moderate''
        WHEN N''2'' THEN N''Major'' WHEN N''3'' THEN N''Contraindicated'' ELSE [Severity] END');
END", suppressTransaction: false);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // No automated revert.
    }
}
