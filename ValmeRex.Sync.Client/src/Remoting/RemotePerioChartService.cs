/*
 * Client-side IPerioChartService: each of its four methods puts its single parameter into a new
 * dictionary and returns the task from RemoteServiceInvoker unchanged. Unlike most remote classes
 * here, the exam list is typed as List rather than IEnumerable, and this comes from the interface
 * signature passed to InvokeAsync.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Client-side implementation of IPerioChartService.
///
/// Each method invokes the corresponding server-side operation via the <see cref="RemoteServiceInvoker"/>,
/// passing the service name, the method name and the named arguments.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePerioChartService : IPerioChartService
{
    /// <summary>
    /// The service name sent with every perio exam call.
    /// </summary>
    private const string Service = "PerioChartService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePerioChartService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <summary>
    /// Asks the invoker for a List&lt;PerioSummaryDto&gt;, so the result type depends on the type
    /// argument given here. Changing it to IEnumerable would break the interface return type.
    /// </summary>
    public Task<OperationResult<List<PerioSummaryDto>>> GetExamsAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<List<PerioSummaryDto>>(Service, "GetExamsAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, cancellationToken);
    public Task<OperationResult<PerioExamDto>> GetExamAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync<PerioExamDto>(Service, "GetExamAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, cancellationToken);
    /// <summary>
    /// One save operation takes the full PerioExamDto under "dto" and returns the saved exam; no
    /// separate create and update calls exist here.
    /// </summary>
    public Task<OperationResult<PerioExamDto>> SaveExamAsync(PerioExamDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<PerioExamDto>(Service, "SaveExamAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, cancellationToken);
    /// <summary>
    /// The non-generic overload gives only an OperationResult, with no exam.
    /// </summary>
    public Task<OperationResult> DeleteExamAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeleteExamAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, cancellationToken);
}
