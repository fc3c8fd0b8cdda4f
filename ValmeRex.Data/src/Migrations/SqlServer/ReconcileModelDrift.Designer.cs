#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(DbContext.ServerDbContext))]
    [Migration("20260713100209_ReconcileModelDrift")]
    public partial class ReconcileModelDrift : Migration
    {
    }
}
