#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(ValmeRex.Data.DbContext.SqlServerClinicSchemaDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261024172555_RetireDuplicateFeatureTables")]
    public partial class RetireDuplicateFeatureTables : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
