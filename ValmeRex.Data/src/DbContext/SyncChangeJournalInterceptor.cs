/*
 * Hooks EF Core saves so that, before a clinic or server context writes, each added, modified or
 * deleted entity of an allow-listed type gets a SyncChangeRecord queued into the same save. Hard
 * deletes are rewritten as soft-delete tombstones with a raised version, so the journal records a
 * Delete while the row itself survives. Each record carries the entity's scalar property values as
 * JSON, plus the device id that a caller set through SyncChangeSource.Push and restores by
 * disposing the returned scope.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Metadata;

namespace ValmeRex.Data.DbContext;

// Records replayable scalar operations for the explicit desktop sync allow-list. Navigation
// collections, users, identity rows, and the journal itself are intentionally not emitted.
public sealed class SyncChangeJournalInterceptor : SaveChangesInterceptor
{
    /// <summary>
    /// Lookups use the exact CLR type of the tracked entry, so subclasses of these types are not
    /// journaled; the value becomes the record's EntityType text.
    /// </summary>
    private static readonly IReadOnlyDictionary<Type, string> SyncTypes = new Dictionary<Type, string>
    {
        [typeof(Gender)] = "Gender", [typeof(BloodType)] = "BloodType", [typeof(Chronic)] = "Chronic",
        [typeof(Diagnosis)] = "Diagnosis", [typeof(MedicationType)] = "MedicationType", [typeof(MedicationUsage)] = "MedicationUsage",
        [typeof(Job)] = "Job", [typeof(Medication)] = "Medication", [typeof(MedicalInvestigation)] = "MedicalInvestigation",
        [typeof(Employee)] = "Employee", [typeof(BookingResource)] = "BookingResource", [typeof(Patient)] = "Patient",
        [typeof(TreatmentSeries)] = "TreatmentSeries", [typeof(PatientCondition)] = "PatientCondition", [typeof(Booking)] = "Booking",
        [typeof(Examination)] = "Examination", [typeof(ExaminationDiagnosis)] = "ExaminationDiagnosis", [typeof(Prescription)] = "Prescription",
        [typeof(VisitMedicalInvestigation)] = "VisitMedicalInvestigation", [typeof(PrescriptionTemplate)] = "PrescriptionTemplate",
        [typeof(PrescriptionTemplateItem)] = "PrescriptionTemplateItem", [typeof(ReportTemplate)] = "ReportTemplate",
        [typeof(ChatConversation)] = "ChatConversation", [typeof(ChatParticipant)] = "ChatParticipant", [typeof(ChatMessage)] = "ChatMessage" };
    /// <summary>
    /// Web defaults give camelCase property names, and the converter writes enums by name rather
    /// than by number.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    { Converters = { new JsonStringEnumConverter() } };

    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        // Records are added before EF works out the changes to send, so they are inserted in the
        // same SaveChanges call as the entities they describe.
        AppendJournalEntries(eventData.Context);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        AppendJournalEntries(eventData.Context);
        return ValueTask.FromResult(result);
    }

    private static void AppendJournalEntries(Microsoft.EntityFrameworkCore.DbContext? context)
    {
        if (context is not (ClinicDbContext or ServerDbContext)) return;
        // ToList snapshots the entries because adding records changes the tracker during the loop;
        // SyncChangeRecord is not in the allow-list, so new records are never journaled
        // themselves.
        foreach (var entry in context.ChangeTracker.Entries().Where(entry =>
                     SyncTypes.ContainsKey(entry.Metadata.ClrType) && entry.State is EntityState.Added or EntityState.Modified or EntityState.Deleted).ToList())
        {
            if (entry.Entity is not BaseEntity entity) continue;
            // After the conversion the entry is Modified with IsDeleted set, so the operation
            // below becomes Delete; an entity already soft-deleted and then modified is also
            // journaled as Delete.
            if (entry.State == EntityState.Deleted) ConvertDeleteToTombstone(entry, entity);
            var operation = entity.IsDeleted ? "Delete" : "Upsert";
            context.Set<SyncChangeRecord>().Add(new SyncChangeRecord
            {
                TenantId = entity.TenantId,
                EntityType = SyncTypes[entry.Metadata.ClrType],
                EntityId = entity.Id,
                Operation = operation,
                Version = entity.Version,
                OccurredAtUtc = DateTime.UtcNow,
                SourceDeviceId = SyncChangeSource.CurrentDeviceId,
                PayloadJson = SerializeScalars(entry)
            });
        }
    }

    private static void ConvertDeleteToTombstone(EntityEntry entry, BaseEntity entity)
    {
        // Example: original Version 4 and current 4 give max(5, 5) = 5; current 6 gives max(5, 7)
        // = 7.
        var originalVersion = entry.OriginalValues["Version"] as int? ?? entity.Version;
        entry.State = EntityState.Modified;
        entity.IsDeleted = true;
        entity.ModifiedAt = DateTime.UtcNow;
        entity.Version = Math.Max(originalVersion + 1, entity.Version + 1);
    }

    private static string SerializeScalars(EntityEntry entry)
    {
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        // Only properties backed by a CLR property are read, so shadow properties are left out,
        // and the values are the entity's current ones.
        foreach (var property in entry.Metadata.GetProperties())
            if (property.PropertyInfo is not null) values[property.Name] = property.PropertyInfo.GetValue(entry.Entity);
        return JsonSerializer.Serialize(values, JsonOptions);
    }
}

public static class SyncChangeSource
{
    private static readonly AsyncLocal<string?> Device = new();
    public static string? CurrentDeviceId => Device.Value;

    /// <summary>
    /// Nested pushes unwind correctly when their scopes are disposed in reverse order, each
    /// restoring the value it replaced.
    /// </summary>
    public static IDisposable Push(string? deviceId)
    {
        var previous = Device.Value;
        Device.Value = deviceId;
        return new Scope(() => Device.Value = previous);
    }

    private sealed class Scope(Action dispose) : IDisposable
    {
        private Action? _dispose = dispose;

        /// <summary>
        /// The exchange makes Dispose run the restore at most once, even when called twice or from
        /// two threads.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
    }
}
