/*
 * Declares create, read, update and delete operations for devices recorded against a patient,
 * exposed under Clinical remote access. Results come wrapped in OperationResult, and every call
 * accepts an optional cancellation token.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Implantable / medical devices recorded against a patient. Proxyable.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IImplantableDeviceService
{
    Task<OperationResult<IEnumerable<ImplantableDeviceDto>>> GetPatientDevicesAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<ImplantableDeviceDto>> GetDeviceByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ImplantableDeviceDto>> CreateDeviceAsync(ImplantableDeviceDto dto, CancellationToken ct = default);
    /// <summary>
    /// The target record is named by the separate id argument, and the new values travel in the
    /// DTO.
    /// </summary>
    Task<OperationResult<ImplantableDeviceDto>> UpdateDeviceAsync(Guid id, ImplantableDeviceDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteDeviceAsync(Guid id, CancellationToken ct = default);
}
