/*
 * Changes the SQL Server schema with EF Core so that custom field definitions can belong to a
 * subscription plan, and gives plans a JSON column for enabled modules. Up swaps the tenant-scoped
 * unique index for one that also includes the plan, adds both nullable columns, and links
 * definitions to plans. Down undoes these steps in reverse order.
 */
using System;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddPlanModulesAndFieldTemplates : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old uniqueness rule has to go because the same field name may now exist once per
            // plan within a tenant.
            migrationBuilder.DropIndex(
                name: "IX_CustomFieldDefinitions_TenantId_EntityType_FieldName",
                table: "CustomFieldDefinitions");

            migrationBuilder.AddColumn<string>(
                name: "EnabledModulesJson",
                table: "SubscriptionPlans",
                type: "nvarchar(2000)",
                maxLength: 2000,
                nullable: true);

            // Nullable, so existing definitions keep a null plan and stay unlinked.
            migrationBuilder.AddColumn<Guid>(
                name: "SubscriptionPlanId",
                table: "CustomFieldDefinitions",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_CustomFieldDefinitions_SubscriptionPlanId",
                table: "CustomFieldDefinitions",
                column: "SubscriptionPlanId");

            // The filter means only rows with both TenantId and SubscriptionPlanId set are
            // checked. Two rows for tenant A with a null plan and the same entity type and field
            // name are not rejected by this index.
            migrationBuilder.CreateIndex(
                name: "IX_CustomFieldDefinitions_TenantId_SubscriptionPlanId_EntityType_FieldName",
                table: "CustomFieldDefinitions",
                columns: new[] { "TenantId", "SubscriptionPlanId", "EntityType", "FieldName" },
                unique: true,
                filter: "[TenantId] IS NOT NULL AND [SubscriptionPlanId] IS NOT NULL");

            // Deleting a plan clears SubscriptionPlanId on its definitions instead of deleting
            // them, which also takes them out of the filtered index.
            migrationBuilder.AddForeignKey(
                name: "FK_CustomFieldDefinitions_SubscriptionPlans_SubscriptionPlanId",
                table: "CustomFieldDefinitions",
                column: "SubscriptionPlanId",
                principalTable: "SubscriptionPlans",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key and the indexes are dropped before the column they depend on.
            migrationBuilder.DropForeignKey(
                name: "FK_CustomFieldDefinitions_SubscriptionPlans_SubscriptionPlanId",
                table: "CustomFieldDefinitions");

            migrationBuilder.DropIndex(
                name: "IX_CustomFieldDefinitions_SubscriptionPlanId",
                table: "CustomFieldDefinitions");

            migrationBuilder.DropIndex(
                name: "IX_CustomFieldDefinitions_TenantId_SubscriptionPlanId_EntityType_FieldName",
                table: "CustomFieldDefinitions");

            migrationBuilder.DropColumn(
                name: "EnabledModulesJson",
                table: "SubscriptionPlans");

            migrationBuilder.DropColumn(
                name: "SubscriptionPlanId",
                table: "CustomFieldDefinitions");

            // Recreating this index fails if a tenant now holds the same entity type and field
            // name under more than one plan.
            migrationBuilder.CreateIndex(
                name: "IX_CustomFieldDefinitions_TenantId_EntityType_FieldName",
                table: "CustomFieldDefinitions",
                columns: new[] { "TenantId", "EntityType", "FieldName" },
                unique: true,
                filter: "[TenantId] IS NOT NULL");
        }
    }
}
