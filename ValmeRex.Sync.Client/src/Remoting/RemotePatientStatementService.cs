/*
 * Client-side IPatientStatementService that sends each call as a remote request through
 * RemoteServiceInvoker. The request names the service, names the method with a string literal, and
 * carries a dictionary of named arguments. Its methods return the invoker's task directly, and the
 * class keeps only the constant service name and the injected invoker.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePatientStatementService : IPatientStatementService
{
    /// <summary>
    /// Sent as the service name with every statement call in this class.
    /// </summary>
    private const string Service = "PatientStatementService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePatientStatementService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <summary>
    /// The token parameter is named ct here, but it goes to the invoker's cancellation argument in
    /// the same way as elsewhere.
    /// </summary>
    public Task<OperationResult<IEnumerable<PatientStatementDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<PatientStatementDto>>(Service, "GetByPatientAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, ct);
    public Task<OperationResult<PatientStatementDto>> GetByIdAsync(Guid id, CancellationToken ct) => _invoker.InvokeAsync<PatientStatementDto>(Service, "GetByIdAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, ct);
    public Task<OperationResult<PatientStatementDto>> GenerateStatementAsync(PatientStatementCreateDto dto, CancellationToken ct) => _invoker.InvokeAsync<PatientStatementDto>(Service, "GenerateStatementAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, ct);
    /// <summary>
    /// The only method in this class with two named arguments. Both go into one dictionary, so key
    /// order carries no meaning; sentMethod is sent as given, null included.
    /// </summary>
    public Task<OperationResult> MarkSentAsync(Guid id, string sentMethod, CancellationToken ct) => _invoker.InvokeAsync(Service, "MarkSentAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id,
                ["sentMethod"] = sentMethod
            }, ct);
    /// <summary>
    /// Returns OperationResult with no value, the same as MarkSentAsync.
    /// </summary>
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct) => _invoker.InvokeAsync(Service, "DeleteAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, ct);
}
