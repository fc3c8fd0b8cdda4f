namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Watches a folder that a device (sensor, scanner) writes into and files what it finds under
/// patients. Hosts without a file system to watch use <see cref="NoOpSensorFolderImporter"/>.
/// </summary>
public interface ISensorFolderImporter
{
    bool IsSupported { get; }

    SensorFolderSettings Settings { get; }

    /// <summary>Files found in the folder that could not be matched to a patient.</summary>
    IReadOnlyList<SensorFile> Unmatched { get; }

    event Action? Changed;

    Task SaveSettingsAsync(SensorFolderSettings settings);

    Task ScanNowAsync();

    /// <summary>Files an unmatched file under the patient; returns an error message, or null.</summary>
    Task<string?> AssignAsync(string path, Guid patientId);
}
