/*
 * Declares medication queries beyond the generic repository: a text search, and a lookup by
 * medication type id.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IMedicationRepository : IRepository<Medication>
{
    Task<IEnumerable<Medication>> SearchMedicationsAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task<IEnumerable<Medication>> GetMedicationsByTypeAsync(Guid typeId, CancellationToken cancellationToken = default);
}
