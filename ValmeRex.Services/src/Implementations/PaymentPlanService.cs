/*
 * Manages installment plans that split an invoice's total into dated installments. Creating a plan
 * divides the total evenly, and the last installment absorbs the remainder. Recording a payment
 * posts it to the plan's invoice through the billing service. It then adds up that invoice's
 * payments that carry the installment's note to decide whether the installment is paid, and
 * completes the plan once all installments are paid. Listings load each plan's patient and
 * installments, fetch invoice numbers in one extra query, and map the results to DTOs. Exceptions
 * become failure results carrying the exception message.
 */
using ValmeRex.Data;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>Payment plans — a fixed set of installments that together cover an invoice.</summary>
public class PaymentPlanService : IPaymentPlanService
{
    private readonly IRepository<PaymentPlan> _planRepo;
    private readonly IRepository<PaymentPlanInstallment> _installmentRepo;
    private readonly IBillingService _billing;
    /// <summary>
    /// Used both to look up invoice numbers for listings and to sum an invoice's installment
    /// payments.
    /// </summary>
    private readonly IRepository<Invoice> _invoiceRepo;

    public PaymentPlanService(IRepository<PaymentPlan> planRepo, IRepository<PaymentPlanInstallment> installmentRepo, IBillingService billing, IRepository<Invoice> invoiceRepo)
    {
        _planRepo = planRepo;
        _installmentRepo = installmentRepo;
        _billing = billing;
        _invoiceRepo = invoiceRepo;
    }

