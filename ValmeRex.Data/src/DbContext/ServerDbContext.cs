/*
 * Entity Framework Core context for the server database. It exposes one set per entity type,
 * either as a settable auto-property that EF Core fills when the context is created, or as a
 * read-only property that calls Set<T>() on each access. The static ConfigureAddOns helper shapes
 * the add-on catalog, tenant add-on rows and a few columns of clinic profiles and communication
 * records on a ModelBuilder, and can also seed one catalog row. The constructor takes the context
 * options and a tenant accessor, and keeps the accessor for the life of the context instance.
 */
using System;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.DbContext;

public partial class ServerDbContext : Microsoft.EntityFrameworkCore.DbContext
{
    /// <summary>
    /// Set once in the constructor and readonly, so a context instance stays bound to the accessor
    /// it was created with.
    /// </summary>
    private readonly ITenantAccessor _tenantAccessor;
    private int _globalSyncReferenceWriteDepth;

    /// <summary>
    /// These sets have no setter: each access returns the context's own set for the type through
    /// Set&lt;T&gt;(), so callers cannot swap them out and EF Core does not need to assign them.
    /// </summary>
    public DbSet<SyncChangeRecord> SyncChanges => Set<SyncChangeRecord>();
    public DbSet<SyncMutationReceiptRecord> SyncMutationReceipts => Set<SyncMutationReceiptRecord>();
    public DbSet<SyncJournalRetentionFloorRecord> SyncJournalRetentionFloors => Set<SyncJournalRetentionFloorRecord>();
    /// <summary>
    /// Public settable DbSet properties like this one are found and initialized by EF Core when the
    /// context is constructed, so they are not null in normal use even though nothing here assigns
    /// them.
    /// </summary>
    public DbSet<AddOnProduct> AddOnProducts { get; set; }
        public DbSet<TenantAddOn> TenantAddOns { get; set; }
    /// <summary>
    /// Applies the same schema rules whatever includeSeedData is; the flag only decides whether the
    /// built-in catalog row is added to the model after all entity configuration is done.
    /// </summary>
    private static void ConfigureAddOns(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder, bool includeSeedData)
    {
        modelBuilder.Entity<AddOnProduct>(entity =>
        {
            entity.HasKey(e => e.Id);

            // Code is required and capped at 50 characters, and the unique index further down
            // means a second product with the same Code is rejected by the database on insert.
            entity.Property(e => e.Code)
                .HasMaxLength(50)
                .IsRequired();

            entity.Property(e => e.Name)
                .HasMaxLength(200)
                .IsRequired();

            entity.Property(e => e.Description)
                .HasMaxLength(1000);

            entity.Property(e => e.Currency)
                .HasMaxLength(10)
                .IsRequired();

            entity.Property(e => e.StripePriceIdMonthly)
                .HasMaxLength(100);

            entity.Property(e => e.StripePriceIdAnnual)
                .HasMaxLength(100);

            // Precision 18 with scale 2 stores prices with exactly two decimal places, so a value
            // such as 19.99 fits and up to 16 digits remain before the decimal point.
            entity.Property(e => e.MonthlyPrice)
                .HasPrecision(18, 2);

            entity.Property(e => e.AnnualPrice)
                .HasPrecision(18, 2);

            // Required JSON text of at most 2000 characters; the seeded row stores a JSON array
            // holding one module name.
            entity.Property(e => e.ModulesJson)
                .HasMaxLength(2000)
                .IsRequired();

            entity.HasIndex(e => e.Code)
                .IsUnique();
        });

        modelBuilder.Entity<TenantAddOn>(entity =>
        {
            entity.HasKey(e => e.Id);

            entity.Property(e => e.StripeCustomerId)
                .HasMaxLength(100);

            entity.Property(e => e.StripeSubscriptionId)
                .HasMaxLength(100);

            entity.Property(e => e.Notes)
                .HasMaxLength(2000);

            // The composite unique index lets a tenant hold at most one row per add-on product, so
            // inserting a second row for the same tenant and product pair fails.
            entity.HasIndex(e => new { e.ClinicTenantId, e.AddOnProductId })
                .IsUnique();

            // A plain, non-unique index, so several rows or nulls may share a subscription id
            // while lookups by that id stay indexed.
            entity.HasIndex(e => e.StripeSubscriptionId);

            // WithMany() with no argument means Tenant has no collection of add-ons; deleting a
            // tenant cascades and removes all of its add-on rows.
            entity.HasOne(e => e.Tenant)
                .WithMany()
                .HasForeignKey(e => e.ClinicTenantId)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting a catalog product likewise cascades to every tenant row that references it.
            entity.HasOne(e => e.AddOnProduct)
                .WithMany()
                .HasForeignKey(e => e.AddOnProductId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // Extra column limits for clinic profiles are set here too: two characters fits a
        // two-letter country code such as US, and 64 bounds the time zone identifier.
        modelBuilder.Entity<ClinicProfile>(entity =>
        {
            entity.Property(e => e.CountryCode).HasMaxLength(2);
            entity.Property(e => e.TimeZoneId).HasMaxLength(64);
        });

        modelBuilder.Entity<CommunicationLog>(entity =>
        {
            entity.Property(e => e.PlaceholderValuesJson).HasMaxLength(4000);
            entity.Property(e => e.ErrorCode).HasMaxLength(20);
            // The column order matters: queries that filter on Status and Type and then range over
            // NextAttemptAt can use this index, while a query on NextAttemptAt alone cannot seek
            // on it, because it is not the leading column.
            entity.HasIndex(e => new { e.Status, e.Type, e.NextAttemptAt });
            // Supports finding communication log rows for one booking, optionally narrowed by
            // Category.
            entity.HasIndex(e => new { e.BookingId, e.Category });
        });

        modelBuilder.Entity<CommunicationTemplate>(entity =>
        {
            // Caps the text columns that hold provider template names, ids, status, category and
            // status reason, so longer values are rejected or truncated by the database provider
            // rather than stored in full.
            entity.Property(e => e.ProviderTemplateName).HasMaxLength(512);
            entity.Property(e => e.ProviderTemplateId).HasMaxLength(64);
            entity.Property(e => e.ProviderStatus).HasMaxLength(20);
            entity.Property(e => e.ProviderCategory).HasMaxLength(20);
            entity.Property(e => e.ProviderStatusReason).HasMaxLength(1000);
        });

        // When seeding is off, the method returns here, so the schema is identical but the model
        // holds no catalog row, and a migration built from such a model would not insert it.
        if (!includeSeedData)
        {
            return;
        }

        // HasData needs a fixed key and fixed values, which is why Id comes from a constant and
        // CreatedAt is a literal UTC value rather than the current time; otherwise each model
        // build would differ and migrations would keep seeing a change. Prices and the Stripe
        // price ids are not set, so they keep their default values.
        modelBuilder.Entity<AddOnProduct>().HasData(new AddOnProduct
        {
            Id = AddOnCodes.WhatsAppProductId,
            CreatedAt = new DateTime(2026, 10, 5, 0, 0, 0, DateTimeKind.Utc),
            Version = 1,
            Code = "whatsapp",
            Name = "WhatsApp",
            Description = "Automatic WhatsApp confirmations and reminders, and a shared WhatsApp inbox.",
            Currency = "usd",
            ModulesJson = "[\"WhatsApp\"]",
            IsActive = true,
        });
    }

    /// <summary>
    /// More read-only sets obtained through Set&lt;T&gt;(), here for refresh tokens, hand-off
    /// tickets, email tokens and verifications, and external logins and sign-in codes.
    /// </summary>
    public DbSet<ClientRefreshToken> ClientRefreshTokens => Set<ClientRefreshToken>();
    public DbSet<WebHandoffTicket> WebHandoffTickets => Set<WebHandoffTicket>();
    public DbSet<AccountEmailToken> AccountEmailTokens => Set<AccountEmailToken>();
    public DbSet<AccountEmailVerification> AccountEmailVerifications => Set<AccountEmailVerification>();
    public DbSet<ExternalLogin> ExternalLogins => Set<ExternalLogin>();
    public DbSet<ExternalSignInCode> ExternalSignInCodes => Set<ExternalSignInCode>();
    /// <summary>
    /// Options go to the base class, so the provider and connection come from whoever builds the
    /// context; the generic DbContextOptions&lt;ServerDbContext&gt; ties those options to this
    /// context type.
    /// </summary>
    public ServerDbContext(DbContextOptions<ServerDbContext> options, ITenantAccessor tenantAccessor)
        : base(options)
    {
        _tenantAccessor = tenantAccessor;
    }


    // === Patients ===
    public DbSet<Patient> Patients { get; set; }
    /// <summary>
    /// From here on each entity set is a settable auto-property, grouped by the banner comments
    /// above each block.
    /// </summary>
    public DbSet<PatientCondition> PatientConditions { get; set; }
    public DbSet<PatientRelationship> PatientRelationships { get; set; }

    // === Growth / Immunization ===
    public DbSet<GrowthMeasurement> GrowthMeasurements { get; set; }
    public DbSet<VaccinationRecord> VaccinationRecords { get; set; }
    public DbSet<Vaccine> Vaccines { get; set; }
    public DbSet<VaccinationSchedule> VaccinationSchedules { get; set; }

    // === System data ===
    public DbSet<Gender> Genders { get; set; }
    public DbSet<BloodType> BloodTypes { get; set; }
    public DbSet<Chronic> Chronics { get; set; }

    // === Booking & Appointments ===
    public DbSet<Booking> Bookings { get; set; }
    public DbSet<BookingResource> BookingResources { get; set; }
    public DbSet<RecurringBookingRule> RecurringBookingRules { get; set; }
    public DbSet<TreatmentSeries> TreatmentSeries { get; set; }

    // === Clinical Documentation ===
    public DbSet<Examination> Examinations { get; set; }
    public DbSet<Diagnosis> Diagnoses { get; set; }
    public DbSet<ExaminationDiagnosis> ExaminationDiagnoses { get; set; }
    public DbSet<VisitInBody> VisitInBodies { get; set; }

    // === Clinical Orders ===
    public DbSet<Medication> Medications { get; set; }
    public DbSet<MedicationType> MedicationTypes { get; set; }
    public DbSet<MedicationUsage> MedicationUsages { get; set; }
    public DbSet<Prescription> Prescriptions { get; set; }
    public DbSet<MedicalInvestigation> MedicalInvestigations { get; set; }
    public DbSet<VisitMedicalInvestigation> VisitMedicalInvestigations { get; set; }
    public DbSet<MedicalService> MedicalServices { get; set; }

    // === Employees ===
    public DbSet<Employee> Employees { get; set; }
    public DbSet<Job> Jobs { get; set; }
    public DbSet<UserSetting> UserSettings { get; set; }
    public DbSet<EnumerationFactory> EnumerationFactories { get; set; }

    // === Multi-tenant / roles ===
    public DbSet<Tenant> Tenants { get; set; }
    public DbSet<AppUser> AppUsers { get; set; }
    public DbSet<Role> Roles { get; set; }
    public DbSet<UserRole> UserRoles { get; set; }
    public DbSet<Permission> Permissions { get; set; }
    public DbSet<RolePermission> RolePermissions { get; set; }
    public DbSet<UserTenant> UserTenants { get; set; }
    public DbSet<TenantInvitation> TenantInvitations { get; set; }
    /// <summary>
    /// Device sync state rows sit among the tenant and role sets, while the sync change, receipt
    /// and retention floor sets near the top use the read-only Set&lt;T&gt;() form.
    /// </summary>
    public DbSet<DeviceSyncStateRecord> DeviceSyncStates { get; set; }
    public DbSet<PlatformAdmin> PlatformAdmins { get; set; }

    // === Subscriptions / Billing ===
    public DbSet<SubscriptionPlan> SubscriptionPlans { get; set; }
    public DbSet<TenantSubscription> TenantSubscriptions { get; set; }
    public DbSet<SubscriptionInvoice> SubscriptionInvoices { get; set; }

    // === Invoicing ===
    public DbSet<Invoice> Invoices { get; set; }
    public DbSet<InvoiceItem> InvoiceItems { get; set; }
    public DbSet<Payment> Payments { get; set; }
    public DbSet<BillingPackage> BillingPackages { get; set; }
    public DbSet<PatientPackage> PatientPackages { get; set; }
    public DbSet<CareEpisode> CareEpisodes { get; set; }

    // === Audit trail ===
    public DbSet<AuditLog> AuditLogs { get; set; }

    // === Communication ===
    public DbSet<Notification> Notifications { get; set; }
    public DbSet<AppointmentReminder> AppointmentReminders { get; set; }

    // === Lab Orders & Results ===
    public DbSet<LabOrder> LabOrders { get; set; }
    public DbSet<LabResult> LabResults { get; set; }
    public DbSet<LabTestTemplate> LabTestTemplates { get; set; }

    // === Inventory ===
    public DbSet<InventoryItem> InventoryItems { get; set; }
    public DbSet<InventoryTransaction> InventoryTransactions { get; set; }
    public DbSet<PurchaseOrder> PurchaseOrders { get; set; }
    public DbSet<PurchaseOrderItem> PurchaseOrderItems { get; set; }

    // === Documents & Care Queue ===
    public DbSet<PatientDocument> PatientDocuments { get; set; }
    public DbSet<QueueEntry> QueueEntries { get; set; }
    /// <summary>
    /// The property name is the same as its entity type name, which C# allows; QueueDisplayConfigs
    /// further down is a separate set of a different type.
    /// </summary>
    public DbSet<QueueDisplaySettings> QueueDisplaySettings { get; set; }

    // === Insurance & Claims ===
    public DbSet<InsuranceProvider> InsuranceProviders { get; set; }
    public DbSet<InsurancePolicy> InsurancePolicies { get; set; }
    public DbSet<InsuranceClaim> InsuranceClaims { get; set; }

    // === Communication Log & Referrals ===
    public DbSet<CommunicationTemplate> CommunicationTemplates { get; set; }
    public DbSet<CommunicationLog> CommunicationLogs { get; set; }
    public DbSet<ScheduledCommunication> ScheduledCommunications { get; set; }
    public DbSet<Referral> Referrals { get; set; }
    public DbSet<BackupRecord> BackupRecords { get; set; }

    // === clinic-type modules + per-type clinical data ===
    public DbSet<ClinicTypeModuleConfiguration> ClinicTypeModuleConfigurations { get; set; }
    public DbSet<ClinicProfile> ClinicProfiles { get; set; }
    public DbSet<ExaminationTemplate> ExaminationTemplates { get; set; }
    public DbSet<CustomFieldDefinition> CustomFieldDefinitions { get; set; }
    public DbSet<CustomFieldValue> CustomFieldValues { get; set; }
    public DbSet<ToothRecord> ToothRecords { get; set; }
    public DbSet<DentalProcedure> DentalProcedures { get; set; }
    public DbSet<EyePrescription> EyePrescriptions { get; set; }
    public DbSet<LensOrder> LensOrders { get; set; }
    public DbSet<TherapySession> TherapySessions { get; set; }
    public DbSet<TherapyGoal> TherapyGoals { get; set; }
    public DbSet<AssessmentScaleDefinition> AssessmentScaleDefinitions { get; set; }
    public DbSet<AssessmentResult> AssessmentResults { get; set; }
    public DbSet<Pregnancy> Pregnancies { get; set; }
    public DbSet<AntenatalVisit> AntenatalVisits { get; set; }

    // === parity frontier ===
    public DbSet<ImagingOrder> ImagingOrders { get; set; }
    public DbSet<ConsentFormTemplate> ConsentFormTemplates { get; set; }
    public DbSet<PatientConsent> PatientConsents { get; set; }
    public DbSet<SatisfactionSurvey> SatisfactionSurveys { get; set; }
    public DbSet<CarePlan> CarePlans { get; set; }
    public DbSet<CarePlanMetric> CarePlanMetrics { get; set; }
    public DbSet<DrugInteraction> DrugInteractions { get; set; }
    public DbSet<PatientAllergy> PatientAllergies { get; set; }
    public DbSet<EPrescription> EPrescriptions { get; set; }
    public DbSet<IcdCode> IcdCodes { get; set; }
    public DbSet<CptCode> CptCodes { get; set; }
    public DbSet<EncounterCode> EncounterCodes { get; set; }
    public DbSet<PatientTimelineEvent> PatientTimelineEvents { get; set; }
    /// <summary>
    /// A second queue display entity, distinct from QueueDisplaySettings in the documents and care
    /// queue group.
    /// </summary>
    public DbSet<QueueDisplayConfig> QueueDisplayConfigs { get; set; }

    // === Patient-facing surfaces ===
    public DbSet<PatientPortalAccount> PatientPortalAccounts { get; set; }
    public DbSet<PortalMessage> PortalMessages { get; set; }
    public DbSet<TelehealthSession> TelehealthSessions { get; set; }
    public DbSet<ReminderTemplate> ReminderTemplates { get; set; }
    public DbSet<ScannedDocument> ScannedDocuments { get; set; }

    // === Operations ===
    public DbSet<StaffSchedule> StaffSchedules { get; set; }
    public DbSet<MedicalCertificate> MedicalCertificates { get; set; }

    // === Registries ===
    public DbSet<ChronicDiseaseRegistry> ChronicDiseaseRegistries { get; set; }

    // === Insurance scrubbing ===
    public DbSet<ClaimScrubRule> ClaimScrubRules { get; set; }
    public DbSet<ClaimScrubLog> ClaimScrubLogs { get; set; }

    // === Online payments ===
    public DbSet<OnlinePayment> OnlinePayments { get; set; }
    public DbSet<PaymentGatewayConfig> PaymentGatewayConfigs { get; set; }

    // === CDS rules engine ===
    public DbSet<CdsRule> CdsRules { get; set; }
    public DbSet<CdsAlert> CdsAlerts { get; set; }

    // === Translations ===
    public DbSet<ClinicalTranslation> ClinicalTranslations { get; set; }

    // === Intelligence ===
    public DbSet<LowStockAlert> LowStockAlerts { get; set; }
    public DbSet<FhirExportLog> FhirExportLogs { get; set; }
    public DbSet<AiDiagnosisSuggestion> AiDiagnosisSuggestions { get; set; }

    // === IoT ===
    public DbSet<WearableDevice> WearableDevices { get; set; }
    public DbSet<WearableReading> WearableReadings { get; set; }
    public DbSet<BarcodeRegistration> BarcodeRegistrations { get; set; }

    // === pharma ===
    public DbSet<PrescriptionRefill> PrescriptionRefills { get; set; }
    public DbSet<RefillRule> RefillRules { get; set; }
    public DbSet<OrderSet> OrderSets { get; set; }
    public DbSet<OrderSetItem> OrderSetItems { get; set; }

    // === sidecars ===
    public DbSet<PatientMergeRequest> PatientMergeRequests { get; set; }
    /// <summary>
    /// These sets hold merge requests, break-glass access rows, clinical alerts and rules, and
    /// education materials with their per-patient assignments.
    /// </summary>
    public DbSet<BreakGlassAccess> BreakGlassAccesses { get; set; }
    public DbSet<ClinicalAlert> ClinicalAlerts { get; set; }
    public DbSet<ClinicalRule> ClinicalRules { get; set; }
    public DbSet<EducationMaterial> EducationMaterials { get; set; }
    public DbSet<PatientEducationAssignment> PatientEducationAssignments { get; set; }

    // === ERP-lite ===
    public DbSet<Expense> Expenses { get; set; }

}
