/*
 * Builds the Entity Framework Core model that ServerDbContext uses. ConfigureSchema hands off to
 * ConfigureSharedSchema, which runs a fixed sequence of steps on one ModelBuilder.
 * ConfigureOfflineEntities sets lengths, indexes and delete rules for the entities the client
 * shares. ConfigureServerEntities covers the mappings that conventions cannot work out. The
 * add-on, prescription-template, team-chat, seed and tenant steps follow in that order. Every step
 * adds to the same builder, so a later Entity<T> call for a type already configured adds to or
 * overrides what an earlier step set.
 */
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.DbContext;

public partial class ServerDbContext : Microsoft.EntityFrameworkCore.DbContext
{
    /// <summary>
    /// The shared model: keys, lengths, indexes and relationships of the server entities, the
    /// add-on, prescription-template and team-chat tables, the seed rows and the tenant filters.
    /// isSqlServer picks the SQL dialect of raw index filters; OnModelCreating always passes true
    /// and PostgreSqlModelConfiguration rewrites the filters for PostgreSQL afterwards.
    /// </summary>
    internal void ConfigureSchema(ModelBuilder modelBuilder, bool isSqlServer)
    {
        // Seed rows are always included here, so the model this method produces carries the
        // HasData rows as well as the schema.
        ConfigureSharedSchema(modelBuilder, isSqlServer, includeSeedData: true);
    }

    /// <summary>
    /// Without seed data the model is the same but carries no HasData rows, so a second model
    /// built on the same builder (the schema contexts) does not add the seed rows twice.
    /// </summary>
    private protected void ConfigureSharedSchema(ModelBuilder modelBuilder, bool isSqlServer, bool includeSeedData)
    {
        // The steps run in a fixed order. Offline entities come first, so later steps can add to
        // their configuration on the same builder.
        ConfigureOfflineEntities(modelBuilder, isSqlServer);
        ConfigureServerEntities(modelBuilder);
        // The add-on step also receives the seed flag, so it can leave out its own seed rows when
        // a schema-only model is being built.
        ConfigureAddOns(modelBuilder, includeSeedData);
        ConfigurePrescriptionTemplates(modelBuilder);
        ConfigureTeamChat(modelBuilder);
        // SeedData runs only when asked, after every table it could fill has been configured.
        if (includeSeedData)
            SeedData(modelBuilder);
        // Tenant configuration runs last, after all the earlier steps have added their entity
        // types to the model.
        ConfigureTenantModel(modelBuilder);
    }

