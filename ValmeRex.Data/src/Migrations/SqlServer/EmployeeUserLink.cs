using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer;

/// <summary>
///     Adds a nullable <c>UserId</c> column with an index to <c>Employees</c> and backfills it from
///     <c>AppUsers</c>.
/// </summary>
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::ValmeRex.Data.DbContext.ServerDbContext))]
[Microsoft.EntityFrameworkCore.Migrations.Migration("20261101151541_EmployeeUserLink")]
public partial class EmployeeUserLink : Microsoft.EntityFrameworkCore.Migrations.Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable so existing rows stay valid, and employees with no matching account keep null
        // after the backfill below.
        migrationBuilder.AddColumn<Guid>(
            "UserId",
            "Employees",
            "uniqueidentifier",
            nullable: true);

        migrationBuilder.CreateIndex(
            "IX_Employees_UserId",
            "Employees",
            "UserId");

        // Backfill: link each employee to the non-deleted user of the same tenant that references it.
        migrationBuilder.Sql("UPDATE e SET e.[UserId] = u.[Id]\r\nFROM [Employees] e\r\nINNER JOIN [AppUsers] u ON u.[EmployeeId] = e.[Id] AND u.[TenantId] = e.[TenantId]\r\nWHERE u.[IsDeleted] = 0 AND e.[UserId] IS NULL;");
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // SQL Server will not drop a column that an index still covers, so the index is removed
        // first.
        migrationBuilder.DropIndex(
            "IX_Employees_UserId",
            "Employees");

        // Only the copied links are lost here, because AppUsers.EmployeeId still holds the values
        // they were backfilled from.
        migrationBuilder.DropColumn(
            "UserId",
            "Employees");
    }
}
