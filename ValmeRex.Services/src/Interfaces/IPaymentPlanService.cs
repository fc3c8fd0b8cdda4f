/*
 * Declares payment plan operations: listing a patient's plans or all active plans, creating a
 * plan, recording an installment payment and cancelling. It is marked with
 * RemoteService(RemoteAccess.Billing).
 */
using ValmeRex.Services.Remoting;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Billing)]
public interface IPaymentPlanService
{
    Task<OperationResult<IEnumerable<PaymentPlanDto>>> GetPatientPlansAsync(Guid patientId, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<PaymentPlanDto>>> GetActivePlansAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<PaymentPlanDto?>> CreatePlanAsync(PaymentPlanDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// A payment names both the plan and the installment. The method defaults to
    /// PaymentMethod.Cash, and receivedByUserId defaults to null and carries the RemoteCaller
    /// attribute.
    /// </summary>
    Task<OperationResult<PaymentPlanDto?>> RecordInstallmentPaymentAsync(Guid planId, Guid installmentId, decimal amount, PaymentMethod method = PaymentMethod.Cash, [RemoteCaller] Guid? receivedByUserId = null, CancellationToken cancellationToken = default);
    Task<OperationResult> CancelPlanAsync(Guid id, CancellationToken cancellationToken = default);
}
