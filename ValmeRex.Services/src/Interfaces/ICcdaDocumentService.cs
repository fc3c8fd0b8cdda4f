/*
 * Declares Clinical-level Ccda documents: list a patient's documents, fetch or delete one by id,
 * and generate one from a DTO that returns the resulting document DTO.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface ICcdaDocumentService
{
    Task<OperationResult<IEnumerable<CcdaDocumentDto>>> GetPatientDocumentsAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<CcdaDocumentDto>> GetDocumentByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<CcdaDocumentDto>> GenerateDocumentAsync(CcdaDocumentDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteDocumentAsync(Guid id, CancellationToken ct = default);
}
