/*
 * Remote contract at the Clinical access level for a patient's wearable devices and their
 * readings. It lists, registers and deactivates devices, and reads or adds readings.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IWearableDeviceService
{
    Task<OperationResult<IEnumerable<WearableDeviceDto>>> GetPatientDevicesAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<WearableDeviceDto>> RegisterDeviceAsync(WearableDeviceDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeactivateDeviceAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both time bounds are optional; either may be left null.
    /// </summary>
    Task<OperationResult<IEnumerable<WearableReadingDto>>> GetReadingsAsync(Guid deviceId, DateTime? from = null, DateTime? to = null, CancellationToken cancellationToken = default);
    Task<OperationResult<WearableReadingDto>> AddReadingAsync(WearableReadingDto dto, CancellationToken cancellationToken = default);
}
