using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Sync V2 for the desktop client. A batch pushes the device's mutations (base-version checked,
/// the server wins a conflict, each mutation id is applied once per device through a receipt) and
/// then pulls the journal after the device's cursor. A device whose cursor is below the journal's
/// retention floor, or that never finished a Sync V2 snapshot, is told to download one first.
/// Every query names the tenant explicitly and ignores the query filters, so the service does not
/// depend on the request's tenant accessor.
/// </summary>
public class SyncV2Service : ISyncV2Service
{
    private const int DefaultPageSize = 500;
    private const int MaxPageSize = 1000;
    private static readonly TimeSpan SnapshotTokenLifetime = TimeSpan.FromHours(2);

    /// <summary>The same shape the journal interceptor writes: property names as declared, enums as strings.</summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    { Converters = { new JsonStringEnumConverter() } };

    private static readonly JsonSerializerOptions ResultJsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Columns the server stamps itself; a device payload never sets them. CreatedAt is taken from
    /// the payload only when the row is created.
    /// </summary>
    private static readonly HashSet<string> ServerOwnedProperties = new(StringComparer.OrdinalIgnoreCase)
    {
        nameof(BaseEntity.Id), nameof(BaseEntity.TenantId), nameof(BaseEntity.CreatedAt),
        nameof(BaseEntity.ModifiedAt), nameof(BaseEntity.IsDeleted), nameof(BaseEntity.Version)
    };

    private readonly ClinicDbContext _context;
    private readonly ISyncSnapshotTokenProtector _tokenProtector;
    private readonly TimeProvider _timeProvider;

