/*
 * Declares growth measurement queries: all measurements of one patient, and one measurement by id
 * with its patient, or null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IGrowthMeasurementRepository : IRepository<GrowthMeasurement>
{
    Task<IEnumerable<GrowthMeasurement>> GetMeasurementsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<GrowthMeasurement?> GetMeasurementWithPatientAsync(Guid id, CancellationToken cancellationToken = default);
}
