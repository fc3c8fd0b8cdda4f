using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// Watches the folder a dental sensor exports into and files each image as a clinical photo of
/// the patient whose code the file name carries (the "{code}" part of the pattern). A filed image
/// is moved into the folder's "Imported" subfolder; an image that names no known patient stays
/// where it is and is listed as unmatched until someone assigns it. The settings are kept in
/// sensor-import.json in the app data folder.
/// </summary>
public sealed class WpfSensorFolderImporter : ISensorFolderImporter, IDisposable
{
    private const string ImportedFolderName = "Imported";
    private const string SettingsFileName = "sensor-import.json";

    /// <summary>
    /// A sensor writes a file in several steps; the scan waits this long after the last change.
    /// </summary>
    private static readonly TimeSpan ScanDelay = TimeSpan.FromSeconds(2);

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<WpfSensorFolderImporter> _logger;
    private readonly string _settingsPath;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Timer _scanTimer;
    private FileSystemWatcher? _watcher;
    private IReadOnlyList<SensorFile> _unmatched = Array.Empty<SensorFile>();

    public WpfSensorFolderImporter(
        IServiceScopeFactory scopeFactory,
        ILogger<WpfSensorFolderImporter> logger,
        string dataDirectory)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
        _settingsPath = Path.Combine(dataDirectory, SettingsFileName);
        _scanTimer = new Timer(_ => _ = ScanInBackgroundAsync());
        Settings = LoadSettings();
        ApplySettings();
    }

    public bool IsSupported => true;

    public SensorFolderSettings Settings { get; private set; }

    public IReadOnlyList<SensorFile> Unmatched => _unmatched;

    public event Action? Changed;

    public async Task SaveSettingsAsync(SensorFolderSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        var copy = new SensorFolderSettings
        {
            Enabled = settings.Enabled,
            FolderPath = string.IsNullOrWhiteSpace(settings.FolderPath) ? null : settings.FolderPath.Trim(),
            FilePattern = settings.FilePattern,
            ImageType = settings.ImageType,
        };

        Directory.CreateDirectory(Path.GetDirectoryName(_settingsPath)!);
        await File.WriteAllTextAsync(_settingsPath, JsonSerializer.Serialize(copy, JsonOptions));
        Settings = copy;
        ApplySettings();
        Changed?.Invoke();
    }

    /// <summary>
    /// Files every matching image whose patient is found and lists the rest. Does nothing while
    /// watching is off or the folder does not exist.
    /// </summary>
    public async Task ScanNowAsync()
    {
        var settings = Settings;
        if (!settings.Enabled || string.IsNullOrWhiteSpace(settings.FolderPath) || !Directory.Exists(settings.FolderPath))
        {
            SetUnmatched(Array.Empty<SensorFile>());
            return;
        }

        await _gate.WaitAsync();
        try
        {
            var pattern = BuildPattern(settings.FilePattern);
            var unmatched = new List<SensorFile>();
            foreach (var path in Directory.EnumerateFiles(settings.FolderPath, "*", SearchOption.TopDirectoryOnly))
            {
                var name = Path.GetFileName(path);
                var match = pattern.Match(name);
                if (!match.Success)
                {
                    continue;
                }

                string? reason;
                try
                {
                    var code = match.Groups["code"].Success ? match.Groups["code"].Value : null;
                    var patientId = string.IsNullOrWhiteSpace(code) ? null : await FindPatientAsync(code);
                    reason = patientId is { } id ? await FileAsync(path, id, settings.ImageType) : "PatientNotFound";
                }
                catch (IOException exception)
                {
                    // Most often the sensor is still writing the file; the next scan retries it.
                    _logger.LogDebug(exception, "Sensor file {File} could not be read yet.", path);
                    continue;
                }

                if (reason is not null)
                {
                    unmatched.Add(new SensorFile(path, name, File.GetLastWriteTime(path), reason));
                }
            }

            SetUnmatched(unmatched);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Files one image under the chosen patient. Returns null on success, otherwise the reason
    /// (a localization key, or the photo service's message).
    /// </summary>
    public async Task<string?> AssignAsync(string path, Guid patientId)
    {
        await _gate.WaitAsync();
        try
        {
            if (!File.Exists(path))
            {
                SetUnmatched(_unmatched.Where(file => file.Path != path).ToArray());
                return "NotFound";
            }

            var error = await FileAsync(path, patientId, Settings.ImageType);
            if (error is null)
            {
                SetUnmatched(_unmatched.Where(file => file.Path != path).ToArray());
            }

            return error;
        }
        catch (IOException exception)
        {
            _logger.LogWarning(exception, "Sensor file {File} could not be filed.", path);
            return exception.Message;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Uploads the image as a clinical photo and, once stored, moves it into the Imported
    /// subfolder so it is not filed twice.
    /// </summary>
    private async Task<string?> FileAsync(string path, Guid patientId, string imageType)
    {
        var data = await File.ReadAllBytesAsync(path);
        await using (var scope = _scopeFactory.CreateAsyncScope())
        {
            var photos = scope.ServiceProvider.GetRequiredService<ValmeRexalPhotoService>();
            var result = await photos.UploadPhotoAsync(new ClinicalPhotoDto
            {
                PatientId = patientId,
                FileName = Path.GetFileName(path),
                ContentType = ContentTypeFor(path),
                PhotoType = imageType,
                CapturedDate = File.GetLastWriteTime(path),
                FileData = data,
            });
            if (!result.Valid)
            {
                return result.Errors.FirstOrDefault() ?? "PatientNotFound";
            }
        }

        var importedFolder = Path.Combine(Path.GetDirectoryName(path)!, ImportedFolderName);
        Directory.CreateDirectory(importedFolder);
        var target = Path.Combine(importedFolder, Path.GetFileName(path));
        if (File.Exists(target))
        {
            target = Path.Combine(importedFolder,
                $"{Path.GetFileNameWithoutExtension(path)}_{DateTime.Now:yyyyMMddHHmmss}{Path.GetExtension(path)}");
        }

        File.Move(path, target);
        _logger.LogInformation("Sensor file {File} filed for patient {PatientId}.", path, patientId);
        return null;
    }

    /// <summary>
    /// The patient whose code is exactly <paramref name="code"/> (ignoring case), or null when
    /// none or more than one has it.
    /// </summary>
    private async Task<Guid?> FindPatientAsync(string code)
    {
        await using var scope = _scopeFactory.CreateAsyncScope();
        var patients = scope.ServiceProvider.GetRequiredService<IPatientService>();
        var result = await patients.SearchPatientsAsync(code);
        if (!result.Valid || result.Response is null)
        {
            return null;
        }

        var matches = result.Response
            .Where(patient => string.Equals(patient.Code, code, StringComparison.OrdinalIgnoreCase))
            .Take(2)
            .ToList();
        return matches.Count == 1 ? matches[0].Id : null;
    }

    /// <summary>
    /// Turns the pattern into a whole-name match: "{code}" captures the patient code, "*" any
    /// text and "?" one character; everything else is literal, ignoring case.
    /// </summary>
    private static Regex BuildPattern(string? filePattern)
    {
        var pattern = Regex.Escape(string.IsNullOrWhiteSpace(filePattern) ? "*" : filePattern.Trim())
            .Replace(Regex.Escape("{code}"), "(?<code>.+?)")
            .Replace(@"\*", ".*")
            .Replace(@"\?", ".");
        return new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    private static string ContentTypeFor(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".png" => "image/png",
        ".bmp" => "image/bmp",
        ".gif" => "image/gif",
        ".webp" => "image/webp",
        ".tif" or ".tiff" => "image/tiff",
        ".dcm" => "application/dicom",
        _ => "application/octet-stream",
    };

    private SensorFolderSettings LoadSettings()
    {
        try
        {
            if (File.Exists(_settingsPath))
            {
                return JsonSerializer.Deserialize<SensorFolderSettings>(File.ReadAllText(_settingsPath)) ?? new SensorFolderSettings();
            }
        }
        catch (Exception exception) when (exception is IOException or JsonException)
        {
            _logger.LogWarning(exception, "Sensor import settings could not be read; defaults are used.");
        }

        return new SensorFolderSettings();
    }

    /// <summary>
    /// Watches the configured folder while enabled, and schedules a scan for what is already there.
    /// </summary>
    private void ApplySettings()
    {
        _watcher?.Dispose();
        _watcher = null;
        var settings = Settings;
        if (!settings.Enabled || string.IsNullOrWhiteSpace(settings.FolderPath) || !Directory.Exists(settings.FolderPath))
        {
            SetUnmatched(Array.Empty<SensorFile>(), notify: false);
            return;
        }

        _watcher = new FileSystemWatcher(settings.FolderPath)
        {
            IncludeSubdirectories = false,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size,
        };
        _watcher.Created += (_, _) => ScheduleScan();
        _watcher.Changed += (_, _) => ScheduleScan();
        _watcher.Renamed += (_, _) => ScheduleScan();
        _watcher.EnableRaisingEvents = true;
        ScheduleScan();
    }

    /// <summary>
    /// Each new event pushes the scan back, so a burst of writes gives one scan.
    /// </summary>
    private void ScheduleScan() => _scanTimer.Change(ScanDelay, Timeout.InfiniteTimeSpan);

    private async Task ScanInBackgroundAsync()
    {
        try
        {
            await ScanNowAsync();
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Sensor folder scan failed.");
        }
    }

    private void SetUnmatched(IReadOnlyList<SensorFile> unmatched, bool notify = true)
    {
        _unmatched = unmatched;
        if (notify)
        {
            Changed?.Invoke();
        }
    }

    public void Dispose()
    {
        _watcher?.Dispose();
        _scanTimer.Dispose();
    }
}
