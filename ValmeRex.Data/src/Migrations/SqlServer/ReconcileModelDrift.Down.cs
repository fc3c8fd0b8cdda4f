/*
 * Defines the rollback step of an Entity Framework Core migration targeting SQL Server.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class ReconcileModelDrift : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// Adds no operations to migrationBuilder, so rolling this migration back changes no schema
        /// objects.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
