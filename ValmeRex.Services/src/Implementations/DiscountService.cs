/*
 * Manages discount codes. It covers create, read, update and a soft delete, checks whether a code
 * can be used for a given amount and patient, and writes an accepted discount onto an invoice.
 * Codes are always trimmed and upper-cased before they are stored or compared, so every lookup
 * matches however the caller typed the code. ValidateDiscountCodeAsync computes the discount
 * without saving anything. ApplyDiscountAsync reuses it against an invoice's subtotal, saves the
 * new invoice totals and then raises the code's usage counter, which later validations read.
 * Unexpected exceptions are caught in each method and returned as failure results carrying the
 * exception message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class DiscountService : IDiscountService
{
    /// <summary>
    /// Used for every read and write of Discount rows, including the usage counter that
    /// ApplyDiscountAsync raises.
    /// </summary>
    private readonly IRepository<Discount> _discountRepository;
    /// <summary>
    /// Only ApplyDiscountAsync uses this, to load an invoice and save its recalculated totals.
    /// </summary>
    private readonly ClinicDbContext _context;

    public DiscountService(IRepository<Discount> discountRepository, ClinicDbContext context)
    {
        _discountRepository = discountRepository;
        _context = context;
    }

    /// <summary>
    /// Returns inactive (soft-deleted) discounts as well, since there is no IsActive filter.
    /// Patient is loaded so MapToDto can fill PatientName.
    /// </summary>
    public async Task<OperationResult<IEnumerable<DiscountDto>>> GetAllDiscountsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var discounts = await _discountRepository.Query()
                .Include(d => d.Patient)
                .OrderBy(d => d.Name)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<DiscountDto>>.Success(discounts.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DiscountDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<DiscountDto>> GetDiscountByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var discount = await _discountRepository.Query()
                .Include(d => d.Patient)
                .FirstOrDefaultAsync(d => d.Id == id, cancellationToken);

            // A missing id gives a result carrying a not-found error rather than a Failure with a
            // message, so callers can tell it apart from an exception.
            if (discount == null)
            {
                var result = new OperationResult<DiscountDto>();
                result.AddNotFoundError("Discount");
                return result;
            }

            return OperationResult<DiscountDto>.Success(MapToDto(discount));
        }
        catch (Exception ex)
        {
            return OperationResult<DiscountDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The duplicate check compares the stored code with the normalized input. " spring10 " and
    /// "SPRING10" therefore collide, and so does a soft-deleted discount's code. A null Code or
    /// Name throws inside the try and comes back as a failure result.
    /// </summary>
    public async Task<OperationResult<DiscountDto>> CreateDiscountAsync(DiscountDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Check for duplicate code
            var existing = await _discountRepository.Query()
                .AnyAsync(d => d.Code == dto.Code.Trim().ToUpperInvariant(), cancellationToken);

            if (existing)
            {
                return OperationResult<DiscountDto>.Failure("Discount code already exists");
            }

            // Enum.TryParse is case-sensitive here, so a null or differently cased Type falls back
            // to Percentage. The new discount is always active with zero uses, whatever the dto
            // says.
            var discount = new Discount
            {
                Code = dto.Code.Trim().ToUpperInvariant(),
                Name = dto.Name.Trim(),
                Description = dto.Description?.Trim(),
                Type = Enum.TryParse<DiscountType>(dto.Type, out var dt) ? dt : DiscountType.Percentage,
                Value = dto.Value,
                MaxDiscountAmount = dto.MaxDiscountAmount,
                MinimumAmount = dto.MinimumAmount,
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                MaxUses = dto.MaxUses,
                CurrentUses = 0,
                IsActive = true,
                PatientId = dto.PatientId,
                ApplicableCategory = dto.ApplicableCategory?.Trim()
            };

            var created = await _discountRepository.AddAsync(discount, cancellationToken);
            return OperationResult<DiscountDto>.Success(MapToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<DiscountDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Code and CurrentUses are never changed here, so a code cannot be renamed and its usage count
    /// survives edits. IsActive comes from the dto, which lets an update reactivate a soft-deleted
    /// discount.
    /// </summary>
    public async Task<OperationResult<DiscountDto>> UpdateDiscountAsync(DiscountDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var discount = await _discountRepository.GetByIdAsync(dto.Id, cancellationToken);
            if (discount == null)
            {
                var result = new OperationResult<DiscountDto>();
                result.AddNotFoundError("Discount");
                return result;
            }

            discount.Name = dto.Name.Trim();
            discount.Description = dto.Description?.Trim();
            discount.Type = Enum.TryParse<DiscountType>(dto.Type, out var dt) ? dt : DiscountType.Percentage;
            discount.Value = dto.Value;
            discount.MaxDiscountAmount = dto.MaxDiscountAmount;
            discount.MinimumAmount = dto.MinimumAmount;
            discount.StartDate = dto.StartDate;
            discount.EndDate = dto.EndDate;
            discount.MaxUses = dto.MaxUses;
            discount.IsActive = dto.IsActive;
            discount.PatientId = dto.PatientId;
            discount.ApplicableCategory = dto.ApplicableCategory?.Trim();
            discount.ModifiedAt = DateTime.UtcNow;

            await _discountRepository.UpdateAsync(discount, cancellationToken);
            return OperationResult<DiscountDto>.Success(MapToDto(discount));
        }
        catch (Exception ex)
        {
            return OperationResult<DiscountDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The row is kept and only deactivated. Validation filters on IsActive, so the code stops
    /// working, but GetAllDiscountsAsync still lists it.
    /// </summary>
    public async Task<OperationResult> DeleteDiscountAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var discount = await _discountRepository.GetByIdAsync(id, cancellationToken);
            if (discount == null)
            {
                var result = new OperationResult();
                result.AddNotFoundError("Discount");
                return result;
            }

            // Soft delete
            discount.IsActive = false;
            discount.ModifiedAt = DateTime.UtcNow;
            await _discountRepository.UpdateAsync(discount, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Checks run in a fixed order, and the first one that fails decides the message. Business
    /// rejections come back as Success with IsValid false, and Failure is used only for exceptions.
    /// Nothing is saved, so the usage count is unchanged.
    /// </summary>
    public async Task<OperationResult<DiscountApplyResult>> ValidateDiscountCodeAsync(string code, decimal amount, Guid? patientId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var discount = await _discountRepository.Query()
                .FirstOrDefaultAsync(d => d.Code == code.Trim().ToUpperInvariant() && d.IsActive, cancellationToken);

            if (discount == null)
            {
                return OperationResult<DiscountApplyResult>.Success(new DiscountApplyResult
                {
                    IsValid = false,
                    ErrorMessage = "Invalid discount code"
                });
            }

            // Date validation
            if (discount.StartDate.HasValue && discount.StartDate > DateTime.Now)
            {
                return OperationResult<DiscountApplyResult>.Success(new DiscountApplyResult
                {
                    IsValid = false,
                    ErrorMessage = "Discount is not yet active"
                });
            }

            // Both date bounds use strict comparisons, so the discount is still accepted at
            // exactly its StartDate or EndDate. A null bound leaves that side open.
            if (discount.EndDate.HasValue && discount.EndDate < DateTime.Now)
            {
                return OperationResult<DiscountApplyResult>.Success(new DiscountApplyResult
                {
                    IsValid = false,
                    ErrorMessage = "Discount has expired"
                });
            }

            // Max uses check
            if (discount.MaxUses.HasValue && discount.CurrentUses >= discount.MaxUses.Value)
            {
                // For example, with MaxUses 5 and CurrentUses 5 the code is rejected. A null
                // MaxUses means there is no limit.
                return OperationResult<DiscountApplyResult>.Success(new DiscountApplyResult
                {
                    IsValid = false,
                    ErrorMessage = "Discount has reached maximum uses"
                });
            }

            // Minimum amount check
            if (discount.MinimumAmount.HasValue && amount < discount.MinimumAmount.Value)
            {
                // An amount equal to the minimum passes. The minimum is shown with two decimals in
                // the current culture's number format.
                return OperationResult<DiscountApplyResult>.Success(new DiscountApplyResult
                {
                    IsValid = false,
                    ErrorMessage = $"Minimum amount of {discount.MinimumAmount:N2} required"
                });
            }

            // Patient restriction
            if (discount.PatientId.HasValue && patientId.HasValue && discount.PatientId != patientId)
            {
                // The restriction applies only when both the discount and the caller have a
                // patient. A patient-bound code is accepted when no patientId is passed.
                return OperationResult<DiscountApplyResult>.Success(new DiscountApplyResult
                {
                    IsValid = false,
                    ErrorMessage = "Discount is not applicable to this patient"
                });
            }

            // Calculate discount amount
            decimal discountAmount;
            // Value is a percentage: 10 on an amount of 250 gives 25. With MaxDiscountAmount 20
            // the result is capped to 20.
            if (discount.Type == DiscountType.Percentage)
            {
                discountAmount = amount * (discount.Value / 100);
                if (discount.MaxDiscountAmount.HasValue && discountAmount > discount.MaxDiscountAmount.Value)
                {
                    discountAmount = discount.MaxDiscountAmount.Value;
                }
            }
            else
            {
                // A fixed Value is capped at the amount, so 50 off a 30 amount gives 30 and the
                // discount never exceeds the amount.
                discountAmount = Math.Min(discount.Value, amount);
            }

            return OperationResult<DiscountApplyResult>.Success(new DiscountApplyResult
            {
                IsValid = true,
                DiscountAmount = discountAmount,
                Discount = MapToDto(discount)
            });
        }
        catch (Exception ex)
        {
            return OperationResult<DiscountApplyResult>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// The invoice's subtotal and patient feed validation. On acceptance the invoice totals are
    /// saved first and the usage counter is raised second.
    /// </summary>
    public async Task<OperationResult<DiscountApplyResult>> ApplyDiscountAsync(string code, Guid invoiceId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Get invoice to calculate from
            var invoice = await _context.Invoices.FirstOrDefaultAsync(i => i.Id == invoiceId, cancellationToken);
            if (invoice == null)
            {
                // A missing invoice is a Failure, unlike code rejections, which come back as
                // Success with IsValid false.
                return OperationResult<DiscountApplyResult>.Failure("Invoice not found");
            }

            var validation = await ValidateDiscountCodeAsync(code, invoice.Subtotal, invoice.PatientId, cancellationToken);
            // An exception or a rejected code is handed back unchanged, so the caller gets the
            // same IsValid flag and message that validation produced.
            if (!validation.Valid || validation.Response == null || !validation.Response.IsValid)
            {
                return validation;
            }

            // Apply to invoice
            invoice.DiscountAmount = validation.Response.DiscountAmount;
            // Tax is added after the discount, which was computed on Subtotal alone. For example,
            // 200 - 20 + 18 gives 198.
            invoice.TotalAmount = invoice.Subtotal - invoice.DiscountAmount + invoice.TaxAmount;
            invoice.ModifiedAt = DateTime.UtcNow;

            // The invoice is committed here, before the usage update. If anything after this
            // throws, the invoice keeps its discount and the method returns a failure.
            await _context.SaveChangesAsync(cancellationToken);

            // Increment usage
            var discount = await _discountRepository.Query()
                .FirstOrDefaultAsync(d => d.Code == code.Trim().ToUpperInvariant(), cancellationToken);
            // The code is looked up again without the IsActive filter. If no row is found, the
            // counter step is skipped and the result is still returned.
            if (discount != null)
            {
                discount.CurrentUses++;
                discount.ModifiedAt = DateTime.UtcNow;
                await _discountRepository.UpdateAsync(discount, cancellationToken);
            }

            return validation;
        }
        catch (Exception ex)
        {
            return OperationResult<DiscountApplyResult>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// PatientName is filled only when Patient is loaded. The create, update and validate paths do
    /// not Include it, so it can be null there.
    /// </summary>
    private static DiscountDto MapToDto(Discount d) => new()
    {
        Id = d.Id,
        Code = d.Code,
        Name = d.Name,
        Description = d.Description,
        Type = d.Type.ToString(),
        Value = d.Value,
        MaxDiscountAmount = d.MaxDiscountAmount,
        MinimumAmount = d.MinimumAmount,
        StartDate = d.StartDate,
        EndDate = d.EndDate,
        MaxUses = d.MaxUses,
        CurrentUses = d.CurrentUses,
        IsActive = d.IsActive,
        PatientId = d.PatientId,
        PatientName = d.Patient?.Name,
        ApplicableCategory = d.ApplicableCategory
    };
}
