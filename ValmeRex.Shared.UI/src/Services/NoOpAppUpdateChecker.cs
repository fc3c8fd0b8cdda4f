namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Placeholder for a platform that updates itself another way, or not at all.
/// </summary>
public sealed class NoOpAppUpdateChecker : IAppUpdateChecker
{
    public bool IsSupported => false;

    /// <summary>
    /// Empty, never null.
    /// </summary>
    public string CurrentVersion => string.Empty;

    public Task<AppUpdate?> CheckAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<AppUpdate?>(null);

    /// <summary>
    /// CheckAsync never returns an update here, so this is reached only with an update obtained
    /// elsewhere.
    /// </summary>
    public Task OpenDownloadAsync(AppUpdate update, CancellationToken cancellationToken = default) =>
        throw new NotSupportedException("This app does not update itself.");
}
