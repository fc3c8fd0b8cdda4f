/*
 * Contract for dashboard statistics, recent activity, booking summaries, demographics and
 * examination trends. Unlike its neighbours it carries no RemoteService attribute, and it returns
 * plain DTOs rather than OperationResult wrappers.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IDashboardService
{
    Task<DashboardStatsDto> GetDashboardStatsAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<RecentActivityDto>> GetRecentActivitiesAsync(int count = 10, CancellationToken cancellationToken = default);
    Task<IEnumerable<BookingSummaryDto>> GetBookingSummaryAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    Task<PatientDemographicsDto> GetPatientDemographicsAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<ExaminationTrendDto>> GetExaminationTrendsAsync(int days = 30, CancellationToken cancellationToken = default);
}
