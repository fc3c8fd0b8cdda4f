#pragma warning disable CS0612, CS0618, CS1591

namespace ValmeRex.Data.Migrations.SqlServer
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::ValmeRex.Data.DbContext.ServerDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20261022230355_InvoiceLineProvider")]
    public partial class InvoiceLineProvider : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
