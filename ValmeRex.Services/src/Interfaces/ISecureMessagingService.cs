/*
 * Declares staff-to-patient messaging keyed by patient id: list conversations, open one, reply,
 * delete, and two calls on the patient side for reading and sending.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

/// <summary>
/// FrontDesk-side messaging: receptionists/agents reply to patients from the desktop app.
/// The patient portal endpoints are server-only.
/// </summary>
[RemoteService(RemoteAccess.FrontDesk)]
public interface ISecureMessagingService
{
    Task<OperationResult<IEnumerable<SecureConversationDto>>> GetConversationsAsync(
        CancellationToken ct = default);

    /// <summary>
    /// Opening a conversation returns its messages rather than a conversation object.
    /// </summary>
    Task<OperationResult<IEnumerable<SecureMessageDto>>> OpenConversationAsync(
        Guid patientId, CancellationToken ct = default);

    /// <summary>
    /// Only the staff reply marks a userId parameter as RemoteCaller. SendFromPatientAsync
    /// identifies the sender only by patientId.
    /// </summary>
    Task<OperationResult<SecureMessageDto>> ReplyAsync(
        [RemoteCaller] Guid userId,
        Guid patientId, string body, CancellationToken ct = default);

    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);

    // ---- Patient portal endpoints (server-only) ----
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<OperationResult<IEnumerable<SecureMessageDto>>> GetPortalMessagesAsync(
        Guid patientId, CancellationToken ct = default);

    /// <summary>
    /// Portal sends take only the patient id and body, with no staff user id.
    /// </summary>
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<OperationResult<SecureMessageDto>> SendFromPatientAsync(
        Guid patientId, string body, CancellationToken ct = default);
}
