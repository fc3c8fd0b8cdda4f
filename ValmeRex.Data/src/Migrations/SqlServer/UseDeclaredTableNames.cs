/*
 * Renames a set of SQL Server tables in the dbo schema to their declared names, and Down renames
 * them back. Up walks the Tables pairs twice and the ForeignKeys entries once. It first drops
 * every foreign key that touches an old table, then renames each table along with its primary key
 * and IX_ indexes, and finally re-creates the foreign keys under their declared names. Each Up
 * statement checks the catalog before acting, so work already done is skipped. Down uses fixed
 * names through MigrationBuilder calls and has no such checks.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ValmeRex.Data.DbContext;
#nullable disable

#pragma warning disable CA1814, CA2000, CS8625

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261004135855_UseDeclaredTableNames")]
    public partial class UseDeclaredTableNames : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This pass runs for every pair before any rename, so no foreign key still points at
            // or from a table when the next loop renames or drops it. DROP TABLE on an old table
            // would fail while another table still references it.
            foreach (var (oldName, _) in Tables)
            {
                // Builds one batch of ALTER TABLE ... DROP CONSTRAINT statements from
                // sys.foreign_keys, covering keys on either side of the old table. A
                // self-reference matches both conditions but is still a single row. When OBJECT_ID
                // finds no such table it yields NULL, so no row matches and @drop adds no
                // statement. QUOTENAME keeps names with spaces or brackets valid. With
                // suppressTransaction false, the batch runs inside the migration's transaction.
                migrationBuilder.Sql($@"DECLARE @drop nvarchar(max) = N'';
SELECT @drop += N'ALTER TABLE ' + QUOTENAME(OBJECT_SCHEMA_NAME([parent_object_id])) + N'.'
    + QUOTENAME(OBJECT_NAME([parent_object_id])) + N' DROP CONSTRAINT ' + QUOTENAME([name]) + N';'
FROM sys.foreign_keys
WHERE [referenced_object_id] = OBJECT_ID(N'[dbo].[{oldName}]') OR [parent_object_id] = OBJECT_ID(N'[dbo].[{oldName}]');
EXEC sys.sp_executesql @drop;", suppressTransaction: false);
            }

            // By this point the foreign keys touching the old tables are gone, so renaming or
            // dropping a table raises no constraint error.
            foreach (var (oldName, newName) in Tables)
            {
                // The old table is renamed when the new name is free. It is dropped when the new
                // table already exists and the old one has no rows. When the old table is absent,
                // nothing happens, so a database already using the new names passes through
                // unchanged. sp_rename gets the bare new name, because brackets there would become
                // part of the name.
                migrationBuilder.Sql($@"IF OBJECT_ID(N'[dbo].[{oldName}]', N'U') IS NOT NULL
BEGIN
    IF OBJECT_ID(N'[dbo].[{newName}]', N'U') IS NULL
        EXEC sp_rename N'[dbo].[{oldName}]', N'{newName}';
    ELSE IF NOT EXISTS (SELECT 1 FROM [dbo].[{oldName}])
        DROP TABLE [dbo].[{oldName}];
    -- Otherwise both hold rows: the plural table is used and the old one is kept, not discarded.
END", suppressTransaction: false);

                // Runs against the new table whether it came from the rename or already existed.
                // The primary key is renamed to PK_{newName} when it has another name, using the
                // OBJECT type and a schema-qualified name. The cursor picks indexes starting with
                // IX_{oldName}_, where [_] makes LIKE match a literal underscore. Each keeps its
                // suffix: for ("Room", "Rooms"), IX_Room_Name gives LEN(N'IX_Room_') = 8,
                // SUBSTRING from 9 yields Name, and the result is IX_Rooms_Name. An index is
                // skipped when that target name is taken.
                migrationBuilder.Sql($@"DECLARE @pk sysname = (SELECT [name] FROM sys.key_constraints
    WHERE [parent_object_id] = OBJECT_ID(N'[dbo].[{newName}]') AND [type] = 'PK');
IF @pk IS NOT NULL AND @pk <> N'PK_{newName}'
BEGIN
    DECLARE @pkObject nvarchar(300) = N'[dbo].' + QUOTENAME(@pk);
    EXEC sp_rename @pkObject, N'PK_{newName}', N'OBJECT';
END

DECLARE @index sysname;
DECLARE @indexObject nvarchar(400);
DECLARE @indexName sysname;
DECLARE indexes CURSOR LOCAL FAST_FORWARD FOR
    SELECT [name] FROM sys.indexes
    WHERE [object_id] = OBJECT_ID(N'[dbo].[{newName}]') AND [name] LIKE N'IX[_]{oldName}[_]%';
OPEN indexes;
FETCH NEXT FROM indexes INTO @index;
WHILE @@FETCH_STATUS = 0
BEGIN
    SET @indexObject = N'[dbo].[{newName}].' + QUOTENAME(@index);
    SET @indexName = N'IX_{newName}_' + SUBSTRING(@index, LEN(N'IX_{oldName}_') + 1, 128);
    IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE [object_id] = OBJECT_ID(N'[dbo].[{newName}]') AND [name] = @indexName)
        EXEC sp_rename @indexObject, @indexName, N'INDEX';
    FETCH NEXT FROM indexes INTO @index;
END
CLOSE indexes;
DEALLOCATE indexes;", suppressTransaction: false);
            }

            // Runs after every table has its new name. Each entry gives the constraint name, the
            // dependent table and column, the principal table, and whether deletes cascade. The
            // key always references the principal's Id column.
            foreach (var (constraint, table, column, principal, cascade) in ForeignKeys)
            {
                // Without the clause SQL Server applies NO ACTION, so a principal row that still
                // has dependents cannot be deleted.
                var onDelete = cascade ? " ON DELETE CASCADE" : string.Empty;
                // The key is added only when no foreign key of that name exists and both tables
                // are present, so a rerun, or a table left unrenamed, does not stop the batch. No
                // WITH NOCHECK is given, so existing rows are checked. A dependent value with no
                // matching Id makes the ALTER TABLE fail.
                migrationBuilder.Sql($@"IF OBJECT_ID(N'[dbo].[{constraint}]', N'F') IS NULL
   AND OBJECT_ID(N'[dbo].[{table}]', N'U') IS NOT NULL
   AND OBJECT_ID(N'[dbo].[{principal}]', N'U') IS NOT NULL
    ALTER TABLE [dbo].[{table}] ADD CONSTRAINT [{constraint}] FOREIGN KEY ([{column}])
        REFERENCES [dbo].[{principal}] ([Id]){onDelete};", suppressTransaction: false);
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down uses fixed names and no catalog checks, so every named key, table and index
            // must exist or the call fails. Foreign keys go first, because a primary key cannot be
            // dropped while a foreign key still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_CarePlanActivities_CarePlans_CarePlanId",
                table: "CarePlanActivities");

            migrationBuilder.DropForeignKey(
                name: "FK_CarePlanActivities_Employees_AssignedToEmployeeId",
                table: "CarePlanActivities");

            migrationBuilder.DropForeignKey(
                name: "FK_CarePlans_CarePlanTemplates_TemplateId",
                table: "CarePlans");

            migrationBuilder.DropForeignKey(
                name: "FK_ClinicalNotes_ClinicalNoteTemplates_TemplateId",
                table: "ClinicalNotes");

            migrationBuilder.DropForeignKey(
                name: "FK_EPrescriptionItems_EPrescriptions_EPrescriptionId",
                table: "EPrescriptionItems");

            migrationBuilder.DropForeignKey(
                name: "FK_EPrescriptionItems_Medications_MedicationId",
                table: "EPrescriptionItems");

            migrationBuilder.DropForeignKey(
                name: "FK_EquipmentMaintenanceLogs_MedicalEquipments_MedicalEquipmentId",
                table: "EquipmentMaintenanceLogs");

            migrationBuilder.DropForeignKey(
                name: "FK_ExpenseCategories_ExpenseCategories_ParentCategoryId",
                table: "ExpenseCategories");

            migrationBuilder.DropForeignKey(
                name: "FK_Expenses_ExpenseCategories_CategoryId",
                table: "Expenses");

            migrationBuilder.DropForeignKey(
                name: "FK_FeeScheduleItems_FeeSchedules_FeeScheduleId",
                table: "FeeScheduleItems");

            // FeeScheduleItems has two foreign keys to FeeSchedules, on FeeScheduleId and
            // FeeScheduleId1. Both are re-created below against FeeSchedule, and only the first
            // cascades.
            migrationBuilder.DropForeignKey(
                name: "FK_FeeScheduleItems_FeeSchedules_FeeScheduleId1",
                table: "FeeScheduleItems");

            migrationBuilder.DropForeignKey(
                name: "FK_MedicalEquipments_Rooms_AssignedRoomId",
                table: "MedicalEquipments");

            migrationBuilder.DropForeignKey(
                name: "FK_PatientAllergies_Allergens_AllergenId",
                table: "PatientAllergies");

            migrationBuilder.DropForeignKey(
                name: "FK_PatientEducationAssignments_EducationalMaterials_EducationMaterialId",
                table: "PatientEducationAssignments");

            // PatientEducationAssignments likewise has two keys to EducationalMaterials, on
            // EducationMaterialId and MaterialId.
            migrationBuilder.DropForeignKey(
                name: "FK_PatientEducationAssignments_EducationalMaterials_MaterialId",
                table: "PatientEducationAssignments");

            migrationBuilder.DropForeignKey(
                name: "FK_PaymentPlanInstallments_PaymentPlans_PaymentPlanId",
                table: "PaymentPlanInstallments");

            // The eleven primary keys are dropped here and added again after the renames, under
            // PK_ names that match the singular tables.
            migrationBuilder.DropPrimaryKey(
                name: "PK_Rooms",
                table: "Rooms");

            migrationBuilder.DropPrimaryKey(
                name: "PK_PaymentPlanInstallments",
                table: "PaymentPlanInstallments");

            migrationBuilder.DropPrimaryKey(
                name: "PK_FeeSchedules",
                table: "FeeSchedules");

            migrationBuilder.DropPrimaryKey(
                name: "PK_ExpenseCategories",
                table: "ExpenseCategories");

            migrationBuilder.DropPrimaryKey(
                name: "PK_EquipmentMaintenanceLogs",
                table: "EquipmentMaintenanceLogs");

            migrationBuilder.DropPrimaryKey(
                name: "PK_EPrescriptionItems",
                table: "EPrescriptionItems");

            migrationBuilder.DropPrimaryKey(
                name: "PK_EducationalMaterials",
                table: "EducationalMaterials");

            migrationBuilder.DropPrimaryKey(
                name: "PK_ClinicalNoteTemplates",
                table: "ClinicalNoteTemplates");

            migrationBuilder.DropPrimaryKey(
                name: "PK_CarePlanTemplates",
                table: "CarePlanTemplates");

            migrationBuilder.DropPrimaryKey(
                name: "PK_CarePlanActivities",
                table: "CarePlanActivities");

            migrationBuilder.DropPrimaryKey(
                name: "PK_Allergens",
                table: "Allergens");

            // Each of the eleven tables gets its singular name back. The index renames below give
            // the table by its singular name, so they depend on this step running first.
            migrationBuilder.RenameTable(
                name: "Rooms",
                newName: "Room");

            migrationBuilder.RenameTable(
                name: "PaymentPlanInstallments",
                newName: "PaymentPlanInstallment");

            migrationBuilder.RenameTable(
                name: "FeeSchedules",
                newName: "FeeSchedule");

            migrationBuilder.RenameTable(
                name: "ExpenseCategories",
                newName: "ExpenseCategory");

            migrationBuilder.RenameTable(
                name: "EquipmentMaintenanceLogs",
                newName: "EquipmentMaintenanceLog");

            migrationBuilder.RenameTable(
                name: "EPrescriptionItems",
                newName: "EPrescriptionItem");

            migrationBuilder.RenameTable(
                name: "EducationalMaterials",
                newName: "EducationalMaterial");

            migrationBuilder.RenameTable(
                name: "ClinicalNoteTemplates",
                newName: "ClinicalNoteTemplate");

            migrationBuilder.RenameTable(
                name: "CarePlanTemplates",
                newName: "CarePlanTemplate");

            migrationBuilder.RenameTable(
                name: "CarePlanActivities",
                newName: "CarePlanActivity");

            migrationBuilder.RenameTable(
                name: "Allergens",
                newName: "Allergen");

            // Only seven indexes are renamed back, each from the plural prefix to the singular
            // one.
            migrationBuilder.RenameIndex(
                name: "IX_PaymentPlanInstallments_PaymentPlanId",
                table: "PaymentPlanInstallment",
                newName: "IX_PaymentPlanInstallment_PaymentPlanId");

            migrationBuilder.RenameIndex(
                name: "IX_ExpenseCategories_ParentCategoryId",
                table: "ExpenseCategory",
                newName: "IX_ExpenseCategory_ParentCategoryId");

            migrationBuilder.RenameIndex(
                name: "IX_EquipmentMaintenanceLogs_MedicalEquipmentId",
                table: "EquipmentMaintenanceLog",
                newName: "IX_EquipmentMaintenanceLog_MedicalEquipmentId");

            migrationBuilder.RenameIndex(
                name: "IX_EPrescriptionItems_MedicationId",
                table: "EPrescriptionItem",
                newName: "IX_EPrescriptionItem_MedicationId");

            migrationBuilder.RenameIndex(
                name: "IX_EPrescriptionItems_EPrescriptionId",
                table: "EPrescriptionItem",
                newName: "IX_EPrescriptionItem_EPrescriptionId");

            migrationBuilder.RenameIndex(
                name: "IX_CarePlanActivities_CarePlanId",
                table: "CarePlanActivity",
                newName: "IX_CarePlanActivity_CarePlanId");

            migrationBuilder.RenameIndex(
                name: "IX_CarePlanActivities_AssignedToEmployeeId",
                table: "CarePlanActivity",
                newName: "IX_CarePlanActivity_AssignedToEmployeeId");

            // Every re-added primary key covers Id, the column that each foreign key below
            // references.
            migrationBuilder.AddPrimaryKey(
                name: "PK_Room",
                table: "Room",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_PaymentPlanInstallment",
                table: "PaymentPlanInstallment",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_FeeSchedule",
                table: "FeeSchedule",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_ExpenseCategory",
                table: "ExpenseCategory",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_EquipmentMaintenanceLog",
                table: "EquipmentMaintenanceLog",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_EPrescriptionItem",
                table: "EPrescriptionItem",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_EducationalMaterial",
                table: "EducationalMaterial",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_ClinicalNoteTemplate",
                table: "ClinicalNoteTemplate",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_CarePlanTemplate",
                table: "CarePlanTemplate",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_CarePlanActivity",
                table: "CarePlanActivity",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_Allergen",
                table: "Allergen",
                column: "Id");

            // Foreign keys return last, once the renamed tables have primary keys to reference.
            // Their names take the singular form wherever a table was renamed. Cascade deletes
            // dependents together with the principal, while NoAction blocks deleting a principal
            // that still has dependents.
            migrationBuilder.AddForeignKey(
                name: "FK_CarePlanActivity_CarePlans_CarePlanId",
                table: "CarePlanActivity",
                column: "CarePlanId",
                principalTable: "CarePlans",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_CarePlanActivity_Employees_AssignedToEmployeeId",
                table: "CarePlanActivity",
                column: "AssignedToEmployeeId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_CarePlans_CarePlanTemplate_TemplateId",
                table: "CarePlans",
                column: "TemplateId",
                principalTable: "CarePlanTemplate",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_ClinicalNotes_ClinicalNoteTemplate_TemplateId",
                table: "ClinicalNotes",
                column: "TemplateId",
                principalTable: "ClinicalNoteTemplate",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_EPrescriptionItem_EPrescriptions_EPrescriptionId",
                table: "EPrescriptionItem",
                column: "EPrescriptionId",
                principalTable: "EPrescriptions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_EPrescriptionItem_Medications_MedicationId",
                table: "EPrescriptionItem",
                column: "MedicationId",
                principalTable: "Medications",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_EquipmentMaintenanceLog_MedicalEquipments_MedicalEquipmentId",
                table: "EquipmentMaintenanceLog",
                column: "MedicalEquipmentId",
                principalTable: "MedicalEquipments",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // A self-reference: ParentCategoryId points at another ExpenseCategory row. With
            // NoAction, a category that still has child categories cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_ExpenseCategory_ExpenseCategory_ParentCategoryId",
                table: "ExpenseCategory",
                column: "ParentCategoryId",
                principalTable: "ExpenseCategory",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_Expenses_ExpenseCategory_CategoryId",
                table: "Expenses",
                column: "CategoryId",
                principalTable: "ExpenseCategory",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_FeeScheduleItems_FeeSchedule_FeeScheduleId",
                table: "FeeScheduleItems",
                column: "FeeScheduleId",
                principalTable: "FeeSchedule",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // This second key from FeeScheduleItems to FeeSchedule, on FeeScheduleId1, uses
            // NoAction, while the key on FeeScheduleId cascades.
            migrationBuilder.AddForeignKey(
                name: "FK_FeeScheduleItems_FeeSchedule_FeeScheduleId1",
                table: "FeeScheduleItems",
                column: "FeeScheduleId1",
                principalTable: "FeeSchedule",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_MedicalEquipments_Room_AssignedRoomId",
                table: "MedicalEquipments",
                column: "AssignedRoomId",
                principalTable: "Room",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            migrationBuilder.AddForeignKey(
                name: "FK_PatientAllergies_Allergen_AllergenId",
                table: "PatientAllergies",
                column: "AllergenId",
                principalTable: "Allergen",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            // The first of two keys from PatientEducationAssignments to EducationalMaterial; this
            // one cascades and the MaterialId key does not.
            migrationBuilder.AddForeignKey(
                name: "FK_PatientEducationAssignments_EducationalMaterial_EducationMaterialId",
                table: "PatientEducationAssignments",
                column: "EducationMaterialId",
                principalTable: "EducationalMaterial",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_PatientEducationAssignments_EducationalMaterial_MaterialId",
                table: "PatientEducationAssignments",
                column: "MaterialId",
                principalTable: "EducationalMaterial",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            // After this call the schema again uses the singular table names, with every dropped
            // foreign key pointing at them.
            migrationBuilder.AddForeignKey(
                name: "FK_PaymentPlanInstallment_PaymentPlans_PaymentPlanId",
                table: "PaymentPlanInstallment",
                column: "PaymentPlanId",
                principalTable: "PaymentPlans",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
