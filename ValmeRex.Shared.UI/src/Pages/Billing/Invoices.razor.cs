/*
 * Lists the clinic's invoices filtered by search text, status and date range, and shows one
 * invoice in detail when the query string names it. The list loads once at start and again after
 * any filter change, while the detail invoice and its payment form reload on every parameter set.
 * Issuing, cancelling and paying all end in Reload, which refreshes both views so status and
 * balance agree.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Billing;

/// <summary>
/// The clinic's invoices, and the one named by ?invoiceId= opened with its items, totals and
/// payments. Billing a visit and the invoice print page lead here.
/// </summary>
[Authorize]
[Route("/billing")]
public partial class Invoices
{
    [Inject] private CurrencyFormatter Money { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IBillingService BillingService { get; set; } = null!;

    /// <summary>
    /// A change to the query string alone keeps this component alive, so OnParametersSetAsync, not
    /// OnInitializedAsync, picks up a new id.
    /// </summary>
    [SupplyParameterFromQuery(Name = "invoiceId")]
    public Guid? InvoiceId { get; set; }

    private List<InvoiceSummaryDto> _invoices = [];
    private bool _isLoading = true;
    private string _search = string.Empty;
    private InvoiceStatus? _status;
    private DateRange? _dateRange;
    private InvoiceDto? _invoice;
    private PaymentCreateDto _payment = new();

    protected override async Task OnInitializedAsync()
    {
        await LoadInvoices();
    }

    protected override async Task OnParametersSetAsync()
    {
        // With no id the detail is cleared and the form gets Guid.Empty and amount 0; otherwise
        // the form proposes the full balance, so an invoice with 120.00 owed suggests a payment of
        // 120.00.
        _invoice = InvoiceId is { } id ? await BillingService.GetInvoiceByIdAsync(id) : null;
        _payment = new PaymentCreateDto { InvoiceId = _invoice?.Id ?? Guid.Empty, Amount = _invoice?.Balance ?? 0 };
    }

    private async Task LoadInvoices()
    {
        _isLoading = true;
        // The flag is cleared in finally so the loading state ends even when the search throws;
        // the exception still propagates.
        try
        {
            _invoices = await BillingService.SearchInvoicesAsync(_search, _dateRange?.Start, _dateRange?.End, _status);
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task OnSearch(string term)
    {
        _search = term;
        await LoadInvoices();
    }

    private async Task OnStatusChanged(InvoiceStatus? status)
    {
        _status = status;
        await LoadInvoices();
    }

    private async Task OnDateRangeChanged(DateRange? range)
    {
        _dateRange = range;
        await LoadInvoices();
    }

    private async Task RecordPayment()
    {
        // A zero or negative amount returns without calling the service or showing any message.
        if (_payment.Amount <= 0) return;
        var paid = await BillingService.RecordPaymentAsync(_payment, Session.CurrentUser?.Id);
        await Reload(paid is not null);
    }

    private async Task IssueInvoice() => await Reload(await BillingService.IssueInvoiceAsync(_invoice!.Id));

    private async Task CancelInvoice()
    {
        if (!await DialogService.ConfirmCancelAsync(L, _invoice!.InvoiceNumber)) return;
        await Reload(await BillingService.CancelInvoiceAsync(_invoice.Id));
    }

    /// <summary>
    /// The services answer a refused change with false or null, so one message covers them.
    /// </summary>
    private async Task Reload(bool succeeded)
    {
        Snackbar.Add(succeeded ? L["SavedSuccessfully"] : L["OperationFailed"], succeeded ? Severity.Success : Severity.Error);
        // Re-reading the invoice also rebuilds the payment form from the new balance, and the list
        // reload shows the changed status.
        await OnParametersSetAsync();
        await LoadInvoices();
    }

    /// <summary>
    /// Any status not listed here falls back to Neutral.
    /// </summary>
    private static StatusTone Tone(InvoiceStatus status) => status switch
    {
        InvoiceStatus.Paid => StatusTone.Success,
        InvoiceStatus.PartiallyPaid or InvoiceStatus.Issued => StatusTone.Info,
        InvoiceStatus.Overdue => StatusTone.Warning,
        InvoiceStatus.Cancelled or InvoiceStatus.Refunded => StatusTone.Muted,
        _ => StatusTone.Neutral
    };
}
