using System.Text;

namespace ValmeRex.Data.Migrations;

/// <summary>
/// Legacy NOT NULL columns on older schemas may have no database defaults, and an insert
/// naming only some columns then violates NOT NULL. This block gives every such column a
/// type-appropriate database default at migration time, so new writes succeed while old rows
/// keep their existing values. It only adds a default where none exists.
/// </summary>
internal static class LegacyColumnDefaults
{
    /// <summary>
    /// Each pair is pasted into SQL text and into the constraint name DF_{Table}_{Column}_Legacy,
    /// so entries must be bare identifiers with no quotes or brackets.
    /// </summary>
    private static readonly (string Table, string Column)[] Columns =
    {
        ("CarePlans", "ConditionName"),
        ("CarePlans", "RecallIntervalDays"),
        ("ClinicBranches", "Code"),
        ("ClinicBranches", "Status"),
        ("ClinicalNotes", "NoteDate"),
        ("ClinicalNotes", "PatientId"),
        ("ClinicalNotes", "Status"),
        ("Expenses", "Category"),
        ("Expenses", "IsPettyCash"),
        ("LoyaltyTransactions", "TransactionType"),
        ("OrderSetItems", "DisplayOrder"),
        ("OrderSetItems", "ItemName"),
        ("OrderSetItems", "ItemType"),
        ("OrderSets", "Category"),
        ("PaymentPlans", "DownPayment"),
        ("QualityMeasures", "CurrentPercent"),
        ("QualityMeasures", "Denominator"),
        ("QualityMeasures", "MeasureName"),
        ("QualityMeasures", "MeasurePeriodEnd"),
        ("QualityMeasures", "MeasurePeriodStart"),
        ("QualityMeasures", "Numerator"),
        ("QualityMeasures", "TargetPercent"),
        ("QualityMeasures", "Type"),
        ("ShiftHandovers", "IncomingStaffId"),
        ("ShiftHandovers", "OutgoingStaffId"),
        ("TelehealthSessions", "ScheduledStart"),
        ("VitalSigns", "RecordedDate")
    };

    public static string Sql
    {
        get
        {
            var sb = new StringBuilder();
            // Declared once and reused by every block, so the whole script has to run as a single
            // batch.
            sb.Append("DECLARE @type sysname, @default nvarchar(100);\n");
            // A block runs only for a NOT NULL column with no default. A missing table or column
            // makes EXISTS false and skips it. A rerun also skips it, because the first run added
            // a default. Strings get an empty literal: N'N''''' evaluates to N''. Dates get
            // SYSUTCDATETIME(), which is evaluated on each insert. Every other type gets 0. The
            // ALTER goes through EXEC because a default expression cannot come from a variable.
            sb.Append(string.Join("\n", Columns.Select(c => $"""
                IF EXISTS (
                    SELECT 1 FROM sys.columns
                    WHERE object_id = OBJECT_ID(N'[dbo].[{c.Table}]') AND name = N'{c.Column}' AND is_nullable = 0 AND default_object_id = 0)
                BEGIN
                    SET @type = (SELECT TYPE_NAME(user_type_id) FROM sys.columns WHERE object_id = OBJECT_ID(N'[dbo].[{c.Table}]') AND name = N'{c.Column}');
                    SET @default = CASE
                        WHEN @type IN (N'nvarchar', N'varchar', N'nchar', N'char', N'ntext', N'text') THEN N'N'''''
                        WHEN @type = N'uniqueidentifier' THEN N'''00000000-0000-0000-0000-000000000000'''
                        WHEN @type IN (N'datetime2', N'datetime', N'date', N'datetimeoffset', N'smalldatetime') THEN N'SYSUTCDATETIME()'
                        ELSE N'0' END;
                    EXEC(N'ALTER TABLE [dbo].[{c.Table}] ADD CONSTRAINT [DF_{c.Table}_{c.Column}_Legacy] DEFAULT ' + @default + N' FOR [{c.Column}]');
                END
                """)));
            return sb.ToString();
        }
    }
}
