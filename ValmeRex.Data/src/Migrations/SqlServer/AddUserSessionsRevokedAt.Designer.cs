namespace ValmeRex.Data.Migrations.SqlServer
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Metadata;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(global::ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261015121209_AddUserSessionsRevokedAt")]
    public partial class AddUserSessionsRevokedAt : Migration
    {
    }
}
