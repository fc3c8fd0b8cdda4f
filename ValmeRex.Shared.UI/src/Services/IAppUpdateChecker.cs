namespace ValmeRex.Shared.UI.Services;

/// <summary>Looks for a newer build of the app and opens its download.</summary>
public interface IAppUpdateChecker
{
    bool IsSupported { get; }

    string CurrentVersion { get; }

    Task<AppUpdate?> CheckAsync(CancellationToken cancellationToken = default);

    Task OpenDownloadAsync(AppUpdate update, CancellationToken cancellationToken = default);
}
