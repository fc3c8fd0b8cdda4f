using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(ServerDbContext))]
    [Migration("20261024164114_RetireVitalSignTable")]
    public partial class RetireVitalSignTable : Migration
    {
    }
}
