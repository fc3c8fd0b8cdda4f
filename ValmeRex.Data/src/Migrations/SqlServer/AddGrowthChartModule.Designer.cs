using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20260401152123_AddGrowthChartModule")]
    public partial class AddGrowthChartModule : Migration
    {
    }
}
