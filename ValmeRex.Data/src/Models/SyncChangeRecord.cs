using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.Models;

[Table("SyncChanges")]
[Index(nameof(TenantId), nameof(Cursor))]
[Index(nameof(OccurredAtUtc))]
public sealed class SyncChangeRecord
{
    /// <summary>
    /// Assigned by the database on insert, so it reads 0 until the row is saved.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Cursor { get; set; }

    /// <summary>
    /// Null marks the anonymous scope, as the retention floor's ScopeKey describes.
    /// </summary>
    public Guid? TenantId { get; set; }

    [MaxLength(100)]
    public string EntityType { get; set; } = string.Empty;

    public Guid EntityId { get; set; }

    [MaxLength(20)]
    public string Operation { get; set; } = string.Empty;

    public int Version { get; set; }

    /// <summary>
    /// Defaults to an empty JSON object rather than an empty string, so an unset payload still
    /// parses.
    /// </summary>
    public string PayloadJson { get; set; } = "{}";

    public DateTime OccurredAtUtc { get; set; }

    [MaxLength(200)]
    public string? SourceDeviceId { get; set; }
}

/// <summary>
/// The unique index allows only one receipt per tenant, device and mutation id. A replayed mutation
/// therefore cannot insert a second row; the insert fails instead.
/// </summary>
[Table("SyncMutationReceipts")]
[Index(nameof(TenantId), nameof(DeviceId), nameof(MutationId), IsUnique = true)]
[Index(nameof(CreatedAtUtc))]
public sealed class SyncMutationReceiptRecord
{
    [Key]
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid TenantId { get; set; }

    [MaxLength(200)]
    public string DeviceId { get; set; } = string.Empty;

    public Guid MutationId { get; set; }

    [MaxLength(64)]
    public string RequestHash { get; set; } = string.Empty;

    public string ResultJson { get; set; } = "{}";

    public DateTime CreatedAtUtc { get; set; }
}

/// <summary>
/// Physical-retention boundary for one tenant's sync change journal (or the
/// anonymous scope). Every cursor at or below this value has been removed.
/// </summary>
[Table("SyncJournalRetentionFloors")]
[Index(nameof(TenantId))]
public sealed class SyncJournalRetentionFloorRecord
{
    /// <remarks>
    /// Stable database scope key. Unlike raw tenant identifiers, this remains a valid primary key for the
    /// anonymous scope, whose <see cref="TenantId"/> is null.
    /// </remarks>
    [Key]
    [MaxLength(64)]
    public string ScopeKey { get; set; } = string.Empty;

    public Guid? TenantId { get; set; }

    /// <summary>
    /// For example, with a floor of 500, a reader resuming after cursor 450 can no longer get
    /// cursors 451 to 500.
    /// </summary>
    public long DeletedThroughCursor { get; set; }

    public DateTime UpdatedAtUtc { get; set; }
}
