/*
 * Implements the therapy session service interface on the client, covering both sessions and
 * therapy goals, by forwarding every method to the RemoteServiceInvoker it is given. Each method
 * sends the constant service name, its own name as a string and a new dictionary that maps
 * parameter names to boxed argument values, plus the cancellation token. Reads and writes that
 * return data use the generic InvokeAsync overload typed to the expected DTO or sequence. Deletes
 * use the non-generic overload and yield a plain OperationResult. No validation, caching or
 * conversion happens in this class.
 */
#pragma warning disable
namespace ValmeRex.Sync.Client.Remoting;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteTherapySessionService : ITherapySessionService {
    /// <summary>
    /// Paired with each method name string to identify the remote call; both session and goal
    /// methods share this one service name.
    /// </summary>
    private const string Service = "TherapySessionService";
    private readonly RemoteServiceInvoker _invoker;
    public RemoteTherapySessionService(RemoteServiceInvoker invoker) { _invoker = invoker; }

    public Task<OperationResult<IEnumerable<TherapySessionDto>>> GetSessionsByPatientAsync(Guid patientId, CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<TherapySessionDto>>(Service, "GetSessionsByPatientAsync", new Dictionary<string, object?>{ ["patientId"] = patientId }, ct);
    /// <summary>
    /// Both range ends are sent as given: no check that start precedes end and no time-zone
    /// conversion happens here.
    /// </summary>
    public Task<OperationResult<IEnumerable<TherapySessionDto>>> GetSessionsByDateRangeAsync(DateTime start, DateTime end, CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<TherapySessionDto>>(Service, "GetSessionsByDateRangeAsync", new Dictionary<string, object?>{ ["start"] = start, ["end"] = end }, ct);
    public Task<OperationResult<TherapySessionDto>> GetSessionByIdAsync(Guid id, CancellationToken ct) => _invoker.InvokeAsync<TherapySessionDto>(Service, "GetSessionByIdAsync", new Dictionary<string, object?>{ ["id"] = id }, ct);
    public Task<OperationResult<TherapySessionDto>> CreateSessionAsync(TherapySessionCreateUpdateDto dto, CancellationToken ct) => _invoker.InvokeAsync<TherapySessionDto>(Service, "CreateSessionAsync", new Dictionary<string, object?>{ ["dto"] = dto }, ct);
    /// <summary>
    /// Update sends only the DTO, with no separate id argument, so the identity of the session to
    /// change has to travel inside dto.
    /// </summary>
    public Task<OperationResult<TherapySessionDto>> UpdateSessionAsync(TherapySessionCreateUpdateDto dto, CancellationToken ct) => _invoker.InvokeAsync<TherapySessionDto>(Service, "UpdateSessionAsync", new Dictionary<string, object?>{ ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteSessionAsync(Guid id, CancellationToken ct) => _invoker.InvokeAsync(Service, "DeleteSessionAsync", new Dictionary<string, object?>{ ["id"] = id }, ct);
    public Task<OperationResult<IEnumerable<TherapyGoalDto>>> GetGoalsByPatientAsync(Guid patientId, CancellationToken ct) => _invoker.InvokeAsync<IEnumerable<TherapyGoalDto>>(Service, "GetGoalsByPatientAsync", new Dictionary<string, object?>{ ["patientId"] = patientId }, ct);
    public Task<OperationResult<TherapyGoalDto>> CreateGoalAsync(TherapyGoalCreateDto dto, CancellationToken ct) => _invoker.InvokeAsync<TherapyGoalDto>(Service, "CreateGoalAsync", new Dictionary<string, object?>{ ["dto"] = dto }, ct);
    /// <summary>
    /// The status enum and the nullable progress text are boxed into the dictionary; a null
    /// currentProgress is still sent under its key.
    /// </summary>
    public Task<OperationResult<TherapyGoalDto>> UpdateGoalStatusAsync(Guid id, TherapyGoalStatus status, string? currentProgress, CancellationToken ct) => _invoker.InvokeAsync<TherapyGoalDto>(Service, "UpdateGoalStatusAsync", new Dictionary<string, object?>{ ["id"] = id, ["status"] = status, ["currentProgress"] = currentProgress }, ct);
    public Task<OperationResult> DeleteGoalAsync(Guid id, CancellationToken ct) => _invoker.InvokeAsync(Service, "DeleteGoalAsync", new Dictionary<string, object?>{ ["id"] = id }, ct);
}
