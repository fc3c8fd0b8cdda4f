using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Financial reporting over paid invoices. Proxyable.
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IFinancialReportService
{
    /// <summary>
    /// Builds the financial summary for the date range
    /// [from, to) (lower-inclusive, upper-exclusive).
    /// </summary>
    Task<OperationResult<FinancialSummaryDto>> GetFinancialSummaryAsync(
        DateTime from, DateTime to, CancellationToken cancellationToken = default);

    /// <summary>
    /// Builds the aging report for non-cancelled invoices with a remaining
    /// balance as of now, bucketed by days since IssuedAt.
    /// </summary>
    Task<OperationResult<IEnumerable<AgingBucketDto>>> GetAgingReportAsync(
        CancellationToken cancellationToken = default);
}