    public SyncV2Service(ClinicDbContext context, ISyncSnapshotTokenProtector tokenProtector, TimeProvider? timeProvider = null)
    {
        _context = context;
        _tokenProtector = tokenProtector;
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<SyncBatchResponse> ProcessBatchAsync(
        Guid tenantId,
        SyncBatchRequest request,
        Guid? actorUserId = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (tenantId == Guid.Empty)
            throw new ArgumentException("A tenant is required for sync.", nameof(tenantId));
        if (string.IsNullOrWhiteSpace(request.DeviceId))
            throw new ArgumentException("A device id is required for sync.", nameof(request));

        var response = new SyncBatchResponse();
        // Mutations are applied one by one in the order sent, so a row created earlier in the
        // batch exists for the rows that point at it.
        foreach (var mutation in request.Mutations)
            response.Results.Add(await ApplyMutationAsync(tenantId, request.DeviceId, mutation, cancellationToken));

        var floor = await SyncJournalRetentionStore.GetRelevantDeletedThroughCursorAsync(_context, tenantId, cancellationToken);
        var state = await FindDeviceStateAsync(tenantId, request.DeviceId, cancellationToken);
        if (request.Cursor < floor || state?.SyncV2SnapshotCompleted != true)
        {
            // Changes the device needs are gone from the journal (or it never had a full copy),
            // so the journal alone cannot bring it up to date.
            response.SnapshotRequired = true;
            response.Cursor = request.Cursor;
        }
        else
        {
            var pageSize = ClampPageSize(request.PageSize);
            var cursor = request.Cursor;
            // Global reference rows are journalled without a tenant and go to every device.
            var changes = await _context.SyncChanges.AsNoTracking()
                .Where(item => (item.TenantId == tenantId || item.TenantId == null) && item.Cursor > cursor)
                .OrderBy(item => item.Cursor)
                .Take(pageSize + 1)
                .ToListAsync(cancellationToken);
            response.HasMore = changes.Count > pageSize;
            foreach (var change in changes.Take(pageSize))
                response.Changes.Add(ToRecord(change));
            response.Cursor = response.Changes.Count > 0 ? response.Changes[^1].Cursor : request.Cursor;
        }

        await RecordDeviceSyncAsync(
            tenantId,
            request.DeviceId,
            state,
            response.Results.Count(item => item.Status == SyncMutationStatus.Conflict),
            snapshotCompleted: false,
            cancellationToken);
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
        if (tenantId == Guid.Empty)
            throw new ArgumentException("A tenant is required for sync.", nameof(tenantId));
        if (string.IsNullOrWhiteSpace(deviceId))
            throw new ArgumentException("A device id is required for sync.", nameof(deviceId));

        var now = _timeProvider.GetUtcNow().UtcDateTime;
        SyncSnapshotToken token;
        if (string.IsNullOrWhiteSpace(continuationToken))
        {
            // The snapshot covers the journal up to this cursor; the device resumes batches from
            // it once the last page is applied.
            token = new SyncSnapshotToken
            {
                TenantId = tenantId,
                DeviceId = deviceId,
                UpperCursor = await SyncJournalRetentionStore.GetUpperCursorAsync(_context, cancellationToken),
                EntityTypeIndex = 0,
                EntityOffset = 0,
                ExpiresAtUtc = now + SnapshotTokenLifetime,
                SkipSeedMedications = false,
                SeedMedicationExceptions = clientSeedCatalog?.MedicationIds.Distinct().ToList() ?? new List<Guid>()
            };
        }
        else if (!_tokenProtector.TryUnprotect(continuationToken, out var parsed) || parsed is null ||
                 parsed.TenantId != tenantId ||
                 !string.Equals(parsed.DeviceId, deviceId, StringComparison.Ordinal) ||
                 parsed.ExpiresAtUtc <= now)
        {
            throw new InvalidOperationException("The snapshot continuation token is invalid or has expired; start a new snapshot.");
        }
        else
        {
            token = parsed;
        }

        var size = ClampPageSize(pageSize);
        var page = new SyncSnapshotPage { UpperCursor = token.UpperCursor };
        var catalog = SyncV2EntityCatalog.All;
        while (page.Records.Count < size && token.EntityTypeIndex < catalog.Count)
        {
            var descriptor = catalog[token.EntityTypeIndex];
            var isMedication = descriptor.ClrType == typeof(Medication);
            var take = size - page.Records.Count;
            var rows = await descriptor.LoadPageAsync(
                _context,
                tenantId,
                isMedication && token.SkipSeedMedications,
                isMedication ? token.SeedMedicationExceptions : Array.Empty<Guid>(),
                token.EntityOffset,
                take,
                cancellationToken);
            foreach (var row in rows)
            {
                page.Records.Add(new SyncRecordDto
                {
                    Cursor = token.UpperCursor,
                    EntityType = descriptor.Name,
                    EntityId = row.Id,
                    // Tombstones are sent too, so a device holding the row learns it is gone.
                    Operation = row.IsDeleted ? SyncMutationOperation.Delete : SyncMutationOperation.Upsert,
                    Version = row.Version,
                    Payload = ToPayload(descriptor.ClrType, row)
                });
            }

            // A short read means this type is exhausted; the next page starts on the next type.
            if (rows.Count < take)
            {
                token.EntityTypeIndex++;
                token.EntityOffset = 0;
            }
            else
            {
                token.EntityOffset += rows.Count;
            }
        }

        page.IsComplete = token.EntityTypeIndex >= catalog.Count;
        if (page.IsComplete)
        {
            page.ContinuationToken = null;
            var state = await FindDeviceStateAsync(tenantId, deviceId, cancellationToken);
            await RecordDeviceSyncAsync(tenantId, deviceId, state, 0, snapshotCompleted: true, cancellationToken);
        }
        else
        {
            page.ContinuationToken = _tokenProtector.Protect(token);
        }
        return page;
    }

    private async Task<SyncMutationResultDto> ApplyMutationAsync(
        Guid tenantId,
        string deviceId,
        SyncMutationDto mutation,
        CancellationToken cancellationToken)
    {
        var requestHash = HashMutation(mutation);
        var receipt = await FindReceiptAsync(tenantId, deviceId, mutation.MutationId, cancellationToken);
        if (receipt is not null)
            return await ReplayAsync(tenantId, receipt, mutation, requestHash, cancellationToken);

        try
        {
            return await TryApplyAsync(tenantId, deviceId, mutation, requestHash, cancellationToken);
        }
        catch (DbUpdateConcurrencyException)
        {
            // Another writer changed the row between the read and the save: the server wins.
            _context.ChangeTracker.Clear();
            SyncV2EntityCatalog.TryGet(mutation.EntityType, out var descriptor);
            var current = await descriptor.FindAsync(_context, mutation.EntityId, cancellationToken);
            var result = Conflict(mutation, descriptor, current);
            await SaveReceiptAsync(tenantId, deviceId, mutation, requestHash, result, cancellationToken);
            return result;
        }
        catch (DbUpdateException exception)
        {
            _context.ChangeTracker.Clear();
            // The same mutation sent twice at once: the other request stored the receipt first.
            var concurrent = await FindReceiptAsync(tenantId, deviceId, mutation.MutationId, cancellationToken);
            if (concurrent is not null)
                return await ReplayAsync(tenantId, concurrent, mutation, requestHash, cancellationToken);
            var result = Rejected(mutation, exception.GetBaseException().Message);
            await SaveReceiptAsync(tenantId, deviceId, mutation, requestHash, result, cancellationToken);
            return result;
        }
    }

    private async Task<SyncMutationResultDto> TryApplyAsync(
        Guid tenantId,
        string deviceId,
        SyncMutationDto mutation,
        string requestHash,
        CancellationToken cancellationToken)
    {
        if (!SyncV2EntityCatalog.TryGet(mutation.EntityType, out var descriptor))
            return await RejectAsync($"Unknown sync entity type '{mutation.EntityType}'.");
        if (!descriptor.Writable)
            return await RejectAsync($"{descriptor.Name} rows cannot be changed from a device.");
        if (mutation.EntityId == Guid.Empty)
            return await RejectAsync("The mutation has no entity id.");

        var entity = await descriptor.FindAsync(_context, mutation.EntityId, cancellationToken);
        if (entity is not null && entity.TenantId != tenantId)
        {
            _context.ChangeTracker.Clear();
            return await RejectAsync("The row belongs to another clinic.");
        }

        if (entity is not null && entity.Version != mutation.BaseVersion &&
            !await IsOwnLineageAsync(tenantId, deviceId, descriptor.Name, entity, mutation.BaseVersion, cancellationToken))
        {
            var conflict = Conflict(mutation, descriptor, entity);
            _context.ChangeTracker.Clear();
            await SaveReceiptAsync(tenantId, deviceId, mutation, requestHash, conflict, cancellationToken);
            return conflict;
        }

        if (mutation.Operation == SyncMutationOperation.Delete)
        {
            if (entity is null || entity.IsDeleted)
            {
                // Nothing left to delete; the device's wish already holds.
                _context.ChangeTracker.Clear();
                var unchanged = new SyncMutationResultDto
                {
                    MutationId = mutation.MutationId,
                    Status = SyncMutationStatus.Applied,
                    Version = entity?.Version ?? 0
                };
                await SaveReceiptAsync(tenantId, deviceId, mutation, requestHash, unchanged, cancellationToken);
                return unchanged;
            }
            // Saved as a tombstone; SaveChanges raises the version and the journal records a Delete.
            entity.IsDeleted = true;
        }
        else
        {
            if (mutation.Payload.ValueKind != JsonValueKind.Object)
                return await RejectAsync("The mutation payload must be a JSON object.");
            try
            {
                if (entity is null)
                {
                    entity = (BaseEntity)Activator.CreateInstance(descriptor.ClrType)!;
                    ApplyPayload(descriptor.ClrType, entity, mutation.Payload, isNew: true);
                    entity.Id = mutation.EntityId;
                    entity.TenantId = tenantId;
                    entity.IsDeleted = false;
                    entity.Version = 0;
                    _context.Add(entity);
                }
                else
                {
                    ApplyPayload(descriptor.ClrType, entity, mutation.Payload, isNew: false);
                    entity.IsDeleted = false;
                }
            }
            catch (Exception exception) when (exception is JsonException or InvalidOperationException or NotSupportedException or ArgumentException)
            {
                _context.ChangeTracker.Clear();
                return await RejectAsync("The mutation payload could not be read: " + exception.Message);
            }
        }

        // The row and its receipt commit together, so a replay never finds one without the other.
        await using var transaction = _context.Database.IsRelational()
            ? await _context.Database.BeginTransactionAsync(cancellationToken)
            : null;
        using (SyncChangeSource.Push(deviceId))
        {
            await _context.SaveChangesAsync(cancellationToken);
        }
        var applied = new SyncMutationResultDto
        {
            MutationId = mutation.MutationId,
            Status = SyncMutationStatus.Applied,
            Version = entity.Version
        };
        _context.ChangeTracker.Clear();
        await SaveReceiptAsync(tenantId, deviceId, mutation, requestHash, applied, cancellationToken);
        if (transaction is not null)
            await transaction.CommitAsync(cancellationToken);
        return applied;

        async Task<SyncMutationResultDto> RejectAsync(string error)
        {
            var rejected = Rejected(mutation, error);
            if (descriptor is not null && mutation.EntityId != Guid.Empty)
            {
                // The device's copy is rebased on the server's row when there is one in its clinic.
                var current = await descriptor.FindAsync(_context, mutation.EntityId, cancellationToken);
                if (current is not null && current.TenantId == tenantId)
                    rejected.ServerRecord = ToServerRecord(descriptor, current);
                _context.ChangeTracker.Clear();
            }
            await SaveReceiptAsync(tenantId, deviceId, mutation, requestHash, rejected, cancellationToken);
            return rejected;
        }
    }

    /// <summary>
    /// True when every journalled change after the device's base version came from the device
    /// itself (for example a second local edit queued before the first was acknowledged). The
    /// entry for BaseVersion + 1 must still be in the journal, otherwise trimmed history could hide
    /// another device's change.
    /// </summary>
    private async Task<bool> IsOwnLineageAsync(
        Guid tenantId,
        string deviceId,
        string entityType,
        BaseEntity entity,
        int baseVersion,
        CancellationToken cancellationToken)
    {
        if (entity.Version < baseVersion)
            return false;
        var entityId = entity.Id;
        var later = await _context.SyncChanges.AsNoTracking()
            .Where(item => item.TenantId == tenantId && item.EntityType == entityType &&
                           item.EntityId == entityId && item.Version > baseVersion)
            .Select(item => new { item.Version, item.SourceDeviceId })
            .ToListAsync(cancellationToken);
        return later.Count > 0 &&
               later.All(item => string.Equals(item.SourceDeviceId, deviceId, StringComparison.Ordinal)) &&
               later.Any(item => item.Version == baseVersion + 1) &&
               later.Max(item => item.Version) == entity.Version;
    }

    private async Task<SyncMutationResultDto> ReplayAsync(
        Guid tenantId,
        SyncMutationReceiptRecord receipt,
        SyncMutationDto mutation,
        string requestHash,
        CancellationToken cancellationToken)
    {
        if (!string.IsNullOrEmpty(receipt.RequestHash) &&
            !string.Equals(receipt.RequestHash, requestHash, StringComparison.OrdinalIgnoreCase))
        {
            return Rejected(mutation, "The mutation id was already used for a different change.");
        }

        var stored = JsonSerializer.Deserialize<SyncMutationResultDto>(receipt.ResultJson, ResultJsonOptions)
                     ?? new SyncMutationResultDto { MutationId = mutation.MutationId, Status = SyncMutationStatus.Applied };
        stored.MutationId = mutation.MutationId;
        if (stored.Status == SyncMutationStatus.Applied)
        {
            stored.Status = SyncMutationStatus.Duplicate;
            stored.ServerRecord = null;
        }
        else if (stored.Status == SyncMutationStatus.Conflict &&
                 SyncV2EntityCatalog.TryGet(mutation.EntityType, out var descriptor))
        {
            // The stored server row may be stale by now; the device rebases on the current one.
            var current = await descriptor.FindAsync(_context, mutation.EntityId, cancellationToken);
            _context.ChangeTracker.Clear();
            if (current is not null && current.TenantId == tenantId)
                stored.ServerRecord = ToServerRecord(descriptor, current);
        }
        return stored;
    }

    private Task<SyncMutationReceiptRecord?> FindReceiptAsync(
        Guid tenantId,
        string deviceId,
        Guid mutationId,
        CancellationToken cancellationToken) =>
        _context.SyncMutationReceipts.AsNoTracking()
            .SingleOrDefaultAsync(item => item.TenantId == tenantId && item.DeviceId == deviceId && item.MutationId == mutationId,
                cancellationToken);

    private async Task SaveReceiptAsync(
        Guid tenantId,
        string deviceId,
        SyncMutationDto mutation,
        string requestHash,
        SyncMutationResultDto result,
        CancellationToken cancellationToken)
    {
        _context.SyncMutationReceipts.Add(new SyncMutationReceiptRecord
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            DeviceId = deviceId,
            MutationId = mutation.MutationId,
            RequestHash = requestHash,
            ResultJson = JsonSerializer.Serialize(result, ResultJsonOptions),
            CreatedAtUtc = _timeProvider.GetUtcNow().UtcDateTime
        });
        await _context.SaveChangesAsync(cancellationToken);
        _context.ChangeTracker.Clear();
    }

