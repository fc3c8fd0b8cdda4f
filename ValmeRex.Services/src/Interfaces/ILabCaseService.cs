using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Dental-lab cases: the prosthesis booking surface (case →
/// design → send to dental lab → track status → due date → cost), plus the
/// dental labs the clinic works with.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface ILabCaseService
{
    /// <summary>
    /// Lists lab cases, optionally restricted to a patient. By default only
    /// open cases are returned — pass <c>openOnly = false</c> for the full history.
    /// </summary>
    Task<OperationResult<List<LabCaseDto>>> GetCasesAsync(bool openOnly = true, Guid? patientId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists cases due by the given day — the "what's due by Friday" view.
    /// </summary>
    Task<OperationResult<List<LabCaseDto>>> GetDueAsync(DateTime by, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a case (empty <see cref="LabCaseDto.Id"/>) or saves a changed
    /// one in place (matching <see cref="LabCaseDto.Id"/>).
    /// </summary>
    Task<OperationResult<LabCaseDto>> SaveCaseAsync(LabCaseDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets a lab case's status.
    /// </summary>
    Task<OperationResult<LabCaseDto>> SetStatusAsync(Guid id, LabCaseStatus status, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a lab case.
    /// </summary>
    Task<OperationResult> DeleteCaseAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the dental labs this clinic knows about.
    /// </summary>
    Task<OperationResult<List<DentalLabDto>>> GetLabsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a dental lab (empty <see cref="DentalLabDto.Id"/>) or saves a
    /// changed one in place (matching <see cref="DentalLabDto.Id"/>).
    /// </summary>
    Task<OperationResult<DentalLabDto>> SaveLabAsync(DentalLabDto dto, CancellationToken cancellationToken = default);
}
