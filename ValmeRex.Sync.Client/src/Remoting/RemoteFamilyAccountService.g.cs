namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteFamilyAccountService : IFamilyAccountService
{
    private const string Service = "FamilyAccountService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteFamilyAccountService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<FamilyAccountDto>>> GetAllAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<FamilyAccountDto>>(Service, nameof(IFamilyAccountService.GetAllAsync), RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<FamilyAccountDto>> GetByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<FamilyAccountDto>(Service, nameof(IFamilyAccountService.GetByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<FamilyAccountDto>> CreateOrUpdateAsync(FamilyAccountCreateUpdateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FamilyAccountDto>(Service, nameof(IFamilyAccountService.CreateOrUpdateAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult<FamilyAccountMemberDto>> AddMemberAsync(FamilyAccountMemberCreateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<FamilyAccountMemberDto>(Service, nameof(IFamilyAccountService.AddMemberAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult> RemoveMemberAsync(Guid memberId, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IFamilyAccountService.RemoveMemberAsync), new Dictionary<string, object?> { ["memberId"] = memberId }, ct);
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IFamilyAccountService.DeleteAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
}
