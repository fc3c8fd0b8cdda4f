using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.DependencyInjection;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    [DbContext(typeof(SqlServerClinicSchemaDbContext))]
    [Migration("20261004140934_AddClinicOnlyTables")]
    public partial class AddClinicOnlyTables : Migration
    {
    }
}
