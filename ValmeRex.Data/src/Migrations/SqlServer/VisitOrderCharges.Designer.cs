using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.SqlServer;

/// <inheritdoc />
public partial class VisitOrderCharges : Migration
{
}
