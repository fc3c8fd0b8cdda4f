using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20260813094430_AddPlanModulesAndFieldTemplates")]
    public partial class AddPlanModulesAndFieldTemplates : Migration
    {
    }
}
