/*
 * Computes per-employee activity figures for a date range from examinations, bookings and invoices
 * in a ClinicDbContext. Both public methods first resolve employees and then call
 * BuildPerformance. BuildPerformance runs three queries in sequence on the shared context and
 * folds their results into a StaffPerformanceDto. Any exception becomes a Failure carrying its
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class StaffPerformanceService : IStaffPerformanceService
{
    private readonly ClinicDbContext _ctx;

    public StaffPerformanceService(ClinicDbContext context) => _ctx = context;

    /// <summary>
    /// Only active, non-deleted employees are listed, and they are queried one after another on the
    /// shared context. The stable sort keeps the load order of employees with equal revenue.
    /// </summary>
    public async Task<OperationResult<IEnumerable<StaffPerformanceDto>>> GetAllPerformanceAsync(DateTime from, DateTime to, CancellationToken ct = default)
    {
        try
        {
            var employees = await _ctx.Set<Employee>().Where(e => !e.IsDeleted && e.IsActive).ToListAsync(ct);
            var results = new List<StaffPerformanceDto>();

            foreach (var emp in employees)
            {
                var perf = await BuildPerformance(emp, from, to, ct);
                results.Add(perf);
            }
            // RevenueThisMonth holds the from/to range total computed in BuildPerformance, not a
            // calendar-month figure.
            return OperationResult<IEnumerable<StaffPerformanceDto>>.Success(results.OrderByDescending(r => r.RevenueThisMonth));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<StaffPerformanceDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<StaffPerformanceDto>> GetByEmployeeAsync(Guid employeeId, DateTime from, DateTime to, CancellationToken ct = default)
    {
        try
        {
            // Unlike the list method, this lookup does not require IsActive, so an inactive but
            // undeleted employee still gets figures.
            var emp = await _ctx.Set<Employee>().FirstOrDefaultAsync(e => e.Id == employeeId && !e.IsDeleted, ct);
            if (emp is null) { var r = new OperationResult<StaffPerformanceDto>(); r.AddNotFoundError(nameof(Employee)); return r; }
            var perf = await BuildPerformance(emp, from, to, ct);
            return OperationResult<StaffPerformanceDto>.Success(perf);
        }
        catch (Exception ex) { return OperationResult<StaffPerformanceDto>.Failure(ex.Message); }
    }

    private async Task<StaffPerformanceDto> BuildPerformance(Employee emp, DateTime from, DateTime to, CancellationToken ct)
    {
        // Both bounds are inclusive, and a `to` of midnight counts that whole day.
        var exams = await _ctx.Set<Examination>()
            .Where(e => e.EmployeeId == emp.Id && !e.IsDeleted && e.Date >= from && e.Date <= DateRanges.EndOfDay(to))
            .ToListAsync(ct);

        // Today is the UTC date, so PatientsSeenToday stays zero unless the from/to range includes
        // the current UTC day.
        var today = DateTime.UtcNow.Date;
        // A booking counts for this employee if any of its examinations names them, whether or not
        // those examinations are deleted. A booking holding two of their examinations is still
        // counted once.
        var bookings = await _ctx.Set<Booking>()
            .Where(b => b.Examinations.Any(e => e.EmployeeId == emp.Id) && !b.IsDeleted && b.Date >= from && b.Date <= DateRanges.EndOfDay(to))
            .ToListAsync(ct);

        // Revenue is the amount invoiced on the loaded exams' invoices that are not deleted.
        var examIds = exams.Select(e => e.Id).ToList();
        // When the employee has no examinations, the id list is empty and the sum comes out as 0.
        var revenue = await _ctx.Set<Invoice>()
            .Where(i => !i.IsDeleted && i.ExaminationId != null && examIds.Contains(i.ExaminationId.Value))
            .SumAsync(i => i.TotalAmount, ct);

        // Example: 12 bookings with 3 flagged absent give a NoShowRatePercent of 3 / 12 * 100 =
        // 25. With no bookings the rate is 0 instead of a division by zero.
        var noShows = bookings.Count(b => b.IsAbsent);

        // The ThisMonth fields hold totals for the requested range, and the visit duration and
        // satisfaction figures are fixed at zero here.
        return new StaffPerformanceDto
        {
            EmployeeId = emp.Id,
            EmployeeName = emp.Name ?? "",
            PatientsSeenToday = exams.Count(e => e.Date.Date == today),
            PatientsSeenThisMonth = exams.Count,
            RevenueThisMonth = revenue,
            AverageVisitDurationMinutes = 0,
            NoShowRatePercent = bookings.Count > 0 ? (double)noShows / bookings.Count * 100 : 0,
            AverageSatisfactionRating = 0
        };
    }
}
