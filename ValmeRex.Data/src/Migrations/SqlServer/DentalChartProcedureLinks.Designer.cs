using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261022220843_DentalChartProcedureLinks")]
    public partial class DentalChartProcedureLinks : Migration
    {
    }
}