    /// <summary>
    /// The entities that the offline client also stores. Lengths, indexes and delete behaviours
    /// follow the client's compiled model (CompiledModels/Client).
    /// </summary>
    private static void ConfigureOfflineEntities(ModelBuilder modelBuilder, bool isSqlServer)
    {
        modelBuilder.Entity<AppUser>(entity =>
        {
            entity.Property(e => e.DisplayName).HasMaxLength(200);
            entity.Property(e => e.Email).HasMaxLength(200);
            entity.Property(e => e.PasswordHash).HasMaxLength(500);
            entity.Property(e => e.Username).HasMaxLength(100);
            // Usernames are unique within each tenant; the same username may exist in two
            // different tenants.
            entity.HasIndex(e => new { e.TenantId, e.Username }).IsUnique();
            // This filtered index covers only live users that have no tenant. Among those, a
            // username may appear once. Soft-deleted rows and tenant users are left out, so two
            // deleted global "admin" rows do not clash. The two filter strings state the same
            // condition, once in bracket quoting with a bit compared to 0 and once in double
            // quotes with boolean NOT.
            entity.HasIndex(e => e.Username, "IX_AppUsers_GlobalUsername").IsUnique().HasFilter(isSqlServer ? "[TenantId] IS NULL AND [IsDeleted] = 0" : "\"TenantId\" IS NULL AND NOT \"IsDeleted\"");
            // Restrict means the database rejects deleting an employee while any user still points
            // at that employee.
            entity.HasOne(e => e.Employee).WithMany().HasForeignKey(e => e.EmployeeId).OnDelete(DeleteBehavior.Restrict);
        });

        modelBuilder.Entity<BloodType>(entity =>
        {
            entity.Property(e => e.Name).HasMaxLength(10);
        });

        modelBuilder.Entity<Booking>(entity =>
        {
            entity.Property(e => e.SlotType).HasMaxLength(100);
            entity.HasIndex(e => e.Date);
            // Deleting the doctor, the patient or the resource deletes that person's or resource's
            // bookings in the database. Employee has no bookings collection, hence the empty
            // WithMany().
            entity.HasOne(e => e.Doctor).WithMany().HasForeignKey(e => e.DoctorEmployeeId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(e => e.Patient).WithMany(p => p.Bookings).HasForeignKey(e => e.PatientId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(e => e.Resource).WithMany(p => p.Bookings).HasForeignKey(e => e.ResourceId).OnDelete(DeleteBehavior.Cascade);
            // ClientSetNull puts no action in the database. EF clears TreatmentSeriesId only on
            // bookings it is tracking when the series is deleted, so untracked bookings still
            // referencing it make the delete fail.
            entity.HasOne(e => e.TreatmentSeries).WithMany(p => p.Bookings).HasForeignKey(e => e.TreatmentSeriesId).OnDelete(DeleteBehavior.ClientSetNull);
        });

        modelBuilder.Entity<Chronic>(entity =>
        {
            entity.Property(e => e.Description).HasMaxLength(500);
            entity.Property(e => e.Name).HasMaxLength(200);
        });

        modelBuilder.Entity<ClinicalRule>(entity =>
        {
            entity.Property(e => e.Condition).HasMaxLength(2000);
            // 4000 is the longest nvarchar SQL Server stores before it switches to nvarchar(max).
            entity.Property(e => e.ConditionJson).HasMaxLength(4000);
            entity.Property(e => e.Message).HasMaxLength(1000);
            entity.Property(e => e.Name).HasMaxLength(200);
            entity.Property(e => e.Recommendation).HasMaxLength(2000);
            entity.Property(e => e.Specialty).HasMaxLength(100);
            entity.Property(e => e.SuggestedDiagnosis).HasMaxLength(200);
            entity.Property(e => e.SuggestedIcdCode).HasMaxLength(20);
        });

        modelBuilder.Entity<DeviceSyncStateRecord>(entity =>
        {
            entity.Property(e => e.DeviceId).HasMaxLength(200);
            // Each device has at most one sync-state row per tenant.
            entity.HasIndex(e => new { e.TenantId, e.DeviceId }).IsUnique();
        });

        modelBuilder.Entity<Employee>(entity =>
        {
            entity.Property(e => e.Code).HasMaxLength(50);
            // Precision 5 with scale 2 allows values up to 999.99, with two decimal places.
            entity.Property(e => e.CommissionPercent).HasPrecision(5, 2);
            entity.Property(e => e.Email).HasMaxLength(200);
            entity.Property(e => e.Name).HasMaxLength(200);
            entity.Property(e => e.Phone).HasMaxLength(20);
            entity.HasIndex(e => e.UserId);
            // Deleting a job keeps its employees and clears their JobId.
            entity.HasOne(e => e.Job).WithMany().HasForeignKey(e => e.JobId).OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<EnumerationFactory>(entity =>
        {
            entity.Property(e => e.CurrentValue).HasMaxLength(50);
            entity.Property(e => e.Key).HasMaxLength(100);
            entity.Property(e => e.Prefix).HasMaxLength(20);
            // Each tenant has one counter per key, so GenerateNextValue for a key always advances
            // the same row.
            entity.HasIndex(e => new { e.TenantId, e.Key }).IsUnique();
        });

        modelBuilder.Entity<Examination>(entity =>
        {
            entity.Property(e => e.FollowUpData).HasMaxLength(500);
            entity.Property(e => e.PositiveData).HasMaxLength(2000);
            entity.HasIndex(e => e.Date);
            // Deleting a booking keeps its examinations and detaches them by clearing BookingId.
            entity.HasOne(e => e.Booking).WithMany(p => p.Examinations).HasForeignKey(e => e.BookingId).OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<ExaminationIcdCode>(entity =>
        {
            // A link row goes away when either its examination or its ICD code is deleted.
            entity.HasOne(e => e.Examination).WithMany(p => p.IcdCodes).HasForeignKey(e => e.ExaminationId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(e => e.IcdCode).WithMany().HasForeignKey(e => e.IcdCodeId).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<Gender>(entity =>
        {
            entity.Property(e => e.Name).HasMaxLength(50);
        });

        modelBuilder.Entity<IcdCode>(entity =>
        {
            entity.Property(e => e.Category).HasMaxLength(200);
            entity.Property(e => e.Code).HasMaxLength(20);
            entity.Property(e => e.Description).HasMaxLength(500);
            // ICD codes are unique per tenant, so two tenants can each hold the same code.
            entity.HasIndex(e => new { e.TenantId, e.Code }).IsUnique();
        });

        modelBuilder.Entity<Job>(entity =>
        {
            entity.Property(e => e.Description).HasMaxLength(500);
            entity.Property(e => e.Name).HasMaxLength(100);
        });

        modelBuilder.Entity<MedicalInvestigation>(entity =>
        {
            entity.Property(e => e.BodyPart).HasMaxLength(100);
            entity.Property(e => e.Category).HasMaxLength(100);
            entity.Property(e => e.Description).HasMaxLength(500);
            entity.Property(e => e.Name).HasMaxLength(200);
            entity.Property(e => e.ReferenceRange).HasMaxLength(200);
            entity.Property(e => e.SampleType).HasMaxLength(100);
            entity.Property(e => e.Unit).HasMaxLength(50);
        });

        modelBuilder.Entity<Medication>(entity =>
        {
            entity.Property(e => e.DosageForm).HasMaxLength(100);
            entity.Property(e => e.GenericName).HasMaxLength(200);
            entity.Property(e => e.Manufacturer).HasMaxLength(200);
            entity.Property(e => e.Name).HasMaxLength(200);
            entity.Property(e => e.Notes).HasMaxLength(1000);
            entity.Property(e => e.Strength).HasMaxLength(50);
            entity.HasIndex(e => e.Name);
            // A medication type cannot be deleted while any medication still uses it.
            entity.HasOne(e => e.MedicationType).WithMany().HasForeignKey(e => e.MedicationTypeId).OnDelete(DeleteBehavior.Restrict);
        });

        modelBuilder.Entity<MedicationType>(entity =>
        {
            entity.Property(e => e.Description).HasMaxLength(500);
            entity.Property(e => e.Name).HasMaxLength(100);
        });

        modelBuilder.Entity<MedicationUsage>(entity =>
        {
            entity.Property(e => e.Code).HasMaxLength(20);
            entity.Property(e => e.Instructions).HasMaxLength(500);
            entity.Property(e => e.Name).HasMaxLength(200);
        });

        modelBuilder.Entity<PatientCondition>(entity =>
        {
            entity.Property(e => e.BodySite).HasMaxLength(200);
            entity.Property(e => e.ConditionCode).HasMaxLength(20);
            entity.Property(e => e.ConditionName).HasMaxLength(500);
            entity.Property(e => e.Notes).HasMaxLength(2000);
            // The column order is tenant, patient, status. The index serves lookups by tenant and
            // patient, with or without a status, but not by patient alone.
            entity.HasIndex(e => new { e.TenantId, e.PatientId, e.ClinicalStatus });
            entity.HasOne(e => e.Chronic).WithMany().HasForeignKey(e => e.ChronicId).OnDelete(DeleteBehavior.SetNull);
            // Deleting a patient deletes their conditions. Deleting the linked chronic entry or
            // the recording employee only clears that reference.
            entity.HasOne(e => e.Patient).WithMany(p => p.Conditions).HasForeignKey(e => e.PatientId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(e => e.RecordedByEmployee).WithMany().HasForeignKey(e => e.RecordedByEmployeeId).OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<Patient>(entity =>
        {
            entity.Property(e => e.Address).HasMaxLength(500);
            entity.Property(e => e.Code).HasMaxLength(50);
            entity.Property(e => e.Name).HasMaxLength(200);
            entity.Property(e => e.Phone01).HasMaxLength(20);
            entity.Property(e => e.Phone02).HasMaxLength(20);
            entity.Property(e => e.Phone03).HasMaxLength(20);
            // Name lookups use a non-unique index. Codes, by contrast, must be unique within a
            // tenant.
            entity.HasIndex(e => e.Name);
            entity.HasIndex(e => new { e.TenantId, e.Code }).IsUnique();
            entity.HasOne(e => e.BloodType).WithMany().HasForeignKey(e => e.BloodTypeId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(e => e.Gender).WithMany().HasForeignKey(e => e.GenderId).OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<Prescription>(entity =>
        {
            entity.Property(e => e.Notes).HasMaxLength(500);
            // Prescriptions belong to their examination and are deleted with it. Removing a
            // medication or usage entry leaves the prescription without that reference.
            entity.HasOne(e => e.Examination).WithMany(p => p.Prescriptions).HasForeignKey(e => e.ExaminationId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(e => e.Medication).WithMany().HasForeignKey(e => e.MedicationId).OnDelete(DeleteBehavior.SetNull);
            entity.HasOne(e => e.MedicationUsage).WithMany().HasForeignKey(e => e.MedicationUsageId).OnDelete(DeleteBehavior.SetNull);
        });

        modelBuilder.Entity<RecurringBookingRule>(entity =>
        {
            entity.HasOne(e => e.Patient).WithMany().HasForeignKey(e => e.PatientId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(e => e.Resource).WithMany().HasForeignKey(e => e.ResourceId).OnDelete(DeleteBehavior.SetNull);
            // Deleting a patient reaches a rule directly and also through TreatmentSeries, which
            // cascades from Patient. Only the direct path cascades; deleting a series does nothing
            // to its rules in the database.
            entity.HasOne(e => e.TreatmentSeries).WithMany(p => p.RecurringRules).HasForeignKey(e => e.TreatmentSeriesId).OnDelete(DeleteBehavior.NoAction);
        });

        modelBuilder.Entity<ReportTemplate>(entity =>
        {
            entity.Property(e => e.Name).HasMaxLength(200);
            entity.Property(e => e.ReportType).HasMaxLength(100);
            entity.HasIndex(e => new { e.TenantId, e.ReportType, e.IsDefault });
        });

        modelBuilder.Entity<Tenant>(entity =>
        {
            entity.Property(e => e.Description).HasMaxLength(500);
            entity.Property(e => e.Key).HasMaxLength(100);
            entity.Property(e => e.Name).HasMaxLength(200);
            // The tenant key is unique across the whole table, since tenants are not scoped by a
            // tenant.
            entity.HasIndex(e => e.Key).IsUnique();
        });

        modelBuilder.Entity<TreatmentSeries>(entity =>
        {
            entity.Property(e => e.FrequencyJson).HasMaxLength(1000);
            entity.Property(e => e.Name).HasMaxLength(200);
            entity.Property(e => e.Notes).HasMaxLength(2000);
            entity.HasOne(e => e.Patient).WithMany().HasForeignKey(e => e.PatientId).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<UserTenant>(entity =>
        {
            // A user can be a member of a given tenant only once. The membership is removed when
            // either the user or the tenant is deleted.
            entity.HasIndex(e => new { e.UserId, e.MemberTenantId }).IsUnique();
            entity.HasOne(e => e.MemberTenant).WithMany().HasForeignKey(e => e.MemberTenantId).OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(e => e.User).WithMany(p => p.UserTenants).HasForeignKey(e => e.UserId).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<VisitInBody>(entity =>
        {
            entity.Property(e => e.Notes).HasMaxLength(1000);
            // In-body measurements belong to their examination and are deleted along with it.
            entity.HasOne(e => e.Examination).WithMany(p => p.VisitInBodies).HasForeignKey(e => e.ExaminationId).OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<VisitMedicalInvestigation>(entity =>
        {
            entity.Property(e => e.Notes).HasMaxLength(1000);
            entity.Property(e => e.Result).HasMaxLength(500);
            entity.HasOne(e => e.Examination).WithMany(p => p.Investigations).HasForeignKey(e => e.ExaminationId).OnDelete(DeleteBehavior.Cascade);
            // Deleting an investigation from the catalogue also deletes every visit result
            // recorded against it.
            entity.HasOne(e => e.Investigation).WithMany().HasForeignKey(e => e.InvestigationId).OnDelete(DeleteBehavior.Cascade);
        });
    }

    /// <summary>
    /// Server-only entities whose mapping conventions cannot infer.
    /// </summary>
    private static void ConfigureServerEntities(ModelBuilder modelBuilder)
    {
        // A subscription's Tenant is the clinic it pays for (ClinicTenantId); its own TenantId
        // stays empty, as platform billing rows are not stamped.
        modelBuilder.Entity<TenantSubscription>()
            .HasOne(e => e.Tenant).WithMany().HasForeignKey(e => e.ClinicTenantId);

        // The seeded clinic has no currency, country or time zone yet, so the codes are optional.
        modelBuilder.Entity<ClinicProfile>(entity =>
        {
            // Currency codes are capped at three characters. All three codes may stay null until
            // the clinic sets them.
            entity.Property(e => e.CurrencyCode).HasMaxLength(3).IsRequired(false);
            entity.Property(e => e.CountryCode).IsRequired(false);
            entity.Property(e => e.TimeZoneId).IsRequired(false);
        });

        // Keyed by clinic type: one module list per type.
        modelBuilder.Entity<ClinicTypeModuleConfiguration>().HasKey(e => e.ClinicType);

        // Two references to the same table need explicit pairing. Only the first one cascades,
        // as in PostgreSqlModelConfiguration.
        modelBuilder.Entity<DrugInteraction>(entity =>
        {
            // Deleting a medication deletes the interactions in which it is the first medication.
            entity.HasOne(e => e.Medication1)
                .WithMany()
                .HasForeignKey(e => e.MedicationId1)
                .OnDelete(DeleteBehavior.Cascade);
            // No database action goes through MedicationId2. Deleting a medication that still
            // appears as the second medication of any interaction is therefore rejected by the
            // constraint.
            entity.HasOne(e => e.Medication2)
                .WithMany()
                .HasForeignKey(e => e.MedicationId2)
                .OnDelete(DeleteBehavior.NoAction);
        });
    }
}
