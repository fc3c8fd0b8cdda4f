/*
 * Contract for the medication catalogue, marked for Clinical remote access: list all, search by
 * term, fetch by id, create, update and delete. Create and update share MedicationCreateUpdateDto,
 * and update takes no separate id, so the DTO itself identifies the record to change.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Clinical)]
public interface IMedicationService
{
    Task<OperationResult<IEnumerable<MedicationDto>>> GetAllMedicationsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<MedicationDto>>> SearchMedicationsAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<OperationResult<MedicationDto>> GetMedicationByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<MedicationDto>> CreateMedicationAsync(MedicationCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<MedicationDto>> UpdateMedicationAsync(MedicationCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteMedicationAsync(Guid id, CancellationToken cancellationToken = default);
}
