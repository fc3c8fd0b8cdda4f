using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.Postgres;

/// <inheritdoc />
public partial class VisitOrderCharges : Migration
{
}
