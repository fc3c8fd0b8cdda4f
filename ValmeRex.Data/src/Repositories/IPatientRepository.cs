/*
 * Declares patient lookups beyond the generic repository: one or all patients with their chronic
 * conditions, free-text search, phone-digit matching capped at maxResults, and existence checks
 * for a code or a name.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IPatientRepository : IRepository<Patient>
{
    Task<Patient?> GetPatientWithChronicsAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IEnumerable<Patient>> GetAllPatientsWithChronicsAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<Patient>> SearchPatientsAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Patient>> FindPatientsByPhoneDigitsAsync(string digits, int maxResults, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both existence checks take an optional excludeId, so one patient's own record can be left
    /// out of the check.
    /// </summary>
    Task<bool> PatientCodeExistsAsync(string code, Guid? excludeId = null, CancellationToken cancellationToken = default);
    Task<bool> PatientNameExistsAsync(string name, Guid? excludeId = null, CancellationToken cancellationToken = default);
}
