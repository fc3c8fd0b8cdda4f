namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Placeholder for a host with no watched folder to look at.
/// </summary>
public sealed class NoOpSensorFolderImporter : ISensorFolderImporter
{
    public bool IsSupported => false;

    /// <summary>
    /// Settings keep their defaults, with Enabled false; SaveSettingsAsync does not change them.
    /// </summary>
    public SensorFolderSettings Settings { get; } = new();

    public IReadOnlyList<SensorFile> Unmatched => Array.Empty<SensorFile>();

    /// <summary>
    /// Nothing here ever changes, so handlers are discarded and never called.
    /// </summary>
    public event Action? Changed
    {
        add { }
        remove { }
    }

    public Task SaveSettingsAsync(SensorFolderSettings settings) => Task.CompletedTask;

    public Task ScanNowAsync() => Task.CompletedTask;

    public Task<string?> AssignAsync(string path, Guid patientId) => Task.FromResult<string?>(null);
}
