using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.SqlServerClinic;

[DbContextAttribute(typeof(ValmeRex.Data.DbContext.SqlServerClinicSchemaDbContext))]
[Migration("20261023004856_ClinicalSnippets")]
public partial class ClinicalSnippets : Migration
{
}
