/*
 * Contract for consent templates and for the consent forms captured per patient, exposed remotely
 * at Patients access. Forms are created from a ConsentFormCreateDto. The capturing user comes
 * through a RemoteCaller parameter that defaults to null. Every call returns an OperationResult.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Consent management: template CRUD, per-patient form capture/signing/revocation,
/// and templates→consents instantiation.
/// </summary>
[RemoteService(RemoteAccess.Patients)]
public interface IConsentService
{
    Task<OperationResult<IEnumerable<ConsentFormDto>>> GetPatientConsentsAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Shares its exact signature with GetPatientConsentsAsync above.
    /// </summary>
    Task<OperationResult<IEnumerable<ConsentFormDto>>> GetConsentsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<ConsentFormDto>> GetConsentByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ConsentFormDto>> CreateConsentAsync(ConsentFormCreateDto dto, [RemoteCaller] Guid? capturedByUserId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike DeleteConsentAsync, revoking returns a ConsentFormDto in its result rather than an
    /// empty OperationResult.
    /// </summary>
    Task<OperationResult<ConsentFormDto>> RevokeConsentAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteConsentAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<ConsentTemplateDto>>> GetTemplatesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<ConsentTemplateDto>> CreateTemplateAsync(ConsentTemplateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<ConsentTemplateDto>> UpdateTemplateAsync(ConsentTemplateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes no input, and the int in the result is the only data it returns.
    /// </summary>
    Task<OperationResult<int>> AddDentalTemplatesAsync(CancellationToken cancellationToken = default);
}
