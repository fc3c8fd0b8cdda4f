/*
 * Exposes the server database's entity sets and builds its Entity Framework Core model. Each DbSet
 * property puts its entity type into the model and gives the context a typed entry point for
 * queries and saves. Model building first applies the base configuration, then schema and
 * service-material setup, then table naming, and last, only for a PostgreSQL provider,
 * provider-specific adjustments.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data;
using ValmeRex.Data.Migrations;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace ValmeRex.Data.DbContext;

public partial class ServerDbContext : Microsoft.EntityFrameworkCore.DbContext
{
    /// <summary>
    /// Entity Framework Core adds an entity type to the model when a DbSet of it is declared, so
    /// removing one of these properties can drop that type unless a navigation still reaches it.
    /// </summary>
    public DbSet<PatientStatement> PatientStatements { get; set; }
    public DbSet<InsuranceFeeSchedule> InsuranceFeeSchedules { get; set; }
    public DbSet<FeeScheduleItem> FeeScheduleItems { get; set; }

    // Health Goals
    public DbSet<PatientHealthGoal> PatientHealthGoals { get; set; }
    public DbSet<HealthGoalProgress> HealthGoalProgresses { get; set; }

    // Pre-Visit Intake Forms
    public DbSet<IntakeFormTemplate> IntakeFormTemplates { get; set; }
    public DbSet<PatientIntakeForm> PatientIntakeForms { get; set; }

    // Loyalty Program
    public DbSet<LoyaltyAccount> LoyaltyAccounts { get; set; }
    public DbSet<LoyaltyTransaction> LoyaltyTransactions { get; set; }

    // Family Accounts
    public DbSet<FamilyAccount> FamilyAccounts { get; set; }
    public DbSet<FamilyAccountMember> FamilyAccountMembers { get; set; }

    // Lab Integration
    public DbSet<LabIntegrationOrder> LabIntegrationOrders { get; set; }
    public DbSet<ExternalLabConfig> ExternalLabConfigs { get; set; }

    // E-Prescribing / Pharmacy Integration
    public DbSet<PharmacyTransmission> PharmacyTransmissions { get; set; }
    public DbSet<PharmacyDirectory> PharmacyDirectories { get; set; }

    // Voice Dictation
    public DbSet<DictationSession> DictationSessions { get; set; }

    // Multi-Clinic Branch Management
    public DbSet<ClinicBranch> ClinicBranches { get; set; }
    public DbSet<BranchTransfer> BranchTransfers { get; set; }

    // Custom Reports Builder
    public DbSet<CustomReport> CustomReports { get; set; }
    public DbSet<ReportTemplate> ReportTemplates { get; set; }

    // Staff Handover & Procedure Logging
    public DbSet<ShiftHandover> ShiftHandovers { get; set; }
    public DbSet<HandoverItem> HandoverItems { get; set; }
    public DbSet<ProcedureLog> ProcedureLogs { get; set; }

    // Clinical Documentation Templates & Social Determinants
    public DbSet<ClinicalTemplate> ClinicalTemplates { get; set; }
    public DbSet<SdohScreening> SdohScreenings { get; set; }
    public DbSet<ReferralRecord> ReferralRecords { get; set; }
    public DbSet<PriorAuthorization> PriorAuthorizations { get; set; }

    // Room Utilization, Incident Reporting & Infection Control
    public DbSet<RoomUtilization> RoomUtilizations { get; set; }
    public DbSet<IncidentReport> IncidentReports { get; set; }
    public DbSet<InfectionRecord> InfectionRecords { get; set; }

    // Clinical Quality Measures & Care Pathways
    public DbSet<QualityMeasure> QualityMeasures { get; set; }
    public DbSet<ClinicalPathway> ClinicalPathways { get; set; }
    public DbSet<PatientPathway> PatientPathways { get; set; }

    // Payment Plans, Procurement & Secure Messaging
    public DbSet<PaymentPlan> PaymentPlans { get; set; }
    public DbSet<PlanInstallment> PlanInstallments { get; set; }
    public DbSet<ProcurementOrder> ProcurementOrders { get; set; }
    public DbSet<ProcurementOrderLine> ProcurementOrderLines { get; set; }
    public DbSet<SecureMessage> SecureMessages { get; set; }

    // Patient Recall Campaigns & Medical Equipment Registry
    public DbSet<RecallCampaign> RecallCampaigns { get; set; }
    public DbSet<PatientRecall> PatientRecalls { get; set; }
    public DbSet<MedicalEquipment> MedicalEquipments { get; set; }
    public DbSet<MaintenanceLog> MaintenanceLogs { get; set; }

    // ── External Lab Result Imports ──
    public DbSet<ExternalResultImport> ExternalResultImports { get; set; }

    /// <summary>
    /// Later fluent calls can override earlier ones for the same setting, so the order of the steps
    /// below matters.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        // isSqlServer is passed as true on every provider; PostgreSQL differences are handled by
        // the block at the end.
        ConfigureSchema(modelBuilder, isSqlServer: true);
        ConfigureServiceMaterials(modelBuilder);

        // Runs after the schema and service-material calls, so naming acts on the model as they
        // left it; keepExplicitNames is passed as true.
        ServerTableNames.Apply(modelBuilder, keepExplicitNames: true);

        // The check reads the context's configured provider, so one context class yields a
        // PostgreSQL-adjusted model only under that provider, with the adjustments applied last.
        if (DatabaseProviderChecks.IsPostgreSqlProvider(Database))
            PostgreSqlModelConfiguration.Apply(modelBuilder);
    }
}
