/*
 * Declares a device sync contract. It returns its DTOs directly with no OperationResult wrapper or
 * cancellation token, and it tracks state per device by a string id.
 */
using System;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;


namespace ValmeRex.Services.Interfaces;

public interface ISyncService
{
    Task<SyncResponse> ProcessSyncAsync(SyncRequest request);
    /// <summary>
    /// A null since is allowed.
    /// </summary>
    Task<SyncPayload> GetChangesSinceAsync(DateTime? since);

    Task<DeviceSyncState?> GetDeviceSyncStateAsync(string deviceId);
    Task ResetDeviceSyncStateAsync(string deviceId);
}
