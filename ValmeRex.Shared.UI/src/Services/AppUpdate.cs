namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// A release newer than the one running. Null means up to date — or nothing
/// could be checked.
/// </summary>
public sealed record AppUpdate(string Version, Uri DownloadUri, double? SizeMb);
