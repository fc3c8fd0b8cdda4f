/*
 * Contract for recording patient consents and advance directives, exposed remotely at Patients
 * access; every call returns an OperationResult and takes an optional cancellation token.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Patient consent and advance health directives.
/// </summary>
[RemoteService(RemoteAccess.Patients)]
public interface IConsentDirectiveService
{
    Task<OperationResult<IEnumerable<ConsentDirectiveDto>>> GetPatientConsentsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<ConsentDirectiveDto>> GetConsentByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ConsentDirectiveDto>> CreateConsentAsync(ConsentDirectiveDto dto, CancellationToken ct = default);
    Task<OperationResult<ConsentDirectiveDto>> UpdateConsentAsync(Guid id, ConsentDirectiveDto dto, CancellationToken ct = default);
    /// <summary>
    /// Revocation is addressed by id alone and carries no payload, unlike UpdateConsentAsync, which
    /// takes the id and the full DTO.
    /// </summary>
    Task<OperationResult> RevokeConsentAsync(Guid id, CancellationToken ct = default);
}
