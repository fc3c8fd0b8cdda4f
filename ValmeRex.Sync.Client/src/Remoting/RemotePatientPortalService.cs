/*
 * Gives callers of IPatientPortalService an object whose eight methods each return the invoker's
 * task as is, without awaiting it or looking at the OperationResult it produces. The only fields
 * are the constant service name and the invoker set in the constructor, and neither changes
 * afterwards, so the methods can be called in any order. Each call builds its own argument
 * dictionary, so concurrent calls share nothing here but the invoker.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

/// <summary>
/// Client-side implementation of IPatientPortalService.
///
/// Each method invokes the corresponding server-side operation via the <see cref="RemoteServiceInvoker"/>,
/// passing the service name, the method name and the named arguments.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePatientPortalService : IPatientPortalService
{
    /// <summary>
    /// Passed as the service name on every call in this class; it is a plain literal, so renaming
    /// IPatientPortalService or this class leaves it unchanged.
    /// </summary>
    private const string Service = "PatientPortalService";
    private readonly RemoteServiceInvoker _invoker;

    /// <summary>
    /// Stores the given invoker without checking it; every method goes through this one instance.
    /// </summary>
    public RemotePatientPortalService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    /// <summary>
    /// The operation name is a string literal, not nameof, so renaming this method would not change
    /// what is sent; the "patientId" key stays fixed in the same way if the parameter is renamed.
    /// </summary>
    public Task<OperationResult<PatientPortalProfileDto>> GetProfileAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<PatientPortalProfileDto>(Service, "GetProfileAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, cancellationToken);
    public Task<OperationResult<IEnumerable<PatientPortalBookingDto>>> GetUpcomingBookingsAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PatientPortalBookingDto>>(Service, "GetUpcomingBookingsAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, cancellationToken);
    public Task<OperationResult<IEnumerable<PatientTimelineEntryDto>>> GetHistoryAsync(Guid patientId, CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PatientTimelineEntryDto>>(Service, "GetHistoryAsync", arguments: new Dictionary<string, object?>
            {
                ["patientId"] = patientId
            }, cancellationToken);
    /// <summary>
    /// Uses RemoteServiceInvoker.NoArguments instead of an empty dictionary because the only
    /// parameter is the cancellation token, which is passed separately and never as a named
    /// argument.
    /// </summary>
    public Task<OperationResult<IEnumerable<PatientPortalAccountDto>>> GetAccountsAsync(CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PatientPortalAccountDto>>(Service, "GetAccountsAsync", arguments: RemoteServiceInvoker.NoArguments, cancellationToken);
    public Task<OperationResult<PatientPortalAccountDto>> CreateAccountAsync(PatientPortalCreateDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<PatientPortalAccountDto>(Service, "CreateAccountAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, cancellationToken);
    /// <summary>
    /// Uses the non-generic InvokeAsync overload, so the caller gets an OperationResult that
    /// carries no value.
    /// </summary>
    public Task<OperationResult> DeactivateAccountAsync(Guid id, CancellationToken cancellationToken) => _invoker.InvokeAsync(Service, "DeactivateAccountAsync", arguments: new Dictionary<string, object?>
            {
                ["id"] = id
            }, cancellationToken);
    public Task<OperationResult<IEnumerable<PortalMessageDto>>> GetMessagesAsync(Guid accountId, CancellationToken cancellationToken) => _invoker.InvokeAsync<IEnumerable<PortalMessageDto>>(Service, "GetMessagesAsync", arguments: new Dictionary<string, object?>
            {
                ["accountId"] = accountId
            }, cancellationToken);
    /// <summary>
    /// The whole dto goes under a single "dto" key instead of being split into its fields.
    /// </summary>
    public Task<OperationResult<PortalMessageDto>> SendMessageAsync(PortalMessageCreateDto dto, CancellationToken cancellationToken) => _invoker.InvokeAsync<PortalMessageDto>(Service, "SendMessageAsync", arguments: new Dictionary<string, object?>
            {
                ["dto"] = dto
            }, cancellationToken);
}
