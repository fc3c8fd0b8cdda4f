/*
 * Reads, generates, marks as sent and soft-deletes patient statements through ServerDbContext.
 * Each method wraps its outcome in an OperationResult, so an exception comes back as a failure
 * carrying its message. A statement's totals are computed once, from the patient's invoices, at
 * generation and stored on the row, so later reads return those stored figures. Reads skip rows
 * flagged IsDeleted, and every returned statement passes through MapStatement, which needs the
 * Patient navigation loaded to fill the patient name.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class PatientStatementService : IPatientStatementService
{
    /// <summary>
    /// Shared by all methods; each write calls SaveChangesAsync itself, so every method commits its
    /// own changes.
    /// </summary>
    private readonly ServerDbContext _ctx;

    public PatientStatementService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<PatientStatementDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Newest statement first; a patient with no statements gets a successful empty list,
            // not a failure.
            var list = await _ctx.Set<Data.Models.PatientStatement>()
                .Include(s => s.Patient)
                .Where(s => s.PatientId == patientId && !s.IsDeleted)
                .OrderByDescending(s => s.StatementDate)
                .Select(s => MapStatement(s))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PatientStatementDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PatientStatementDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientStatementDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _ctx.Set<Data.Models.PatientStatement>()
                .Include(s => s.Patient)
                .FirstOrDefaultAsync(s => s.Id == id && !s.IsDeleted, ct);
            // A missing id and a soft-deleted row give the same not-found failure.
            if (entity == null) return OperationResult<PatientStatementDto>.Failure("Patient statement not found.");
            return OperationResult<PatientStatementDto>.Success(MapStatement(entity));
        }
        catch (Exception ex) { return OperationResult<PatientStatementDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// The period runs from PeriodStart through the whole of PeriodEnd's day; cancelled invoices are
    /// left out.
    /// </summary>
    public async Task<OperationResult<PatientStatementDto>> GenerateStatementAsync(PatientStatementCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Calculate charges from invoices in period
            var invoices = await _ctx.Set<Data.Models.Invoice>()
                .Where(i => i.PatientId == dto.PatientId && !i.IsDeleted && i.Status != Data.Models.InvoiceStatus.Cancelled && i.InvoiceDate >= dto.PeriodStart && i.InvoiceDate < dto.PeriodEnd.Date.AddDays(1))
                .ToListAsync(ct);

            // The upper bound is exclusive at midnight after PeriodEnd's date: a PeriodEnd of
            // 15:30 on some day becomes 00:00 of the next day, so an invoice at 23:59 that day is
            // still counted. PeriodStart is compared with its time intact.
            var totalCharges = invoices.Sum(i => i.TotalAmount);
            var totalPayments = invoices.Sum(i => i.PaidAmount);
            // Balance is billed minus paid across the period's invoices, e.g. charges of 500 and
            // payments of 320 leave 180 due.
            var balanceDue = totalCharges - totalPayments;

            // New statements start as Draft, with StatementDate set to the current UTC time;
            // StatementNumber is taken from the caller unchanged.
            var entity = new Data.Models.PatientStatement
            {
                PatientId = dto.PatientId,
                StatementNumber = dto.StatementNumber,
                StatementDate = DateTime.UtcNow,
                PeriodStart = dto.PeriodStart,
                PeriodEnd = dto.PeriodEnd,
                TotalCharges = totalCharges,
                TotalPayments = totalPayments,
                BalanceDue = balanceDue,
                Status = ValmeRex.Data.Models.StatementStatus.Draft
            };
            _ctx.Set<Data.Models.PatientStatement>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // Reloaded after saving so that Patient is included and MapStatement can fill
            // PatientName; entity.Id is read only after SaveChangesAsync has run.
            var created = await _ctx.Set<Data.Models.PatientStatement>()
                .Include(s => s.Patient)
                .FirstAsync(s => s.Id == entity.Id, ct);
            return OperationResult<PatientStatementDto>.Success(MapStatement(created));
        }
        catch (Exception ex) { return OperationResult<PatientStatementDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> MarkSentAsync(Guid id, string sentMethod, CancellationToken ct = default)
    {
        try
        {
            // FindAsync looks up by primary key and can return an instance the context already
            // tracks without querying the database.
            var entity = await _ctx.Set<Data.Models.PatientStatement>().FindAsync(new object[] { id }, ct);
            // Not found is reported through AddNotFoundError, while the catch path uses Failure
            // with the exception message.
            if (entity == null) { var r = new OperationResult(); r.AddNotFoundError("PatientStatement"); return r; }
            // The current status is not checked, so a second call overwrites SentDate and
            // SentMethod with new values.
            entity.Status = ValmeRex.Data.Models.StatementStatus.Sent;
            entity.SentDate = DateTime.UtcNow;
            entity.SentMethod = sentMethod;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _ctx.Set<Data.Models.PatientStatement>().FindAsync(new object[] { id }, ct);
            if (entity == null) { var r = new OperationResult(); r.AddNotFoundError("PatientStatement"); return r; }
            // Soft delete: the row stays in the table, but the IsDeleted flag hides it from
            // GetByIdAsync and GetByPatientAsync.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Copies the stored fields into the DTO; PatientName falls back to an empty string when
    /// Patient is null, e.g. when the navigation was not loaded.
    /// </summary>
    private static PatientStatementDto MapStatement(Data.Models.PatientStatement s) => new()
    {
        Id = s.Id,
        PatientId = s.PatientId,
        PatientName = s.Patient?.Name ?? "",
        StatementNumber = s.StatementNumber,
        StatementDate = s.StatementDate,
        PeriodStart = s.PeriodStart,
        PeriodEnd = s.PeriodEnd,
        TotalCharges = s.TotalCharges,
        TotalPayments = s.TotalPayments,
        BalanceDue = s.BalanceDue,
        Status = s.Status,
        SentDate = s.SentDate
    };
}
