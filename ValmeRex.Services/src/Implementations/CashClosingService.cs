/*
 * Tracks end-of-day cash closings per branch: the expected amounts for each payment method come
 * from that day's invoice payments, and the counted amounts come from the caller. Closing,
 * reopening and closing again all work on one CashClosing row per day and branch. Reopening stamps
 * ReopenedAt, and a later close soft-deletes the old lines, writes new ones and clears the reopen
 * marks. Each public method catches exceptions and returns a failed OperationResult with the
 * message. After saving, the closing and reopening methods return the day view rebuilt by
 * BuildDayAsync.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class CashClosingService : ICashClosingService
{
    /// <summary>
    /// Shared by every method; CloseDayAsync and ReopenDayAsync change tracked entities on it and
    /// save them in a single SaveChangesAsync call.
    /// </summary>
    private readonly ClinicDbContext _context;

    public CashClosingService(ClinicDbContext context) => _context = context;

    /// <summary>
    /// True if day <paramref name="date"/> is closed (and not currently reopened) for the given branch,
    /// or closed by a closing without a branch, which applies to every branch.
    /// </summary>
    internal static Task<bool> IsClosedAsync(
        ClinicDbContext context,
        DateTime date,
        Guid? branchId,
        CancellationToken cancellationToken = default)
    {
        // Truncating to midnight lets a timestamp match the stored Date, so 14:30 on a day
        // compares as 00:00 of that day.
        var day = date.Date;
        // With a null branchId only branchless closings match, because c.BranchId == branchId then
        // needs a null BranchId as well.
        return context.CashClosings.AnyAsync(
            c => c.Date == day && !c.IsDeleted && c.ReopenedAt == null
                && (c.BranchId == null || c.BranchId == branchId),
            cancellationToken);
    }

    public async Task<OperationResult<CashDayDto>> GetDayAsync(
        DateTime date, Guid? branchId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            return OperationResult<CashDayDto>.Success(
                await BuildDayAsync(date.Date, branchId, cancellationToken));
        }
        catch (Exception ex)
        {
            return OperationResult<CashDayDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CashDayDto>> CloseDayAsync(
        CashClosingSaveDto dto,
        Guid? closedByUserId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var day = dto.Date.Date;
            // Compared against local DateTime.Today, so today itself can be closed but tomorrow
            // can't.
            if (day > DateTime.Today)
                return OperationResult<CashDayDto>.Failure("A day can't be closed before it happens.");
            // Zero counts are allowed; only negative values are rejected, before anything is read
            // or written.
            if (dto.Counted.Values.Any(v => v < 0m))
                return OperationResult<CashDayDto>.Failure("Counted amounts can't be negative.");

            // Unlike IsClosedAsync, this matches the branch exactly and ignores ReopenedAt, so a
            // reopened row is found here and reused. Lines are loaded so they can be soft-deleted
            // below.
            var closing = await _context.CashClosings
                .Include(c => c.Lines)
                .FirstOrDefaultAsync(c => c.Date == day && c.BranchId == dto.BranchId && !c.IsDeleted, cancellationToken);

            // Re-closing is allowed only after a reopen (which set ReopenedAt).
            if (closing != null && closing.ReopenedAt == null)
                return OperationResult<CashDayDto>.Failure("This day is already closed.");

            var payments = await BranchPaymentsAsync(day, dto.BranchId, cancellationToken);
            // The display name is copied onto the closing so summaries can show it without a join;
            // an unknown user id stores null.
            var closedByName = closedByUserId is Guid uid
                ? (await _context.AppUsers.AsNoTracking().FirstOrDefaultAsync(u => u.Id == uid, cancellationToken))?.DisplayName
                : null;

            if (closing == null)
            {
                closing = new CashClosing { Date = day, BranchId = dto.BranchId };
                _context.CashClosings.Add(closing);
            }
            else
            {
                // Old lines stay in the table marked deleted; the read queries filter IsDeleted,
                // so only the new set added below is shown.
                foreach (var line in closing.Lines.Where(l => !l.IsDeleted))
                {
                    line.IsDeleted = true;
                    line.ModifiedAt = DateTime.UtcNow;
                }
                // Clearing both reopen fields is what makes BuildDayAsync and IsClosedAsync treat
                // the day as closed again.
                closing.ReopenedAt = null;
                closing.ReopenedByUserId = null;
            }

            closing.ClosedByUserId = closedByUserId;
            closing.ClosedByName = closedByName;
            // ClosedAt and ReopenedAt use local time, while ModifiedAt uses UTC.
            closing.ClosedAt = DateTime.Now;
            // Blank or whitespace-only notes are stored as null; other notes are trimmed.
            closing.Notes = string.IsNullOrWhiteSpace(dto.Notes) ? null : dto.Notes.Trim();
            closing.ModifiedAt = DateTime.UtcNow;

            // One line per method that moved money (or was counted on) — expected = the payment
            // total, so a method nobody used today doesn't appear at all.
            var methods = payments.Select(p => p.Method).Concat(dto.Counted.Keys).Distinct().Order();
            foreach (var method in methods)
            {
                _context.CashClosingLines.Add(new CashClosingLine
                {
                    CashClosing = closing,
                    Method = method,
                    Expected = payments.Where(p => p.Method == method).Sum(p => p.Amount),
                    Counted = dto.Counted.GetValueOrDefault(method)
                });
            }

            // The new or updated row, the soft-deleted lines and the new lines are all written in
            // this one save.
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<CashDayDto>.Success(
                await BuildDayAsync(day, dto.BranchId, cancellationToken));
        }
        catch (Exception ex)
        {
            return OperationResult<CashDayDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<CashDayDto>> ReopenDayAsync(
        DateTime date,
        Guid? branchId = null,
        Guid? reopenedByUserId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var day = date.Date;
            // Only an active closing matches, so reopening an already reopened day fails. Its
            // lines are left untouched until the next close replaces them.
            var closing = await _context.CashClosings
                .FirstOrDefaultAsync(c => c.Date == day && c.BranchId == branchId && !c.IsDeleted
                    && c.ReopenedAt == null, cancellationToken);
            if (closing == null)
                return OperationResult<CashDayDto>.Failure("This day is not closed.");

            closing.ReopenedAt = DateTime.Now;
            closing.ReopenedByUserId = reopenedByUserId;
            closing.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<CashDayDto>.Success(
                await BuildDayAsync(day, branchId, cancellationToken));
        }
        catch (Exception ex)
        {
            return OperationResult<CashDayDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<List<CashClosingSummaryDto>>> GetClosingsAsync(
        DateTime from, DateTime to, Guid? branchId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // Both ends are inclusive on the date part, so from and to on the same day return that
            // day's closing.
            var start = from.Date;
            var end = to.Date;
            // The filtered Include keeps soft-deleted lines out of the totals. Reopened closings
            // are still returned and flagged through Reopened.
            var closings = await _context.CashClosings
                .Include(c => c.Lines.Where(l => !l.IsDeleted))
                .AsNoTracking()
                .Where(c => !c.IsDeleted && c.Date >= start && c.Date <= end && c.BranchId == branchId)
                .OrderByDescending(c => c.Date)
                .ToListAsync(cancellationToken);

            // Expected and Counted are summed across all methods; a closing with no lines reports
            // 0 for both.
            return OperationResult<List<CashClosingSummaryDto>>.Success(closings.Select(c =>
                new CashClosingSummaryDto
                {
                    Date = c.Date,
                    Expected = c.Lines.Sum(l => l.Expected),
                    Counted = c.Lines.Sum(l => l.Counted),
                    ClosedByName = c.ClosedByName,
                    ClosedAt = c.ClosedAt,
                    Reopened = c.ReopenedAt != null
                }).ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<List<CashClosingSummaryDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Invoice payments received on a day for one branch — the main branch also collects
    /// invoices without a branch.
    /// </summary>
    private async Task<List<Payment>> BranchPaymentsAsync(
        DateTime day, Guid? branchId, CancellationToken cancellationToken)
    {
        // The day and the following midnight are passed as the time bounds.
        var payments = await PaymentAllocation.PaymentsAsync(
            _context, day, day.AddDays(1), cancellationToken);
        // With no branch, payments from every branch are returned.
        if (branchId == null) return payments;

        // An unknown or deleted branch id is treated as not the main branch, so it gets only
        // invoices with its own id.
        var isMain = await _context.ClinicBranches.AnyAsync(
            b => b.Id == branchId && b.IsMainBranch && !b.IsDeleted, cancellationToken);
        return payments.Where(p => p.Invoice.BranchId == branchId
            || (isMain && p.Invoice.BranchId == null)).ToList();
    }

    private async Task<CashDayDto> BuildDayAsync(
        DateTime day, Guid? branchId, CancellationToken cancellationToken)
    {
        // Payments are read live each time, so they can differ from the amounts frozen on a
        // closing.
        var payments = await BranchPaymentsAsync(day, branchId, cancellationToken);

        var closing = await _context.CashClosings
            .Include(c => c.Lines.Where(l => !l.IsDeleted))
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Date == day && c.BranchId == branchId && !c.IsDeleted, cancellationToken);
        // A reopened row still counts as not closed, but it still supplies ClosedByName, ClosedAt,
        // ReopenedAt and Notes to the result.
        var isClosed = closing is { ReopenedAt: null };

        // When closed, Expected and Counted come from the stored lines, while PaymentCount counts
        // the current payments. When open, Cash and Card are always listed, other methods only if
        // used, and Counted keeps its default.
        var methods = isClosed
            ? closing!.Lines.OrderBy(l => l.Method).Select(l => new CashMethodLineDto
            {
                Method = l.Method,
                PaymentCount = payments.Count(p => p.Method == l.Method),
                Expected = l.Expected,
                Counted = l.Counted
            })
            : Enum.GetValues<PaymentMethod>()
                .Where(m => m is PaymentMethod.Cash or PaymentMethod.Card
                    || payments.Any(p => p.Method == m))
                .Select(m => new CashMethodLineDto
                {
                    Method = m,
                    PaymentCount = payments.Count(p => p.Method == m),
                    Expected = payments.Where(p => p.Method == m).Sum(p => p.Amount)
                });

        // Doctor shares, amounts without a provider under no doctor, plus the names.
        var shares = PaymentAllocation.Split(payments);
        // Shares with no item or no provider produce no id here and are grouped under a null key
        // below.
        var doctorIds = shares.Select(s => s.Item?.ProviderEmployeeId).OfType<Guid>().Distinct().ToList();
        // Names are fetched in one query; an id with no matching employee gets a null Name.
        var doctorNames = await _context.Employees.AsNoTracking()
            .Where(e => doctorIds.Contains(e.Id))
            .ToDictionaryAsync(e => e.Id, e => e.Name, cancellationToken);

        // Doctor lines put provider groups before the null group, because false sorts before true,
        // and then order by highest amount collected. Payments are listed newest first.
        return new CashDayDto
        {
            Date = day,
            Methods = methods.ToList(),
            Doctors = shares.GroupBy(s => s.Item?.ProviderEmployeeId)
                .Select(g => new CashDoctorLineDto
                {
                    EmployeeId = g.Key,
                    Name = g.Key is Guid id ? doctorNames.GetValueOrDefault(id) : null,
                    Collected = g.Sum(s => s.Amount)
                })
                .OrderBy(d => d.EmployeeId == null)
                .ThenByDescending(d => d.Collected)
                .ToList(),
            Payments = payments.OrderByDescending(p => p.PaymentDate).Select(p => new PaymentDto
            {
                Id = p.Id,
                PaymentReference = p.PaymentReference,
                InvoiceId = p.InvoiceId,
                InvoiceNumber = p.Invoice?.InvoiceNumber,
                PaymentDate = p.PaymentDate,
                Amount = p.Amount,
                Method = p.Method,
                TransactionReference = p.TransactionReference,
                Notes = p.Notes,
                ReceivedByUserName = p.ReceivedByUser?.DisplayName
            }).ToList(),
            IsClosed = isClosed,
            ClosedByName = closing?.ClosedByName,
            ClosedAt = closing?.ClosedAt,
            ReopenedAt = closing?.ReopenedAt,
            Notes = closing?.Notes
        };
    }
}
