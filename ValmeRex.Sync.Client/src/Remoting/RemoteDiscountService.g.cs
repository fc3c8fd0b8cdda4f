using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDiscountService : IDiscountService
{
    private const string Service = "DiscountService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteDiscountService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<DiscountDto>>> GetAllDiscountsAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<DiscountDto>>(Service, "GetAllDiscountsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<OperationResult<DiscountDto>> GetDiscountByIdAsync(global::System.Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<DiscountDto>(Service, "GetDiscountByIdAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, cancellationToken);
    }

    public Task<OperationResult<DiscountDto>> CreateDiscountAsync(DiscountDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<DiscountDto>(Service, "CreateDiscountAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, cancellationToken);
    }

    public Task<OperationResult<DiscountDto>> UpdateDiscountAsync(DiscountDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<DiscountDto>(Service, "UpdateDiscountAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, cancellationToken);
    }

    public Task<OperationResult> DeleteDiscountAsync(global::System.Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteDiscountAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, cancellationToken);
    }

    public Task<OperationResult<DiscountApplyResult>> ValidateDiscountCodeAsync(string code, decimal amount, global::System.Guid? patientId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<DiscountApplyResult>(Service, "ValidateDiscountCodeAsync", new Dictionary<string, object?>
        {
            ["code"] = code,
            ["amount"] = amount,
            ["patientId"] = patientId,
        }, cancellationToken);
    }

    public Task<OperationResult<DiscountApplyResult>> ApplyDiscountAsync(string code, global::System.Guid invoiceId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<DiscountApplyResult>(Service, "ApplyDiscountAsync", new Dictionary<string, object?>
        {
            ["code"] = code,
            ["invoiceId"] = invoiceId,
        }, cancellationToken);
    }
}
