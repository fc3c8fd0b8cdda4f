using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The server's side of the desktop sync allow-list: the same 25 names, in the same order, as the
/// journal interceptor and the client's ClientSyncEntityCatalog. The order is the canonical
/// snapshot order, so reference rows arrive before the rows that point at them. Writable types
/// accept device mutations; global types may also have rows without a tenant.
/// </summary>
internal static class SyncV2EntityCatalog
{
    private static readonly Descriptor[] Descriptors =
    [
        Create<Gender>(nameof(Gender), false, true), Create<BloodType>(nameof(BloodType), false, true),
        Create<Chronic>(nameof(Chronic), false, true), Create<Diagnosis>(nameof(Diagnosis), false, true),
        Create<MedicationType>(nameof(MedicationType), false, true), Create<MedicationUsage>(nameof(MedicationUsage), false, true),
        Create<Job>(nameof(Job), false, true), Create<Medication>(nameof(Medication), false, true),
        Create<MedicalInvestigation>(nameof(MedicalInvestigation), false, false), Create<Employee>(nameof(Employee), false, false),
        Create<BookingResource>(nameof(BookingResource), false, false), Create<Patient>(nameof(Patient), true, false),
        Create<TreatmentSeries>(nameof(TreatmentSeries), false, false), Create<PatientCondition>(nameof(PatientCondition), true, false),
        Create<Booking>(nameof(Booking), true, false), Create<Examination>(nameof(Examination), true, false),
        Create<ExaminationDiagnosis>(nameof(ExaminationDiagnosis), true, false), Create<Prescription>(nameof(Prescription), true, false),
        Create<VisitMedicalInvestigation>(nameof(VisitMedicalInvestigation), true, false),
        Create<PrescriptionTemplate>(nameof(PrescriptionTemplate), true, false),
        Create<PrescriptionTemplateItem>(nameof(PrescriptionTemplateItem), true, false), Create<ReportTemplate>(nameof(ReportTemplate), false, true),
        Create<ChatConversation>(nameof(ChatConversation), true, false), Create<ChatParticipant>(nameof(ChatParticipant), true, false),
        Create<ChatMessage>(nameof(ChatMessage), true, false)
    ];

    private static readonly IReadOnlyDictionary<string, Descriptor> ByName =
        Descriptors.ToDictionary(item => item.Name, StringComparer.OrdinalIgnoreCase);

    public static IReadOnlyList<Descriptor> All => Descriptors;

    public static bool TryGet(string entityType, out Descriptor descriptor) =>
        ByName.TryGetValue(entityType, out descriptor!);

    /// <summary>
    /// FindAsync loads one row by id whatever its tenant, so the caller can refuse another
    /// tenant's row. LoadPageAsync reads one snapshot page of the tenant's rows, and of the global
    /// rows for global types, ordered by id; excludedGlobalIds are global rows left out while they
    /// are still unmodified seed rows.
    /// </summary>
    internal sealed record Descriptor(
        string Name,
        Type ClrType,
        bool Writable,
        bool AllowGlobal,
        Func<ClinicDbContext, Guid, CancellationToken, Task<BaseEntity?>> FindAsync,
        Func<ClinicDbContext, Guid, bool, IReadOnlyCollection<Guid>, int, int, CancellationToken, Task<List<BaseEntity>>> LoadPageAsync);

    private static Descriptor Create<TEntity>(string name, bool writable, bool allowGlobal)
        where TEntity : BaseEntity =>
        new(
            name,
            typeof(TEntity),
            writable,
            allowGlobal,
            static async (context, id, cancellationToken) =>
                await context.Set<TEntity>().IgnoreQueryFilters()
                    .SingleOrDefaultAsync(item => item.Id == id, cancellationToken),
            async (context, tenantId, skipGlobal, excludedGlobalIds, offset, take, cancellationToken) =>
            {
                var includeGlobal = allowGlobal && !skipGlobal;
                var excluded = excludedGlobalIds.ToList();
                List<TEntity> entities = await context.Set<TEntity>().IgnoreQueryFilters().AsNoTracking()
                    .Where(item => item.TenantId == tenantId ||
                                   (includeGlobal && item.TenantId == null &&
                                    !(excluded.Contains(item.Id) && item.ModifiedAt == null)))
                    .OrderBy(item => item.Id)
                    .Skip(offset)
                    .Take(take)
                    .ToListAsync(cancellationToken);
                return entities.Cast<BaseEntity>().ToList();
            });
}
