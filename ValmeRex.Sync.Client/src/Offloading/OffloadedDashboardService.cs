using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Offloading;

/// <summary>
/// Background-thread offload decorator for <see cref="IDashboardService"/>.
/// </summary>
[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class OffloadedDashboardService : IDashboardService
{
    private readonly Func<IDashboardService> _resolve;
    private readonly LocalServiceCallGate _gate;
    private IDashboardService? _inner;

    public OffloadedDashboardService(Func<IDashboardService> resolve, LocalServiceCallGate gate)
    {
        _resolve = resolve;
        _gate = gate;
    }

    private IDashboardService Inner => _inner ??= _resolve();

    public Task<DashboardStatsDto> GetDashboardStatsAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetDashboardStatsAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<RecentActivityDto>> GetRecentActivitiesAsync(int count, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetRecentActivitiesAsync(count, cancellationToken), cancellationToken);

    public Task<IEnumerable<BookingSummaryDto>> GetBookingSummaryAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetBookingSummaryAsync(startDate, endDate, cancellationToken), cancellationToken);

    public Task<PatientDemographicsDto> GetPatientDemographicsAsync(CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetPatientDemographicsAsync(cancellationToken), cancellationToken);

    public Task<IEnumerable<ExaminationTrendDto>> GetExaminationTrendsAsync(int days, CancellationToken cancellationToken)
        => _gate.RunAsync(() => Inner.GetExaminationTrendsAsync(days, cancellationToken), cancellationToken);
}