    private async Task<DeviceSyncStateRecord?> FindDeviceStateAsync(Guid tenantId, string deviceId, CancellationToken cancellationToken) =>
        await _context.DeviceSyncStates.IgnoreQueryFilters()
            .Where(item => item.TenantId == tenantId && item.DeviceId == deviceId && !item.IsDeleted)
            .OrderBy(item => item.CreatedAt)
            .FirstOrDefaultAsync(cancellationToken);

    private async Task RecordDeviceSyncAsync(
        Guid tenantId,
        string deviceId,
        DeviceSyncStateRecord? state,
        int conflicts,
        bool snapshotCompleted,
        CancellationToken cancellationToken)
    {
        if (state is null)
        {
            state = new DeviceSyncStateRecord { Id = Guid.NewGuid(), TenantId = tenantId, DeviceId = deviceId };
            _context.DeviceSyncStates.Add(state);
        }
        state.LastSyncTime = _timeProvider.GetUtcNow().UtcDateTime;
        if (snapshotCompleted)
            state.SyncV2SnapshotCompleted = true;
        else
            state.TotalSyncs++;
        state.ConflictsResolved += conflicts;
        await _context.SaveChangesAsync(cancellationToken);
    }

    private void ApplyPayload(Type clrType, BaseEntity entity, JsonElement payload, bool isNew)
    {
        var values = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in payload.EnumerateObject())
            values[item.Name] = item.Value;

