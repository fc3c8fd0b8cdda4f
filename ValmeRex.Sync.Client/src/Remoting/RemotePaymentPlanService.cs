/*
 * Gives callers of IPaymentPlanService an object whose methods list, create, pay into and cancel
 * payment plans by remote calls through RemoteServiceInvoker. Each call has the constant
 * "PaymentPlanService", a literal method name and a fresh argument dictionary. The
 * ValmeRex.Data.Models import is here for the PaymentMethod parameter type. Tasks come back from
 * the invoker without being awaited or changed.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Client-side implementation of IPaymentPlanService.
///
/// Each method invokes the corresponding server-side operation via the <see cref="RemoteServiceInvoker"/>,
/// passing the service name, the method name and the named arguments.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePaymentPlanService : IPaymentPlanService
{
    /// <summary>
    /// The service name sent on every payment plan call.
    /// </summary>
    private const string Service = "PaymentPlanService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePaymentPlanService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<PaymentPlanDto>>> GetPatientPlansAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PaymentPlanDto>>(Service, "GetPatientPlansAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, cancellationToken);
    /// <summary>
    /// Takes no filter, so it passes RemoteServiceInvoker.NoArguments instead of building a
    /// dictionary.
    /// </summary>
    public Task<OperationResult<IEnumerable<PaymentPlanDto>>> GetActivePlansAsync(CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PaymentPlanDto>>(Service, "GetActivePlansAsync", arguments: RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<PaymentPlanDto>> CreatePlanAsync(PaymentPlanDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<PaymentPlanDto>(Service, "CreatePlanAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, cancellationToken);
    /// <summary>
    /// Sends five named arguments. The decimal amount and the PaymentMethod enum are boxed into
    /// object?, and receivedByUserId keeps its key even when null, so the server sees null rather
    /// than a missing user id. The updated plan comes back as a PaymentPlanDto.
    /// </summary>
    public Task<OperationResult<PaymentPlanDto>> RecordInstallmentPaymentAsync(Guid planId, Guid installmentId, decimal amount, PaymentMethod method, Guid? receivedByUserId, CancellationToken cancellationToken) => _invoker.InvokeAsync<PaymentPlanDto>(Service, "RecordInstallmentPaymentAsync", arguments: new Dictionary<string, object?>
            {
                ["planId"] = planId,
                ["installmentId"] = installmentId,
                ["amount"] = amount,
                ["method"] = method,
                ["receivedByUserId"] = receivedByUserId
            }, cancellationToken);
    /// <summary>
    /// Cancels by plan id under the key "id", not "planId" as the installment call uses; the result
    /// has no payload.
    /// </summary>
    public Task<OperationResult> CancelPlanAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "CancelPlanAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, cancellationToken);
}
