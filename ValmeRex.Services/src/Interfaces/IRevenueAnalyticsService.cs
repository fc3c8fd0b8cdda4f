/*
 * Declares a Billing-tagged remote contract with one call that returns revenue analytics for the
 * range between two required dates.
 */
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Service for revenue analytics and reporting
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IRevenueAnalyticsService
{
    Task<OperationResult<RevenueAnalyticsDto>> GetAnalyticsAsync(DateTime from, DateTime to, CancellationToken ct = default);
}
