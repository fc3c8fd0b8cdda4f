#nullable enable

using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteAutomatedWorkflowService : global::ValmeRex.Services.Interfaces.IAutomatedWorkflowService
{
    private const string Service = "AutomatedWorkflowService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteAutomatedWorkflowService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.AutomatedWorkflowDto>>> GetWorkflowsAsync(global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.AutomatedWorkflowDto>>(Service, "GetWorkflowsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.AutomatedWorkflowDto>> CreateWorkflowAsync(global::ValmeRex.Services.DTOs.AutomatedWorkflowDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.AutomatedWorkflowDto>(Service, "CreateWorkflowAsync", new Dictionary<string, object?>
    {
        ["dto"] = dto,
    }, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult<global::ValmeRex.Services.DTOs.AutomatedWorkflowDto>> UpdateWorkflowAsync(global::System.Guid id, global::ValmeRex.Services.DTOs.AutomatedWorkflowDto dto, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::ValmeRex.Services.DTOs.AutomatedWorkflowDto>(Service, "UpdateWorkflowAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
        ["dto"] = dto,
    }, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult> DeleteWorkflowAsync(global::System.Guid id, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeleteWorkflowAsync", new Dictionary<string, object?>
    {
        ["id"] = id,
    }, cancellationToken);

    public Task<global::ValmeRex.Services.OperationResult<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.WorkflowExecutionLogDto>>> GetExecutionLogsAsync(global::System.Guid workflowId, global::System.Threading.CancellationToken cancellationToken) => _invoker.InvokeAsync<global::System.Collections.Generic.IEnumerable<global::ValmeRex.Services.DTOs.WorkflowExecutionLogDto>>(Service, "GetExecutionLogsAsync", new Dictionary<string, object?>
    {
        ["workflowId"] = workflowId,
    }, cancellationToken);
}
