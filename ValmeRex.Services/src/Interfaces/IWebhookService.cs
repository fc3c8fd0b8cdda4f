/*
 * Remote contract at the Administration access level for outgoing webhooks. It manages
 * subscriptions, reads the event log and a subscription's deliveries, and publishes events.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Administration)]
public interface IWebhookService
{
    Task<OperationResult<IEnumerable<WebhookSubscriptionDto>>> GetSubscriptionsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<WebhookSubscriptionDto>> CreateSubscriptionAsync(WebhookSubscriptionCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<WebhookSubscriptionDto>> UpdateSubscriptionAsync(Guid id, WebhookSubscriptionCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteSubscriptionAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<EventLogDto>>> GetEventLogsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<WebhookDeliveryDto>>> GetDeliveriesAsync(Guid subscriptionId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Publishing is marked ServerOnly, apart from the interface's Administration level. It takes
    /// the event and entity types, an optional entity id, a payload string and an optional user id,
    /// and returns the logged event.
    /// </summary>
    [RemoteAccess(RemoteAccess.ServerOnly)]
    Task<OperationResult<EventLogDto>> PublishEventAsync(
        string eventType,
        string entityType,
        Guid? entityId,
        string payload,
        Guid? userId = null,
        CancellationToken cancellationToken = default);
}
