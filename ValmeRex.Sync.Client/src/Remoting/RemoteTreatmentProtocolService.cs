/*
 * Client-side ITreatmentProtocolService that turns each call into a request through the
 * RemoteServiceInvoker it is given, naming the service by a constant and the method by its own
 * name. Arguments are packed into a new dictionary keyed by parameter name. The parameterless
 * listing passes RemoteServiceInvoker.NoArguments instead of building an empty dictionary.
 */
#pragma warning disable
namespace ValmeRex.Sync.Client.Remoting;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteTreatmentProtocolService : ITreatmentProtocolService {
    private const string Service = "TreatmentProtocolService";
    private readonly RemoteServiceInvoker _invoker;
    public RemoteTreatmentProtocolService(RemoteServiceInvoker invoker) { _invoker = invoker; }

    /// <summary>
    /// No filter arguments exist, so the shared NoArguments value is passed and no dictionary is
    /// allocated.
    /// </summary>
    public Task<OperationResult<IEnumerable<TreatmentProtocolDto>>> GetProtocolsAsync(CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<TreatmentProtocolDto>>(Service, "GetProtocolsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<TreatmentProtocolDto>> GetProtocolByIdAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentProtocolDto>(Service, "GetProtocolByIdAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
    /// <summary>
    /// Create sends the same DTO type that reads return, so one TreatmentProtocolDto serves as both
    /// input and result.
    /// </summary>
    public Task<OperationResult<TreatmentProtocolDto>> CreateProtocolAsync(TreatmentProtocolDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentProtocolDto>(Service, "CreateProtocolAsync", new Dictionary<string, object?>{ ["dto"] = dto }, cancellationToken);
    /// <summary>
    /// The id is sent as its own argument next to the DTO; nothing here checks that they agree.
    /// </summary>
    public Task<OperationResult<TreatmentProtocolDto>> UpdateProtocolAsync(Guid id, TreatmentProtocolDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<TreatmentProtocolDto>(Service, "UpdateProtocolAsync", new Dictionary<string, object?>{ ["id"] = id, ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> DeleteProtocolAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeleteProtocolAsync", new Dictionary<string, object?>{ ["id"] = id }, cancellationToken);
}
