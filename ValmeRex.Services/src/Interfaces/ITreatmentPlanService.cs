/*
 * Remote contract at the Clinical access level for a patient's treatment plans. It lists, fetches,
 * saves and deletes plans, builds one from the patient's chart, and marks a plan presented,
 * accepted or declined. The single-plan calls return the plan as a nullable DTO inside the result.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ITreatmentPlanService
{
    Task<OperationResult<List<TreatmentPlanDto>>> GetPatientPlansAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentPlanDto?>> GetPlanAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentPlanDto>> SavePlanAsync(TreatmentPlanSaveDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// The doctor employee id is nullable, so a plan can be requested from the chart without naming
    /// a doctor.
    /// </summary>
    Task<OperationResult<TreatmentPlanDto?>> CreateFromChartAsync(Guid patientId, Guid? doctorEmployeeId, CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentPlanDto?>> MarkPresentedAsync(Guid id, CancellationToken cancellationToken = default);
    // capturedByUserId is captured on the SERVER from the authenticated
    // caller — never taken as an argument, since this digital-consent
    // acknowledgment must be non-repudiable (audit follow-up).
    Task<OperationResult<TreatmentPlanDto?>> AcceptAsync(Guid id, string option, string? signatureData = null, string? signedByName = null, [RemoteCaller] Guid? capturedByUserId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<TreatmentPlanDto?>> DeclineAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult> DeletePlanAsync(Guid id, CancellationToken cancellationToken = default);
}
