/*
 * Records online payments for patients and invoices and changes their status from string input.
 * InitiatePaymentAsync always creates a Pending payment. UpdatePaymentStatusAsync applies a parsed
 * status and an optional gateway transaction id, and RefundPaymentAsync marks a payment refunded
 * only for its full amount. Timestamps set here use UTC, and errors are returned inside
 * OperationResult, with a not-found error when an id is unknown.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class OnlinePaymentService : IOnlinePaymentService
{
    private readonly IRepository<OnlinePayment> _repository;

    public OnlinePaymentService(IRepository<OnlinePayment> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<OnlinePaymentDto>>> GetPaymentsAsync(
        DateTime? from, DateTime? to, CancellationToken cancellationToken = default)
    {
        try
        {
            var query = _repository.Query()
                .Include(p => p.Patient)
                .Include(p => p.Invoice)
                .AsQueryable();

            // From is compared as given, while to is passed through DateRanges.EndOfDay before the
            // inclusive comparison, so the two bounds are treated differently.
            if (from.HasValue)
                query = query.Where(p => p.CreatedAt >= from.Value);
            if (to.HasValue)
                query = query.Where(p => p.CreatedAt <= DateRanges.EndOfDay(to.Value));

            // Newest payments first; only this path includes Patient and Invoice, so only its DTOs
            // reliably carry PatientName.
            var items = await query.OrderByDescending(p => p.CreatedAt).ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<OnlinePaymentDto>>.Success(items.Select(MapPaymentToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<OnlinePaymentDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlinePaymentDto>> InitiatePaymentAsync(
        OnlinePaymentDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // The status from the DTO is ignored and the payment starts Pending; a null currency
            // falls back to "USD".
            var entity = new OnlinePayment
            {
                PatientId = dto.PatientId,
                InvoiceId = dto.InvoiceId,
                Amount = dto.Amount,
                Currency = dto.Currency ?? "USD",
                Gateway = dto.Gateway,
                PaymentMethod = dto.PaymentMethod,
                Status = OnlinePaymentStatus.Pending,
            };

            // The DTO is built from the entity returned by AddAsync, so PatientName is empty
            // unless Patient was already loaded.
            var added = await _repository.AddAsync(entity, cancellationToken);
            return OperationResult<OnlinePaymentDto>.Success(MapPaymentToDto(added));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlinePaymentDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlinePaymentDto>> UpdatePaymentStatusAsync(
        Guid id, string status, string transactionId, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var notFound = new OperationResult<OnlinePaymentDto>();
                notFound.AddNotFoundError("OnlinePayment");
                return notFound;
            }

            // A status that fails the case-sensitive parse keeps the current status, but the
            // transaction id and ModifiedAt are still saved; any parsed status replaces the
            // current one without transition rules.
            entity.Status = Enum.TryParse<OnlinePaymentStatus>(status, out var s) ? s : entity.Status;
            if (!string.IsNullOrWhiteSpace(transactionId)) entity.GatewayTransactionId = transactionId;
            // Checked after the assignment, so CompletedAt is overwritten whenever the resulting
            // status is Completed, even if the payment was already Completed or the status string
            // did not parse.
            if (entity.Status == OnlinePaymentStatus.Completed) entity.CompletedAt = DateTime.UtcNow;
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<OnlinePaymentDto>.Success(MapPaymentToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlinePaymentDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<OnlinePaymentDto>> RefundPaymentAsync(
        Guid id, decimal amount, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var notFound = new OperationResult<OnlinePaymentDto>();
                notFound.AddNotFoundError("OnlinePayment");
                return notFound;
            }

            // Only full refunds pass: for a 100.00 payment, 40 fails and 100 succeeds, since
            // decimal equality ignores trailing zeros; the current status is not checked first.
            if (amount != entity.Amount)
                return OperationResult<OnlinePaymentDto>.Failure("Refund amount must equal the payment amount.");

            entity.Status = OnlinePaymentStatus.Refunded;
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<OnlinePaymentDto>.Success(MapPaymentToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<OnlinePaymentDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Status is returned as the enum member name, and PatientName is null when Patient was not
    /// loaded.
    /// </summary>
    private static OnlinePaymentDto MapPaymentToDto(OnlinePayment p) => new OnlinePaymentDto
    {
        Id = p.Id,
        PatientId = p.PatientId,
        PatientName = p.Patient?.Name,
        InvoiceId = p.InvoiceId,
        Amount = p.Amount,
        Currency = p.Currency,
        Gateway = p.Gateway,
        GatewayTransactionId = p.GatewayTransactionId,
        Status = p.Status.ToString(),
        InitiatedAt = p.InitiatedAt,
        CompletedAt = p.CompletedAt,
        PaymentMethod = p.PaymentMethod,
        Last4Digits = p.Last4Digits
    };
}
