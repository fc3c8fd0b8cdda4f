using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Service for patient management operations
/// </summary>
public interface IPatientService
{
    /// <summary>
    /// Gets all active patients (non-deleted), newest-created first
    /// </summary>
    Task<OperationResult<IEnumerable<PatientDto>>> GetAllPatientsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a patient by ID
    /// </summary>
    /// <param name="id">Patient ID</param>
    /// <returns>OperationResult containing PatientDto if found</returns>
    Task<OperationResult<PatientDto>> GetPatientByIdAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches patients by name, email, phone, or patient code
    /// </summary>
    /// <param name="searchTerm">Search keyword</param>
    /// <returns>OperationResult containing list of matching patients</returns>
    Task<OperationResult<IEnumerable<PatientDto>>> SearchPatientsAsync(string searchTerm, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new patient
    /// </summary>
    /// <param name="dto">Patient creation data</param>
    /// <returns>OperationResult containing created PatientDto</returns>
    Task<OperationResult<PatientDto>> CreatePatientAsync(PatientCreateUpdateDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing patient
    /// </summary>
    /// <param name="dto">Patient update data (includes ID)</param>
    /// <returns>OperationResult containing updated PatientDto</returns>
    Task<OperationResult<PatientDto>> UpdatePatientAsync(PatientCreateUpdateDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Soft deletes a patient
    /// </summary>
    /// <param name="id">Patient ID</param>
    /// <returns>OperationResult indicating success/failure</returns>
    Task<OperationResult> DeletePatientAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the next available patient code
    /// </summary>
    /// <returns>Next patient code (e.g., "PAT-004")</returns>
    Task<string> GetNextPatientCodeAsync(CancellationToken cancellationToken = default);

    /// <summary>Shorthand for tests: empty when the operation returned no patients.</summary>
    Task<IEnumerable<PatientDto>> SearchAsync(string searchTerm)
        => SearchPatientsAsync(searchTerm).ContinueWith(t => t.Result.Response ?? Enumerable.Empty<PatientDto>());
}
