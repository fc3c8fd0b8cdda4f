using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContextAttribute(typeof(ServerDbContext))]
    [Migration("20260917064135_ConfigureModulesByClinicType")]
    public partial class ConfigureModulesByClinicType : Migration
    {
    }
}
