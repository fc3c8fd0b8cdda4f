/*
 * Measures employee performance over a date range from examinations: visit count, distinct
 * patients, invoiced revenue, completion rate and mean survey rating. The single-employee method
 * does the work. The all-staff method calls it once per non-deleted employee, one call after
 * another on the shared context, and ranks the results by revenue. Errors, including an unknown
 * employee id, come back as a failed OperationResult that carries the exception message.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class StaffAnalyticsService : IStaffAnalyticsService
{
    private readonly ClinicDbContext _context;

    public StaffAnalyticsService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<StaffPerformanceDto>> GetEmployeePerformanceAsync(
        Guid employeeId, DateTime from, DateTime to, CancellationToken cancellationToken = default)
    {
        try
        {
            // This lookup has no IsDeleted filter. An id with no matching row throws
            // KeyNotFoundException, which the catch below turns into a failed result.
            var employee = await _context.Employees
                .FirstOrDefaultAsync(e => e.Id == employeeId, cancellationToken)
                ?? throw new KeyNotFoundException($"Employee with ID '{employeeId}' not found");

            // A visit counts for the employee it names (a new visit takes its booking's doctor).
            var exams = await _context.Examinations
                .Include(e => e.Booking)
                .Where(e => e.EmployeeId == employeeId && e.CreatedAt >= from && e.CreatedAt <= to.EndOfDay())
                .ToListAsync(cancellationToken);

            // The ids of the loaded examinations drive both the revenue and the rating queries.
            // The local list is used with Contains, so an empty list matches nothing and both
            // figures fall back to 0.
            var examinationIds = exams.Select(e => e.Id).ToList();

            // Revenue is the sum of LineTotal over items whose invoice is not deleted and points
            // at one of these examinations. Items with no invoice are excluded. The sum runs in
            // the database and gives 0 when no rows match.
            var revenue = await _context.InvoiceItems
                .Where(ii => ii.InvoiceId != null &&
                             (_context.Invoices.Any(inv =>
                                 inv.Id == ii.InvoiceId &&
                                 !inv.IsDeleted &&
                                 inv.ExaminationId != null &&
                                 examinationIds.Contains(inv.ExaminationId!.Value))))
                .SumAsync(ii => ii.LineTotal, cancellationToken);

            // A visit is completed once its booking is marked examined; the rating is the mean
            // overall rating of the satisfaction surveys given for the loaded examinations.
            var completed = exams.Count(e => e.Booking?.IsExamined == true);
            // Casting the rating to double? makes AverageAsync return null instead of throwing
            // when no survey matches, and that null becomes 0 below.
            var rating = await _context.Set<Data.Models.SatisfactionSurvey>()
                .Where(s => s.ExaminationId != null && examinationIds.Contains(s.ExaminationId.Value))
                .AverageAsync(s => (double?)s.OverallRating, cancellationToken);

            // Unique patients counts the distinct, non-null booking PatientIds. CompletionRate is
            // guarded against zero visits; for example, 8 examined out of 10 gives 0.8.
            return OperationResult<StaffPerformanceDto>.Success(new StaffPerformanceDto(
                employee.Id, employee.Name,
                exams.Count,
                exams.Where(e => e.Booking != null && e.Booking.PatientId != null)
                    .Select(e => e.Booking!.PatientId).Distinct().Count(),
                revenue)
            {
                CompletedAppointments = completed,
                CompletionRate = exams.Count > 0 ? (double)completed / exams.Count : 0,
                AverageRating = rating ?? 0
            });
        }
        catch (Exception ex)
        {
            return OperationResult<StaffPerformanceDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<StaffPerformanceDto>>> GetStaffPerformanceAsync(
        DateTime from, DateTime to, CancellationToken cancellationToken = default)
    {
        try
        {
            var employees = await _context.Employees
                .Where(e => !e.IsDeleted)
                .ToListAsync(cancellationToken);

            var results = new List<StaffPerformanceDto>();
            foreach (var emp in employees)
            {
                // Calls are awaited one at a time because a single DbContext cannot run operations
                // concurrently. An employee whose call fails is left out of the list rather than
                // failing the whole report.
                var result = await GetEmployeePerformanceAsync(emp.Id, from, to, cancellationToken);
                if (result.Valid && result.Response != null)
                    results.Add(result.Response);
            }

            // Results are ordered by revenue, highest first.
            return OperationResult<IEnumerable<StaffPerformanceDto>>.Success(
                results.OrderByDescending(r => r.Revenue));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<StaffPerformanceDto>>.Failure(ex.Message);
        }
    }
}
