using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Clinical incident reporting: recording safety events, near-misses, and
/// patient-safety issues for quality and risk management.
/// </summary>
[RemoteService(RemoteAccess.Patients)]
public interface IIncidentReportingService
{
    /// <summary>
    /// Lists all incident reports, most recent first.
    /// </summary>
    Task<OperationResult<IEnumerable<IncidentReportDto>>> GetAllAsync(
        CancellationToken ct = default);

    /// <summary>
    /// Returns one incident by id, or <see cref="ServiceError.NotFound"/>
    /// when it does not exist.
    /// </summary>
    Task<OperationResult<IncidentReportDto>> GetByIdAsync(
        Guid id,
        CancellationToken ct = default);

    /// <summary>
    /// Creates a new incident report (<paramref name="dto"/>.<c>Id</c> empty)
    /// or updates an existing one (matching <c>Id</c>).
    ///
    /// Examples:
    ///   var result = await svc.CreateOrUpdateAsync(new IncidentReportCreateUpdateDto
    ///   {
    ///       OccurredAt      = DateTime.UtcNow,
    ///       PatientId       = someGuid,
    ///       IncidentType    = "Medication Error",
    ///       Summary         = "Dose reconstituted but not administered.",
    ///       ActionsTaken    = "Medication discarded. Departmental review.",
    ///       ReportedByUserId = userGuid
    ///   });
    /// </summary>
    Task<OperationResult<IncidentReportDto>> CreateOrUpdateAsync(
        IncidentReportCreateUpdateDto dto,
        CancellationToken ct = default);

    /// <summary>
    /// Deletes the incident with the given id.
    /// </summary>
    Task<OperationResult> DeleteAsync(
        Guid id,
        CancellationToken ct = default);
}
