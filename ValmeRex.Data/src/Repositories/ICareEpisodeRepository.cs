/*
 * Declares care episode queries: a patient's active episodes, and one episode by id together with
 * its invoices, or null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface ICareEpisodeRepository : IRepository<CareEpisode>
{
    Task<IEnumerable<CareEpisode>> GetActiveEpisodesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<CareEpisode?> GetEpisodeWithInvoicesAsync(Guid id, CancellationToken cancellationToken = default);
}
