/*
 * Declares the clinical contract for three things: checking drug interactions for a patient,
 * keeping a catalogue of known interactions, and managing a patient's allergy records. Deletion
 * and deactivation return a plain OperationResult; every other call wraps a DTO.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Clinical)]
public interface IDrugInteractionService
{
    /// <summary>
    /// Takes the patient id and the drugs as name strings rather than ids, and returns one combined
    /// check result for the whole set.
    /// </summary>
    Task<OperationResult<DrugInteractionCheckResultDto>> CheckInteractionsAsync(
        Guid patientId, IEnumerable<string> drugNames, CancellationToken ct = default);
    Task<OperationResult<IEnumerable<DrugInteractionDto>>> GetKnownInteractionsAsync(string drugName, CancellationToken ct = default);
    Task<OperationResult<DrugInteractionDto>> AddInteractionAsync(DrugInteractionDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteInteractionAsync(Guid id, CancellationToken ct = default);

    Task<OperationResult<IEnumerable<PatientAllergyDto>>> GetPatientAllergiesAsync(Guid patientId, CancellationToken ct = default);
    Task<OperationResult<PatientAllergyDto>> AddAllergyAsync(PatientAllergyCreateDto dto, CancellationToken ct = default);
    /// <summary>
    /// Deactivation and deletion are separate operations on the same allergy id.
    /// </summary>
    Task<OperationResult> DeactivateAllergyAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult> DeleteAllergyAsync(Guid id, CancellationToken ct = default);
}
