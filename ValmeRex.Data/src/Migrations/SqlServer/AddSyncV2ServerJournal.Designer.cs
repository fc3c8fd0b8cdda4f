using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20260901114051_AddSyncV2ServerJournal")]
    public partial class AddSyncV2ServerJournal : Migration
    {
    }
}
