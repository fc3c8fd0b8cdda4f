/*
 * Contract for online payments, marked for Billing remote access. Payments are listed within an
 * optional from/to window, initiated, and given a new status with an optional transaction id, and
 * an amount is refunded by payment id.
 */
namespace ValmeRex.Services.Interfaces;

using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

[RemoteService(RemoteAccess.Billing)]
public interface IOnlinePaymentService
{
    Task<OperationResult<IEnumerable<OnlinePaymentDto>>> GetPaymentsAsync(DateTime? from = null, DateTime? to = null, CancellationToken cancellationToken = default);
    Task<OperationResult<OnlinePaymentDto>> InitiatePaymentAsync(OnlinePaymentDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<OnlinePaymentDto>> UpdatePaymentStatusAsync(Guid id, string status, string transactionId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<OnlinePaymentDto>> RefundPaymentAsync(Guid id, decimal amount, CancellationToken cancellationToken = default);
}
