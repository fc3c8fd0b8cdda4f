/*
 * Queries vaccines through the base repository's _dbSet: a list of active vaccines ordered by
 * name, and a single vaccine looked up by Id.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class VaccineRepository : Repository<Vaccine>, IVaccineRepository
{
    public VaccineRepository(DbContext context) : base(context) { }

    public async Task<IEnumerable<Vaccine>> GetActiveVaccinesAsync(CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(v => v.IsActive)
            .OrderBy(v => v.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Runs the same query as GetActiveVaccinesAsync: active vaccines only, ordered by name, with
    /// no related data included.
    /// </summary>
    public async Task<IEnumerable<Vaccine>> GetAllWithSchedulesAsync(CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(v => v.IsActive)
            .OrderBy(v => v.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Returns null when no Id matches, and applies no IsActive filter, so inactive vaccines are
    /// returned too.
    /// </summary>
    public async Task<Vaccine?> GetWithSchedulesAsync(Guid id, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .FirstOrDefaultAsync(v => v.Id == id, cancellationToken);
    }
}
