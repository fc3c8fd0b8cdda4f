/*
 * Declares Billing-level create, read, update and delete for billing packages, with all or only
 * active packages listable, each result wrapped in OperationResult.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Billing)]
public interface IBillingPackageService
{
    Task<OperationResult<IEnumerable<BillingPackageDto>>> GetAllPackagesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<BillingPackageDto>>> GetActivePackagesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<BillingPackageDto>> GetPackageByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<BillingPackageDto>> CreatePackageAsync(BillingPackageCreateUpdateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Update takes only the shared create/update DTO, with no separate id argument, unlike the get
    /// and delete calls.
    /// </summary>
    Task<OperationResult<BillingPackageDto>> UpdatePackageAsync(BillingPackageCreateUpdateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeletePackageAsync(Guid id, CancellationToken cancellationToken = default);
}
