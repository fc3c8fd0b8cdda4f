using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ServerDbContext))]
    [Migration("20260327214305_Initial")]
    public partial class Initial : Migration
    {
        public Initial()
        {
        }
    }
}
