using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContextAttribute(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20260901114701_FinalizeSyncV2Model")]
    public partial class FinalizeSyncV2Model : Migration
    {
    }
}
