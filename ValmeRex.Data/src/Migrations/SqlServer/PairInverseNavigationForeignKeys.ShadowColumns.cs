using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    public partial class PairInverseNavigationForeignKeys : Migration
    {
        /// <summary>
        /// Each entry pairs a table with an extra nullable reference column this migration handles.
        /// Each pair is spliced unescaped into bracketed names and N'' literals in the T-SQL of Up,
        /// so entries must be plain identifiers with no brackets or single quotes.
        /// </summary>
        private static readonly (string Table, string Column)[] ShadowColumns =
        [
            ("FeeScheduleItems", "FeeScheduleId1"),
            ("VaccinationSchedules", "VaccineId1"),
        ];
    }
}
