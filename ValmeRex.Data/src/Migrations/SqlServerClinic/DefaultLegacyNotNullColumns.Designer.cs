using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServerClinic;

/// <inheritdoc />
public partial class DefaultLegacyNotNullColumns : Migration
{
}
