using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>Exports clinic data as FHIR R4 resources. Proxyable.</summary>
[RemoteService(RemoteAccess.Administration)]
public interface IFhirService
{
    /// <summary>Exports one patient as a FHIR Patient resource, records the attempt in the export log, and returns the log entry.</summary>
    Task<OperationResult<FhirExportLogDto>> ExportPatientAsync(Guid patientId, CancellationToken ct = default);

    /// <summary>Lists the most recent FHIR export attempts (newest first).</summary>
    Task<OperationResult<IEnumerable<FhirExportLogDto>>> GetExportLogsAsync(CancellationToken ct = default);

    /// <summary>Returns the FHIR JSON that was produced for a specific export log entry.</summary>
    Task<OperationResult<string>> GetExportJsonAsync(Guid logId, CancellationToken ct = default);
}
