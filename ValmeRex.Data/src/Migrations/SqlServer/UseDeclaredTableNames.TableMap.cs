/*
 * Holds the data for a migration that renames eleven tables from singular to plural names and
 * lists foreign keys that involve those tables. The class is partial, and these two arrays are
 * static read-only inputs for its other members; nothing in this part runs on its own. Table names
 * in the foreign key list are already in plural form, so they match the schema only after the
 * renames.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    public partial class UseDeclaredTableNames : Migration
    {
        /// <summary>
        /// Maps each current table name to its plural replacement, for example Room to Rooms.
        /// Tables named only in the foreign key list, such as CarePlans or Expenses, keep their
        /// names.
        /// </summary>
        private static readonly (string OldTable, string NewTable)[] Tables =
        {
            ("Allergen", "Allergens"),
            ("CarePlanActivity", "CarePlanActivities"),
            ("CarePlanTemplate", "CarePlanTemplates"),
            ("ClinicalNoteTemplate", "ClinicalNoteTemplates"),
            ("EPrescriptionItem", "EPrescriptionItems"),
            ("EducationalMaterial", "EducationalMaterials"),
            ("EquipmentMaintenanceLog", "EquipmentMaintenanceLogs"),
            ("ExpenseCategory", "ExpenseCategories"),
            ("FeeSchedule", "FeeSchedules"),
            ("PaymentPlanInstallment", "PaymentPlanInstallments"),
            ("Room", "Rooms"),
        };

        /// <summary>
        /// Each row gives a constraint name in the form FK_{Table}_{PrincipalTable}_{Column}, the
        /// dependent table and column, the referenced table, and whether deleting a referenced row
        /// cascades. One table can hold several keys to the same principal, as FeeScheduleItems
        /// does through FeeScheduleId and FeeScheduleId1, so Column is what tells those rows apart.
        /// ExpenseCategories references itself through ParentCategoryId without cascading.
        /// </summary>
        private static readonly (string OldName, string Table, string Column, string PrincipalTable, bool CascadeDelete)[] ForeignKeys =
        {
            ("FK_CarePlanActivities_CarePlans_CarePlanId", "CarePlanActivities", "CarePlanId", "CarePlans", true),
            ("FK_CarePlanActivities_Employees_AssignedToEmployeeId", "CarePlanActivities", "AssignedToEmployeeId", "Employees", false),
            ("FK_CarePlans_CarePlanTemplates_TemplateId", "CarePlans", "TemplateId", "CarePlanTemplates", false),
            ("FK_ClinicalNotes_ClinicalNoteTemplates_TemplateId", "ClinicalNotes", "TemplateId", "ClinicalNoteTemplates", false),
            ("FK_EPrescriptionItems_EPrescriptions_EPrescriptionId", "EPrescriptionItems", "EPrescriptionId", "EPrescriptions", true),
            ("FK_EPrescriptionItems_Medications_MedicationId", "EPrescriptionItems", "MedicationId", "Medications", true),
            ("FK_EquipmentMaintenanceLogs_MedicalEquipments_MedicalEquipmentId", "EquipmentMaintenanceLogs", "MedicalEquipmentId", "MedicalEquipments", true),
            ("FK_ExpenseCategories_ExpenseCategories_ParentCategoryId", "ExpenseCategories", "ParentCategoryId", "ExpenseCategories", false),
            ("FK_Expenses_ExpenseCategories_CategoryId", "Expenses", "CategoryId", "ExpenseCategories", true),
            ("FK_FeeScheduleItems_FeeSchedules_FeeScheduleId", "FeeScheduleItems", "FeeScheduleId", "FeeSchedules", true),
            ("FK_FeeScheduleItems_FeeSchedules_FeeScheduleId1", "FeeScheduleItems", "FeeScheduleId1", "FeeSchedules", false),
            ("FK_MedicalEquipments_Rooms_AssignedRoomId", "MedicalEquipments", "AssignedRoomId", "Rooms", false),
            ("FK_PatientAllergies_Allergens_AllergenId", "PatientAllergies", "AllergenId", "Allergens", false),
            ("FK_PatientEducationAssignments_EducationalMaterials_EducationMaterialId", "PatientEducationAssignments", "EducationMaterialId", "EducationalMaterials", true),
            ("FK_PatientEducationAssignments_EducationalMaterials_MaterialId", "PatientEducationAssignments", "MaterialId", "EducationalMaterials", false),
            ("FK_PaymentPlanInstallments_PaymentPlans_PaymentPlanId", "PaymentPlanInstallments", "PaymentPlanId", "PaymentPlans", true),
        };
    }
}
