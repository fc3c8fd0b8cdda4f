#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class Batch4Features : Migration
    {
    }
}
