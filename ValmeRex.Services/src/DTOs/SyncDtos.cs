using System.Text.Json;
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

// ---- Sync V2 wire types (api/sync/v2) ----

/// <summary>
/// What the server's Sync V2 endpoint supports. The client activates Sync V2 only when the
/// protocol version and every required feature are present and the limits cover its batch and
/// page sizes.
/// </summary>
public class SyncCapabilitiesResponse
{
    public bool SyncV2Supported { get; set; }
    public int ProtocolVersion { get; set; }
    public bool SupportsSnapshot { get; set; }
    public bool SupportsIdempotentMutations { get; set; }
    public bool SupportsServerWinsConflicts { get; set; }
    public int MaxMutationsPerBatch { get; set; }
    public int MaxPageSize { get; set; }
}

/// <summary>
/// One push-and-pull round: the device's pending mutations, and the journal cursor it has applied
/// so far. The tenant comes from the caller's token, never from the body.
/// </summary>
public class SyncBatchRequest
{
    public string DeviceId { get; set; } = string.Empty;
    /// <summary>The last server cursor the device has applied; changes after it are returned.</summary>
    public long Cursor { get; set; }
    /// <summary>Most changes to return; 0 lets the server choose.</summary>
    public int PageSize { get; set; }
    public List<SyncMutationDto> Mutations { get; set; } = new();
}

/// <summary>
/// A local change. MutationId makes a retried mutation idempotent; BaseVersion is the server
/// version the change was made on.
/// </summary>
public class SyncMutationDto
{
    public Guid MutationId { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public SyncMutationOperation Operation { get; set; }
    public int BaseVersion { get; set; }
    public JsonElement Payload { get; set; }
}

public enum SyncMutationStatus
{
    /// <summary>Stored; Version is the new server version.</summary>
    Applied,
    /// <summary>Already processed earlier; the stored result is returned again.</summary>
    Duplicate,
    /// <summary>The server row changed since BaseVersion; the server wins and ServerRecord holds its state.</summary>
    Conflict,
    /// <summary>Refused by a rule; Error says why.</summary>
    Rejected
}

public class SyncMutationResultDto
{
    public Guid MutationId { get; set; }
    public SyncMutationStatus Status { get; set; }
    public int Version { get; set; }
    public string? Error { get; set; }
    public SyncRecordDto? ServerRecord { get; set; }
}

/// <summary>
/// A journaled server change. ForceApply asks the client to overwrite a local row even when it
/// has pending edits (used for conflict and rejection rebases).
/// </summary>
public class SyncRecordDto
{
    public long Cursor { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public SyncMutationOperation Operation { get; set; }
    public int Version { get; set; }
    public JsonElement Payload { get; set; }
    public bool ForceApply { get; set; }
}

public class SyncBatchResponse
{
    public List<SyncMutationResultDto> Results { get; set; } = new();
    public List<SyncRecordDto> Changes { get; set; } = new();
    /// <summary>The cursor after the returned changes; the next batch sends it back.</summary>
    public long Cursor { get; set; }
    public bool HasMore { get; set; }
    /// <summary>
    /// The device's cursor is older than the journal keeps; it must download a snapshot before
    /// pulling changes again.
    /// </summary>
    public bool SnapshotRequired { get; set; }
}

/// <summary>
/// One page of a full download. Every page of one snapshot has the same UpperCursor; the device
/// continues from there with batches once the last page (IsComplete) is applied.
/// </summary>
public class SyncSnapshotPage
{
    public long UpperCursor { get; set; }
    public List<SyncRecordDto> Records { get; set; } = new();
    /// <summary>Opaque token for the next page; null on the last page.</summary>
    public string? ContinuationToken { get; set; }
    public bool IsComplete { get; set; }
}

/// <summary>
/// The seeding rows a device already holds, so a snapshot does not send them again.
/// </summary>
public class SyncSeedCatalog
{
    /// <summary>Ids of the global (tenant-less) medication rows present locally.</summary>
    public List<Guid> MedicationIds { get; set; } = new();
}

/// <summary>
/// One chunk of the ordered snapshot download started by ISyncSnapshotDownloadService.
/// </summary>
public class SyncSnapshotDownloadResponse
{
    public long UpperCursor { get; set; }
    public List<SyncRecordDto> Records { get; set; } = new();
    /// <summary>Protected resume token for the next chunk; null once complete.</summary>
    public string? ResumeToken { get; set; }
    public bool IsComplete { get; set; }
}

// ---- Sync V1 (ISyncService) ----

public class SyncRequest
{
    public Guid? TenantId { get; set; }
    public string? TenantKey { get; set; }
    public string? DeviceId { get; set; }
    public DateTime? LastSyncTime { get; set; }
    public SyncPayload LocalChanges { get; set; } = new();
}

public class SyncResponse
{
    public bool Success { get; set; }
    public DateTime SyncTime { get; set; }
    public SyncPayload? ServerChanges { get; set; }
    public List<SyncConflict> Conflicts { get; set; } = new();
    public string? ErrorMessage { get; set; }
}

/// <summary>
/// The rows of a V1 sync in either direction; lookups only flow from the server.
/// </summary>
public class SyncPayload
{
    public List<PatientSyncDto> Patients { get; set; } = new();
    public List<BookingSyncDto> Bookings { get; set; } = new();
    public List<ExaminationSyncDto> Examinations { get; set; } = new();
    public List<PrescriptionSyncDto> Prescriptions { get; set; } = new();
    public List<MedicationSyncDto> Medications { get; set; } = new();
    public List<DiagnosisSyncDto> Diagnoses { get; set; } = new();
    public List<LookupSyncDto> Genders { get; set; } = new();
    public List<LookupSyncDto> BloodTypes { get; set; } = new();
    public List<LookupSyncDto> Chronics { get; set; } = new();
    public List<LookupSyncDto> MedicationTypes { get; set; } = new();
    public List<LookupSyncDto> MedicationUsages { get; set; } = new();
}

/// <summary>
/// The members every V1 sync row carries; conflicts compare ModifiedAt, or CreatedAt when unset.
/// </summary>
public abstract class SyncEntityBase
{
    public Guid Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public bool IsDeleted { get; set; }
    public Guid? TenantId { get; set; }
    public int Version { get; set; }
}

/// <summary>
/// Resolution is "ClientWins" or "ServerWins" (last write wins).
/// </summary>
public class SyncConflict
{
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string ConflictType { get; set; } = string.Empty;
    public string Resolution { get; set; } = string.Empty;
}
