/*
 * Contract for medical codes, marked for Billing remote access. ICD and CPT codes each have search
 * by query, create, and delete by id. Encounter codes tie codes to an examination: they are listed
 * by examination id, added through a create DTO, and removed by the encounter code's own id.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Billing)]
public interface IMedicalCodingService
{
    Task<OperationResult<IEnumerable<IcdCodeDto>>> SearchIcdCodesAsync(string query, CancellationToken ct = default);
    Task<OperationResult<IcdCodeDto>> CreateIcdCodeAsync(IcdCodeDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteIcdCodeAsync(Guid id, CancellationToken ct = default);
    
    Task<OperationResult<IEnumerable<CptCodeDto>>> SearchCptCodesAsync(string query, CancellationToken ct = default);
    Task<OperationResult<CptCodeDto>> CreateCptCodeAsync(CptCodeDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteCptCodeAsync(Guid id, CancellationToken ct = default);
    
    Task<OperationResult<IEnumerable<EncounterCodeDto>>> GetEncounterCodesAsync(Guid examinationId, CancellationToken ct = default);
    Task<OperationResult<EncounterCodeDto>> AddEncounterCodeAsync(EncounterCodeCreateDto dto, CancellationToken ct = default);
    Task<OperationResult> RemoveEncounterCodeAsync(Guid id, CancellationToken ct = default);
}
