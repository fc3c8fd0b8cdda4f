/*
 * Covers the six patient relationship operations of IPatientRelationshipService: two list lookups
 * by patient, a lookup by id, create, update and delete. Each method places its one parameter in a
 * new dictionary and returns the invoker's task unchanged. The class keeps no state beyond the
 * constant service name and the invoker it receives.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Client-side implementation of IPatientRelationshipService.
///
/// Each method invokes the corresponding server-side operation via the <see cref="RemoteServiceInvoker"/>,
/// passing the service name, the method name and the named arguments.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePatientRelationshipService : IPatientRelationshipService
{
    /// <summary>
    /// The service name sent with each call here. It differs from the interface name only by the
    /// leading "I", but nothing in the code ties the two together.
    /// </summary>
    private const string Service = "PatientRelationshipService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePatientRelationshipService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <summary>
    /// Sends the same "patientId" key as the guardian query below; only the operation name literal
    /// tells the two requests apart.
    /// </summary>
    public Task<OperationResult<IEnumerable<PatientRelationshipDto>>> GetRelationshipsByPatientAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PatientRelationshipDto>>(Service, "GetRelationshipsByPatientAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, cancellationToken);
    public Task<OperationResult<IEnumerable<PatientRelationshipDto>>> GetGuardianRelationshipsByPatientAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PatientRelationshipDto>>(Service, "GetGuardianRelationshipsByPatientAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, cancellationToken);
    /// <summary>
    /// Takes an id, not a patient id, under the key "id". Swapping which key a method uses changes
    /// the request without any compile error, because keys are literals.
    /// </summary>
    public Task<OperationResult<PatientRelationshipDto>> GetRelationshipByIdAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync<PatientRelationshipDto>(Service, "GetRelationshipByIdAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, cancellationToken);
    /// <summary>
    /// Create and Update both send a PatientRelationshipCreateUpdateDto under "dto". They differ
    /// only in the operation name, so the two literals must not be swapped.
    /// </summary>
    public Task<OperationResult<PatientRelationshipDto>> CreateRelationshipAsync(PatientRelationshipCreateUpdateDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<PatientRelationshipDto>(Service, "CreateRelationshipAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, cancellationToken);
    public Task<OperationResult<PatientRelationshipDto>> UpdateRelationshipAsync(PatientRelationshipCreateUpdateDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<PatientRelationshipDto>(Service, "UpdateRelationshipAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, cancellationToken);
    /// <summary>
    /// Uses the non-generic overload, so the result carries success or failure but no deleted
    /// record.
    /// </summary>
    public Task<OperationResult> DeleteRelationshipAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeleteRelationshipAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, cancellationToken);
}
