/*
 * Configures the server database context's seed rows and tenant isolation, and stamps tenant and
 * sync metadata on every save. SeedData registers fixed reference and default-tenant rows through
 * HasData, and ConfigureTenantModel attaches per-entity query filters built from
 * OfflineTenantFilters and OnlineTenantFilters. Each SaveChanges overload first runs
 * ApplyTenantMetadata, which sets timestamps and versions and calls EnsureTenant to fill a missing
 * TenantId from the current tenant. A counter shared with GlobalSyncReferenceWriteScope lets a
 * caller save shared reference rows with no TenantId while a scope from
 * BeginGlobalSyncReferenceWrite stays open.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Tenancy;
using System.Threading.Tasks;

namespace ValmeRex.Data.DbContext
{
    public partial class ServerDbContext : Microsoft.EntityFrameworkCore.DbContext
    {
        /// <summary>
        /// HasData rows are written by migrations, not through SaveChanges, so ApplyTenantMetadata
        /// never sees them. That is why every row sets its own Id, CreatedAt and, where it has one,
        /// TenantId. Ids are fixed because EF Core matches seed rows by key between migrations:
        /// changing an Id or any value here makes the next migration delete, insert or update that
        /// row.
        /// </summary>
        private static void SeedData(ModelBuilder modelBuilder)
        {
            // Use a fixed timestamp for seed data (required for HasData)
            var seedTimestamp = new DateTime(2026, 4, 1, 0, 0, 0, DateTimeKind.Utc);
            // The default tenant row; every tenant-scoped seed row below points its TenantId at
            // this same constant.
            modelBuilder.Entity<Tenant>().HasData(
                new Tenant
                {
                    Id = TenantConstants.DefaultTenantId,
                    Key = "default",
                    Name = "Default Clinic",
                    CreatedAt = seedTimestamp,
                    IsActive = true
                });

            // Seed Genders
            modelBuilder.Entity<Gender>().HasData(
                new Gender { Id = Guid.Parse("11111111-1111-1111-1111-111111111111"), Name = "Male", CreatedAt = seedTimestamp },
                new Gender { Id = Guid.Parse("22222222-2222-2222-2222-222222222222"), Name = "Female", CreatedAt = seedTimestamp }
            );

            // Seed BloodTypes
            modelBuilder.Entity<BloodType>().HasData(
                new BloodType { Id = Guid.Parse("aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaaaa"), Name = "A+", CreatedAt = seedTimestamp },
                new BloodType { Id = Guid.Parse("bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbbbb"), Name = "A-", CreatedAt = seedTimestamp },
                new BloodType { Id = Guid.Parse("cccccccc-cccc-cccc-cccc-cccccccccccc"), Name = "B+", CreatedAt = seedTimestamp },
                new BloodType { Id = Guid.Parse("dddddddd-dddd-dddd-dddd-dddddddddddd"), Name = "B-", CreatedAt = seedTimestamp },
                new BloodType { Id = Guid.Parse("eeeeeeee-eeee-eeee-eeee-eeeeeeeeeeee"), Name = "AB+", CreatedAt = seedTimestamp },
                new BloodType { Id = Guid.Parse("ffffffff-ffff-ffff-ffff-ffffffffffff"), Name = "AB-", CreatedAt = seedTimestamp },
                new BloodType { Id = Guid.Parse("00000000-0000-0000-0000-000000000001"), Name = "O+", CreatedAt = seedTimestamp },
                new BloodType { Id = Guid.Parse("00000000-0000-0000-0000-000000000002"), Name = "O-", CreatedAt = seedTimestamp }
            );

            // Three numbering counters owned by the default tenant, all starting at "0" with a
            // width of 6 and each with its own prefix and Key.
            modelBuilder.Entity<EnumerationFactory>().HasData(
                new EnumerationFactory
                {
                    Id = Guid.Parse("12345678-1234-1234-1234-123456789012"),
                    TenantId = TenantConstants.DefaultTenantId,  // Default tenant
                    CreatedAt = seedTimestamp,
                    Key = "PatientCode",
                    CurrentValue = "0",
                    Prefix = "P",
                    Padding = 6
                },
                new EnumerationFactory
                {
                    Id = Guid.Parse("12345678-1234-1234-1234-123456789013"),
                    TenantId = TenantConstants.DefaultTenantId,  // Default tenant
                    CreatedAt = seedTimestamp,
                    Key = "InvoiceNumber",
                    CurrentValue = "0",
                    Prefix = "INV",
                    Padding = 6
                },
                new EnumerationFactory
                {
                    Id = Guid.Parse("12345678-1234-1234-1234-123456789014"),
                    TenantId = TenantConstants.DefaultTenantId,  // Default tenant
                    CreatedAt = seedTimestamp,
                    Key = "PaymentReference",
                    CurrentValue = "0",
                    Prefix = "PAY",
                    Padding = 6
                });

            // The vaccines carry no TenantId, so they are shared rather than owned by a clinic.
            // Each StandardDoses value equals the number of schedule rows given below for that
            // vaccine.
            modelBuilder.Entity<Vaccine>().HasData(
                new Vaccine { Id = Guid.Parse("70000000-0000-0000-0000-000000000001"), CreatedAt = seedTimestamp, Name = "BCG", Code = "BCG", Description = "Bacillus Calmette-Guerin", StandardDoses = 1, IsActive = true },
                new Vaccine { Id = Guid.Parse("70000000-0000-0000-0000-000000000002"), CreatedAt = seedTimestamp, Name = "Hepatitis B", Code = "HEPB", Description = "Routine hepatitis B immunization", StandardDoses = 3, DaysBetweenDoses = 30, IsActive = true },
                new Vaccine { Id = Guid.Parse("70000000-0000-0000-0000-000000000003"), CreatedAt = seedTimestamp, Name = "DTaP", Code = "DTAP", Description = "Diphtheria, tetanus, and pertussis", StandardDoses = 5, DaysBetweenDoses = 30, IsActive = true },
                new Vaccine { Id = Guid.Parse("70000000-0000-0000-0000-000000000004"), CreatedAt = seedTimestamp, Name = "Polio", Code = "IPV", Description = "Inactivated polio vaccine", StandardDoses = 4, DaysBetweenDoses = 30, IsActive = true },
                new Vaccine { Id = Guid.Parse("70000000-0000-0000-0000-000000000005"), CreatedAt = seedTimestamp, Name = "MMR", Code = "MMR", Description = "Measles, mumps, and rubella", StandardDoses = 2, DaysBetweenDoses = 30, IsActive = true });
            // Each row links by VaccineId to a vaccine seeded above, with doses numbered from 1.
            // In every row CatchUpAgeMonths is later than RecommendedAgeMonths; for example, DTaP
            // dose 4 is due at 18 months with catch-up by 24.
            modelBuilder.Entity<VaccinationSchedule>().HasData(
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000001"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000001"), DoseNumber = 1, RecommendedAgeMonths = 0, CatchUpAgeMonths = 2 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000002"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000002"), DoseNumber = 1, RecommendedAgeMonths = 0, CatchUpAgeMonths = 1 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000003"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000002"), DoseNumber = 2, RecommendedAgeMonths = 1, CatchUpAgeMonths = 2 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000004"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000002"), DoseNumber = 3, RecommendedAgeMonths = 6, CatchUpAgeMonths = 7 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000005"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000003"), DoseNumber = 1, RecommendedAgeMonths = 2, CatchUpAgeMonths = 3 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000006"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000003"), DoseNumber = 2, RecommendedAgeMonths = 4, CatchUpAgeMonths = 5 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000007"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000003"), DoseNumber = 3, RecommendedAgeMonths = 6, CatchUpAgeMonths = 7 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000008"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000003"), DoseNumber = 4, RecommendedAgeMonths = 18, CatchUpAgeMonths = 24 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000009"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000003"), DoseNumber = 5, RecommendedAgeMonths = 48, CatchUpAgeMonths = 60 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000010"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000004"), DoseNumber = 1, RecommendedAgeMonths = 2, CatchUpAgeMonths = 3 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000011"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000004"), DoseNumber = 2, RecommendedAgeMonths = 4, CatchUpAgeMonths = 5 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000012"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000004"), DoseNumber = 3, RecommendedAgeMonths = 6, CatchUpAgeMonths = 7 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000013"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000004"), DoseNumber = 4, RecommendedAgeMonths = 48, CatchUpAgeMonths = 60 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000014"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000005"), DoseNumber = 1, RecommendedAgeMonths = 12, CatchUpAgeMonths = 15 },
                new VaccinationSchedule { Id = Guid.Parse("71000000-0000-0000-0000-000000000015"), CreatedAt = seedTimestamp, VaccineId = Guid.Parse("70000000-0000-0000-0000-000000000005"), DoseNumber = 2, RecommendedAgeMonths = 48, CatchUpAgeMonths = 60 });

            // Seed Roles
            modelBuilder.Entity<Role>().HasData(
                new Role { Id = Guid.Parse("00000001-0001-0001-0001-000000000001"), TenantId = TenantConstants.DefaultTenantId, CreatedAt = seedTimestamp, Name = "Administrator", Description = "Full system access", IsSystem = true },
                new Role { Id = Guid.Parse("00000001-0001-0001-0001-000000000002"), TenantId = TenantConstants.DefaultTenantId, CreatedAt = seedTimestamp, Name = "Doctor", Description = "Medical staff with examination access", IsSystem = true },
                new Role { Id = Guid.Parse("00000001-0001-0001-0001-000000000003"), TenantId = TenantConstants.DefaultTenantId, CreatedAt = seedTimestamp, Name = "Receptionist", Description = "Front desk staff with booking and patient access", IsSystem = true },
                new Role { Id = Guid.Parse("00000001-0001-0001-0001-000000000004"), TenantId = TenantConstants.DefaultTenantId, CreatedAt = seedTimestamp, Name = "Accountant", Description = "Financial staff with billing access", IsSystem = true }
            );

            // Seed default admin user
            modelBuilder.Entity<AppUser>().HasData(
                new AppUser
                {
                    Id = Guid.Parse("00000002-0002-0002-0002-000000000001"),
                    TenantId = TenantConstants.DefaultTenantId,
                    CreatedAt = seedTimestamp,
                    Username = "admin",
                    PasswordHash = "JAclVJr7MiYyoaSC6i6nsbXP4+iykExTuQDFk0EKYMd=",
                    DisplayName = "System Administrator",
                    Email = "admin@clinic.local",
                    IsActive = true
                });

            // Assign admin role to default user
            modelBuilder.Entity<UserRole>().HasData(
                new UserRole
                {
                    Id = Guid.Parse("00000003-0003-0003-0003-000000000001"),
                    TenantId = TenantConstants.DefaultTenantId,
                    CreatedAt = seedTimestamp,
                    UserId = Guid.Parse("00000002-0002-0002-0002-000000000001"),
                    RoleId = Guid.Parse("00000001-0001-0001-0001-000000000001")
                });

            // Makes the seeded admin user (same Id as the AppUser row) a member of the default
            // tenant; both TenantId and MemberTenantId name that tenant.
            modelBuilder.Entity<UserTenant>().HasData(
                new UserTenant
                {
                    Id = Guid.Parse("00000004-0004-0004-0004-000000000001"),
                    TenantId = TenantConstants.DefaultTenantId,
                    CreatedAt = seedTimestamp,
                    UserId = Guid.Parse("00000002-0002-0002-0002-000000000001"),
                    MemberTenantId = TenantConstants.DefaultTenantId
                });

            // Profile for the default tenant with 15-minute booking slots and walk-ins allowed.
            // ClinicProfile is one of the types ApplyTenantMetadata skips, so its TenantId is
            // always set explicitly, as here.
            modelBuilder.Entity<ClinicProfile>().HasData(
                new ClinicProfile
                {
                    Id = Guid.Parse("00000005-0005-0005-0005-000000000001"),
                    TenantId = TenantConstants.DefaultTenantId,
                    CreatedAt = seedTimestamp,
                    ClinicTenantId = TenantConstants.DefaultTenantId,
                    ClinicType = ClinicType.GeneralPractice,
                    BillingModel = BillingModel.PerVisit,
                    CodingSystem = CodingSystem.ICD10,
                    DefaultSlotDurationMinutes = 15,
                    AllowWalkIns = true,
                    RequiresGuardian = false
                });

            // Runs last, after the fixed rows above; the template rows come wholly from
            // ExaminationTemplateDefaults.
            SeedExaminationTemplates(modelBuilder);
        }

        private static void SeedExaminationTemplates(ModelBuilder modelBuilder)
        {
            // Whatever GetSeededTemplates returns must hold stable keys, as with the rows above,
            // or each migration will see the seed data as changed.
            modelBuilder.Entity<ExaminationTemplate>().HasData(ExaminationTemplateDefaults.GetSeededTemplates());
        }

        /// <summary>
        /// Adds a tenant query filter for each entity listed by the filter registries. The offline
        /// set applies to every context, while the online set is skipped for ClientDbContext.
        /// </summary>
        private void ConfigureTenantModel(ModelBuilder modelBuilder)
        {
            // With this flag set the model gets no tenant filters, so queries against it return
            // rows from every tenant.
            if (OmitTenantFiltersForCompiledModel)
                return;

            // The filters are built against this context instance, given to Build as a typed
            // expression constant, instead of capturing a tenant value while the model is being
            // built.
            var context = Expression.Constant(this, typeof(ServerDbContext));
            // Each registry entry pairs an entity type with a flag that is passed straight to
            // Build along with the context expression.
            foreach (var (entityType, requireCurrentTenant) in OfflineTenantFilters.Entities)
            {
                modelBuilder.Entity(entityType).HasQueryFilter(
                    OfflineTenantFilters.Build(entityType, requireCurrentTenant, context));
            }

            // A ClientDbContext gets only the offline filters; the server context continues to the
            // online set as well.
            if (this is ClientDbContext)
                return;

            foreach (var (entityType, requireCurrentTenant) in OnlineTenantFilters.Entities)
            {
                modelBuilder.Entity(entityType).HasQueryFilter(
                    OnlineTenantFilters.Build(entityType, requireCurrentTenant, context));
            }
        }

        /// <summary>
        /// Read from the accessor on every access rather than cached, so it reflects whatever
        /// tenant the accessor holds at that moment.
        /// </summary>
        public Guid? CurrentTenantId => _tenantAccessor.CurrentTenantId;
        /// <summary>
        /// True by default, so this context bumps Version on updates and starts new rows at 1. A
        /// subclass can return false to keep Version values exactly as supplied.
        /// </summary>
        protected virtual bool AssignAuthoritativeVersions => true;
        /// <summary>
        /// When a subclass returns true, ApplyTenantMetadata returns at once. No timestamps,
        /// versions or tenant checks are applied, so the caller's values are saved unchanged.
        /// </summary>
        protected virtual bool PreserveSuppliedSyncMetadata => false;

        /// <summary>
        /// Callers should dispose the returned scope, typically with a using block. Scopes nest:
        /// two open scopes leave the depth at 2, and shared reference rows stay exempt until both
        /// are disposed.
        /// </summary>
        public IDisposable BeginGlobalSyncReferenceWrite()
        {
            _globalSyncReferenceWriteDepth++;
            return new GlobalSyncReferenceWriteScope(this);
        }

        public override int SaveChanges()
        {
            // EF Core's parameterless SaveChanges calls the overload taking
            // acceptAllChangesOnSuccess, so the metadata pass runs again there. The second pass
            // gives the same values, because a bumped Version is already at least original + 1 and
            // CreatedAt is no longer default.
            ApplyTenantMetadata();
            return base.SaveChanges();
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            // Metadata is applied before the try block, so an EnsureTenant exception for a missing
            // tenant leaves the tracker as it was and skips the recovery call.
            ApplyTenantMetadata();
            try
            {
                return base.SaveChanges(acceptAllChangesOnSuccess);
            }
            catch
            {
                // After any failure while saving, the change tracker goes to
                // PendingChangeRecovery.DiscardPendingChanges. The bare throw then rethrows the
                // same exception with its stack trace intact.
                PendingChangeRecovery.DiscardPendingChanges(ChangeTracker);
                throw;
            }
        }

        public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            // As with the synchronous form, EF Core's base implementation routes to the overload
            // below, so the recovery handling there also covers this call.
            ApplyTenantMetadata();
            return base.SaveChangesAsync(cancellationToken);
        }

        public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            ApplyTenantMetadata();
            try
            {
                // The await keeps a failure from the save inside this try block, so the recovery
                // step runs for asynchronous failures too.
                return await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            }
            catch
            {
                // Same recovery as the synchronous overload. It also runs when the save is
                // cancelled, because cancellation surfaces as an exception here.
                PendingChangeRecovery.DiscardPendingChanges(ChangeTracker);
                throw;
            }
        }

        private void ApplyTenantMetadata()
        {
            // This check comes first, so with preserved metadata EnsureTenant is never called and
            // a row without a TenantId is saved as it is.
            if (PreserveSuppliedSyncMetadata)
                return;

            // One timestamp is taken for the whole save, so every row touched in this call gets
            // the same CreatedAt or ModifiedAt.
            var utcNow = DateTime.UtcNow;

            // Only tracked entities deriving from BaseEntity are visited, and only the Added and
            // Modified states change anything; deleted and unchanged rows pass through untouched.
            foreach (var entry in ChangeTracker.Entries<BaseEntity>())
            {
                // These nine platform and tenant-account types get no timestamps, version bumps or
                // tenant filling from this pass.
                if (entry.Entity is Tenant or PlatformAdmin or SubscriptionPlan or TenantSubscription
                    or SubscriptionInvoice or ClinicProfile or CustomFieldDefinition
                    or AddOnProduct or TenantAddOn)
                    continue;

                switch (entry.State)
                {
                    case EntityState.Modified:
                        entry.Entity.ModifiedAt = utcNow;
                        // Takes the larger of the stored Version plus one and the entity's current
                        // Version. A stored 4 with an unchanged 4 becomes 5, while a supplied 9
                        // stays 9, so Version never falls behind what the caller sent.
                        if (AssignAuthoritativeVersions)
                            entry.Entity.Version = Math.Max(
                                entry.OriginalValues.GetValue<int>(nameof(BaseEntity.Version)) + 1,
                                entry.Entity.Version);
                        // Runs for updates too, so a row loaded or attached with a null TenantId
                        // picks up the current tenant when it is modified.
                        EnsureTenant(entry.Entity);
                        break;

                    case EntityState.Added:
                        // A caller-supplied CreatedAt, such as one from a synced record, is kept;
                        // only the default value is replaced with the save time.
                        entry.Entity.CreatedAt = entry.Entity.CreatedAt == default ? utcNow : entry.Entity.CreatedAt;
                        // A new row always starts with no ModifiedAt, even if the caller set one.
                        entry.Entity.ModifiedAt = null;
                        // A Version of 0 or below becomes 1, while a positive supplied value such
                        // as 3 is kept.
                        if (AssignAuthoritativeVersions)
                            entry.Entity.Version = entry.Entity.Version <= 0 ? 1 : entry.Entity.Version;
                        EnsureTenant(entry.Entity);
                        break;
                }
            }
        }

        /// <summary>
        /// An existing TenantId is never overwritten. A missing one is filled from the current
        /// tenant. Saving without a current tenant throws, except for global reference types inside
        /// a write scope and for account-level records.
        /// </summary>
        private void EnsureTenant(BaseEntity entity)
        {
            if (entity.TenantId.HasValue)
                return;

            // Only while a write scope is open; the nine types listed in IsGlobalSyncReference
            // then keep a null TenantId, which leaves them shared across tenants.
            if (_globalSyncReferenceWriteDepth > 0 && IsGlobalSyncReference(entity))
                return;

            // Accounts and their sign-in records belong to no clinic; they are written before one
            // is chosen (registration, Google sign-in, email links). Permission codes are shared by
            // every clinic (a new clinic's roles create the missing ones before it is chosen).
            if (entity is AppUser or AccountEmailVerification or AccountEmailToken or ExternalLogin or ExternalSignInCode or Permission)
                return;

            // Reached only by tenant-scoped rows that still lack a TenantId, so saving them
            // without a current tenant fails before anything is written.
            if (!CurrentTenantId.HasValue)
                throw new InvalidOperationException(
                    "A current tenant is required before saving tenant-scoped data.");

            entity.TenantId = CurrentTenantId;
        }

        /// <summary>
        /// The nine reference types that may be saved with no TenantId, but only inside a
        /// BeginGlobalSyncReferenceWrite scope.
        /// </summary>
        private static bool IsGlobalSyncReference(BaseEntity entity) =>
            entity is Gender
            or BloodType
            or Chronic
            or Diagnosis
            or MedicationType
            or MedicationUsage
            or Job
            or Medication
            or ReportTemplate;

        // Prescription Templates
        public DbSet<PrescriptionTemplate> PrescriptionTemplates { get; set; } = null!;
        public DbSet<PrescriptionTemplateItem> PrescriptionTemplateItems { get; set; } = null!;

        /// <summary>
        /// The mapping for the prescription template sets lives entirely in
        /// PrescriptionTemplateModel.
        /// </summary>
        private static void ConfigurePrescriptionTemplates(ModelBuilder modelBuilder)
        {
            PrescriptionTemplateModel.Configure(modelBuilder);
        }

        // Service-to-inventory materials linkage
        public DbSet<ServiceMaterial> ServiceMaterials { get; set; } = null!;

        private static void ConfigureServiceMaterials(ModelBuilder modelBuilder)
        {
            // Maps the link between a medical service and the inventory items it uses, with the
            // quantity of each.
            modelBuilder.Entity<ServiceMaterial>(entity =>
            {
                entity.HasKey(e => e.Id);
                // Precision 18 with scale 3 keeps up to three decimal places, so a quantity such
                // as 12.125 is stored exactly.
                entity.Property(e => e.Quantity).HasPrecision(18, 3);
                // The composite index serves lookups of one service's materials within a single
                // tenant, with TenantId as its leading column.
                entity.HasIndex(e => new { e.TenantId, e.MedicalServiceId });
                // Restrict blocks deleting an inventory item while any material row still points
                // to it. WithMany() with no argument means the item has no navigation back to
                // these rows.
                entity.HasOne(e => e.InventoryItem)
                    .WithMany()
                    .HasForeignKey(e => e.InventoryItemId)
                    .OnDelete(DeleteBehavior.Restrict);
            });
        }

        // Team chat conversations (channels + DMs)
        public DbSet<ChatConversation> ChatConversations { get; set; } = null!;
        public DbSet<ChatParticipant> ChatParticipants { get; set; } = null!;
        public DbSet<ChatMessage> ChatMessages { get; set; } = null!;

        private static void ConfigureTeamChat(ModelBuilder modelBuilder)
        {
            // The mapping for conversations, participants and messages lives entirely in
            // TeamChatModel.
            TeamChatModel.Configure(modelBuilder);
        }

        /// <summary>
        /// Internal and settable, so code that builds a compiled model can turn off the tenant
        /// filters before the model is configured.
        /// </summary>
        internal bool OmitTenantFiltersForCompiledModel { get; set; }

        /// <summary>
        /// Each scope undoes exactly one increment from BeginGlobalSyncReferenceWrite and keeps a
        /// reference to its owning context until it is disposed.
        /// </summary>
        private sealed class GlobalSyncReferenceWriteScope : IDisposable
        {
            private ServerDbContext? _owner;

            public GlobalSyncReferenceWriteScope(ServerDbContext owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                // Swapping the reference to null makes disposal happen only once: a second Dispose
                // finds null and does nothing, so one scope can never decrement the depth twice.
                var owner = Interlocked.Exchange(ref _owner, null);

                if (owner is null)
                    return;

                // A depth of zero or less here means more scopes were closed than opened, so
                // disposal throws instead of letting the counter go negative.
                if (owner._globalSyncReferenceWriteDepth <= 0)
                    throw new InvalidOperationException(
                        "Global sync reference write scopes are unbalanced.");

                owner._globalSyncReferenceWriteDepth--;
            }
        }
        
    }
}
