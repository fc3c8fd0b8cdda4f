/*
 * Backs an authorised discounts page that lists discounts from IDiscountService, edits them in a
 * form, deletes them after confirmation and tests a code against an amount. The form works on
 * _editingDiscount together with the separate _startDate and _endDate fields, which SaveDiscount
 * copies onto the DTO just before sending it. Each successful save or delete reloads the whole
 * list through LoadDiscounts, so the table shows what the service returns. Service failures are
 * shown as error snackbars.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Billing;

[Authorize]
[Route("/discounts")]
public partial class Discounts
{
    [Inject] private CurrencyFormatter Money { get; set; } = null!;
    [Inject] private CultureState CultureState { get; set; } = null!;

    /// <summary>
    /// Computed on every read, so the layout direction follows the current culture after it
    /// changes.
    /// </summary>
    private bool _isRtl => CultureState.GetCurrentCulture().TextInfo.IsRightToLeft;

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDiscountService DiscountService { get; set; } = null!;

    private List<DiscountDto> _discounts = [];
    private bool _showForm;
    private bool _isLoading = true;
    private DiscountDto? _editingDiscount;
    /// <summary>
    /// The form binds its date pickers to these rather than to the DTO, and SaveDiscount copies
    /// them back.
    /// </summary>
    private DateTime? _startDate;
    private DateTime? _endDate;
    private string _validateCode = string.Empty;
    private decimal _validateAmount;
    private DiscountApplyResult? _validationResult;

    protected override async Task OnInitializedAsync()
    {
        await LoadDiscounts();
    }

    private async Task LoadDiscounts()
    {
        _isLoading = true;
        try
        {
            var result = await DiscountService.GetAllDiscountsAsync();
            // On a failed or empty result the previous list stays as it was, and the finally block
            // still clears the loading flag if the call throws.
            if (result.Valid && result.Response != null)
            {
                _discounts = result.Response.ToList();
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    private void AddDiscount()
    {
        // "Percentage" must match the select item values and the table's string checks, which only
        // recognise "Percentage" and "FixedAmount" (the DiscountType names).
        _editingDiscount = new DiscountDto
        {
            IsActive = true,
            Type = "Percentage"
        };
        _startDate = DateTime.Today;
        _endDate = null;
        _showForm = true;
    }

    private void EditDiscount(DiscountDto d)
    {
        // The form edits a copy of this row object, so the table keeps the stored values until
        // LoadDiscounts replaces the row.
        _editingDiscount = JsonSerializer.Deserialize<DiscountDto>(JsonSerializer.Serialize(d));
        _startDate = d.StartDate;
        _endDate = d.EndDate;
        _showForm = true;
    }

    private async Task SaveDiscount()
    {
        // A blank code stops the save without any message and leaves the form open.
        if (_editingDiscount == null || string.IsNullOrWhiteSpace(_editingDiscount.Code))
            return;

        _editingDiscount.StartDate = _startDate;
        _editingDiscount.EndDate = _endDate;

        // A Guid.Empty Id marks a discount that has not been stored yet, so it is created. Any
        // other Id is sent as an update.
        var result = _editingDiscount.Id != Guid.Empty
            ? await DiscountService.UpdateDiscountAsync(_editingDiscount)
            : await DiscountService.CreateDiscountAsync(_editingDiscount);

        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // The form closes only on success, so input that failed can be corrected and sent
            // again.
            _showForm = false;
            await LoadDiscounts();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteDiscount(DiscountDto d)
    {
        // If the user cancels the confirmation dialog, nothing is deleted.
        if (!await ValmeRex.Shared.UI.Services.DialogConfirmations.ConfirmDeleteAsync(DialogService, L, d.Name)) return;

        var result = await DiscountService.DeleteDiscountAsync(d.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            await LoadDiscounts();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task ValidateCode()
    {
        // An empty or whitespace code makes no service call.
        if (string.IsNullOrWhiteSpace(_validateCode)) return;

        var result = await DiscountService.ValidateDiscountCodeAsync(_validateCode, _validateAmount);
        // On failure _validationResult is not cleared, so an earlier result can still show beside
        // the error.
        if (result.Valid && result.Response != null)
        {
            _validationResult = result.Response;
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
