using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    [DbContext(typeof(SqlServerClinicSchemaDbContext))]
    [Migration("20261024155645_MergeVaccinationRecords")]
    public partial class MergeVaccinationRecords : Migration
    {
    }
}
