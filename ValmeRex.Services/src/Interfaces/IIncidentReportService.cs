using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Incident reports (safety incidents / near-misses) recorded in the clinic.
/// </summary>
public interface IIncidentReportService
{
    /// <summary>
    /// Lists incidents, optionally filtered to the half-open date range
    /// [from, to) — inclusive of <paramref name="from"/>, exclusive of
    /// <paramref name="to"/> — on <c>OccurrenceDate</c>, oldest first.
    /// Either bound may be <c>null</c> to leave that side open.
    /// </summary>
    Task<OperationResult<IEnumerable<IncidentReportDto>>> GetIncidentsAsync(
        DateTime? from = null,
        DateTime? to = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns one incident by id, or <see cref="ServiceError.NotFound"/>
    /// when it does not exist.
    /// </summary>
    Task<OperationResult<IncidentReportDto>> GetIncidentByIdAsync(
        Guid id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new incident (OccurrenceDate defaults to now when zero).
    ///
    /// Examples:
    ///   var result = await svc.CreateIncidentAsync(new IncidentReportDto
    ///   {
    ///       OccurrenceDate = new DateTime(2026, 5, 10, 9, 30, 0),
    ///       Location = "Dental Chair 2 area",
    ///       Description = "Patient slipped on the wet floor near the sink.",
    ///       ActionsTaken = "Area cleaned and marked; first aid applied.",
    ///       ReportedBy = "Front Desk",
    ///       Status = "Closed"
    ///   });
    /// </summary>
    Task<OperationResult<IncidentReportDto>> CreateIncidentAsync(
        IncidentReportDto dto,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing incident (status, actions taken, etc.).
    ///
    /// Examples:
    ///   // Reopen and record follow-up actions:
    ///   var updated = new IncidentReportDto
    ///   {
    ///       Location = "Dental Chair 2 area",
    ///       Description = "Patient slipped on the wet floor near the sink.",
    ///       ActionsTaken = "Area cleaned and marked; first aid applied. Awaiting floor repair.",
    ///       ReportedBy = "Front Desk",
    ///       Status = "Follow-Up"
    ///   };
    ///   var result = await svc.UpdateIncidentAsync(guid, updated);
    /// </summary>
    Task<OperationResult<IncidentReportDto>> UpdateIncidentAsync(
        Guid id,
        IncidentReportDto dto,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes an incident.
    /// </summary>
    Task<OperationResult> DeleteIncidentAsync(
        Guid id,
        CancellationToken cancellationToken = default);
}
