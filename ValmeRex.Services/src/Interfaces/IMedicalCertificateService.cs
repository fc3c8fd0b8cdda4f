/*
 * Contract for a patient's medical certificates, marked for Patients remote access. It lists them
 * by patient, fetches one by id, and saves through a single create-or-update call taking one DTO.
 * Issue, revoke and delete work by id, and each returns an OperationResult.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Patients)]
public interface IMedicalCertificateService
{
    Task<OperationResult<IEnumerable<MedicalCertificateDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<MedicalCertificateDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<MedicalCertificateDto>> CreateOrUpdateAsync(MedicalCertificateCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> IssueAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> RevokeAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
