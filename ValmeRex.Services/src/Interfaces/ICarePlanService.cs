/*
 * Declares Clinical-level care plans per patient, their activities, and reusable templates. Each
 * member wraps its result in OperationResult and takes an optional CancellationToken. Plans and
 * activities take a separate id on update, while templates do not.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ICarePlanService
{
    Task<OperationResult<IEnumerable<CarePlanDto>>> GetByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<CarePlanDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<CarePlanDto>> CreateAsync(CarePlanCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<CarePlanDto>> UpdateAsync(Guid id, CarePlanCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// The new status is passed as a free string, not an enum.
    /// </summary>
    Task<OperationResult<CarePlanDto>> UpdateStatusAsync(Guid id, string status, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Adding takes only the activity DTO, with no separate plan id argument, unlike the activity
    /// update, complete and delete calls.
    /// </summary>
    Task<OperationResult<CarePlanActivityDto>> AddActivityAsync(CarePlanActivityCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<CarePlanActivityDto>> UpdateActivityAsync(Guid activityId, CarePlanActivityCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Completion needs only the activity id and returns the updated activity.
    /// </summary>
    Task<OperationResult<CarePlanActivityDto>> CompleteActivityAsync(Guid activityId, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteActivityAsync(Guid activityId, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<CarePlanTemplateDto>>> GetTemplatesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Template create and update take the same CarePlanTemplateDto, and update has no separate id
    /// argument.
    /// </summary>
    Task<OperationResult<CarePlanTemplateDto>> CreateTemplateAsync(CarePlanTemplateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<CarePlanTemplateDto>> UpdateTemplateAsync(CarePlanTemplateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteTemplateAsync(Guid id, CancellationToken cancellationToken = default);
}
