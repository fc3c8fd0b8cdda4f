using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Exports clinic data (patients, appointments, examinations ...) as FHIR R4
/// resources and keeps a log of every export so it can be audited or retried.
/// Proxyable.
/// </summary>
[RemoteService(RemoteAccess.Administration)]
public interface IFhirIntegrationService
{
    /// <summary>
    /// Exports one entity (e.g. a patient) as a FHIR resource, records the
    /// attempt in the export log, and returns the log entry.
    ///
    /// Examples:
    ///   dto.ResourceType = "Patient";
    ///   dto.EntityId = patientGuid;
    ///   var result = await svc.ExportResourceAsync(dto);
    /// </summary>
    Task<OperationResult<FhirExportLogDto>> ExportResourceAsync(FhirExportRequestDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists export log entries, optionally filtered to one resource type.
    /// </summary>
    Task<OperationResult<IEnumerable<FhirExportLogDto>>> GetExportLogsAsync(string resourceType = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Re-attempts a previous export (typically a "Failed" one) by its log id,
    /// writes a fresh log entry, and returns the new log entry.
    ///
    /// Examples:
    ///   // failedLog came from GetExportLogsAsync above
    ///   var retry = await svc.RetryExportAsync(failedLog.Id);
    /// </summary>
    Task<OperationResult<FhirExportLogDto>> RetryExportAsync(Guid logId, CancellationToken cancellationToken = default);
}
