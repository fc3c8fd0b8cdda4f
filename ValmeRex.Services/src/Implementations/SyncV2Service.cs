/*
 * Runs the server side of device sync in two modes. ProcessBatchAsync sorts a batch so referenced
 * types come first. It applies each mutation through ApplyAsync, which keeps one receipt per
 * mutation id and answers repeats from it, and DecideAndApplyAsync, which checks the writable
 * types, the tenant, the version, and the chat and template rules. It then pages journal changes
 * after the device's cursor, or asks for a snapshot. Snapshot reads walk EntityTypes in order,
 * keeping a type index and an offset in a protected token. Each type is loaded through a generic
 * method closed by reflection. MarkSnapshotCompletedAsync records the finished snapshot that batch
 * pulls depend on.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Server side of Sync V2. A batch applies the device's mutations one by one - each idempotent
/// through a receipt keyed by tenant, device and mutation id, each checked against the server
/// version it was made on (the server wins a conflict) - and then returns the journal changes
/// after the device's cursor. A snapshot streams the clinic's current rows, type by type, under
/// a protected continuation token, all stamped with the journal cursor at its start.
/// </summary>
public class SyncV2Service : ISyncV2Service
{
    /// <summary>
    /// Used when a caller passes zero or a negative page size; larger requests are cut down to
    /// MaxPageSize.
    /// </summary>
    public const int DefaultPageSize = 250;
    public const int MaxPageSize = 500;
    /// <summary>
    /// Every page issued renews the expiry, so a snapshot ends only if more than an hour passes
    /// between two pages.
    /// </summary>
    private static readonly TimeSpan SnapshotTokenLifetime = TimeSpan.FromHours(1);

    /// <summary>
    /// The journal's entity names in snapshot order: lookups and reference rows first, then the
    /// records that point at them.
    /// </summary>
    private static readonly (string Name, Type Type)[] EntityTypes =
    [
        ("Gender", typeof(Gender)), ("BloodType", typeof(BloodType)), ("Chronic", typeof(Chronic)),
        ("Diagnosis", typeof(Diagnosis)), ("MedicationType", typeof(MedicationType)), ("MedicationUsage", typeof(MedicationUsage)),
        ("Job", typeof(Job)), ("Medication", typeof(Medication)), ("MedicalInvestigation", typeof(MedicalInvestigation)),
        ("Employee", typeof(Employee)), ("BookingResource", typeof(BookingResource)), ("Patient", typeof(Patient)),
        ("TreatmentSeries", typeof(TreatmentSeries)), ("PatientCondition", typeof(PatientCondition)), ("Booking", typeof(Booking)),
        ("Examination", typeof(Examination)), ("ExaminationDiagnosis", typeof(ExaminationDiagnosis)), ("Prescription", typeof(Prescription)),
        ("VisitMedicalInvestigation", typeof(VisitMedicalInvestigation)), ("PrescriptionTemplate", typeof(PrescriptionTemplate)),
        ("PrescriptionTemplateItem", typeof(PrescriptionTemplateItem)), ("ReportTemplate", typeof(ReportTemplate)),
        ("ChatConversation", typeof(ChatConversation)), ("ChatParticipant", typeof(ChatParticipant)), ("ChatMessage", typeof(ChatMessage))
    ];

    /// <summary>
    /// Records a device may change. Lookups, medications, staff, resources, treatment series and
    /// report templates are edited on the server only and reach devices through the journal.
    /// </summary>
    private static readonly HashSet<Type> ClientWritable =
    [
        typeof(Patient), typeof(PatientCondition), typeof(Booking), typeof(Examination), typeof(ExaminationDiagnosis),
        typeof(Prescription), typeof(VisitMedicalInvestigation), typeof(PrescriptionTemplate), typeof(PrescriptionTemplateItem),
        typeof(ChatConversation), typeof(ChatParticipant), typeof(ChatMessage)
    ];

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading, and enums are written as
    /// names. The same options serve payloads and stored receipt results, so both must stay in
    /// step.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// LoadPageAsync is generic over the entity type. It is looked up once here and closed over
    /// each type from EntityTypes while a snapshot runs.
    /// </summary>
    private static readonly MethodInfo LoadPageMethod =
        typeof(SyncV2Service).GetMethod(nameof(LoadPageAsync), BindingFlags.NonPublic | BindingFlags.Instance)!;

    private readonly ClinicDbContext _context;
    private readonly ISyncSnapshotTokenProtector _tokens;

    public SyncV2Service(ClinicDbContext context, ISyncSnapshotTokenProtector tokens)
    {
        _context = context;
        _tokens = tokens;
    }

    public async Task<SyncBatchResponse> ProcessBatchAsync(
        Guid tenantId,
        SyncBatchRequest request,
        Guid? actorUserId = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        var response = new SyncBatchResponse();
        var now = DateTime.UtcNow;
        // Both rule objects live for the whole batch and are handed to every mutation applied in
        // it.
        var chatRules = new ChatSyncRules(_context, tenantId, actorUserId, now);
        var templateRules = new PrescriptionTemplateSyncRules(_context, tenantId, actorUserId);

        // Referenced records go first, whatever order the device listed them in.
        var ordered = request.Mutations
            .Select((mutation, index) => (mutation, index, type: TypeFor(mutation.EntityType)))
            .OrderBy(m => m.type is null ? int.MaxValue : Array.FindIndex(EntityTypes, e => e.Type == m.type))
            .ThenBy(m => m.type is not null && ChatSyncRules.Handles(m.type) ? ChatSyncRules.Order(m.type) : 0)
            .ThenBy(m => m.index)
            .ToList();

        // Keeps the device id in scope while the mutations are applied and saved. Disposal
        // releases it when the block ends, even if an exception escapes.
        using (SyncChangeSource.Push(request.DeviceId))
        {
            // Mutations are applied one at a time, and each is saved with its receipt before the
            // next starts. Results follow the sorted order, not the request order: a Booking
            // listed before its Patient comes back after the Patient's result.
            foreach (var (mutation, _, type) in ordered)
            {
                response.Results.Add(await ApplyAsync(tenantId, request.DeviceId, mutation, type, chatRules, templateRules, cancellationToken));
            }
        }

        // The floor is the journal cursor up to which changes relevant to this tenant have been
        // trimmed.
        var floor = await SyncJournalRetentionStore.GetRelevantDeletedThroughCursorAsync(_context, tenantId, cancellationToken);
        var snapshotCompleted = await _context.DeviceSyncStates
            .IgnoreQueryFilters()
            .AnyAsync(s => s.TenantId == tenantId && s.DeviceId == request.DeviceId && s.SyncV2SnapshotCompleted, cancellationToken);
        // For example, with a floor of 1000, a device at cursor 950 is told to take a snapshot and
        // keeps cursor 950; the batch's mutations are still applied.
        if (request.Cursor < floor || !snapshotCompleted)
        {
            // The journal no longer holds everything after the device's cursor, or the device
            // never took a full copy (rows older than the journal reach it only by snapshot).
            response.SnapshotRequired = true;
            response.Cursor = request.Cursor;
            return response;
        }

        // Examples: 0 gives 250, 800 gives 500, and 100 stays 100.
        var pageSize = request.PageSize <= 0 ? DefaultPageSize : Math.Min(request.PageSize, MaxPageSize);
        // Changes with a null tenant belong to shared rows and go to every clinic's devices.
        var changes = await _context.SyncChanges
            .AsNoTracking()
            .Where(c => (c.TenantId == tenantId || c.TenantId == null) && c.Cursor > request.Cursor)
            .OrderBy(c => c.Cursor)
            .Take(pageSize + 1)
            .ToListAsync(cancellationToken);

        // One extra row is fetched so HasMore can be set without a count query; that row is never
        // returned.
        response.HasMore = changes.Count > pageSize;
        foreach (var change in changes.Take(pageSize))
        {
            response.Changes.Add(new SyncRecordDto
            {
                Cursor = change.Cursor,
                EntityType = change.EntityType,
                EntityId = change.EntityId,
                Operation = change.Operation == "Delete" ? SyncMutationOperation.Delete : SyncMutationOperation.Upsert,
                Version = change.Version,
                Payload = ParsePayload(change.PayloadJson)
            });
        }
        // The new cursor is the last change returned, so the next pull resumes right after it.
        // With no changes, the device keeps its own cursor.
        response.Cursor = response.Changes.Count > 0 ? response.Changes[^1].Cursor : request.Cursor;
        return response;
    }

    public async Task<SyncSnapshotPage> GetSnapshotPageAsync(
        Guid tenantId,
        string deviceId,
        string continuationToken,
        int pageSize,
        SyncSeedCatalog? clientSeedCatalog = null,
        CancellationToken cancellationToken = default)
    {
        var now = DateTime.UtcNow;
        SyncSnapshotToken token;
        // An empty token starts a new snapshot whose upper cursor is read now. The client's seed
        // catalog lists global medications the device already holds, and they stay excluded for
        // the whole run.
        if (string.IsNullOrWhiteSpace(continuationToken))
        {
            token = new SyncSnapshotToken
            {
                TenantId = tenantId,
                DeviceId = deviceId,
                UpperCursor = await SyncJournalRetentionStore.GetUpperCursorAsync(_context, cancellationToken),
                SkipSeedMedications = false,
                SeedMedicationExceptions = clientSeedCatalog?.MedicationIds.ToList() ?? new List<Guid>()
            };
        }
        else if (!_tokens.TryUnprotect(continuationToken, out var parsed) || parsed is null
                 || parsed.TenantId != tenantId || parsed.DeviceId != deviceId || parsed.ExpiresAtUtc < now)
        {
            // A token issued for another tenant or device, or one past its expiry, aborts the
            // call; the client has to restart with an empty token.
            throw new InvalidOperationException("The snapshot continuation token is invalid or has expired. Start the snapshot again.");
        }
        else
        {
            token = parsed;
        }

        // ReadSnapshotAsync advances this token object in place, and the same object is protected
        // again as the next continuation token.
        var (page, next) = await ReadSnapshotAsync(token, pageSize, cancellationToken);
        if (next is null)
        {
            // Only the final page marks the device complete. An abandoned snapshot leaves it
            // unmarked, so batch pulls keep asking for a snapshot.
            await MarkSnapshotCompletedAsync(tenantId, deviceId, now, cancellationToken);
        }
        else
        {
            page.ContinuationToken = _tokens.Protect(next);
        }
        return page;
    }

    /// <summary>
    /// Reads the next rows of a snapshot from the position the token holds. Returns the page and
    /// the token for the following one (with a fresh expiry), or null once every type is done.
    /// </summary>
    internal async Task<(SyncSnapshotPage Page, SyncSnapshotToken? Next)> ReadSnapshotAsync(
        SyncSnapshotToken token, int pageSize, CancellationToken cancellationToken)
    {
        // Every record on the page is stamped with this cursor rather than its own, because the
        // rows are current state as of the snapshot's start.
        var page = new SyncSnapshotPage { UpperCursor = token.UpperCursor };
        // Examples: 0 becomes 250, 1000 becomes 500, and 7 stays 7.
        var size = Math.Clamp(pageSize <= 0 ? DefaultPageSize : pageSize, 1, MaxPageSize);

        // One page can span several types: the loop moves on when a type runs out, and stops once
        // the page is full or the type list ends.
        while (page.Records.Count < size && token.EntityTypeIndex < EntityTypes.Length)
        {
            var (name, type) = EntityTypes[token.EntityTypeIndex];
            var wanted = size - page.Records.Count;
            // Closes LoadPageAsync over the current type and awaits the task it returns. The
            // offset counts rows loaded for this type, not records placed on the page.
            var rows = await (Task<List<BaseEntity>>)LoadPageMethod.MakeGenericMethod(type)
                .Invoke(this, [token.TenantId, token.EntityOffset, wanted, cancellationToken])!;

            foreach (var row in rows)
            {
                // The global medication seed is left out when the device seeds its own, and the
                // seeded rows the device already holds are never sent again.
                if (row is Medication && row.TenantId is null
                    && (token.SkipSeedMedications || token.SeedMedicationExceptions.Contains(row.Id)))
                {
                    // Skipped rows still count toward the offset below, so they are not read
                    // again, but a page may hold fewer records than its size.
                    continue;
                }

                page.Records.Add(new SyncRecordDto
                {
                    Cursor = token.UpperCursor,
                    EntityType = name,
                    EntityId = row.Id,
                    Operation = SyncMutationOperation.Upsert,
                    Version = row.Version,
                    Payload = Serialize(row)
                });
            }

            // Fewer rows than asked means the type is exhausted, so reading moves to the next type
            // at offset 0. A full read keeps the type and advances the offset. Example: wanted 250
            // and got 80, so move on; got 250, so the offset grows by 250 and the type is read
            // again, possibly returning nothing.
            if (rows.Count < wanted)
            {
                token.EntityTypeIndex++;
                token.EntityOffset = 0;
            }
            else
            {
                token.EntityOffset += rows.Count;
            }
        }

        // No token is returned once the index passes the last type; otherwise the token's expiry
        // is renewed for the next page.
        page.IsComplete = token.EntityTypeIndex >= EntityTypes.Length;
        if (page.IsComplete) return (page, null);
        token.ExpiresAtUtc = DateTime.UtcNow + SnapshotTokenLifetime;
        return (page, token);
    }

    private async Task<SyncMutationResultDto> ApplyAsync(
        Guid tenantId, string deviceId, SyncMutationDto mutation, Type? type,
        ChatSyncRules chatRules, PrescriptionTemplateSyncRules templateRules,
        CancellationToken cancellationToken)
    {
        // The hash covers type, id, operation, base version and payload. A resent mutation with
        // the same id matches only if none of these changed.
        var hash = RequestHash(mutation);
        var receipt = await _context.SyncMutationReceipts
            .AsNoTracking()
            .FirstOrDefaultAsync(r => r.TenantId == tenantId && r.DeviceId == deviceId && r.MutationId == mutation.MutationId, cancellationToken);
        // A receipt makes the mutation idempotent: its stored result is answered and nothing is
        // applied a second time.
        if (receipt is not null)
        {
            if (receipt.RequestHash != hash)
                return Rejected(mutation, "This mutation id was already used for a different change.");
            // A receipt whose JSON reads as null yields a blank result that carries only the
            // current mutation id.
            var stored = JsonSerializer.Deserialize<SyncMutationResultDto>(receipt.ResultJson, JsonOptions) ?? new SyncMutationResultDto();
            stored.MutationId = mutation.MutationId;
            // A stored conflict or rejection is answered as such, so the device still records it.
            if (stored.Status == SyncMutationStatus.Applied)
                stored.Status = SyncMutationStatus.Duplicate;
            return stored;
        }

        SyncMutationResultDto result;
        try
        {
            result = await DecideAndApplyAsync(tenantId, deviceId, mutation, type, chatRules, templateRules, cancellationToken);
        }
        catch (Exception ex) when (ex is JsonException or DbUpdateException or InvalidOperationException)
        {
            // A change the database refuses is undone in the tracker so it does not block the
            // mutations after it.
            foreach (var entry in _context.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
                entry.State = EntityState.Detached;
            // The rejection is stored as a receipt like any other result, so resending the same
            // mutation gets the same rejection.
            result = Rejected(mutation, ex is JsonException ? "The change could not be read." : "The change could not be saved.");
        }

        // The receipt goes out in the same SaveChangesAsync call as the applied change, so the
        // change and its receipt are saved together.
        _context.SyncMutationReceipts.Add(new SyncMutationReceiptRecord
        {
            TenantId = tenantId,
            DeviceId = deviceId,
            MutationId = mutation.MutationId,
            RequestHash = hash,
            ResultJson = JsonSerializer.Serialize(result, JsonOptions),
            CreatedAtUtc = DateTime.UtcNow
        });
        // A failure in this save is not caught here. It propagates out of ProcessBatchAsync and
        // ends the batch.
        await _context.SaveChangesAsync(cancellationToken);
        return result;
    }

    private async Task<SyncMutationResultDto> DecideAndApplyAsync(
        Guid tenantId, string deviceId, SyncMutationDto mutation, Type? type,
        ChatSyncRules chatRules, PrescriptionTemplateSyncRules templateRules,
        CancellationToken cancellationToken)
    {
        // Entity names that match no entry in EntityTypes map to a null type and are rejected
        // along with server-only types.
        if (type is null || !ClientWritable.Contains(type))
            return Rejected(mutation, "This kind of record is changed on the server only.");

        // Any row the lookup returns is checked against the tenant, and another clinic's record is
        // answered as not found.
        var current = (BaseEntity?)await _context.FindAsync(type, [mutation.EntityId], cancellationToken);
        if (current is not null && current.TenantId != tenantId)
            return Rejected(mutation, "Record not found.");

        BaseEntity? candidate = null;
        if (mutation.Operation == SyncMutationOperation.Upsert)
        {
            // The row always takes the mutation's id and the caller's tenant, whatever the payload
            // says; an empty payload counts as unreadable.
            candidate = (BaseEntity?)mutation.Payload.Deserialize(type, JsonOptions)
                        ?? throw new JsonException("Empty payload.");
            candidate.Id = mutation.EntityId;
            candidate.TenantId = tenantId;
        }

        // The server wins: a change made on an older version is refused and the device gets the
        // server's record to apply over its own. Versions the device itself produced since its
        // base (an edit queued before the previous one was acknowledged) are no conflict.
        if (current is not null && current.Version != mutation.BaseVersion
            && !await IsOwnLineageAsync(tenantId, deviceId, mutation.EntityType, current, mutation.BaseVersion, cancellationToken))
        {
            // ForceApply tells the device to overwrite its copy with this record, and a
            // soft-deleted row is sent as a Delete. Example: the device edited version 3, another
            // device has taken the server to 5, so the reply is a conflict carrying version 5.
            return new SyncMutationResultDto
            {
                MutationId = mutation.MutationId,
                Status = SyncMutationStatus.Conflict,
                Version = current.Version,
                ServerRecord = new SyncRecordDto
                {
                    EntityType = mutation.EntityType,
                    EntityId = current.Id,
                    Operation = current.IsDeleted ? SyncMutationOperation.Delete : SyncMutationOperation.Upsert,
                    Version = current.Version,
                    Payload = Serialize(current),
                    ForceApply = true
                }
            };
        }

        if (ChatSyncRules.Handles(type))
        {
            // Chat rules may reject the change, or report it as already in place. In the second
            // case it is answered as applied with the current version and nothing is written.
            var decision = await chatRules.DecideAsync(mutation.Operation, candidate!, current, cancellationToken);
            if (decision.Outcome == ChatSyncOutcome.Reject) return Rejected(mutation, decision.Reason ?? "Conversation not found.");
            if (decision.Outcome == ChatSyncOutcome.AlreadyApplied)
                return new SyncMutationResultDto { MutationId = mutation.MutationId, Status = SyncMutationStatus.Applied, Version = current?.Version ?? 0 };
        }
        else if (PrescriptionTemplateSyncRules.Handles(type)
                 && await templateRules.FindRejectionAsync(candidate, current, cancellationToken) is { } rejection)
        {
            return Rejected(mutation, rejection);
        }

        var now = DateTime.UtcNow;
        int version;
        if (mutation.Operation == SyncMutationOperation.Delete)
        {
            // Deletes are soft. The row stays with IsDeleted set and its version bumped, so
            // snapshot reads stop returning it.
            if (current is null) return Rejected(mutation, "Record not found.");
            current.IsDeleted = true;
            current.ModifiedAt = now;
            current.Version++;
            version = current.Version;
        }
        else if (current is null)
        {
            // A new row keeps a creation time the device supplied. Its version continues from the
            // base: base 0 gives 1, base 4 gives 5, and a negative base still gives 1.
            candidate!.CreatedAt = candidate.CreatedAt == default ? now : candidate.CreatedAt;
            candidate.Version = Math.Max(1, mutation.BaseVersion + 1);
            _context.Add(candidate);
            version = candidate.Version;
        }
        else
        {
            var createdAt = current.CreatedAt;
            var nextVersion = current.Version + 1;
            // SetValues copies every scalar from the payload, version and creation time included,
            // so those values are restored just after.
            _context.Entry(current).CurrentValues.SetValues(candidate!);
            current.TenantId = tenantId;
            current.CreatedAt = createdAt;
            current.ModifiedAt = now;
            current.Version = nextVersion;
            version = nextVersion;
        }

        return new SyncMutationResultDto { MutationId = mutation.MutationId, Status = SyncMutationStatus.Applied, Version = version };
    }

    /// <summary>
    /// True when every journalled change of the record after the device's base version came from
    /// that device. The change right after the base must still be in the journal, otherwise
    /// trimmed history could hide another device's edit.
    /// </summary>
    private async Task<bool> IsOwnLineageAsync(
        Guid tenantId, string deviceId, string entityType, BaseEntity current, int baseVersion,
        CancellationToken cancellationToken)
    {
        // A base version ahead of the server's own cannot be part of the device's history.
        if (current.Version < baseVersion) return false;
        var entityId = current.Id;
        var later = await _context.SyncChanges
            .AsNoTracking()
            .Where(c => c.TenantId == tenantId && c.EntityType == entityType && c.EntityId == entityId && c.Version > baseVersion)
            .Select(c => new { c.Version, c.SourceDeviceId })
            .ToListAsync(cancellationToken);
        // Example: base 3, server at 5, and journal versions 4 and 5 both from this device give
        // true. If version 4 was trimmed, or 5 came from another device, the result is false and
        // the mutation is a conflict.
        return later.Count > 0
               && later.All(c => c.SourceDeviceId == deviceId)
               && later.Any(c => c.Version == baseVersion + 1)
               && later.Max(c => c.Version) == current.Version;
    }

    private async Task<List<BaseEntity>> LoadPageAsync<T>(Guid tenantId, int offset, int take, CancellationToken cancellationToken)
        where T : BaseEntity
    {
        // Query filters are bypassed, and tenant rows plus shared rows are selected explicitly.
        // Ordering by Id gives Skip a fixed order to resume from between pages.
        var rows = await _context.Set<T>()
            .IgnoreQueryFilters()
            .AsNoTracking()
            .Where(e => !e.IsDeleted && (e.TenantId == tenantId || e.TenantId == null))
            .OrderBy(e => e.Id)
            .Skip(offset)
            .Take(take)
            .ToListAsync(cancellationToken);
        return rows.Cast<BaseEntity>().ToList();
    }

    internal async Task MarkSnapshotCompletedAsync(Guid tenantId, string deviceId, DateTime now, CancellationToken cancellationToken)
    {
        // Creates the device's state row on its first completion, or flips the flag on the
        // existing one; LastSyncTime is set in both cases.
        var state = await _context.DeviceSyncStates
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(s => s.DeviceId == deviceId && s.TenantId == tenantId, cancellationToken);
        if (state is null)
        {
            state = new DeviceSyncStateRecord { DeviceId = deviceId, TenantId = tenantId, CreatedAt = now };
            _context.DeviceSyncStates.Add(state);
        }
        state.SyncV2SnapshotCompleted = true;
        state.LastSyncTime = now;
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Names match exactly and case-sensitively. An unknown name yields the default tuple, whose
    /// type is null.
    /// </summary>
    private static Type? TypeFor(string entityType) =>
        EntityTypes.FirstOrDefault(e => string.Equals(e.Name, entityType, StringComparison.Ordinal)).Type;

    /// <summary>The record's scalar columns, as the journal writes them.</summary>
    private JsonElement Serialize(BaseEntity entity)
    {
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        var entityType = _context.Model.FindEntityType(entity.GetType());
        if (entityType is not null)
        {
            // Only mapped properties backed by a CLR property are written, so navigations and
            // shadow properties are left out.
            foreach (var property in entityType.GetProperties())
                if (property.PropertyInfo is not null) values[property.Name] = property.PropertyInfo.GetValue(entity);
        }
        // An entity type the model does not know serializes as an empty object.
        return JsonSerializer.SerializeToElement(values, JsonOptions);
    }

    private static JsonElement ParsePayload(string json)
    {
        // An empty or unreadable journal payload becomes an empty object instead of failing the
        // whole pull.
        try { return JsonSerializer.Deserialize<JsonElement>(string.IsNullOrWhiteSpace(json) ? "{}" : json); }
        catch (JsonException) { return JsonSerializer.Deserialize<JsonElement>("{}"); }
    }

    private static string RequestHash(SyncMutationDto mutation)
    {
        // An absent payload, as on deletes, hashes as an empty string, and the id is written
        // without dashes.
        var text = string.Join('|', mutation.EntityType, mutation.EntityId.ToString("N"), mutation.Operation,
            mutation.BaseVersion, mutation.Payload.ValueKind == JsonValueKind.Undefined ? string.Empty : mutation.Payload.GetRawText());
        // The lowercase hex SHA-256 of the joined text, compared as a string with the hash stored
        // on the receipt.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }

    /// <summary>
    /// Rejections carry no version, only the reason sent back to the device.
    /// </summary>
    private static SyncMutationResultDto Rejected(SyncMutationDto mutation, string error) => new()
    {
        MutationId = mutation.MutationId,
        Status = SyncMutationStatus.Rejected,
        Error = error
    };
}
