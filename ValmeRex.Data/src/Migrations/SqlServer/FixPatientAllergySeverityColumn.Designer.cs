#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261022223749_FixPatientAllergySeverityColumn")]
    public partial class FixPatientAllergySeverityColumn : Migration
    {
    }
}
