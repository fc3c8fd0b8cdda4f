using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    [DbContext(typeof(ValmeRex.Data.DbContext.SqlServerClinicSchemaDbContext))]
    [Migration("20261024145641_MedicalHistoryDiseasesToProblemList")]
    public partial class MedicalHistoryDiseasesToProblemList : Migration
    {
    }
}
