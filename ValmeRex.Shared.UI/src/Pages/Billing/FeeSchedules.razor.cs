/*
 * Blazor page that loads fee schedules from IFeeScheduleService, edits one at a time in a form,
 * and saves, deletes or reverts it. Add and Edit set _editing and the separate date fields; Save
 * copies those dates back onto the DTO, creates or updates it by Id, then reloads the list. Cancel
 * swaps a JSON copy taken at Edit time back into the list, so edits made in place are dropped.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Billing;

[Authorize]
public partial class FeeSchedules : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IFeeScheduleService Service { get; set; } = default!;

    private List<FeeScheduleDto> _items = new();
    private FeeScheduleDto? _editing;
    private FeeScheduleDto? _original;
    private bool _isLoading;
    private bool _showForm;
    private DateTime? _effectiveFrom;
    private DateTime? _effectiveTo;

    protected override async Task OnInitializedAsync() => await Load();

    private async Task Load()
    {
        _isLoading = true;
        var result = await Service.GetSchedulesAsync();
        // On an invalid or empty result the list shown before is kept unchanged.
        if (result.Valid && result.Response != null)
            _items = result.Response.ToList();
        _isLoading = false;
    }

    private void Add()
    {
        // The new DTO keeps the default empty Id, which later sends Save down the create path.
        _editing = new FeeScheduleDto { IsActive = true };
        _effectiveFrom = DateTime.Today;
        _effectiveTo = null;
        _showForm = true;
    }

    private void Edit(FeeScheduleDto item)
    {
        _editing = item;
        // The form edits the list item itself, so a serialize-and-deserialize snapshot is kept for
        // Cancel to restore.
        _original = JsonSerializer.Deserialize<FeeScheduleDto>(JsonSerializer.Serialize(item));
        _effectiveFrom = item.EffectiveFrom;
        _effectiveTo = item.EffectiveTo;
        _showForm = true;
    }

    private void Cancel()
    {
        _showForm = false;
        if (_editing != null && _original != null)
        {
            var index = _items.IndexOf(_editing);
            // An item from Add is not in the list, so IndexOf gives -1 and nothing is replaced.
            if (index >= 0) _items[index] = _original;
        }
        _original = null;
        _editing = null;
    }

    private async Task Save()
    {
        if (_editing is null) return;
        // An unset start date falls back to today.
        _editing.EffectiveFrom = _effectiveFrom ?? DateTime.Today;
        _editing.EffectiveTo = _effectiveTo;

        var result = _editing.Id == Guid.Empty
            ? await Service.CreateScheduleAsync(_editing)
            : await Service.UpdateScheduleAsync(_editing.Id, _editing);

        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            await Load();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // If no item has this id the name passed is null.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.Name))
            return;
        var result = await Service.DeleteScheduleAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            await Load();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
