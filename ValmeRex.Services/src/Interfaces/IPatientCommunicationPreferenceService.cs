/*
 * Patients-access contract for a patient's communication preferences. They are fetched and deleted
 * by patient id and written by a single save call that takes the whole DTO.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Patients)]
public interface IPatientCommunicationPreferenceService
{
    Task<OperationResult<PatientCommunicationPreferenceDto>> GetPatientPreferencesAsync(
        Guid patientId, 
        CancellationToken ct = default);
    
    Task<OperationResult<PatientCommunicationPreferenceDto>> SavePreferencesAsync(
        PatientCommunicationPreferenceDto dto, 
        CancellationToken ct = default);
    
    Task<OperationResult> DeletePreferencesAsync(
        Guid patientId, 
        CancellationToken ct = default);
}
