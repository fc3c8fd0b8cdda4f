/*
 * Declares billing package queries beyond the generic repository: the active packages, and those
 * filtered by a ClinicType value.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Data.Repositories;

public interface IBillingPackageRepository : IRepository<BillingPackage>
{
    Task<IEnumerable<BillingPackage>> GetActivePackagesAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<BillingPackage>> GetPackagesByClinicTypeAsync(ClinicType type, CancellationToken cancellationToken = default);
}
