/*
 * Contract for service packages and their purchase by patients, marked for Billing remote access.
 * Package definitions have list, fetch, create, update and delete. A patient's packages are listed
 * by patient id, bought through a create DTO, used one session per call, and cancelled. Calls
 * after a purchase use the patient-package id, not the package definition id.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Billing)]
public interface IPackageService
{
    Task<OperationResult<IEnumerable<ServicePackageDto>>> GetAllPackagesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<ServicePackageDto>> GetPackageByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ServicePackageDto>> CreatePackageAsync(ServicePackageDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<ServicePackageDto>> UpdatePackageAsync(ServicePackageDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeletePackageAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<PatientPackageDto>>> GetPatientPackagesAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientPackageDto>> PurchasePackageAsync(PatientPackageCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// examinationId is optional, so a session can be recorded without linking it to an
    /// examination.
    /// </summary>
    Task<OperationResult<PatientPackageDto>> UseSessionAsync(Guid patientPackageId, Guid? examinationId = null, CancellationToken cancellationToken = default);
    Task<OperationResult> CancelPackageAsync(Guid patientPackageId, CancellationToken cancellationToken = default);
}
