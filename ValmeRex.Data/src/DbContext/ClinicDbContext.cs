using System.Reflection;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.DbContext;

/// <summary>
/// The full clinic model used by the server: the server model (inherited, with its tenant filters
/// and save-time stamping) plus the clinic-only tables below.
/// </summary>
public class ClinicDbContext : ServerDbContext
{
    public ClinicDbContext(DbContextOptions<ClinicDbContext> options, ITenantAccessor tenantAccessor)
        : base(ConvertOptions(options), tenantAccessor)
    {
    }

    /// <summary>
    /// The base constructor takes ServerDbContext options, so every extension is copied across,
    /// including the provider.
    /// </summary>
    private static DbContextOptions<ServerDbContext> ConvertOptions(DbContextOptions<ClinicDbContext> options)
    {
        var builder = new DbContextOptionsBuilder<ServerDbContext>();
        foreach (var extension in options.Extensions)
        {
            ((Microsoft.EntityFrameworkCore.Infrastructure.IDbContextOptionsBuilderInfrastructure)builder)
                .AddOrUpdateExtension(extension);
        }

        return builder.Options;
    }

    // === Staff identity ===
    public DbSet<User> Users { get; set; }

    // === Clinic-only tables ===
    public DbSet<AccountTransaction> AccountTransactions { get; set; }
    public DbSet<AdverseEvent> AdverseEvents { get; set; }
    public DbSet<Allergen> Allergens { get; set; }
    public DbSet<AuditChain> AuditChains { get; set; }
    public DbSet<AutomatedWorkflow> AutomatedWorkflows { get; set; }
    public DbSet<CarePlanActivity> CarePlanActivities { get; set; }
    public DbSet<CarePlanTemplate> CarePlanTemplates { get; set; }
    public DbSet<CashClosing> CashClosings { get; set; }
    public DbSet<CashClosingLine> CashClosingLines { get; set; }
    public DbSet<CcdaDocument> CcdaDocuments { get; set; }
    public DbSet<CertificateTemplate> CertificateTemplates { get; set; }
    public DbSet<CheckInSession> CheckInSessions { get; set; }
    public DbSet<ClinicTask> ClinicTasks { get; set; }
    public DbSet<ClinicalPhoto> ClinicalPhotos { get; set; }
    public DbSet<ClinicalSnippet> ClinicalSnippets { get; set; }
    public DbSet<CohortMember> CohortMembers { get; set; }
    public DbSet<CommissionRule> CommissionRules { get; set; }
    public DbSet<ConsentDirective> ConsentDirectives { get; set; }
    public DbSet<ConsentForm> ConsentForms { get; set; }
    public DbSet<ConsentTemplate> ConsentTemplates { get; set; }
    public DbSet<ContentTranslation> ContentTranslations { get; set; }
    public DbSet<CustomForm> CustomForms { get; set; }
    public DbSet<DentalLab> DentalLabs { get; set; }
    public DbSet<DirectAddress> DirectAddresses { get; set; }
    public DbSet<DirectMessage> DirectMessages { get; set; }
    public DbSet<Discount> Discounts { get; set; }
    public DbSet<DiseaseProgram> DiseasePrograms { get; set; }
    public DbSet<DrugFormulary> DrugFormularies { get; set; }
    public DbSet<DuplicatePatientCandidate> DuplicatePatientCandidates { get; set; }
    public DbSet<EducationalMaterial> EducationalMaterials { get; set; }
    public DbSet<ElectronicSignature> ElectronicSignatures { get; set; }
    public DbSet<Encounter> Encounters { get; set; }
    public DbSet<EpisodeOfCare> EpisodesOfCare { get; set; }
    public DbSet<EventLog> EventLogs { get; set; }
    public DbSet<ExpenseCategory> ExpenseCategories { get; set; }
    public DbSet<ExternalCalendarLink> ExternalCalendarLinks { get; set; }
    public DbSet<FamilyGroup> FamilyGroups { get; set; }
    public DbSet<FormularyItem> FormularyItems { get; set; }
    public DbSet<FamilyMedicalHistory> FamilyMedicalHistories { get; set; }
    public DbSet<FamilyMember> FamilyMembers { get; set; }
    public DbSet<FeeSchedule> FeeSchedules { get; set; }
    public DbSet<FormAnswer> FormAnswers { get; set; }
    public DbSet<FormField> FormFields { get; set; }
    public DbSet<FormSubmission> FormSubmissions { get; set; }
    public DbSet<ImagingStudy> ImagingStudies { get; set; }
    public DbSet<ImplantableDevice> ImplantableDevices { get; set; }
    public DbSet<LabCase> LabCases { get; set; }
    public DbSet<LoyaltyTierConfig> LoyaltyTierConfigs { get; set; }
    public DbSet<MedicationAdherence> MedicationAdherences { get; set; }
    public DbSet<MedicationStatement> MedicationStatements { get; set; }
    public DbSet<OnlineBookingConfig> OnlineBookingConfigs { get; set; }
    public DbSet<OnlineBookingRequest> OnlineBookingRequests { get; set; }
    public DbSet<OrderSetExecution> OrderSetExecutions { get; set; }
    public DbSet<PackageSessionUsage> PackageSessionUsages { get; set; }
    public DbSet<PatientAccount> PatientAccounts { get; set; }
    public DbSet<PatientCommunicationPreference> PatientCommunicationPreferences { get; set; }
    public DbSet<PatientDiseaseEnrollment> PatientDiseaseEnrollments { get; set; }
    public DbSet<PatientGeolocation> PatientGeolocations { get; set; }
    public DbSet<PatientMedicalHistory> PatientMedicalHistories { get; set; }
    public DbSet<PatientMergeLog> PatientMergeLogs { get; set; }
    public DbSet<PatientRiskScore> PatientRiskScores { get; set; }
    public DbSet<PaymentPlanInstallment> PaymentPlanInstallments { get; set; }
    public DbSet<PerioExam> PerioExams { get; set; }
    public DbSet<PerioToothMeasurement> PerioToothMeasurements { get; set; }
    public DbSet<Pharmacy> Pharmacies { get; set; }
    public DbSet<PopulationCohort> PopulationCohorts { get; set; }
    public DbSet<PopulationMetric> PopulationMetrics { get; set; }
    public DbSet<PreVisitQuestionnaire> PreVisitQuestionnaires { get; set; }
    public DbSet<PreVisitResponse> PreVisitResponses { get; set; }
    public DbSet<PredictionModel> PredictionModels { get; set; }
    public DbSet<PredictionResult> PredictionResults { get; set; }
    public DbSet<ProInstrument> ProInstruments { get; set; }
    public DbSet<ProSubmission> ProSubmissions { get; set; }
    public DbSet<ProcedureRecord> ProcedureRecords { get; set; }
    public DbSet<PurchaseApproval> PurchaseApprovals { get; set; }
    public DbSet<PurchaseRequisition> PurchaseRequisitions { get; set; }
    public DbSet<PurgeLog> PurgeLogs { get; set; }
    public DbSet<QualityMeasureReport> QualityMeasureReports { get; set; }
    public DbSet<RecurringAppointment> RecurringAppointments { get; set; }
    public DbSet<ResearchStudy> ResearchStudies { get; set; }
    public DbSet<ResearchSubject> ResearchSubjects { get; set; }
    public DbSet<ResourceUtilizationLog> ResourceUtilizationLogs { get; set; }
    public DbSet<RetentionPolicy> RetentionPolicies { get; set; }
    public DbSet<RiskFactor> RiskFactors { get; set; }
    public DbSet<Room> Rooms { get; set; }
    public DbSet<ScheduleBlockout> ScheduleBlockouts { get; set; }
    public DbSet<ScheduleSlotTemplate> ScheduleSlotTemplates { get; set; }
    public DbSet<SdohReferral> SdohReferrals { get; set; }
    public DbSet<ServiceOrder> ServiceOrders { get; set; }
    public DbSet<ServicePackage> ServicePackages { get; set; }
    public DbSet<ServicePackageItem> ServicePackageItems { get; set; }
    public DbSet<SocialDeterminant> SocialDeterminants { get; set; }
    public DbSet<StaffCredential> StaffCredentials { get; set; }
    public DbSet<StaffLeave> StaffLeaves { get; set; }
    public DbSet<StaffShift> StaffShifts { get; set; }
    public DbSet<Survey> Surveys { get; set; }
    public DbSet<SurveyAnswer> SurveyAnswers { get; set; }
    public DbSet<SurveyQuestion> SurveyQuestions { get; set; }
    public DbSet<SurveyResponse> SurveyResponses { get; set; }
    public DbSet<TreatmentPlan> TreatmentPlans { get; set; }
    public DbSet<TreatmentPlanItem> TreatmentPlanItems { get; set; }
    public DbSet<TreatmentProtocol> TreatmentProtocols { get; set; }
    public DbSet<TreatmentProtocolStep> TreatmentProtocolSteps { get; set; }
    public DbSet<WaitingListEntry> WaitingListEntries { get; set; }
    public DbSet<WebhookDelivery> WebhookDeliveries { get; set; }
    public DbSet<WebhookSubscription> WebhookSubscriptions { get; set; }
    public DbSet<WhatsAppAccount> WhatsAppAccounts { get; set; }
    public DbSet<WhatsAppContact> WhatsAppContacts { get; set; }
    public DbSet<WhatsAppMessage> WhatsAppMessages { get; set; }
    public DbSet<WhatsAppWebhookEvent> WhatsAppWebhookEvents { get; set; }
    public DbSet<WorkflowExecutionLog> WorkflowExecutionLogs { get; set; }

