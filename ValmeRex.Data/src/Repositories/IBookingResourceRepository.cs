/*
 * Declares booking resource queries beyond the generic repository: the active resources, and those
 * of one ResourceType.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IBookingResourceRepository : IRepository<BookingResource>
{
    Task<IEnumerable<BookingResource>> GetActiveResourcesAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<BookingResource>> GetResourcesByTypeAsync(ResourceType type, CancellationToken cancellationToken = default);
}
