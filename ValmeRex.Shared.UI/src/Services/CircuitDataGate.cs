namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Lets only one data call of a circuit run at a time; each awaited call waits for the
/// previous one to finish.
/// </summary>
public sealed class CircuitDataGate : IDisposable
{
    /// <summary>
    /// A count of one lets a single call hold the gate; later callers queue on WaitAsync.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task<T> RunAsync<T>(Func<Task<T>> call)
    {
        await _gate.WaitAsync();
        try
        {
            return await call();
        }
        finally
        {
            // Released in finally so a failing call cannot leave every later call waiting forever.
            _gate.Release();
        }
    }

    public void Dispose() => _gate.Dispose();
}
