/*
 * Puts three related sets of calls behind one service marked RemoteAccess.Patients: the allergen
 * catalog, the allergies recorded for each patient, and the drug interaction table with a
 * per-patient check. Every call is asynchronous, takes an optional CancellationToken and reports
 * its outcome through OperationResult, and the deletes carry no payload.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Allergen catalog, patient allergies and drug interaction checks.
/// </summary>
[RemoteService(RemoteAccess.Patients)]
public interface IAllergyService
{
    Task<OperationResult<IEnumerable<AllergenDto>>> GetAllAllergensAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<AllergenDto>> CreateAllergenAsync(AllergenDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteAllergenAsync(Guid id, CancellationToken cancellationToken = default);

    Task<OperationResult<IEnumerable<PatientAllergyDto>>> GetPatientAllergiesAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same as GetPatientAllergiesAsync.
    /// </summary>
    Task<OperationResult<IEnumerable<PatientAllergyDto>>> GetByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Adding and updating both take PatientAllergyCreateDto, and the update names its target by
    /// id. Both return a PatientAllergyDto.
    /// </summary>
    Task<OperationResult<PatientAllergyDto>> AddPatientAllergyAsync(PatientAllergyCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<PatientAllergyDto>> UpdatePatientAllergyAsync(Guid id, PatientAllergyCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a different DTO type, PatientAllergyCreateUpdateDto, and uses one call for both cases
    /// with no separate id parameter.
    /// </summary>
    Task<OperationResult<PatientAllergyDto>> CreateOrUpdateAsync(PatientAllergyCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> RemovePatientAllergyAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same as RemovePatientAllergyAsync.
    /// </summary>
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks a list of medication ids against one patient and returns a single
    /// DrugInteractionCheckResult rather than a list of DrugInteractionDto entries.
    /// </summary>
    Task<OperationResult<DrugInteractionCheckResult>> CheckInteractionsAsync(
        Guid patientId, List<Guid> medicationIds, CancellationToken cancellationToken = default);
    /// <summary>
    /// The interaction table is managed through this call and the two below it, none of which takes
    /// a patient id.
    /// </summary>
    Task<OperationResult<IEnumerable<DrugInteractionDto>>> GetAllInteractionsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<DrugInteractionDto>> CreateInteractionAsync(DrugInteractionDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteInteractionAsync(Guid id, CancellationToken cancellationToken = default);
}
