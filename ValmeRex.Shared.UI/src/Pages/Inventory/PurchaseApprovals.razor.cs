/*
 * Holds the state and handlers behind the purchase requisition page. It loads the list on first
 * initialization, opens the form for a new or copied record, saves by creating or updating, and
 * deletes after a confirmation dialog. Each successful save or delete reloads the whole list, and
 * failures appear in the snackbar.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Inventory;

[Authorize]
[Route("/purchase-approvals")]
public partial class PurchaseApprovals : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPurchaseApprovalService Service { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;

    private List<PurchaseRequisitionDto> _items = new();
    private PurchaseRequisitionDto? _editing;
    private bool _isLoading;
    private bool _showForm;

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;
        var result = await Service.GetRequisitionsAsync();
        // An invalid result or a null response keeps the previous list, so a failed reload still
        // shows the old rows.
        if (result.Valid && result.Response is not null)
        {
            _items = result.Response.ToList();
        }
        _isLoading = false;
    }

    private void Add()
    {
        // The signed-in user's employee requests the requisition.
        _editing = new PurchaseRequisitionDto { RequestedByEmployeeId = Session.CurrentUser?.EmployeeId ?? Guid.Empty };
        _showForm = true;
    }

    private void Edit(PurchaseRequisitionDto item)
    {
        // The form binds to a copy of this listed instance, so Cancel leaves the row as stored.
        _editing = JsonSerializer.Deserialize<PurchaseRequisitionDto>(JsonSerializer.Serialize(item));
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

        // An empty Id marks a record that was never saved, so it is created; any other Id updates
        // that record.
        var result = _editing.Id == Guid.Empty
            ? await Service.CreateRequisitionAsync(_editing)
            : await Service.UpdateRequisitionAsync(_editing.Id, _editing);

        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            await Load();
        }
        else
        {
            // On failure the form stays open with the user's edits intact, ready for a retry.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // The lookup only supplies the requisition number for the dialog text and is null if the
        // row is no longer listed. Declining the dialog returns without calling the service.
        var item = _items.FirstOrDefault(x => x.Id == id);
        if (!await DialogService.ConfirmDeleteAsync(L, item?.RequisitionNumber)) return;

        var result = await Service.DeleteRequisitionAsync(id);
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
