/*
 * Declares package operations for a patient: listing active packages, fetching one, purchasing,
 * deducting a session and cancelling. It is marked with RemoteService(RemoteAccess.Billing).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Billing)]
public interface IPatientPackageService
{
    Task<OperationResult<IEnumerable<PatientPackageDto>>> GetActivePackagesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientPackageDto?>> GetPackageByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientPackageDto>> PurchasePackageAsync(PatientPackageCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deduction works on a package id and returns a package DTO, not a bare outcome.
    /// </summary>
    Task<OperationResult<PatientPackageDto>> DeductSessionAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Cancellation returns only an outcome, with no package payload.
    /// </summary>
    Task<OperationResult> CancelPackageAsync(Guid id, CancellationToken cancellationToken = default);
}
