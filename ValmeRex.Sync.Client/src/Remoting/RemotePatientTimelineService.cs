/*
 * Client-side IPatientTimelineService that forwards timeline reads and rebuilds through
 * RemoteServiceInvoker under the service name "PatientTimelineService". It returns the invoker's
 * tasks without awaiting them.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePatientTimelineService : IPatientTimelineService
{
    private const string Service = "PatientTimelineService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePatientTimelineService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <summary>
    /// The from and to keys are always present, even when null. An open range such as from = null,
    /// to = a date is sent as a null entry plus a boxed DateTime, never as a missing key.
    /// </summary>
    public Task<OperationResult<IEnumerable<PatientTimelineEntryDto>>> GetTimelineAsync(Guid patientId, DateTime? from, DateTime? to, CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PatientTimelineEntryDto>>(Service, "GetTimelineAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId,
                ["from"] = from,
                ["to"] = to
            }, cancellationToken);
    /// <summary>
    /// Non-generic call: the rebuild result carries only success or failure.
    /// </summary>
    public Task<OperationResult> RebuildTimelineAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "RebuildTimelineAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, cancellationToken);
}
