/*
 * Renders an authorized online-payments page as a hand-built render tree: a module guard wraps a
 * page header and a card holding a generic data table of payment records. The table gets the
 * loaded list narrowed by the selected status, plus fragments for a status dropdown, header cells
 * and one row per payment. Entering a search term that parses as a GUID reloads the whole list
 * from the payment service, while any other term only raises a warning. Small helpers emit select
 * items and cells from a starting sequence number and claim the next few numbers, so each caller
 * leaves gaps between starts.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;

namespace ValmeRex.Shared.UI.Pages.Billing;

[Authorize]
[Route("/online-payments")]
public class OnlinePayments : ComponentBase
{
    /// <summary>
    /// SVG path markup passed to the table as its empty-state icon.
    /// </summary>
    private const string WalletIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z\"/>";

    [Inject] private CurrencyFormatter Money { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IOnlinePaymentService PaymentService { get; set; } = default!;

    /// <summary>
    /// Full list from the last successful load; it starts empty, so the table shows its empty state
    /// until a GUID search succeeds.
    /// </summary>
    private List<OnlinePaymentDto> _items = new();
    private string _patientSearch = "";
    /// <summary>
    /// Null or empty means no status filtering; clearing the dropdown sets it back to null.
    /// </summary>
    private string? _statusFilter = null;
    private bool _isLoading;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "OnlinePayments");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(guard =>
        {
            guard.OpenComponent<PageHeader>(3);
            guard.AddComponentParameter(4, "Title", L["OnlinePayments"].Value);
            guard.CloseComponent();
            guard.AddMarkupContent(5, "\n\n");
            guard.OpenComponent<MudCard>(6);
            guard.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(8);
                card.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<DataTable<OnlinePaymentDto>>(10);
                    // Filtering runs on every render rather than at load, so changing the status
                    // needs no reload; the match is exact and case-sensitive, e.g. a filter of
                    // Completed hides a row whose status is completed.
                    content.AddComponentParameter(11, "Items", _items.Where(p => string.IsNullOrEmpty(_statusFilter) || p.Status == _statusFilter).ToList());
                    content.AddComponentParameter(12, "Loading", _isLoading);
                    content.AddComponentParameter(13, "SearchTerm", _patientSearch);
                    // Created with this component as receiver, so the page re-renders after the
                    // handler finishes and picks up the new items and loading flag.
                    content.AddComponentParameter(14, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnPatientSearchChanged));
                    content.AddComponentParameter(15, "SearchPlaceholder", L["PatientId"].Value);
                    content.AddComponentParameter(16, "CountLabel", L["OnlinePayments"].Value);
                    content.AddComponentParameter(17, "EmptyTitle", L["NoOnlinePaymentsFound"].Value);
                    content.AddComponentParameter(18, "EmptyIcon", WalletIcon);
                    content.AddAttribute(19, "Filters", (RenderFragment)BuildStatusFilter);
                    // The numbers 48 and 72 sit just below the ranges that the header (49–71) and
                    // row (73–103) fragments use.
                    content.AddAttribute(48, "HeaderContent", (RenderFragment)BuildHeader);
                    // The template takes a payment and returns a fragment that writes that
                    // payment's cells into the row builder.
                    content.AddAttribute(72, "RowTemplate", (RenderFragment<OnlinePaymentDto>)(payment => row => BuildRow(row, payment)));
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            guard.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildStatusFilter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<string>>(20);
        builder.AddComponentParameter(21, "Value", _statusFilter);
        // Only stores the choice; the receiver-bound callback triggers the re-render that
        // reapplies the filter to the table's Items.
        builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => { _statusFilter = v; }));
        builder.AddComponentParameter(23, "Label", L["Status"].Value);
        builder.AddComponentParameter(24, "Variant", Variant.Outlined);
        builder.AddComponentParameter(25, "Margin", Margin.Dense);
        builder.AddComponentParameter(26, "Clearable", true);
        builder.AddComponentParameter(27, "Style", "min-width:160px;");
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(items =>
        {
            AddStatusItem(items, 29, "Pending");
            items.AddMarkupContent(33, "\n                    ");
            AddStatusItem(items, 34, "Completed");
            items.AddMarkupContent(38, "\n                    ");
            AddStatusItem(items, 39, "Failed");
            items.AddMarkupContent(43, "\n                    ");
            AddStatusItem(items, 44, "Refunded");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence+3, so successive calls start five apart with markup in the
    /// gap, e.g. 29 uses 29–32 and markup takes 33.
    /// </summary>
    private void AddStatusItem(RenderTreeBuilder builder, int sequence, string status)
    {
        builder.OpenComponent<MudSelectItem<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", status);
        // The status text serves both as the stored value and as the localization key for the
        // shown label.
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item => item.AddContent(sequence + 3, L[status].Value)));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        AddHeaderCell(builder, 49, "Patient");
        builder.AddMarkupContent(52, "\n                ");
        AddHeaderCell(builder, 53, "Amount");
        builder.AddMarkupContent(56, "\n                ");
        AddHeaderCell(builder, 57, "Gateway");
        builder.AddMarkupContent(60, "\n                ");
        AddHeaderCell(builder, 61, "TransactionId");
        builder.AddMarkupContent(64, "\n                ");
        AddHeaderCell(builder, 65, "Status");
        builder.AddMarkupContent(68, "\n                ");
        AddHeaderCell(builder, 69, "Date");
    }

    /// <summary>
    /// Uses sequence through sequence+2; BuildHeader starts cells four apart and gives the fourth
    /// number to the whitespace markup, e.g. 49–51 then markup at 52.
    /// </summary>
    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 2, L[key].Value)));
        builder.CloseComponent();
    }

    private void BuildRow(RenderTreeBuilder builder, OnlinePaymentDto context)
    {
        AddTextCell(builder, 73, "Patient", context.PatientName);
        builder.AddMarkupContent(77, "\n                ");
        AddTextCell(builder, 78, "Amount", Money.Format(context.Amount));
        builder.AddMarkupContent(82, "\n                ");
        AddTextCell(builder, 83, "Gateway", context.Gateway);
        builder.AddMarkupContent(87, "\n                ");
        AddTextCell(builder, 88, "TransactionId", context.GatewayTransactionId);
        builder.AddMarkupContent(92, "\n                ");
        // The status cell is built inline because it holds a pill component rather than plain
        // text.
        builder.OpenComponent<MudTd>(93);
        builder.AddComponentParameter(94, "DataLabel", L["Status"].Value);
        builder.AddAttribute(95, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<StatusPill>(96);
            cell.AddComponentParameter(97, "Tone", GetStatusTone(context.Status));
            cell.AddComponentParameter(98, "Label", L[context.Status].Value);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(99, "\n                ");
        // Formatted with the current culture's short date pattern.
        AddTextCell(builder, 100, "Date", context.InitiatedAt.ToShortDateString());
    }

    /// <summary>
    /// Uses sequence through sequence+3, so row cells start five apart with markup after each, e.g.
    /// 73–76 then markup at 77.
    /// </summary>
    private void AddTextCell(RenderTreeBuilder builder, int sequence, string labelKey, string? text)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The term is stored before validation, so an invalid entry still becomes the table's
    /// SearchTerm.
    /// </summary>
    private async Task OnPatientSearchChanged(string term)
    {
        _patientSearch = term;
        // Only a GUID-shaped term goes on to a load; anything else warns and leaves the current
        // items untouched.
        if (!Guid.TryParse(_patientSearch, out _))
        {
            Snackbar.Add(L["InvalidPatientId"], Severity.Warning);
            return;
        }

        _isLoading = true;
        // The service call takes no arguments, so the parsed term does not narrow what is fetched;
        // the whole returned list replaces _items.
        var result = await PaymentService.GetPaymentsAsync();
        if (result.Valid)
        {
            // A valid result with a null response becomes an empty list rather than null.
            _items = result.Response?.ToList() ?? new();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
        // Reset on both branches, so the table leaves its loading state after either success or
        // error.
        _isLoading = false;
    }

    /// <summary>
    /// Any status other than Completed, Failed or Refunded, including Pending, maps to Warning.
    /// </summary>
    private StatusTone GetStatusTone(string status) => status switch
    {
        "Completed" => StatusTone.Success,
        "Failed" => StatusTone.Danger,
        "Refunded" => StatusTone.Info,
        _ => StatusTone.Warning
    };
}
