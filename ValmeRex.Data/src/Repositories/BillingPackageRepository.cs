/*
 * Queries billing packages through the base repository's _dbSet. It returns only active packages
 * sorted by Name: either all of them, or those that fit one clinic type.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

using ValmeRex.Data.Repositories;

namespace ValmeRex.Data.Repositories;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class BillingPackageRepository : Repository<BillingPackage>, IBillingPackageRepository
{
    public BillingPackageRepository(DbContext context) : base(context)
    {
    }

    public async Task<IEnumerable<BillingPackage>> GetActivePackagesAsync(CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(p => p.IsActive)
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task<IEnumerable<BillingPackage>> GetPackagesByClinicTypeAsync(ClinicType type, CancellationToken cancellationToken = default)
    {
        return await _dbSet
            .Where(p => p.IsActive && (p.ClinicType == null || p.ClinicType == type))
            .OrderBy(p => p.Name)
            .ToListAsync(cancellationToken);
    }
}
