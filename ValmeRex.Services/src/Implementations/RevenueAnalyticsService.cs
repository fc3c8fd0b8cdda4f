/*
 * Builds a revenue report for a date range by loading non-deleted invoices with their items,
 * expenses, and examinations with booking and patient from ClinicDbContext, then aggregating those
 * lists in memory. Revenue always means PaidAmount, not the invoiced total. The result combines
 * totals, a top-ten list by service description, a top-ten list by the employee on each
 * examination, and a month-by-month trend in one RevenueAnalyticsDto. Any exception becomes a
 * failure carrying its message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class RevenueAnalyticsService : IRevenueAnalyticsService
{
    private readonly ClinicDbContext _ctx;

    public RevenueAnalyticsService(ClinicDbContext context) { _ctx = context; }

    public async Task<OperationResult<RevenueAnalyticsDto>> GetAnalyticsAsync(DateTime from, DateTime to, CancellationToken ct = default)
    {
        try
        {
            // The three loads use the same from/to window and run one after another on the shared
            // context.
            var invoices = await _ctx.Set<Data.Models.Invoice>()
                .Include(i => i.Items)
                .Where(i => !i.IsDeleted && i.InvoiceDate >= from && i.InvoiceDate <= DateRanges.EndOfDay(to))
                .ToListAsync(ct);

            var expenses = await _ctx.Set<Data.Models.Expense>()
                .Where(e => !e.IsDeleted && e.ExpenseDate >= from && e.ExpenseDate <= DateRanges.EndOfDay(to))
                .ToListAsync(ct);

            var exams = await _ctx.Set<Data.Models.Examination>()
                .Include(e => e.Booking)
                    .ThenInclude(b => b.Patient)
                .Where(e => !e.IsDeleted && e.Date >= from && e.Date <= DateRanges.EndOfDay(to))
                .ToListAsync(ct);

            var totalRevenue = invoices.Sum(i => i.PaidAmount);
            var totalExpenses = expenses.Sum(e => e.Amount);
            var totalVisits = exams.Count;
            // Counts distinct patients among examinations whose booking carries a PatientId;
            // visits count all examinations in the window, with or without a patient.
            var patientIds = exams.Where(e => e.Booking?.PatientId != null).Select(e => e.Booking!.PatientId!.Value).Distinct().Count();

            // Revenue by service type (from invoice items)
            var revenueByService = invoices
                .SelectMany(i => i.Items)
                .Where(item => !string.IsNullOrEmpty(item.Description))
                .GroupBy(item => item.Description)
                .Select(g => new RevenueByServiceDto
                {
                    ServiceName = g.Key,
                    Revenue = g.Sum(x => x.LineTotal),
                    Count = g.Count()
                })
                .OrderByDescending(x => x.Revenue)
                .Take(10)
                .ToList();

            // Revenue by provider/doctor
            var employees = await _ctx.Set<Data.Models.Employee>()
                .Where(e => !e.IsDeleted)
                .ToListAsync(ct);

            // Examinations without an EmployeeId are dropped. Each employee's revenue is the paid
            // amount of invoices whose ExaminationId matches any of that employee's examinations,
            // and the ten largest are kept.
            var revenueByProvider = exams
                .Where(e => e.EmployeeId.HasValue)
                .GroupBy(e => e.EmployeeId!.Value)
                .Select(g =>
                {
                    // Searched in the non-deleted employee list, so an id with no match there is
                    // shown as Unknown.
                    var doctor = employees.FirstOrDefault(e => e.Id == g.Key);
                    // PatientCount is the number of distinct booking PatientId values across this
                    // employee's examinations.
                    return new RevenueByProviderDto
                    {
                        ProviderName = doctor?.Name ?? "Unknown",
                        Revenue = invoices.Where(i => g.Any(e => i.ExaminationId == e.Id)).Sum(i => i.PaidAmount),
                        PatientCount = g.Select(e => e.Booking?.PatientId).Distinct().Count()
                    };
                })
                .OrderByDescending(x => x.Revenue)
                .Take(10)
                .ToList();

            // Monthly trend
            var monthlyTrend = invoices
                .GroupBy(i => i.InvoiceDate.ToString("yyyy-MM"))
                .Select(g => new RevenueTrendDto
                {
                    Period = g.Key,
                    Revenue = g.Sum(i => i.PaidAmount),
                    Expenses = expenses.Where(e => e.ExpenseDate.ToString("yyyy-MM") == g.Key).Sum(e => e.Amount)
                })
                .OrderBy(t => t.Period)
                .ToList();

            // AverageRevenuePerVisit divides paid revenue by examinations, e.g. 1200 over 8 visits
            // gives 150, and it is 0 when there are no visits. RevenueByService groups invoice
            // items by non-empty Description and keeps the ten with the largest LineTotal sum.
            // MonthlyTrend keys are yyyy-MM strings, which sort in date order as text, and a month
            // with expenses but no invoices gets no entry.
            var dto = new RevenueAnalyticsDto
            {
                TotalRevenue = totalRevenue,
                TotalExpenses = totalExpenses,
                NetProfit = totalRevenue - totalExpenses,
                TotalPatients = patientIds,
                TotalVisits = totalVisits,
                AverageRevenuePerVisit = totalVisits > 0 ? totalRevenue / totalVisits : 0,
                RevenueByService = revenueByService,
                RevenueByProvider = revenueByProvider,
                MonthlyTrend = monthlyTrend
            };

            return OperationResult<RevenueAnalyticsDto>.Success(dto);
        }
        catch (Exception ex) { return OperationResult<RevenueAnalyticsDto>.Failure(ex.Message); }
    }
}
