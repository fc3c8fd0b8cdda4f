using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Patient document contract exposed at Patients access that returns plain values rather than
/// OperationResult. Metadata and raw bytes come from separate calls, and updates touch only
/// description and tags. Lookups by id return nullable results.
/// </summary>
[RemoteService(RemoteAccess.Patients)]
public interface IDocumentService
{
    Task<List<PatientDocumentDto>> GetPatientDocumentsAsync(Guid patientId);
    Task<PatientDocumentDto?> GetDocumentByIdAsync(Guid id);
    Task<byte[]?> GetDocumentDataAsync(Guid id);
    Task<PatientDocumentDto> UploadDocumentAsync(DocumentUploadDto dto);
    Task<PatientDocumentDto?> UpdateDocumentAsync(Guid id, string? description, string? tags);
    Task<bool> DeleteDocumentAsync(Guid id);
    Task<List<PatientDocumentDto>> SearchDocumentsAsync(string searchTerm, string? category = null);
    Task<List<string>> GetDocumentCategoriesAsync();
}
