/*
 * Maps each synced entity type to a descriptor holding its name, CLR type, writable and
 * allowGlobal flags, and two loaders built per type. Lookups go by CLR type or by name, through
 * two dictionaries built once from the same descriptor array, and All exposes that array. The
 * loaders skip EF Core query filters, so they see rows those filters would hide. They return
 * BaseEntity lists, so callers can handle every type the same way.
 */
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Sync.Client.Persistence;

internal static class ClientSyncEntityCatalog
{
    /// <summary>
    /// Each name comes from nameof, so it matches its type exactly. Two entries sharing a type, or
    /// a name that differs only by case, would make the dictionary builds below throw during static
    /// initialization.
    /// </summary>
    private static readonly ClientSyncEntityDescriptor[] Descriptors =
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

    private static readonly IReadOnlyDictionary<Type, ClientSyncEntityDescriptor> ByClrType =
        Descriptors.ToDictionary(item => item.ClrType);

    /// <summary>
    /// This lookup ignores case, so "patient" and "Patient" find the same descriptor.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, ClientSyncEntityDescriptor> ByName =
        Descriptors.ToDictionary(item => item.Name, StringComparer.OrdinalIgnoreCase);

    public static bool TryGet(Type clrType, out ClientSyncEntityDescriptor descriptor) =>
        ByClrType.TryGetValue(clrType, out descriptor!);

    /// <summary>
    /// On a miss this returns false and leaves descriptor null.
    /// </summary>
    public static bool TryGet(string entityType, out ClientSyncEntityDescriptor descriptor) =>
        ByName.TryGetValue(entityType, out descriptor!);

    public static IReadOnlyList<ClientSyncEntityDescriptor> All => Descriptors;

    private static ClientSyncEntityDescriptor Create<TEntity>(string name, bool writable, bool allowGlobal)
        where TEntity : BaseEntity =>
        new(
            name,
            typeof(TEntity),
            writable,
            allowGlobal,
            static async (context, ids, cancellationToken) =>
            {
                // Ids with no matching row are simply absent from the result.
                List<TEntity> entities = await context.Set<TEntity>().IgnoreQueryFilters()
                    .Where(item => ids.Contains(item.Id)).ToListAsync(cancellationToken).ConfigureAwait(false);
                return entities.Cast<BaseEntity>().ToList();
            },
            static async (context, tenantId, watermark, cancellationToken) =>
            {
                // The watermark test is strict: with a watermark of 10:00, a row created at 09:00
                // and modified at 10:05 is returned, but one created at exactly 10:00 and never
                // modified is not. Ties on CreatedAt are ordered by Id.
                List<TEntity> entities = await context.Set<TEntity>().IgnoreQueryFilters()
                    .Where(item =>
                        item.TenantId == tenantId &&
                        (item.CreatedAt > watermark ||
                        (item.ModifiedAt.HasValue && item.ModifiedAt > watermark)))
                    .OrderBy(item => item.CreatedAt).ThenBy(item => item.Id)
                    .ToListAsync(cancellationToken).ConfigureAwait(false);
                return entities.Cast<BaseEntity>().ToList();
            });
}
