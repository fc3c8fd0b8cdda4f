using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Sync.Client.Offloading;

/// <summary>
/// Serializes service calls while preserving gate ownership across local
/// service awaits within the same async flow.
///
/// A page may invoke one scoped service and then, after an await, invoke
/// another. Those logical calls need to observe each other; only independent
/// calls should wait for each other. Continuations that re-enter
/// through a SynchronizationContext do not reuse the AsyncLocal owner,
/// so the next call correctly waits its turn.
/// </summary>
public sealed class LocalServiceCallGate
{
    /// <summary>
    /// One permit, so each gate instance runs at most one outer call at a time; separate gate
    /// instances do not block each other.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// Static and shared by every gate, so a Hold records its gate and only that gate treats it as
    /// owned.
    /// </summary>
    private static readonly AsyncLocal<Hold?> Current = new();

    public Task RunAsync(Func<Task> call, CancellationToken cancellationToken)
    {
        // A nested call from inside the running call proceeds without the semaphore. Waiting here
        // would deadlock on the permit its own caller holds.
        if (IsHeldByCaller)
        {
            return call();
        }

        // Task.Run starts the work with no SynchronizationContext, so nested calls pass the
        // ownership check. The token is only observed while waiting for the permit.
        return Task.Run(async () =>
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            // Entered only after the permit is acquired. A cancelled wait throws before the try
            // block, so nothing is released.
            var hold = Enter();
            try
            {
                await call().ConfigureAwait(false);
            }
            finally
            {
                Exit(hold);
            }
        }, CancellationToken.None);
    }

    public Task<T> RunAsync<T>(Func<Task<T>> call, CancellationToken cancellationToken)
    {
        if (IsHeldByCaller)
        {
            return call();
        }

        return Task.Run(async () =>
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            var hold = Enter();
            try
            {
                return await call().ConfigureAwait(false);
            }
            finally
            {
                Exit(hold);
            }
        }, CancellationToken.None);
    }

    private bool IsHeldByCaller
    {
        get
        {
            var hold = Current.Value;
            return hold is not null &&
                   hold.IsActive &&
                   ReferenceEquals(hold.Gate, this) &&
                   SynchronizationContext.Current is null;
        }
    }

    private Hold Enter()
    {
        var hold = new Hold(this);
        Current.Value = hold;
        return hold;
    }

    private void Exit(Hold hold)
    {
        // Copies of this Hold captured by still-running flows stop counting as ownership once the
        // call ends.
        hold.IsActive = false;
        Current.Value = null;
        _semaphore.Release();
    }

    private sealed class Hold
    {
        public Hold(LocalServiceCallGate gate)
        {
            Gate = gate;
            IsActive = true;
        }

        public LocalServiceCallGate Gate { get; }

        public bool IsActive { get; set; }
    }
}
