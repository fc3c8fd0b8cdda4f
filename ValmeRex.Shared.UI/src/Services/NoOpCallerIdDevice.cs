namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Placeholder for a host with no incoming-call overlay to put a number on.
/// </summary>
public sealed class NoOpCallerIdDevice : ICallerIdDevice
{
    public bool IsSupported => false;

    public Task<bool> IsEnabledAsync() => Task.FromResult(false);

    /// <summary>
    /// Reports failure instead of throwing, so enabling can be tried without checking IsSupported.
    /// </summary>
    public Task<bool> EnableAsync() => Task.FromResult(false);

    public void Disable() { }
}
