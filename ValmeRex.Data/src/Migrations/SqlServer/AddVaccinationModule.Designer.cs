using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20260401122446_AddVaccinationModule")]
    public partial class AddVaccinationModule : Migration
    {
    }
}
