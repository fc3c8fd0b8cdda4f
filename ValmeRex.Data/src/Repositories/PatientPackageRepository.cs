/*
 * Entity Framework Core repository for patient packages, built on the generic
 * Repository<PatientPackage> and querying its _dbSet. Both lookups eager-load Patient and Package,
 * so callers get those navigations filled by the same query.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

using DbContext = Microsoft.EntityFrameworkCore.DbContext;

public class PatientPackageRepository : Repository<PatientPackage>, IPatientPackageRepository
{
    public PatientPackageRepository(DbContext context) : base(context) { }

    /// <summary>
    /// Active bundles of the patient with patient and package, newest purchase first.
    /// </summary>
    public async Task<IEnumerable<PatientPackage>> GetActivePackagesByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        // Filters on both the patient and Active status; a patient with no active package gets an
        // empty list, not null.
        return await _dbSet
            .Include(p => p.Patient)
            .Include(p => p.Package)
            .Where(p => p.PatientId == patientId && p.Status == PackageStatus.Active)
            .OrderByDescending(p => p.PurchaseDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<PatientPackage?> GetPackageWithDetailsAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Null when no row has this id; there is no status filter here, so packages of any status
        // are returned.
        return await _dbSet
            .Include(p => p.Patient)
            .Include(p => p.Package)
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }
}
