/*
 * Blazor page that lists medication adherence records for one patient filter and lets the user
 * add, edit and delete them. Load fetches the records into _items. Add and Edit fill _editing and
 * _scheduledDate and open the form. Save writes the date back and then creates or updates the
 * record. A successful Save or Delete reloads the list.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Text.Json;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Medications;

[Authorize]
public partial class MedicationAdherence : ComponentBase
{
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IMedicationAdherenceService Service { get; set; } = null!;

    private List<MedicationAdherenceDto> _items = [];
    private MedicationAdherenceDto? _editing;
    /// <summary>
    /// Held apart from _editing; Save copies it back only when it has a value, so a cleared date
    /// leaves the record's existing date.
    /// </summary>
    private DateTime? _scheduledDate;
    private Guid _patientFilterId = Guid.Empty;
    private bool _isLoading;
    private bool _showForm;

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;
        var result = await Service.GetPatientAdherenceAsync(_patientFilterId);
        // On an invalid or null response _items keeps its previous contents.
        if (result.Valid && result.Response is not null)
        {
            _items = [.. result.Response];
        }
        _isLoading = false;
    }

    private void Add()
    {
        _editing = new MedicationAdherenceDto { PatientId = _patientFilterId };
        _scheduledDate = DateTime.Today;
        _showForm = true;
    }

    private void Edit(MedicationAdherenceDto item)
    {
        // The form binds to a copy, so edits show in the row only after they are saved and the
        // list is reloaded.
        _editing = JsonSerializer.Deserialize<MedicationAdherenceDto>(JsonSerializer.Serialize(item))!;
        _scheduledDate = item.ScheduledDate;
        _showForm = true;
    }

    private void Cancel()
    {
        _showForm = false;
        _editing = null;
    }

    private async Task Save()
    {
        if (_editing is null) return;
        if (_scheduledDate.HasValue)
        {
            _editing.ScheduledDate = _scheduledDate.Value;
        }

        // An Id of Guid.Empty marks a record not yet stored, so it is recorded; any other Id
        // updates that record.
        var result = _editing.Id == Guid.Empty
            ? await Service.RecordAdherenceAsync(_editing)
            : await Service.UpdateAdherenceAsync(_editing.Id, _editing);

        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            await Load();
        }
        else
        {
            // The form stays open with the entered values, so the user can correct them and save
            // again.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // The dialog gets the item's medication name, or null if the id is not in _items;
        // declining returns before the service is called.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.MedicationName)) return;

        var result = await Service.DeleteAdherenceAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            await Load();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
