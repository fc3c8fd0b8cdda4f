using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Notifies the front-desk layer that the patient queue for a clinic changed
/// (check-in, call, lab/vital upload, …) so connected terminals can refresh
/// without polling the database.
/// </summary>
public interface IQueueChangeNotifier
{
    /// <summary>Raised with the clinic id whenever that clinic's queue changes.</summary>
    event Func<Guid, Task>? QueueChanged;

    /// <summary>
    /// Handlers return Task. A multicast Func delegate invoked directly yields only the last
    /// handler's Task.
    /// </summary>
    Task NotifyQueueChangedAsync(Guid tenantId, CancellationToken cancellationToken = default);
}
