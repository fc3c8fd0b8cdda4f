/*
 * Blazor page logic for a sensor folder importer: it copies the importer's settings into a local
 * editable object, saves them back on demand, starts scans, and assigns detected files to patients
 * found by search. It subscribes to the importer's Changed event at initialization so the page
 * rerenders, and unsubscribes on disposal.
 */
using ValmeRex.Services;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Clinical;

public partial class SensorImport : IDisposable
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    [Inject] private ISensorFolderImporter Importer { get; set; } = default!;

    private SensorFolderSettings _settings = new();

    protected override void OnInitialized()
    {
        var s = Importer.Settings;
        // A new object holds the form's edits, so the importer's settings change only when Save
        // passes it to SaveSettingsAsync.
        _settings = new SensorFolderSettings
        {
            Enabled = s.Enabled,
            FolderPath = s.FolderPath,
            FilePattern = s.FilePattern,
            ImageType = s.ImageType,
        };
        Importer.Changed += OnChanged;
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the component's dispatcher, since Changed may be raised
    /// from another thread.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    private async Task Save()
    {
        await Importer.SaveSettingsAsync(_settings);
        Snackbar.Add(L["SettingsSaved"], Severity.Success);
    }

    private Task Scan() => Importer.ScanNowAsync();

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<PatientDto>();
        }

        var result = await PatientService.SearchPatientsAsync(value, ct);
        // An invalid result and a null Response both give an empty list.
        return result.Valid ? result.Response ?? Array.Empty<PatientDto>() : Array.Empty<PatientDto>();
    }

    private async Task Assign(SensorFile file, PatientDto patient)
    {
        if (patient is null)
        {
            return;
        }

        // A null return means success; any other value is used as a localizer key for the error
        // text.
        var error = await Importer.AssignAsync(file.Path, patient.Id);
        if (error is not null)
        {
            Snackbar.Add(L[error], Severity.Error);
        }
        else
        {
            Snackbar.Add(string.Format(L["ImageFiledFor"], patient.Name), Severity.Success);
        }
    }

    /// <summary>
    /// Without this, the importer would keep a reference to the disposed page and keep calling
    /// OnChanged.
    /// </summary>
    public void Dispose() => Importer.Changed -= OnChanged;
}