        var entityType = _context.Model.FindEntityType(clrType)
            ?? throw new InvalidOperationException("EF metadata for " + clrType.Name + " is unavailable.");
        foreach (var property in entityType.GetProperties())
        {
            if (property.PropertyInfo is not { CanWrite: true } propertyInfo || property.IsPrimaryKey())
                continue;
            if (ServerOwnedProperties.Contains(property.Name) &&
                !(isNew && string.Equals(property.Name, nameof(BaseEntity.CreatedAt), StringComparison.Ordinal)))
                continue;
            if (!values.TryGetValue(property.Name, out var value))
                continue;
            propertyInfo.SetValue(entity, value.Deserialize(propertyInfo.PropertyType, JsonOptions));
        }
    }

    private JsonElement ToPayload(Type clrType, BaseEntity entity)
    {
        var entityType = _context.Model.FindEntityType(clrType)
            ?? throw new InvalidOperationException("EF metadata for " + clrType.Name + " is unavailable.");
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var property in entityType.GetProperties())
            if (property.PropertyInfo is not null)
                values[property.Name] = property.PropertyInfo.GetValue(entity);
        return JsonSerializer.SerializeToElement(values, JsonOptions);
    }

    private SyncRecordDto ToServerRecord(SyncV2EntityCatalog.Descriptor descriptor, BaseEntity entity) => new()
    {
        Cursor = 0,
        EntityType = descriptor.Name,
        EntityId = entity.Id,
        Operation = entity.IsDeleted ? SyncMutationOperation.Delete : SyncMutationOperation.Upsert,
        Version = entity.Version,
        Payload = ToPayload(descriptor.ClrType, entity),
        // The device overwrites its copy even though it still holds the losing edit.
        ForceApply = true
    };

    private SyncMutationResultDto Conflict(SyncMutationDto mutation, SyncV2EntityCatalog.Descriptor descriptor, BaseEntity? current) => new()
    {
        MutationId = mutation.MutationId,
        Status = SyncMutationStatus.Conflict,
        Version = current?.Version ?? 0,
        Error = "The row changed on the server since the device's copy; the server's version was kept.",
        ServerRecord = current is null ? null : ToServerRecord(descriptor, current)
    };

    private static SyncMutationResultDto Rejected(SyncMutationDto mutation, string error) => new()
    {
        MutationId = mutation.MutationId,
        Status = SyncMutationStatus.Rejected,
        Error = error
    };

    private static SyncRecordDto ToRecord(SyncChangeRecord change) => new()
    {
        Cursor = change.Cursor,
        EntityType = change.EntityType,
        EntityId = change.EntityId,
        Operation = Enum.TryParse<SyncMutationOperation>(change.Operation, ignoreCase: true, out var operation)
            ? operation
            : SyncMutationOperation.Upsert,
        Version = change.Version,
        Payload = ParsePayload(change.PayloadJson)
    };

    private static JsonElement ParsePayload(string payloadJson)
    {
        using var document = JsonDocument.Parse(string.IsNullOrWhiteSpace(payloadJson) ? "{}" : payloadJson);
        return document.RootElement.Clone();
    }

    /// <summary>
    /// SHA-256 over everything that makes up the change, as 64 hex characters (the receipt's
    /// RequestHash column width).
    /// </summary>
    private static string HashMutation(SyncMutationDto mutation)
    {
        var payload = mutation.Payload.ValueKind == JsonValueKind.Undefined ? string.Empty : mutation.Payload.GetRawText();
        var text = string.Join('|', mutation.EntityType, mutation.EntityId.ToString("D"), mutation.Operation.ToString(),
            mutation.BaseVersion.ToString(System.Globalization.CultureInfo.InvariantCulture), payload);
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
    }

    private static int ClampPageSize(int pageSize) =>
        pageSize <= 0 ? DefaultPageSize : Math.Min(pageSize, MaxPageSize);
}
