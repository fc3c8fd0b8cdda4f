namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// A file a sensor left in the watched folder that nothing claims yet, and why.
/// </summary>
public sealed record SensorFile(string Path, string Name, DateTime ArrivedAt, string Reason);

/// <summary>
/// How the watched folder is scanned: which files are picked up, and the image type
/// each one is recorded under.
/// </summary>
public sealed class SensorFolderSettings
{
    public bool Enabled { get; set; }

    /// <summary>
    /// May be null even when Enabled is true; nothing here checks the two together.
    /// </summary>
    public string? FolderPath { get; set; }

    /// <summary>
    /// The pattern a file name must match to be picked up.
    /// </summary>
    public string FilePattern { get; set; } = "{code}_*";

    /// <summary>
    /// Used for every file picked up by the pattern.
    /// </summary>
    public string ImageType { get; set; } = "Periapical";
}
