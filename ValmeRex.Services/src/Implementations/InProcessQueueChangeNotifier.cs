using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// In-process implementation of <see cref="IQueueChangeNotifier"/>. The event
/// handlers are awaited one after another inside <see cref="NotifyQueueChangedAsync"/>
/// so a long-poll handler that subscribes to the event wakes up immediately when
/// any queue mutation calls Notify.
///
/// Subscribers are responsible for their own thread-safety.
/// </summary>
public sealed class InProcessQueueChangeNotifier : IQueueChangeNotifier
{
    public event Func<Guid, Task>? QueueChanged;

    public async Task NotifyQueueChangedAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        // Copied to a local so a handler unsubscribing between the check and the call cannot leave
        // a null.
        var handlers = QueueChanged;
        if (handlers == null)
            return;

        var invocations = handlers.GetInvocationList()
            .Cast<Func<Guid, Task>>();

        foreach (var handler in invocations)
        {
            // Handlers run one at a time in subscription order. A handler that throws stops the
            // rest and the exception reaches the caller. The cancellation token is not passed to
            // handlers.
            await handler(tenantId);
        }
    }
}
