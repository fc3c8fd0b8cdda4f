/*
 * Backs a page that lists quality measures and lets the user add, edit and delete them through a
 * form. Load fills the table from the service. Add and Edit set the measure being edited and show
 * the form, then Save creates or updates it and reloads. Delete asks for confirmation first, and
 * results are reported as snackbar messages.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Analytics;

[Authorize]
public partial class QualityMeasures
{
    [Microsoft.AspNetCore.Components.Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private IDialogService DialogService { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Microsoft.AspNetCore.Components.Inject] private IQualityMeasureService Service { get; set; } = null!;

    private List<QualityMeasureDto> _items = [];
    private QualityMeasureDto? _editing;
    private bool _isLoading;
    private bool _showForm;

    protected override async Task OnInitializedAsync() { await Load(); }

    private async Task Load()
    {
        _isLoading = true;
        var r = await Service.GetMeasuresAsync();
        // A failed or empty response leaves the previously loaded list in place.
        if (r.Valid && r.Response is not null) _items = r.Response.ToList();
        _isLoading = false;
    }

    /// <summary>
    /// A new measure starts active and with an empty Id, which Save treats as a create.
    /// </summary>
    private void Add() { _editing = new() { IsActive = true }; _showForm = true; }
    /// <summary>
    /// The form binds to a copy of the list item, so the table row keeps the stored values.
    /// </summary>
    private void Edit(QualityMeasureDto item) { _editing = JsonSerializer.Deserialize<QualityMeasureDto>(JsonSerializer.Serialize(item)); _showForm = true; }
    private void Cancel() { _showForm = false; _editing = null; }

    private async Task Save()
    {
        if (_editing is null) return;
        // An empty Id means the measure was never stored, so it is created; otherwise it is
        // updated by its Id.
        var r = _editing.Id == Guid.Empty
            ? await Service.CreateMeasureAsync(_editing)
            : await Service.UpdateMeasureAsync(_editing.Id, _editing);
        // On failure the form stays open with the entered values so the user can correct them.
        if (r.Valid) { Snackbar.Add(L["Saved"], Severity.Success); _showForm = false; await Load(); }
        else Snackbar.Add(r.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // The name is looked up only for the confirmation text; an id not in the list passes null.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.Name)) return;
        var r = await Service.DeleteMeasureAsync(id);
        if (r.Valid) { Snackbar.Add(L["Deleted"], Severity.Success); await Load(); }
        else Snackbar.Add(r.GetErrorMessage(), Severity.Error);
    }
}
