#nullable disable

using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable CA1861
#pragma warning disable MA0051

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261025144404_DentalProcedureExamination")]
    public partial class DentalProcedureExamination : Migration
    {
    }
}
