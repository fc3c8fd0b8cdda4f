/*
 * Builds clinic financial reports from the database: a period summary of invoiced, paid and spent
 * totals with revenue per medical service, and an aging report of unpaid balances. Both public
 * methods use one private aging query, so the summary embeds the same buckets that the standalone
 * report returns. Both public methods catch any exception and return it as a failed
 * OperationResult that carries only the message.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class FinancialReportService : IFinancialReportService
{
    private readonly ClinicDbContext _context;

    public FinancialReportService(ClinicDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The period includes both ends, and a midnight end counts its whole day. Payments and
    /// expenses are filtered by their own dates, so the payment total need not match invoices
    /// raised in the period.
    /// </summary>
    public async Task<OperationResult<FinancialSummaryDto>> GetFinancialSummaryAsync(
        DateTime from, DateTime to, CancellationToken cancellationToken = default)
    {
        // The end is widened before the try, so all three queries below use the extended end. The
        // start is used as given, so a start that has a time of day drops earlier records on that
        // day.
        to = to.EndOfDay();
        try
        {
            // Items and their medical services are loaded with the invoices because revenue by
            // service is grouped in memory after the query, not in SQL.
            var invoices = await _context.Invoices
                .Where(i => i.InvoiceDate >= from && i.InvoiceDate <= to)
                .Include(i => i.Items)
                    .ThenInclude(ii => ii.MedicalService)
                .ToListAsync(cancellationToken);

            var payments = await _context.Payments
                .Where(p => p.PaymentDate >= from && p.PaymentDate <= to)
                .ToListAsync(cancellationToken);

            var expenses = await _context.Expenses
                .Where(e => e.ExpenseDate >= from && e.ExpenseDate <= to)
                .ToListAsync(cancellationToken);

            var totalInvoices = invoices.Sum(i => i.TotalAmount);
            var totalPayments = payments.Sum(p => p.Amount);
            var totalExpenses = expenses.Sum(e => e.Amount);

            // Line items of the period's invoices are grouped by service name. Items with no
            // service fall into the Other group, along with any service that is itself named
            // Other. Groups are listed largest amount first.
            var revenueByService = invoices
                .SelectMany(i => i.Items)
                .GroupBy(ii => ii.MedicalService?.Name ?? "Other")
                .Select(g => new RevenueByServiceDto
                {
                    ServiceName = g.Key,
                    Amount = g.Sum(ii => ii.LineTotal),
                    Count = g.Count()
                })
                .OrderByDescending(x => x.Amount)
                .ToList();

            // Aging ignores the period and covers every invoice that still has a positive balance
            // as of today. Outstanding only sums balances of invoices dated in the period, so the
            // two figures need not agree.
            var agingResult = await GetAgingReportInternalAsync(cancellationToken);
            var outstanding = invoices.Sum(i => i.Balance);

            return OperationResult<FinancialSummaryDto>.Success(new FinancialSummaryDto(
                totalInvoices, totalPayments, totalExpenses, outstanding,
                invoices.Count, payments.Count,
                revenueByService, agingResult));
        }
        catch (Exception ex)
        {
            return OperationResult<FinancialSummaryDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<AgingBucketDto>>> GetAgingReportAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var buckets = await GetAgingReportInternalAsync(cancellationToken);
            return OperationResult<IEnumerable<AgingBucketDto>>.Success(buckets);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<AgingBucketDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Loads only invoices that still owe money and splits them into four fixed, non-overlapping
    /// day ranges, listed in display order from 0-30 to 90+.
    /// </summary>
    private async Task<List<AgingBucketDto>> GetAgingReportInternalAsync(CancellationToken cancellationToken)
    {
        var today = DateTime.Today;
        var invoices = await _context.Invoices
            .Where(i => i.Balance > 0)
            .ToListAsync(cancellationToken);

        var buckets = new List<AgingBucketDto>
        {
            BuildAgingBucket("0-30",  invoices, today, 0,  30),
            BuildAgingBucket("31-60", invoices, today, 31, 60),
            BuildAgingBucket("61-90", invoices, today, 61, 90),
            BuildAgingBucket("90+",   invoices, today, 91, int.MaxValue)
        };

        return buckets;
    }

    private static AgingBucketDto BuildAgingBucket(
        string range, List<Data.Models.Invoice> invoices,
        DateTime today, int minDays, int maxDays)
    {
        var filtered = invoices.Where(i =>
        {
            // Age is counted in whole days from the invoice's calendar date to today, so time of
            // day is ignored. For example, an invoice dated 45 days ago lands only in 31-60, and
            // one dated today gets 0. A future-dated invoice has a negative age and falls in no
            // bucket.
            var days = (today - i.InvoiceDate.Date).Days;
            return days >= minDays && days <= maxDays;
        }).ToList();

        return new AgingBucketDto
        {
            Range = range,
            Amount = filtered.Sum(i => i.Balance),
            InvoiceCount = filtered.Count
        };
    }
}
