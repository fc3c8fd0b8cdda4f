/*
 * Contract, with no remote-service attribute, for wearable devices and their readings. It fetches
 * a patient's devices or one device, creates, updates or deletes a device, and records and queries
 * readings over an optional time window.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IWearableService
{
    Task<OperationResult<IEnumerable<WearableDeviceDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<WearableDeviceDto>> GetDeviceByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<WearableDeviceDto>> CreateOrUpdateDeviceAsync(WearableDeviceCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteDeviceAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<WearableReadingDto>> RecordReadingAsync(WearableReadingCreateDto dto, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<WearableReadingDto>>> GetReadingsAsync(Guid deviceId, DateTime? from = null, DateTime? to = null, CancellationToken ct = default);
}
