/*
 * Trims an EF Core model down to the entity types the offline client keeps.
 * IgnoreOnlineOnlyEntities scans the entity types already registered in the ModelBuilder. It
 * removes each one that is not owned and whose CLR type is not listed in Entities. Owned types are
 * skipped because they belong to an owning entity rather than standing on their own. RetiredTables
 * is a separate list of table names held as strings, and the ignore step never consults it.
 */
namespace ValmeRex.Data.DbContext;

using Microsoft.EntityFrameworkCore;
using Models;

/// <summary>
/// Mobile offline store only carries the sync repositories currently used by its UI and cache.
/// This keeps v1 independent from retired clinical and enterprise tables while preserving
/// their existing data.
/// </summary>
internal static class OfflineClientModel
{
    /// <summary>
    /// Only entity types already in modelBuilder.Model are seen, so this must run after every
    /// entity has been registered. Any entity type added to the model later is not filtered. For
    /// example, if Invoice is registered before the call, it is not in Entities and is dropped from
    /// the model, while Patient is kept.
    /// </summary>
    public static void IgnoreOnlineOnlyEntities(ModelBuilder modelBuilder)
    {
        // The list is materialized before the loop because Ignore changes the model's entity type
        // collection, and enumerating it lazily while it changes would fail.
        var onlineOnly = modelBuilder.Model.GetEntityTypes()
            .Where(entity => !entity.IsOwned() && !Entities.Contains(entity.ClrType))
            .ToList();

        foreach (var entity in onlineOnly)
        {
            // Ignore excludes the type from the model, so the offline context neither maps nor
            // queries it.
            modelBuilder.Ignore(entity.ClrType);
        }
    }

    /// <summary>
    /// Lookup is by exact CLR type through HashSet equality. A subclass is kept only if it is
    /// listed itself, even when its base type is listed.
    /// </summary>
    public static readonly IReadOnlySet<Type> Entities = new HashSet<Type>
    {
        typeof(Gender), typeof(BloodType), typeof(Chronic), typeof(Diagnosis),
        typeof(MedicationType), typeof(MedicationUsage), typeof(Job), typeof(Medication),
        typeof(Employee), typeof(BookingResource), typeof(Patient), typeof(TreatmentSeries),
        typeof(PatientCondition), typeof(Booking), typeof(Examination),
        typeof(ExaminationDiagnosis), typeof(Prescription), typeof(ReportTemplate),
        typeof(MedicalInvestigation), typeof(VisitMedicalInvestigation),
        typeof(ChatConversation), typeof(ChatParticipant), typeof(ChatMessage),
        typeof(PrescriptionTemplate), typeof(PrescriptionTemplateItem), typeof(ExaminationIcdCode),
        typeof(IcdCode), typeof(VisitInBody), typeof(EnumerationFactory),
        typeof(RecurringBookingRule), typeof(DeviceSyncStateRecord), typeof(Tenant),
        typeof(UserTenant), typeof(AppUser),
        typeof(ClinicalRule)
    };

    /// <summary>
    /// Names are plain strings rather than types, so a table can be listed here without its entity
    /// type being part of the offline model.
    /// </summary>
    public static readonly IReadOnlyList<string> RetiredTables =
    [
        // Table names retained in existing databases.
        "AiDiagnosisSuggestions", "Allergens", "AntenatalVisits", "AppointmentReminders",
        "AppointmentWaitlists", "AssessmentResults", "AssessmentScaleDefinitions", "AuditLogs",
        "BackupRecords", "BarcodeRegistrations", "BillingPackages", "BranchTransfers",
        "BreakGlassAccesses", "CareEpisodes", "CarePlanActivities", "CarePlanMetrics",
        "CarePlanTemplates", "CarePlans", "CdsAlerts", "CdsRules", "ChronicDiseaseRegistries",
        "ClaimScrubLogs", "ClaimScrubRules", "ClinicBranches", "ClinicProfiles",
        "ClinicTypeModuleConfigurations", "ClinicalAlerts", "ClinicalNoteTemplates", "ClinicalNotes",
        "ClinicalPathways", "ClinicalTemplates", "ClinicalTranslations", "CommunicationLogs",
        "CommunicationTemplates", "ConsentFormTemplates", "CptCodes", "CustomFieldDefinitions",
        "CustomFieldValues", "CustomReports", "DentalProcedures", "DictationSessions",
        "DrugInteractions", "EPrescriptionItems", "EPrescriptions", "EducationMaterials",
        "EducationalMaterials", "EncounterCodes", "EquipmentMaintenanceLogs", "ExaminationTemplates",
        "ExpenseCategories", "Expenses", "ExternalLabConfigs", "ExternalResultImports",
        "EyePrescriptions", "FamilyAccountMembers", "FamilyAccounts", "FeeScheduleItems",
        "FeeSchedules", "FhirExportLogs", "GrowthMeasurements", "HandoverItems",
        "HealthGoalProgresses", "ImagingOrders", "IncidentReports", "InfectionRecords",
        "InsuranceClaims", "InsuranceFeeSchedules", "InsurancePolicies", "InsuranceProviders",
        "IntakeFormTemplates", "InventoryItems", "InventoryTransactions", "InvoiceItems",
        "Invoices", "LabIntegrationOrders", "LabOrders", "LabResults", "LabTestTemplates",
        "LensOrders", "LowStockAlerts", "LoyaltyAccounts", "LoyaltyTransactions", "MaintenanceLogs",
        "MedicalCertificates", "MedicalEquipments", "MedicalServices", "Notifications",
        "OnlinePayments", "OrderSetItems", "OrderSets", "PatientAllergies", "PatientCheckIns",
        "PatientConsents", "PatientDocuments", "PatientEducationAssignments", "PatientHealthGoals",
        "PatientIntakeForms", "PatientMergeRequests", "PatientPackages", "PatientPathways",
        "PatientPortalAccounts", "PatientRecalls", "PatientRelationships", "PatientStatements",
        "PatientTimelineEvents", "PaymentGatewayConfigs", "PaymentPlanInstallments",
        "PaymentPlans", "Payments", "Permissions", "PharmacyDirectories", "PharmacyTransmissions",
        "PlanInstallments", "PlatformAdmins", "PortalMessages", "Pregnancies",
        "PrescriptionRefills", "PriorAuthorizations", "ProblemListEntries", "ProcedureLogs",
        "ProcurementOrderLines", "ProcurementOrders", "PurchaseOrderItems", "PurchaseOrders",
        "QualityMeasures", "QueueDisplayConfigs", "QueueDisplaySettings", "QueueEntries",
        "RecallCampaigns", "ReferralRecords", "Referrals", "RefillRules", "ReminderTemplates",
        "RolePermissions", "Roles", "RoomUtilizations", "Rooms", "SatisfactionSurveys",
        "ScannedDocuments", "ScheduledCommunications", "SdohScreenings", "SecureMessages",
        "ShiftHandovers", "StaffSchedules", "SubscriptionInvoices", "SubscriptionPlans",
        "TaskItems", "TelehealthSessions", "TenantInvitations", "TenantSubscriptions",
        "TherapyGoals", "TherapySessions", "ToothRecords", "UserRoles", "UserSettings",
        "VaccinationRecords", "VaccinationSchedules", "Vaccines", "VitalSigns", "WearableDevices",
        "WearableReadings"
    ];
}
