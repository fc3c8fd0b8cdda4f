using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Provides the ordered, chunked sync download used by
/// /api/sync/pull/start, /pull/chunk and /pull/commit.
/// </summary>
public interface ISyncSnapshotDownloadService
{
    /// <summary>
    /// Perform the initial (or resync) download. Snapshots the server cursor,
    /// returns the first chunk plus a resumable token.
    /// </summary>
    Task<OperationResult<SyncSnapshotDownloadResponse>> StartDownloadAsync(
        Guid tenantId,
        string deviceId,
        int chunkSize,
        bool skipSeedMedications,
        CancellationToken ct = default);

    /// <summary>
    /// Return the next chunk for a download started by StartDownloadAsync.
    /// The token is validated for tenant scope + expiry.
    /// </summary>
    Task<OperationResult<SyncSnapshotDownloadResponse>> GetNextChunkAsync(
        Guid tenantId,
        string resumeToken,
        CancellationToken ct = default);
}
