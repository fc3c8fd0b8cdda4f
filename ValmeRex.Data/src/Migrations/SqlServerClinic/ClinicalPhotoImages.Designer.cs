using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    [DbContext(typeof(SqlServerClinicSchemaDbContext))]
    [Migration("20261023000949_ClinicalPhotoImages")]
    public partial class ClinicalPhotoImages : Migration
    {
    }
}
