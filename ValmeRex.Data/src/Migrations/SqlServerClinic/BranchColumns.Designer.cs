using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ValmeRex.Data.DbContext;


#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    [DbContext(typeof(SqlServerClinicSchemaDbContext))]
    [Migration("20261023011424_BranchColumns")]
    public partial class BranchColumns : Migration
    {
    }
}
