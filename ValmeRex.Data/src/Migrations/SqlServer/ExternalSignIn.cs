using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(ServerDbContext))]
    [MigrationAttribute("20261028114641_ExternalSignIn")]
    public partial class ExternalSignIn : Migration
    {
    }
}
