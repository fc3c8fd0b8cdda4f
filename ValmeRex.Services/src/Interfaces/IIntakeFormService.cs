using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Pre-visit intake forms: reusable templates plus forms sent to a patient
/// for completion before a visit.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface IIntakeFormService
{
    /// <summary>Lists all form templates (BusinessKey ascending).</summary>
    Task<OperationResult<IEnumerable<IntakeFormTemplateDto>>> GetTemplatesAsync(CancellationToken ct = default);

    /// <summary>
    /// Creates a template (empty Id) or updates an existing one (matching Id).
    /// Validates uniqueness of <c>BusinessKey</c>.
    /// </summary>
    Task<OperationResult<IntakeFormTemplateDto>> CreateOrUpdateTemplateAsync(IntakeFormTemplateCreateUpdateDto dto, CancellationToken ct = default);

    /// <summary>
    /// Deletes a template by its Guid Id, not by BusinessKey, even though templates are listed in
    /// BusinessKey order. A caller holding only the key must first look up the Id through
    /// GetTemplatesAsync.
    /// </summary>
    Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken ct = default);

    /// <summary>Lists all forms sent to a patient (most recent first).</summary>
    Task<OperationResult<IEnumerable<PatientIntakeFormDto>>> GetPatientFormsAsync(Guid patientId, CancellationToken ct = default);

    /// <summary>Sends a patient an intake form to complete, optionally pre-filled via PrefilledDataJson.</summary>
    Task<OperationResult<PatientIntakeFormDto>> SendFormAsync(PatientIntakeFormCreateDto dto, CancellationToken ct = default);

    /// <summary>
    /// Submits answers for a sent form.
    /// </summary>
    Task<OperationResult> SubmitResponsesAsync(Guid formId, string responsesJson, CancellationToken ct = default);
}
