using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.SqlServer
{
    public partial class SyncClinicalRuleColumnSizes : Migration
    {
    }
}
