using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Discounts + promotional codes, including applying a discount code to an invoice.
/// </summary>
[RemoteService(RemoteAccess.Billing)]
public interface IDiscountService
{
    Task<OperationResult<IEnumerable<DiscountDto>>> GetAllDiscountsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<DiscountDto>> GetDiscountByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<DiscountDto>> CreateDiscountAsync(DiscountDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// The discount to update is identified only from the dto.
    /// </summary>
    Task<OperationResult<DiscountDto>> UpdateDiscountAsync(DiscountDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletes by id and returns no payload.
    /// </summary>
    Task<OperationResult> DeleteDiscountAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Checks a code against an amount and an optional patient. ApplyDiscountAsync works from an
    /// invoice id instead. Both return DiscountApplyResult.
    /// </summary>
    Task<OperationResult<DiscountApplyResult>> ValidateDiscountCodeAsync(string code, decimal amount, Guid? patientId = null, CancellationToken cancellationToken = default);

    /// <summary>Validate the code against the invoice and apply it as a
    /// promotional discount.</summary>
    Task<OperationResult<DiscountApplyResult>> ApplyDiscountAsync(string code, Guid invoiceId, CancellationToken cancellationToken = default);
}