    /// <summary>
    /// Returns the patient's plans newest first.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PaymentPlanDto>>> GetPatientPlansAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var all = await _planRepo.Query()
                .Include(p => p.Patient)
                .Include(p => p.Installments)
                .Where(p => p.PatientId == patientId)
                .OrderByDescending(p => p.CreatedAt)
                .ToListAsync(cancellationToken);
            // A plan whose invoice is not found gets a null InvoiceNumber, because
            // GetValueOrDefault returns null for a missing key.
            var numbers = await InvoiceNumbersAsync(all, cancellationToken);
            return OperationResult<IEnumerable<PaymentPlanDto>>.Success(all.Select(p => MapPlanToDto(p, numbers.GetValueOrDefault(p.InvoiceId))));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PaymentPlanDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<PaymentPlanDto>>> GetActivePlansAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var all = await _planRepo.Query()
                .Include(p => p.Patient)
                .Include(p => p.Installments)
                .Where(p => p.Status == PaymentPlanStatus.Active)
                .ToListAsync(cancellationToken);
            var numbers = await InvoiceNumbersAsync(all, cancellationToken);
            // Order by the next unpaid installment's due date.
            var ordered = all
                .OrderBy(p => p.Installments.Where(i => i.Status != InstallmentStatus.Paid).Select(i => (DateTime?)i.DueDate).Min() ?? DateTime.MaxValue)
                .Select(p => MapPlanToDto(p, numbers.GetValueOrDefault(p.InvoiceId)));
            // A plan with no unpaid installment has a null Min, which becomes DateTime.MaxValue,
            // so it sorts last. The sequence is lazy, so sorting and mapping run when the caller
            // enumerates it.
            return OperationResult<IEnumerable<PaymentPlanDto>>.Success(ordered);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PaymentPlanDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PaymentPlanDto>> CreatePlanAsync(PaymentPlanDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // If NumberOfInstallments is zero, the decimal division throws DivideByZeroException,
            // which comes back as a Failure. A default StartDate is replaced by the current UTC
            // time.
            var entity = new PaymentPlan
            {
                PatientId = dto.PatientId,
                InvoiceId = dto.InvoiceId,
                TotalAmount = dto.TotalAmount,
                NumberOfInstallments = dto.NumberOfInstallments,
                DaysBetweenInstallments = dto.DaysBetweenInstallments,
                InstallmentAmount = dto.TotalAmount / dto.NumberOfInstallments,
                StartDate = dto.StartDate == default ? DateTime.UtcNow : dto.StartDate,
                Status = PaymentPlanStatus.Active
            };
            // Worked example: a total of 100 over 3 installments every 30 days. Each installment
            // is 100/3 = 33.333…3, and the last is 100 − 2 × 33.333…3 = 33.333…4, so the amounts
            // sum exactly to the total. Due dates are StartDate, +30 and +60 days.
            entity.Installments = Enumerable.Range(0, entity.NumberOfInstallments)
                .Select(i => new PaymentPlanInstallment
                {
                    DueDate = entity.StartDate.AddDays(i * entity.DaysBetweenInstallments),
                    Amount = i == entity.NumberOfInstallments - 1 ? entity.TotalAmount - entity.InstallmentAmount * i : entity.InstallmentAmount,
                    InstallmentNumber = i + 1,
                    Status = InstallmentStatus.Pending
                }).ToList();
            // The returned DTO has no invoice number, and has a patient name only if Patient is
            // set on the saved entity.
            var saved = await _planRepo.AddAsync(entity, cancellationToken);
            return OperationResult<PaymentPlanDto>.Success(MapPlanToDto(saved));
        }
        catch (Exception ex)
        {
            return OperationResult<PaymentPlanDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PaymentPlanDto>> RecordInstallmentPaymentAsync(Guid planId, Guid installmentId, decimal amount, PaymentMethod method = PaymentMethod.Cash, Guid? receivedByUserId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var installment = await _installmentRepo.GetByIdAsync(installmentId, cancellationToken);
            // An installment that exists but belongs to another plan is reported as not found, the
            // same as a missing one.
            if (installment == null || installment.PaymentPlanId != planId)
            {
                var notFound = new OperationResult<PaymentPlanDto>();
                notFound.AddNotFoundError("PaymentPlanInstallment");
                return notFound;
            }
            if (installment.Status == InstallmentStatus.Paid)
                return OperationResult<PaymentPlanDto>.Failure("This installment is already paid.");
            // If no plan matches, FirstOrDefaultAsync yields Guid.Empty as the invoice id.
            var invoiceId = await _planRepo.Query()
                .Where(p => p.Id == planId)
                .Select(p => p.InvoiceId)
                .FirstOrDefaultAsync(cancellationToken);
            // A zero or negative amount means the caller is paying the installment's full amount.
            if (amount <= 0) amount = installment.Amount;
            // The note "Installment N" is what the sum below matches on. This text and the
            // filter's text must stay identical, or part payments stop adding up.
            var payment = await _billing.RecordPaymentAsync(
                new PaymentCreateDto { InvoiceId = invoiceId, Amount = amount, Method = method, Notes = $"Installment {installment.InstallmentNumber}" },
                receivedByUserId);
            if (payment == null)
                return OperationResult<PaymentPlanDto>.Failure("The plan's invoice can't take payments (draft, cancelled or missing).");
            // Each payment overwrites PaymentId, so after part payments it holds the latest
            // payment.
            installment.PaymentId = payment.Id;
            // Part payments of this installment carry its note on the plan's invoice, so they add up.
            var paid = await _invoiceRepo.Query().Where(i => i.Id == invoiceId).SelectMany(i => i.Payments)
                .Where(p => !p.IsDeleted && p.Notes == $"Installment {installment.InstallmentNumber}")
                .SumAsync(p => p.Amount, cancellationToken);
            // Example: for a 50.00 installment, payments of 20 and then 30 give sums of 20 (still
            // pending) and then 50 (paid). Deleted payments are left out of the sum.
            if (paid >= installment.Amount)
            {
                installment.PaidDate = DateTime.UtcNow;
                installment.Status = InstallmentStatus.Paid;
            }
            installment.ModifiedAt = DateTime.UtcNow;
            // The update runs before the plan is read back below, and the completion check there
            // depends on this installment's status.
            await _installmentRepo.UpdateAsync(installment, cancellationToken);
            // Flip the plan to Completed once every installment is paid.
            var plan = await _planRepo.Query().Include(p => p.Patient).Include(p => p.Installments).FirstOrDefaultAsync(p => p.Id == planId, cancellationToken);
            if (plan != null && plan.Installments.All(i => i.Status == InstallmentStatus.Paid))
            {
                plan.Status = PaymentPlanStatus.Completed;
                plan.ModifiedAt = DateTime.UtcNow;
                await _planRepo.UpdateAsync(plan, cancellationToken);
            }
            // The returned DTO has no invoice number.
            return OperationResult<PaymentPlanDto>.Success(MapPlanToDto(plan!));
        }
        catch (Exception ex)
        {
            return OperationResult<PaymentPlanDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Sets Cancelled whatever the plan's current status and leaves its installments untouched.
    /// </summary>
    public async Task<OperationResult> CancelPlanAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // A missing plan gives a not-found error instead of a failure message.
            var entity = await _planRepo.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("PaymentPlan");
                return notFound;
            }
            entity.Status = PaymentPlanStatus.Cancelled;
            entity.ModifiedAt = DateTime.UtcNow;
            await _planRepo.UpdateAsync(entity, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>The numbers of the invoices the plans cover, by invoice id.</summary>
    private Task<Dictionary<Guid, string>> InvoiceNumbersAsync(List<PaymentPlan> plans, CancellationToken cancellationToken)
    {
        // The id list may repeat an invoice. The Contains filter matches each invoice once, so
        // dictionary keys stay unique.
        var invoiceIds = plans.Select(p => p.InvoiceId).ToList();
        return _invoiceRepo.Query().Where(i => invoiceIds.Contains(i.Id)).ToDictionaryAsync(i => i.Id, i => i.InvoiceNumber, cancellationToken);
    }

    /// <summary>
    /// Status strings are the enum names. Patient name is null when Patient was not loaded, and
    /// null Installments map to an empty list.
    /// </summary>
    private static PaymentPlanDto MapPlanToDto(PaymentPlan p, string? invoiceNumber = null) => new()
    {
        Id = p.Id,
        PatientId = p.PatientId,
        PatientName = p.Patient?.Name,
        InvoiceId = p.InvoiceId,
        InvoiceNumber = invoiceNumber,
        TotalAmount = p.TotalAmount,
        NumberOfInstallments = p.NumberOfInstallments,
        InstallmentAmount = p.InstallmentAmount,
        DaysBetweenInstallments = p.DaysBetweenInstallments,
        StartDate = p.StartDate,
        Status = p.Status.ToString(),
        Notes = p.Notes,
        Installments = p.Installments?.Select(i => new PaymentPlanInstallmentDto
        {
            Id = i.Id,
            InstallmentNumber = i.InstallmentNumber,
            DueDate = i.DueDate,
            Amount = i.Amount,
            PaidDate = i.PaidDate,
            Status = i.Status.ToString()
        }).ToList() ?? new()
    };
}
