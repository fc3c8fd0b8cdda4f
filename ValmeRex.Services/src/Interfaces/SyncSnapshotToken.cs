namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Opaque resumable download cursor.
/// </summary>
public sealed class SyncSnapshotToken
{
    /// <summary>
    /// Together with ExpiresAtUtc, this is checked against the caller's tenant before a download
    /// resumes from the token.
    /// </summary>
    public Guid TenantId { get; set; }
    public string DeviceId { get; set; } = string.Empty;

    /// <summary>Upper bound (inclusive) of the snapshot — server cursor at Start time.</summary>
    public long UpperCursor { get; set; }

    /// <summary>Index into the canonical entity-type order list.</summary>
    public int EntityTypeIndex { get; set; }

    /// <summary>Row offset within the current entity type for the next chunk.</summary>
    public int EntityOffset { get; set; }

    /// <summary>
    /// UTC instant after which the token is no longer accepted for resuming.
    /// </summary>
    public DateTime ExpiresAtUtc { get; set; }

    /// <summary>Whether the standalone medication seed part of the snapshot is skipped.</summary>
    public bool SkipSeedMedications { get; set; }

    /// <summary>
    /// Global medication defaults that the standalone seed part must not re-emit.
    /// </summary>
    public List<Guid> SeedMedicationExceptions { get; set; } = new();
}
