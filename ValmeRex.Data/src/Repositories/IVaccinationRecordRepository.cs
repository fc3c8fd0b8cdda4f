/*
 * Declares vaccination record queries: a patient's records, one record with its details, and a
 * check whether a patient already has a given dose number of a vaccine, optionally leaving one
 * record out.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IVaccinationRecordRepository : IRepository<VaccinationRecord>
{
    Task<IEnumerable<VaccinationRecord>> GetRecordsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<VaccinationRecord?> GetRecordWithDetailsAsync(Guid id, CancellationToken cancellationToken = default);
    Task<bool> DoseExistsAsync(Guid patientId, Guid vaccineId, int doseNumber, Guid? excludeId = null, CancellationToken cancellationToken = default);
}
