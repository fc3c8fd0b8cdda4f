namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteExternalCalendarService : IExternalCalendarService
{
    private const string Service = "ExternalCalendarService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteExternalCalendarService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ExternalCalendarLinkDto>>> GetUserCalendarsAsync(Guid userId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<ExternalCalendarLinkDto>>(Service, nameof(IExternalCalendarService.GetUserCalendarsAsync), new Dictionary<string, object?> { ["userId"] = userId }, cancellationToken);
    public Task<OperationResult<ExternalCalendarLinkDto>> LinkCalendarAsync(ExternalCalendarLinkDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ExternalCalendarLinkDto>(Service, nameof(IExternalCalendarService.LinkCalendarAsync), new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult> UnlinkCalendarAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, nameof(IExternalCalendarService.UnlinkCalendarAsync), new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult<ExternalCalendarLinkDto>> SyncCalendarAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ExternalCalendarLinkDto>(Service, nameof(IExternalCalendarService.SyncCalendarAsync), new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
    public Task<OperationResult<CalendarFeedDto>> CreateCalendarFeedAsync(Guid userId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<CalendarFeedDto>(Service, nameof(IExternalCalendarService.CreateCalendarFeedAsync), new Dictionary<string, object?> { ["userId"] = userId }, cancellationToken);
    public Task<OperationResult> RevokeCalendarFeedAsync(Guid userId, Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, nameof(IExternalCalendarService.RevokeCalendarFeedAsync), new Dictionary<string, object?> { ["userId"] = userId, ["id"] = id }, cancellationToken);
    /// <summary>Server-only.</summary>
    public Task<string> GetCalendarFeedAsync(string token, CancellationToken cancellationToken) => RemoteServiceInvoker.ServerOnlyValue<string>();
}
