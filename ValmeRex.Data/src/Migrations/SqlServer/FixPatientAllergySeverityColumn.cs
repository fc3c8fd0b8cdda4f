using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <summary>
    /// <para>Converts <c>PatientAllergies.Severity</c> from an <c>int</c> column
    /// to text, so the column holds the severity label rather than its
    /// number.</para>
    ///
    /// <para><c>AllergenName</c> is made nullable as well: an allergy picked
    /// from the allergen list has no typed name.</para>
    ///
    /// <para>Idempotent and strictly widening, by design:</para>
    /// <list type="number">
    /// <item><description><c>Up</c> converts an <c>int</c> column only, and
    /// translates any legacy numeric value to its label, falling back to
    /// <c>Moderate</c> for an unknown value.</description></item>
    /// <item><description><c>Down</c> does nothing: narrowing back would lose
    /// every text severity.</description></item>
    /// </list>
    /// </summary>
    public partial class FixPatientAllergySeverityColumn : Migration
    {
        /// <summary>
        /// Passing false keeps this SQL inside the migration's transaction.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The UPDATE runs through EXEC so it is compiled only after the ALTER, against the new
            // nvarchar column. The ALTER turns each int into its digits, so a stored 2 becomes '2'
            // and then 'Severe', while 7 becomes 'Moderate'. On a rerun the column is no longer
            // int, so the block is skipped and existing labels are never remapped.
            migrationBuilder.Sql(@"IF EXISTS (
    SELECT 1 FROM sys.columns c
    JOIN sys.types t ON c.user_type_id = t.user_type_id
    WHERE c.object_id = OBJECT_ID(N'[dbo].[PatientAllergies]') AND c.name = N'Severity' AND t.name = N'int')
BEGIN
    ALTER TABLE [dbo].[PatientAllergies] ALTER COLUMN [Severity] nvarchar(max) NOT NULL;
    EXEC(N'UPDATE [dbo].[PatientAllergies] SET [Severity] = CASE [Severity]
        WHEN N''0'' THEN N''Mild'' WHEN N''1'' THEN N''Moderate''
        WHEN N''2'' THEN N''Severe'' WHEN N''3'' THEN N''LifeThreatening''
        ELSE N''Moderate'' END');
END

-- An allergy picked from the allergen list has no typed name.
IF EXISTS (
    SELECT 1 FROM sys.columns
    WHERE object_id = OBJECT_ID(N'[dbo].[PatientAllergies]') AND name = N'AllergenName' AND is_nullable = 0)
BEGIN
    ALTER TABLE [dbo].[PatientAllergies] ALTER COLUMN [AllergenName] nvarchar(200) NULL;
END", false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Strictly widening - narrowing back would lose every
            // text severity. Left one way only.
        }
    }
}
