using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20260901134828_AddSyncJournalRetentionFloors")]
    public partial class AddSyncJournalRetentionFloors : Migration { }
}
