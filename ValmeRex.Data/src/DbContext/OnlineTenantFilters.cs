/*
 * Builds tenant-isolation query filters for the server-only entity types. Entities pairs each CLR
 * type with an AllowGlobal flag. Build turns one pair into a lambda of the form e => e.TenantId ==
 * context.CurrentTenantId, adding "|| e.TenantId == null" when AllowGlobal is true. Most listed
 * types hold per-tenant records such as invoices, lab orders or therapy sessions and are
 * tenant-only. Catalog-like types such as IcdCode, Vaccine, CptCode or OrderSet allow global rows,
 * so every tenant can share entries that have no tenant. Unlike the offline filters, these lambdas
 * test only the tenant and never look at IsDeleted.
 */
namespace ValmeRex.Data.DbContext;

using System.Linq.Expressions;
using System.Reflection;
using Models;

/// <summary>
/// Global query filters are part of the model. Build each expression once when the model is
/// created; recreating LINQ expression trees on every query can dominate compiled-query time.
/// </summary>
internal static class OnlineTenantFilters
{
    /// <summary>
    /// Resolved once from BaseEntity, so every type passed to Build must expose this TenantId
    /// property. Otherwise Expression.Property throws when the filter is built.
    /// </summary>
    private static readonly PropertyInfo TenantId = typeof(BaseEntity).GetProperty(nameof(BaseEntity.TenantId))!;
    private static readonly PropertyInfo CurrentTenantId =
        typeof(ServerDbContext).GetProperty(nameof(ServerDbContext.CurrentTenantId))!;

