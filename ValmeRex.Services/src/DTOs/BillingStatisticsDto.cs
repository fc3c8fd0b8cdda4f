using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// Billing totals and invoice counts, plus a daily revenue series and a payment-method breakdown.
/// Both lists start empty rather than null, and the counts are independent ints.
/// </summary>
public class BillingStatisticsDto
{
    public decimal TotalRevenue { get; set; }
    public decimal TotalOutstanding { get; set; }
    public int TotalInvoices { get; set; }
    public int PaidInvoices { get; set; }
    public int UnpaidInvoices { get; set; }
    public int OverdueInvoices { get; set; }
    public decimal TodayRevenue { get; set; }
    public decimal MonthRevenue { get; set; }
    public List<DailyRevenueDto> DailyRevenue { get; set; } = new();
    public List<PaymentMethodBreakdownDto> PaymentMethodBreakdown { get; set; } = new();
}
