/*
 * Revenue report data: totals and derived figures, breakdowns by service and by provider, and a
 * per-period trend.
 */
namespace ValmeRex.Services.DTOs;

public class RevenueAnalyticsDto
{
    public decimal TotalRevenue { get; set; }
    public decimal TotalExpenses { get; set; }
    /// <summary>
    /// NetProfit and AverageRevenuePerVisit are stored values; nothing here recomputes them from
    /// TotalRevenue, TotalExpenses or TotalVisits.
    /// </summary>
    public decimal NetProfit { get; set; }
    public int TotalPatients { get; set; }
    public int TotalVisits { get; set; }
    public decimal AverageRevenuePerVisit { get; set; }
    /// <summary>
    /// All three breakdown lists start empty.
    /// </summary>
    public List<RevenueByServiceDto> RevenueByService { get; set; } = new();
    public List<RevenueByProviderDto> RevenueByProvider { get; set; } = new();
    public List<RevenueTrendDto> MonthlyTrend { get; set; } = new();
}

public class RevenueByServiceDto
{
    public string ServiceName { get; set; } = string.Empty;
    public decimal Revenue { get; set; }
    /// <summary>
    /// Revenue and Amount are separate decimals on this row, and this type does not relate them.
    /// </summary>
    public decimal Amount { get; set; }
    public int Count { get; set; }
}

public class RevenueByProviderDto
{
    public string ProviderName { get; set; } = string.Empty;
    public decimal Revenue { get; set; }
    /// <summary>
    /// A count of patients, not visits.
    /// </summary>
    public int PatientCount { get; set; }
}

/// <summary>
/// One period ("yyyy-MM") of revenue and expenses.
/// </summary>
public class RevenueTrendDto
{
    public string Period { get; set; } = string.Empty;
    public decimal Revenue { get; set; }
    public decimal Expenses { get; set; }
}
