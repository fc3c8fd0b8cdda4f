namespace ValmeRex.Services.DTOs;

/// <summary>
/// Totals for a period: invoiced revenue, payments received, expenses and the outstanding
/// balance of the period's invoices, with revenue by service and the ageing of open invoices.
/// </summary>
public sealed record FinancialSummaryDto(
    decimal TotalRevenue,
    decimal TotalPayments,
    decimal TotalExpenses,
    decimal OutstandingBalance,
    int InvoiceCount,
    int PaymentCount,
    List<RevenueByServiceDto> RevenueByService,
    List<AgingBucketDto> AgingBuckets)
{
    /// <summary>Revenue less expenses.</summary>
    public decimal NetIncome => TotalRevenue - TotalExpenses;

    /// <summary>Payments received as a fraction of revenue; 0 when there is no revenue.</summary>
    public decimal CollectionRate => TotalRevenue == 0 ? 0 : TotalPayments / TotalRevenue;
}
