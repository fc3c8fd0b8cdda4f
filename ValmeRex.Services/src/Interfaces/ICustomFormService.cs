/*
 * Contract for user-defined forms, their fields and the submissions filled in against them,
 * exposed remotely at FrontDesk access. Forms are created and updated from a CustomFormCreateDto.
 * Fields are added and changed on their own through FormFieldDto. Submissions arrive as a
 * FormSubmissionCreateDto and are listed per form id. Every call returns an OperationResult.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Custom dynamic forms: form templates, fields and submissions.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface ICustomFormService
{
    // Forms
    Task<OperationResult<IEnumerable<CustomFormDto>>> GetFormsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<CustomFormDto>> GetFormByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<CustomFormDto>> CreateFormAsync(CustomFormCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update reuses the create DTO and takes the target form id as a separate argument.
    /// </summary>
    Task<OperationResult<CustomFormDto>> UpdateFormAsync(Guid id, CustomFormCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteFormAsync(Guid id, CancellationToken cancellationToken = default);

    // Form Fields
    Task<OperationResult<FormFieldDto>> AddFieldAsync(FormFieldDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Fields are updated through the DTO alone, while deletion needs only the field id.
    /// </summary>
    Task<OperationResult<FormFieldDto>> UpdateFieldAsync(FormFieldDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteFieldAsync(Guid fieldId, CancellationToken cancellationToken = default);

    // Form Submissions
    Task<OperationResult<IEnumerable<FormSubmissionDto>>> GetSubmissionsAsync(Guid formId, CancellationToken cancellationToken = default);
    Task<OperationResult<FormSubmissionDto>> GetSubmissionByIdAsync(Guid submissionId, CancellationToken cancellationToken = default);
    Task<OperationResult<FormSubmissionDto>> SubmitFormAsync(FormSubmissionCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteSubmissionAsync(Guid submissionId, CancellationToken cancellationToken = default);
}
