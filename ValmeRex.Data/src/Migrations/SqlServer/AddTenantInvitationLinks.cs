/*
 * Adds a channel number, an invited email and a token hash to the SQL Server TenantInvitations
 * table, plus a unique index on the hash, and creates a filtered unique username index on AppUsers
 * if it is not already there. EF Core's migrator runs Up to apply these changes and Down to remove
 * the three columns and the token index.
 */
namespace ValmeRex.Data.Migrations.SqlServer
{
    using ValmeRex.Data.DbContext;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(ServerDbContext))]
    [Migration("20261003105012_AddTenantInvitationLinks")]
    public partial class AddTenantInvitationLinks : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get Channel 0, because a non-nullable column needs a value for them.
            migrationBuilder.AddColumn<int>(
                name: "Channel",
                table: "TenantInvitations",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "InvitedEmail",
                table: "TenantInvitations",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            // Nullable so that existing invitations can stay without a hash.
            migrationBuilder.AddColumn<string>(
                name: "TokenHash",
                table: "TenantInvitations",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);

            // The filter limits uniqueness to non-null hashes; without it, SQL Server would count
            // a second NULL as a duplicate.
            migrationBuilder.CreateIndex(
                name: "IX_TenantInvitations_TokenHash",
                table: "TenantInvitations",
                column: "TokenHash",
                unique: true,
                filter: "[TokenHash] IS NOT NULL");

            // The existence check lets this step pass where the index already exists; the filter
            // makes Username unique only among rows with no TenantId and IsDeleted 0.
            migrationBuilder.Sql(
                "IF NOT EXISTS (SELECT 1 FROM sys.indexes\r\n" +
                "    WHERE name = N'IX_AppUsers_GlobalUsername' AND object_id = OBJECT_ID(N'[dbo].[AppUsers]'))\r\n" +
                "    CREATE UNIQUE INDEX [IX_AppUsers_GlobalUsername] ON [dbo].[AppUsers]([Username])\r\n" +
                "    WHERE [TenantId] IS NULL AND [IsDeleted] = 0;");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first, since SQL Server refuses to drop a column that an index still
            // references.
            migrationBuilder.DropIndex(
                name: "IX_TenantInvitations_TokenHash",
                table: "TenantInvitations");

            migrationBuilder.DropColumn(
                name: "Channel",
                table: "TenantInvitations");

            migrationBuilder.DropColumn(
                name: "InvitedEmail",
                table: "TenantInvitations");

            migrationBuilder.DropColumn(
                name: "TokenHash",
                table: "TenantInvitations");
        }
    }
}