    /// <summary>
    /// The inherited model with its tenant filters, plus a tenant filter on each clinic-only type
    /// (the sets above): a clinic reads its own rows and the rows that belong to no clinic.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        if (OmitTenantFiltersForCompiledModel)
            return;

        var context = System.Linq.Expressions.Expression.Constant(this, typeof(ServerDbContext));
        foreach (var property in typeof(ClinicDbContext).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            if (!property.PropertyType.IsGenericType || property.PropertyType.GetGenericTypeDefinition() != typeof(DbSet<>))
                continue;

            var entityType = property.PropertyType.GenericTypeArguments[0];
            if (typeof(BaseEntity).IsAssignableFrom(entityType) && modelBuilder.Model.FindEntityType(entityType)?.BaseType is null)
                modelBuilder.Entity(entityType).HasQueryFilter(OnlineTenantFilters.Build(entityType, true, context));
        }
    }

    /// <summary>
    /// The model for the schema contexts: the shared server schema plus the clinic-only entity
    /// types. includeUserIdentity false leaves out the seeded identity (tenant, roles, admin user
    /// and the other seed rows) and the staff User table, which the server model owns. At run time
    /// the inherited OnModelCreating builds the same model with the seeds, and the sets above add
    /// the clinic-only types.
    /// </summary>
    internal new void ConfigureSchema(ModelBuilder modelBuilder, bool includeUserIdentity)
    {
        ConfigureSharedSchema(modelBuilder, isSqlServer: true, includeSeedData: includeUserIdentity);
        foreach (var property in typeof(ClinicDbContext).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            if (!property.PropertyType.IsGenericType || property.PropertyType.GetGenericTypeDefinition() != typeof(DbSet<>))
                continue;

            var entityType = property.PropertyType.GenericTypeArguments[0];
            if (entityType == typeof(User) && !includeUserIdentity)
                continue;

            modelBuilder.Entity(entityType);
        }
    }
}