    /// <summary>
    /// A type that is missing from this list gets no filter from this class. A type listed with the
    /// wrong flag either hides shared null-tenant rows or, when wrongly set to true, exposes them
    /// to every tenant.
    /// </summary>
    public static readonly IReadOnlyList<(Type Entity, bool AllowGlobal)> Entities =
    [
        (typeof(AntenatalVisit), false), (typeof(AssessmentResult), false), (typeof(AuditLog), false), (typeof(BackupRecord), false),
        (typeof(BarcodeRegistration), false), (typeof(BreakGlassAccess), false), (typeof(CdsAlert), false),
        (typeof(CareEpisode), false), (typeof(CarePlan), false), (typeof(CashClosing), false), (typeof(CashClosingLine), false),
        (typeof(ChronicDiseaseRegistry), false), (typeof(ClaimScrubLog), false), (typeof(ClinicBranch), false), (typeof(ClinicalAlert), false), (typeof(ClinicalRule), false), (typeof(CommunicationLog), false), (typeof(CustomReport), false),
        (typeof(DentalProcedure), false), (typeof(DictationSession), false), (typeof(EncounterCode), false), (typeof(EnumerationFactory), false),
        (typeof(EPrescription), false), (typeof(Expense), false), (typeof(ExpenseCategory), false), (typeof(ExternalLabConfig), false), (typeof(ExternalResultImport), false),
        (typeof(EyePrescription), false), (typeof(FamilyAccount), false), (typeof(FamilyAccountMember), false),
        (typeof(FeeScheduleItem), false), (typeof(GrowthMeasurement), false), (typeof(ImagingOrder), false), (typeof(IncidentReport), false), (typeof(InfectionRecord), false),
        (typeof(InsuranceClaim), false), (typeof(InsuranceFeeSchedule), false), (typeof(InsurancePolicy), false), (typeof(InventoryItem), false),
        (typeof(InventoryTransaction), false), (typeof(Invoice), false), (typeof(LabIntegrationOrder), false),
        (typeof(LabOrder), false), (typeof(LabResult), false), (typeof(LensOrder), false),
        (typeof(LowStockAlert), false), (typeof(MaintenanceLog), false), (typeof(MedicalEquipment), false), (typeof(Payment), false),
        (typeof(MedicalInvestigation), false),
        (typeof(MedicalService), false), (typeof(Notification), false), (typeof(OnlinePayment), false),
        (typeof(PatientAllergy), false), (typeof(PatientDocument), false), (typeof(PatientEducationAssignment), false), (typeof(PatientHealthGoal), false), (typeof(PatientIntakeForm), false), (typeof(PatientPathway), false), (typeof(PatientRelationship), false), (typeof(PatientTimelineEvent), false),
        (typeof(PatientRecall), false), (typeof(PatientStatement), false), (typeof(PaymentPlan), false), (typeof(PharmacyTransmission), false),
        (typeof(Pregnancy), false), (typeof(PrescriptionRefill), false), (typeof(PriorAuthorization), false),
        (typeof(ProcedureLog), false), (typeof(ProcurementOrder), false),
        (typeof(QueueDisplayConfig), false), (typeof(QueueEntry), false), (typeof(RecallCampaign), false), (typeof(Referral), false), (typeof(ReferralRecord), false), (typeof(Role), false),
        (typeof(RoomUtilization), false), (typeof(SatisfactionSurvey), false), (typeof(ScannedDocument), false), (typeof(SdohScreening), false),
        (typeof(SecureMessage), false), (typeof(ServiceMaterial), false), (typeof(StaffSchedule), false),
        (typeof(TherapyGoal), false), (typeof(TherapySession), false), (typeof(ToothRecord), false),
        (typeof(VaccinationRecord), false), (typeof(VisitMedicalInvestigation), false), (typeof(WearableDevice), false),
        (typeof(UserSetting), false), (typeof(BillingPackage), false), (typeof(PatientPackage), false), (typeof(AiDiagnosisSuggestion), false),
        (typeof(AppointmentReminder), false), (typeof(FhirExportLog), false), (typeof(InvoiceItem), false), (typeof(LoyaltyAccount), false),
        (typeof(LoyaltyTransaction), false), (typeof(MedicalCertificate), false), (typeof(PatientPortalAccount), false), (typeof(PortalMessage), false),
        (typeof(ScheduledCommunication), false), (typeof(ShiftHandover), false), (typeof(TelehealthSession), false), (typeof(WearableReading), false),
        (typeof(AssessmentScaleDefinition), true), (typeof(CdsRule), true),
        (typeof(ClaimScrubRule), true), (typeof(ClinicalPathway), true), (typeof(ClinicalTemplate), true),
        (typeof(ClinicalTranslation), true), (typeof(CptCode), true), (typeof(EducationMaterial), true),
        (typeof(IcdCode), true), (typeof(IntakeFormTemplate), true), (typeof(PharmacyDirectory), true),
        (typeof(RefillRule), true), (typeof(Vaccine), true), (typeof(VaccinationSchedule), true),
        (typeof(CommunicationTemplate), true), (typeof(DrugInteraction), true), (typeof(InsuranceProvider), true), (typeof(LabTestTemplate), true),
        (typeof(OrderSet), true), (typeof(QualityMeasure), true), (typeof(ReminderTemplate), true)
    ];

    /// <summary>
    /// context is any expression that yields a ServerDbContext, typically a reference to the
    /// context instance. CurrentTenantId is therefore read each time the filter runs rather than
    /// fixed when the model is built.
    /// </summary>
    public static LambdaExpression Build(Type entity, bool allowGlobalData, Expression context)
    {
        // A fresh parameter is created for each call, so each filter lambda owns its own parameter
        // and none is shared across entity types.
        var parameter = Expression.Parameter(entity, "e");
        var entityTenant = Expression.Property(parameter, TenantId);
        // Example: with CurrentTenantId equal to T1, a row tagged T1 passes and a row tagged T2 is
        // rejected, whatever the AllowGlobal flag says.
        Expression tenantMatches = Expression.Equal(entityTenant, Expression.Property(context, CurrentTenantId));
        if (allowGlobalData)
        {
            // OrElse keeps the tenant match and adds the shared-row case. Under it, a null-tenant
            // IcdCode row passes for every tenant, while a null-tenant Invoice row does not.
            tenantMatches = Expression.OrElse(
                tenantMatches,
                Expression.Equal(entityTenant, Expression.Constant(null, typeof(Guid?))));
        }

        // No soft-delete condition is added, so rows marked deleted still pass this filter.
        return Expression.Lambda(tenantMatches, parameter);
    }
}
