using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261102072146_DropLegacyBranchCodeIndex")]
    public partial class DropLegacyBranchCodeIndex : Migration
    {
    }
}
