using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    public partial class PairInverseNavigationForeignKeys : Migration
    {
        /// <summary>
        /// Each entry pairs a table with an extra nullable reference column this migration handles.
        /// </summary>
        private static readonly (string Table, string Column)[] ShadowColumns =
        [
            ("FeeScheduleItems", "FeeScheduleId1"),
            ("VaccinationSchedules", "VaccineId1"),
        ];
    }
}
