using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261024155620_MergeVaccinationRecords")]
    public partial class MergeVaccinationRecords : Migration
    {
    }
}
