/*
 * Reads active booking resources from the base repository's _dbSet. It returns either all of them,
 * grouped by Type and then sorted by Name, or those of one Type sorted by Name.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

using ValmeRex.Data.Repositories;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class BookingResourceRepository : Repository<BookingResource>, IBookingResourceRepository
{
    public BookingResourceRepository(DbContext context) : base(context)
    {
    }

    public async Task<IEnumerable<BookingResource>> GetActiveResourcesAsync(CancellationToken cancellationToken = default)
    {
        // Inactive resources are left out, and ordering by Type first keeps resources of one kind
        // next to each other in the list.
        return await _dbSet
            .Where(r => r.IsActive)
            .OrderBy(r => r.Type)
            .ThenBy(r => r.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<BookingResource>> GetResourcesByTypeAsync(ResourceType type, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(r => r.Type == type && r.IsActive)
            .OrderBy(r => r.Name)
            .ToListAsync(cancellationToken);
    }
}
