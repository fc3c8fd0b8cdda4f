/*
 * Contract for per-patient medication adherence records, marked for Clinical remote access.
 * Records are listed by patient, recorded from a DTO, updated by id with a DTO, and deleted by id.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Clinical)]
public interface IMedicationAdherenceService
{
    Task<OperationResult<IEnumerable<MedicationAdherenceDto>>> GetPatientAdherenceAsync(
        Guid patientId, 
        CancellationToken ct = default);
    
    Task<OperationResult<MedicationAdherenceDto>> RecordAdherenceAsync(
        MedicationAdherenceDto dto, 
        CancellationToken ct = default);
    
    Task<OperationResult<MedicationAdherenceDto>> UpdateAdherenceAsync(
        Guid id, 
        MedicationAdherenceDto dto, 
        CancellationToken ct = default);
    
    Task<OperationResult> DeleteAdherenceAsync(
        Guid id, 
        CancellationToken ct = default);
}
