using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer;

[DbContext(typeof(ServerDbContext))]
[Migration("20261027143131_AccountEmailLinks")]
public partial class AccountEmailLinks : Migration
{
}
