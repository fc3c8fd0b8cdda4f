/*
 * Contract for the catalogue of medical services, marked for Billing remote access. Services can
 * be listed in full or only the active ones, fetched by id, searched by term, created, updated or
 * deleted, and create and update share one DTO type.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Billing)]
public interface IMedicalServicesService
{
    Task<OperationResult<IEnumerable<MedicalServiceDto>>> GetAllServicesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<MedicalServiceDto>>> GetActiveServicesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<MedicalServiceDto>> GetServiceByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<MedicalServiceDto>>> SearchServicesAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<OperationResult<MedicalServiceDto>> CreateServiceAsync(MedicalServiceCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<MedicalServiceDto>> UpdateServiceAsync(MedicalServiceCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteServiceAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other members, this returns a bare string collection rather than an
    /// OperationResult, so there is no failure status for the caller to read.
    /// </summary>
    Task<IEnumerable<string>> GetServiceCategoriesAsync(CancellationToken cancellationToken = default);
}
