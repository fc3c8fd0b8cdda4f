/*
 * Declares patient package queries, a patient's active packages and one package by id;
 * PatientPackageRepository implements both, loading Patient and Package with each result.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IPatientPackageRepository : IRepository<PatientPackage>
{
    Task<IEnumerable<PatientPackage>> GetActivePackagesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<PatientPackage?> GetPackageWithDetailsAsync(Guid id, CancellationToken cancellationToken = default);
}
