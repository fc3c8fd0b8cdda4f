using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ValmeRex.Data.DbContext.SqlServerClinicSchemaDbContext))]
    [Migration("20261022235007_PeriodontalCharting")]
    public partial class PeriodontalCharting : Migration
    {
    }
}
