/*
 * Declares the contract for linking users' external calendars and for calendar feeds. Linking,
 * unlinking and syncing stay at the FrontDesk level set on the interface. Per-user listing, feed
 * creation and feed revocation are opened to AnyClinicUser, and fetching a feed by token is marked
 * ServerOnly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IExternalCalendarService
{
    /// <summary>
    /// The user id parameter is tagged RemoteCaller, as it also is on feed creation and revocation.
    /// </summary>
    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task<OperationResult<IEnumerable<ExternalCalendarLinkDto>>> GetUserCalendarsAsync([RemoteCaller] Guid userId, CancellationToken cancellationToken = default);
    Task<OperationResult<ExternalCalendarLinkDto>> LinkCalendarAsync(ExternalCalendarLinkDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> UnlinkCalendarAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ExternalCalendarLinkDto>> SyncCalendarAsync(Guid id, CancellationToken cancellationToken = default);

    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task<OperationResult<CalendarFeedDto>> CreateCalendarFeedAsync([RemoteCaller] Guid userId, CancellationToken cancellationToken = default);

    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task<OperationResult> RevokeCalendarFeedAsync([RemoteCaller] Guid userId, Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the feed as a raw string looked up by token, with no OperationResult wrapper and no
    /// user id.
    /// </summary>
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<string> GetCalendarFeedAsync(string token, CancellationToken cancellationToken = default);
}
