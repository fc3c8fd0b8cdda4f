/*
 * Client-side IPharmacyTransmissionService that covers two groups of operations on one remote
 * service name: prescription transmissions (list, by prescription, transmit, retry) and the
 * pharmacy directory (list, search, create or update). Each method builds its arguments, or uses
 * NoArguments, and returns the invoker's task unchanged. The class holds only the constant name
 * and the invoker.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePharmacyTransmissionService : IPharmacyTransmissionService
{
    /// <summary>
    /// One service name covers both the transmission and the directory operations of this class.
    /// </summary>
    private const string Service = "PharmacyTransmissionService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePharmacyTransmissionService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <summary>
    /// The first of two parameterless calls here; both use the shared NoArguments value rather than
    /// a new dictionary.
    /// </summary>
    public Task<OperationResult<IEnumerable<PharmacyTransmissionDto>>> GetAllTransmissionsAsync(CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<PharmacyTransmissionDto>>(Service, "GetAllTransmissionsAsync", arguments: RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<IEnumerable<PharmacyTransmissionDto>>> GetByPrescriptionAsync(Guid prescriptionId, CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<PharmacyTransmissionDto>>(Service, "GetByPrescriptionAsync", arguments: new Dictionary<string, object?>
            {
                ["prescriptionId"] = prescriptionId
            }, ct);
    public Task<OperationResult<PharmacyTransmissionDto>> TransmitAsync(PharmacyTransmissionCreateDto dto, CancellationToken ct) => _invoker.InvokeAsync<PharmacyTransmissionDto>(Service, "TransmitAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, ct);
    /// <summary>
    /// Retrying returns an OperationResult with no transmission, so a caller that needs the new
    /// state must fetch it separately, for example with GetByPrescriptionAsync.
    /// </summary>
    public Task<OperationResult> RetryAsync(Guid id, CancellationToken ct) => _invoker.InvokeAsync(Service, "RetryAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, ct);
    public Task<OperationResult<IEnumerable<PharmacyDirectoryDto>>> GetAllPharmaciesAsync(CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<PharmacyDirectoryDto>>(Service, "GetAllPharmaciesAsync", arguments: RemoteServiceInvoker.NoArguments, ct);
    /// <summary>
    /// The query string is sent as given under "query": no trimming or empty check happens on this
    /// side, so an empty or null query still reaches the invoker.
    /// </summary>
    public Task<OperationResult<IEnumerable<PharmacyDirectoryDto>>> SearchPharmacyAsync(string query, CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<PharmacyDirectoryDto>>(Service, "SearchPharmacyAsync", arguments: new Dictionary<string, object?>
            {
                ["query"] = query
            }, ct);
    /// <summary>
    /// A single operation handles both create and update; the client sends the same dto shape
    /// either way.
    /// </summary>
    public Task<OperationResult<PharmacyDirectoryDto>> CreateOrUpdatePharmacyAsync(PharmacyDirectoryCreateUpdateDto dto, CancellationToken ct) => _invoker.InvokeAsync<PharmacyDirectoryDto>(Service, "CreateOrUpdatePharmacyAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, ct);
}
