/*
 * Blazor page logic that lists purchase orders and lets an authorized user create, edit and delete
 * them. LoadData fills _orders from the service when the page initializes and again after each
 * successful save or delete. OpenNew and OpenEdit fill the shared _form and show the dialog, and
 * Save sends that form through a single create-or-update call. Service failures appear as an error
 * snackbar carrying the service's message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
public partial class PurchaseOrders : ComponentBase
{
    [Inject] private CurrencyFormatter Money { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPurchaseOrderService POService { get; set; } = null!;

    private bool _loading;
    private List<PurchaseOrderDto> _orders = new();

    private bool _dialogVisible;
    private PurchaseOrderCreateUpdateDto _form = new();

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    private async Task LoadData()
    {
        _loading = true;

        var res = await POService.GetAllAsync();
        // On an invalid result the previous list stays on screen and no message is shown.
        if (res.Valid) _orders = res.Response!.ToList();

        _loading = false;
    }

    private void OpenNew()
    {
        // A new order starts dated today with one blank line, so the dialog always has a row to
        // fill in.
        _form = new PurchaseOrderCreateUpdateDto
        {
            OrderDate = DateTime.Today,
            Lines = [new PurchaseOrderLineCreateDto()]
        };
        _dialogVisible = true;
    }

    private void OpenEdit(PurchaseOrderDto d)
    {
        // The form is a fresh copy, so dialog edits leave the listed row alone until a save and
        // reload; Id is carried over to identify the existing order, and each line copies only
        // name, code, quantity and price.
        _form = new PurchaseOrderCreateUpdateDto
        {
            Id = d.Id,
            SupplierName = d.SupplierName,
            OrderDate = d.OrderDate,
            ExpectedDeliveryDate = d.ExpectedDeliveryDate,
            Lines = d.Lines.Select(l => new PurchaseOrderLineCreateDto
            {
                ItemName = l.ItemName,
                ItemCode = l.ItemCode,
                QuantityOrdered = l.QuantityOrdered,
                UnitPrice = l.UnitPrice,
            }).ToList(),
        };
        _dialogVisible = true;
    }

    private async Task Save()
    {
        var res = await POService.CreateOrUpdateAsync(_form);
        if (res.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // The dialog closes only on success, so a failed save leaves the form open for
            // correction.
            _dialogVisible = false;
            await LoadData();
        }
        else
        {
            Snackbar.Add(res.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(PurchaseOrderDto d)
    {
        var confirm = await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, d.OrderNumber);
        // Declining the confirmation returns before any service call.
        if (!confirm) return;

        var res = await POService.DeleteAsync(d.Id);
        if (res.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadData();
        }
        else
        {
            Snackbar.Add(res.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Received maps to Success and Cancelled to Danger; every other status shows as Warning.
    /// </summary>
    private static StatusTone GetStatusTone(PurchaseOrderStatus status) =>
        status switch
        {
            PurchaseOrderStatus.Received => StatusTone.Success,
            PurchaseOrderStatus.Cancelled => StatusTone.Danger,
            _ => StatusTone.Warning,
        };
}
