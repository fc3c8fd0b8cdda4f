using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic
{
    /// <inheritdoc />
    [DbContext(typeof(DbContext.SqlServerClinicSchemaDbContext))]
    [Migration("20261005120538_AddWhatsAppMessaging")]
    public partial class AddWhatsAppMessaging : Migration
    {
    }
}
