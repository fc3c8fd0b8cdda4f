#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer;

/// <inheritdoc />
[DbContextAttribute(typeof(global::ValmeRex.Data.DbContext.ServerDbContext))]
[Migration("20261023011402_BranchColumns")]
public partial class BranchColumns : Migration
{
}
