using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// A single-process notifier: raises <see cref="Changed"/> for every listener
/// registered on this instance.
/// </summary>
public sealed class InProcessChatActivityNotifier : IChatActivityNotifier
{
    public event Action<Guid?>? Changed;

    /// <summary>
    /// Listeners run in turn on the calling thread; with none registered this does nothing.
    /// </summary>
    public void Notify(Guid? tenantId) => Changed?.Invoke(tenantId);
}
