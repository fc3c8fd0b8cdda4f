/*
 * Declares tenant-scoped sync: batch processing with an optional acting user, and snapshot reads
 * paged by a continuation token, a page size and an optional client seed catalog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface ISyncV2Service
{
    Task<SyncBatchResponse> ProcessBatchAsync(
        Guid tenantId,
        SyncBatchRequest request,
        Guid? actorUserId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Results come back raw, without an OperationResult wrapper.
    /// </summary>
    Task<SyncSnapshotPage> GetSnapshotPageAsync(
        Guid tenantId,
        string deviceId,
        string continuationToken,
        int pageSize,
        SyncSeedCatalog? clientSeedCatalog = null,
        CancellationToken cancellationToken = default);
}
