/*
 * Backs a page that lists drug formularies and edits them through an inline form. Load fetches the
 * list from the injected service, and Add or Edit fills _editing and opens the form. Save creates
 * or updates the record, and Save and Delete both reload the list after a successful call.
 * Failures are shown in a snackbar with the result's error message.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Medications;

[Authorize]
public partial class DrugFormulary : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDrugFormularyService Service { get; set; } = null!;

    /// <summary>
    /// Replaced only when a load succeeds with a non-null response, so a failed load keeps the
    /// previous rows.
    /// </summary>
    private List<DrugFormularyDto> _items = new();
    private DrugFormularyDto? _editing;
    private bool _isLoading;
    private bool _showForm;

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;
        var res = await Service.GetFormulariesAsync();
        if (res.Valid && res.Response != null)
        {
            _items = res.Response.ToList();
        }
        _isLoading = false;
    }

    private void Add()
    {
        _editing = new DrugFormularyDto { IsActive = true, EffectiveFrom = DateTime.Today };
        _showForm = true;
    }

    private void Edit(DrugFormularyDto item)
    {
        // Round-tripping through JSON gives the form its own copy, so edits leave the listed row
        // untouched until a save and reload.
        _editing = JsonSerializer.Deserialize<DrugFormularyDto>(JsonSerializer.Serialize(item));
        _showForm = true;
    }

    private void Cancel()
    {
        _showForm = false;
        _editing = null;
    }

    private async Task Save()
    {
        if (_editing == null) return;

        OperationResult<DrugFormularyDto> res;
        // Add never sets Id, so an empty Id means a new record to create; any other Id is updated.
        if (_editing.Id == Guid.Empty)
            res = await Service.CreateFormularyAsync(_editing);
        else
            res = await Service.UpdateFormularyAsync(_editing.Id, _editing);

        if (res.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            // On failure the form stays open with _editing intact, so the user can correct it and
            // retry.
            _showForm = false;
            await Load();
        }
        else
        {
            Snackbar.Add(res.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // The dialog gets the matching row's name, or null when no row has this id; declining
        // returns without deleting.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.Name))
            return;

        var res = await Service.DeleteFormularyAsync(id);
        if (res.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            await Load();
        }
        else
        {
            Snackbar.Add(res.GetErrorMessage(), Severity.Error);
        }
    }
}
