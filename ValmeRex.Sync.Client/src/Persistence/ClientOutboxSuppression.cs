using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Persistence;

/// <summary>
/// Switches outbox capture off for the current async flow only, for example while authoritative
/// server rows are written locally, so a user's save running at the same time is still captured.
/// Scopes nest; each handle lowers the depth once.
/// </summary>
public sealed class ClientOutboxSuppression : IClientOutboxSuppression
{
    private readonly AsyncLocal<int> _depth = new();

    public bool IsSuppressed => _depth.Value > 0;

    public IDisposable Suppress()
    {
        _depth.Value++;
        return new Scope(this);
    }

    private sealed class Scope(ClientOutboxSuppression owner) : IDisposable
    {
        private ClientOutboxSuppression? _owner = owner;

        public void Dispose()
        {
            var current = Interlocked.Exchange(ref _owner, null);
            if (current is not null && current._depth.Value > 0)
                current._depth.Value--;
        }
    }
}
