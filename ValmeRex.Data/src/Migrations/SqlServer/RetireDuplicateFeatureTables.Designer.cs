using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using SqliteMigration = ValmeRex.Data.Migrations.RetireDuplicateFeatureTables;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261024172543_RetireDuplicateFeatureTables")]
    public partial class RetireDuplicateFeatureTables : Migration
    {
    }
}
