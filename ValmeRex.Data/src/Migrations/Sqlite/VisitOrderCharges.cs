using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.Sqlite;

/// <inheritdoc />
public partial class VisitOrderCharges : Migration
{
}
