using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Scanned-document contract exposed remotely at Patients access, with no update operation. It
/// lists documents by patient, fetches one by id, creates one from a ScannedDocumentCreateDto and
/// deletes one. Each call returns an OperationResult.
/// </summary>
[RemoteService(RemoteAccess.Patients)]
public interface IDocumentScanService
{
    Task<OperationResult<IEnumerable<ScannedDocumentDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<ScannedDocumentDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<ScannedDocumentDto>> CreateAsync(ScannedDocumentCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
