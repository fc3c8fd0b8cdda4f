/*
 * Declares a sync transport in which every call targets the server described by a ServerProfile:
 * capability discovery, batch upload and paged snapshot download.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using ValmeRex.Services.DTOs;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Extensions.Configuration;

namespace ValmeRex.Sync.Client.Transport;

public interface ISyncV2Transport
{
    Task<SyncCapabilitiesResponse?> GetCapabilitiesAsync(ServerProfile profile, CancellationToken cancellationToken = default);

    Task<SyncBatchResponse> SendBatchAsync(ServerProfile profile, SyncBatchRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Snapshot pages are requested per device with a page size, a nullable continuation token and
    /// an optional seed catalog.
    /// </summary>
    Task<SyncSnapshotPage?> GetSnapshotPageAsync(
        ServerProfile profile,
        string deviceId,
        string? continuationToken,
        int pageSize,
        SyncSeedCatalog? seedCatalog = null,
        CancellationToken cancellationToken = default);
}
