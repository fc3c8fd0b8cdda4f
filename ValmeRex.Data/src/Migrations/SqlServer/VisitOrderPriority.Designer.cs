#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261122124313_VisitOrderPriority")]
    public partial class VisitOrderPriority : Migration
    {
    }
}
