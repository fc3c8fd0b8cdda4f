/*
 * Fetches an invoice rendered as PDF when the page initializes, keeps it as base64 plus a data
 * URL, and shows it in an iframe with download, back and, in hybrid hosting only, print buttons.
 * OnInitializedAsync fills either the PDF fields or an error message and clears the loading flag
 * on every path. BuildRenderTree then checks loading, error and PDF in that order to pick a
 * progress bar, an alert or the preview. DownloadPdf hands the base64 to the JS function
 * "downloadFile", while SilentPrint asks the report print service to print the invoice and toggles
 * _printing to lock its button.
 */
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Billing;

/// <summary>
///     Print preview of an issued invoice rendered as PDF.
/// </summary>
[Authorize]
[Route("/billing/invoice/{InvoiceId:guid}/print")]
public class InvoicePrintPage : ComponentBase
{
    /// <summary>
    /// Starts true so the render that happens while the invoice is still being fetched shows only
    /// the progress bar.
    /// </summary>
    private bool _loading = true;
    private bool _printing;
    private string? _error;
    /// <summary>
    /// Serves both as the gate for showing the preview and as the payload sent to the browser on
    /// download.
    /// </summary>
    private string? _pdfBase64;
    private string? _fileName;
    private string? _pdfDataUrl;

    [Parameter] public Guid InvoiceId { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private BackNavigation Back { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private IReportPrintService ReportPrintService { get; set; } = null!;
    [Inject] private IReportRenderService ReportRenderService { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["ReportTitleInvoice"]);
        builder.AddComponentParameter(2, "Subtitle", (string)L["PrintPreviewSubtitle"]);
        builder.CloseComponent();

        // Each state returns early, so an error alert and the preview are never shown together.
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(3);
            builder.AddComponentParameter(4, "Indeterminate", true);
            builder.AddComponentParameter(5, "Color", Color.Primary);
            builder.CloseComponent();
            return;
        }

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenComponent<MudAlert>(6);
            builder.AddComponentParameter(7, "Severity", Severity.Error);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(alert => alert.AddContent(9, _error)));
            builder.CloseComponent();
            return;
        }

        // Leaves only the header when there is neither an error nor a PDF, for example after an
        // exception whose message is empty.
        if (_pdfBase64 == null) return;

        builder.OpenComponent<MudStack>(10);
        builder.AddComponentParameter(11, "Spacing", 2);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudStack>(13);
            stack.AddComponentParameter(14, "Row", true);
            stack.AddComponentParameter(15, "Spacing", 2);
            stack.AddAttribute(16, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudButton>(17);
                row.AddComponentParameter(18, "Variant", Variant.Filled);
                row.AddComponentParameter(19, "Color", Color.Primary);
                row.AddComponentParameter(20, "StartIcon", Icons.Material.Filled.Download);
                row.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadPdf));
                row.AddAttribute(22, "ChildContent", (RenderFragment)(label => label.AddContent(23, (string)L["DownloadPdf"])));
                row.CloseComponent();

                // The print button only appears in hybrid hosting mode.
                if (HostMode.IsHybrid)
                {
                    row.OpenComponent<MudButton>(24);
                    row.AddComponentParameter(25, "Variant", Variant.Filled);
                    row.AddComponentParameter(26, "Color", Color.Secondary);
                    row.AddComponentParameter(27, "StartIcon", Icons.Material.Filled.Print);
                    // Disabled while a print request is in flight, and the label below switches to
                    // the printing text, so the user cannot send a second job from this button.
                    row.AddComponentParameter(28, "Disabled", _printing);
                    row.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SilentPrint));
                    row.AddAttribute(30, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(31, _printing ? (string)L["Printing"] : (string)L["Print"])));
                    row.CloseComponent();
                }

                row.OpenComponent<MudButton>(32);
                row.AddComponentParameter(33, "Variant", Variant.Outlined);
                row.AddComponentParameter(34, "Color", Color.Secondary);
                row.AddComponentParameter(35, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Back.GoBackAsync("/billing"))));
                row.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, (string)L["BackToBilling"])));
                row.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenElement(39, "iframe");
            stack.AddAttribute(40, "title", (string)L["ReportTitleInvoice"]);
            // The data URL lets the browser's PDF viewer display the document inline without a
            // separate download.
            stack.AddAttribute(41, "src", _pdfDataUrl);
            stack.AddAttribute(42, "style", "width:100%;height:calc(100vh - 220px);border:1px solid var(--mud-palette-lines-default);border-radius:8px;");
            stack.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Requests the "pdf" format for the routed InvoiceId.
            var r = await ReportRenderService.RenderInvoiceAsync(InvoiceId, "pdf");
            // An invalid result and a missing response both count as failure; the first server
            // error, or the DocumentRenderFailed text if there is none, goes through
            // ServerMessage.
            if (!r.Valid || r.Response == null)
            {
                _error = L.ServerMessage(r.Errors.FirstOrDefault() ?? L["DocumentRenderFailed"]);
                return;
            }

            // Base64 turns every 3 bytes into 4 characters, so a 3000-byte PDF becomes a
            // 4000-character string, and the data URL is that string with its prefix.
            _pdfBase64 = Convert.ToBase64String(r.Response.Data);
            _fileName = r.Response.FileName;
            _pdfDataUrl = "data:application/pdf;base64," + _pdfBase64;
        }
        catch (Exception ex)
        {
            // The raw exception message is shown to the user in the alert.
            _error = ex.Message;
        }
        finally
        {
            // Runs after success, failure or exception, so the next render never stays on the
            // progress bar.
            _loading = false;
        }
    }

    private async Task DownloadPdf()
    {
        // Does nothing until a PDF and a file name were loaded.
        if (_pdfBase64 == null || _fileName == null) return;
        await JSRuntime.InvokeVoidAsync("downloadFile", _fileName, "application/pdf", _pdfBase64);
        // Shown only after the interop call returns; if it throws, no success message appears.
        Snackbar.Add(L["DocumentDownloaded"], Severity.Success);
    }

    private async Task SilentPrint()
    {
        // Set before the await so the re-render that happens while the request is pending shows
        // the disabled button.
        _printing = true;
        try
        {
            // Identifies the report by the name "Invoice" and the invoice id. A valid result shows
            // a success message; otherwise the first server error or the PrintFailed text is
            // shown.
            var r = await ReportPrintService.PrintAsync("Invoice", InvoiceId);
            if (r.Valid) Snackbar.Add(L["SentToPrinter"], Severity.Success);
            else Snackbar.Add(L.ServerMessage(r.Errors.FirstOrDefault() ?? L["PrintFailed"]), Severity.Error);
        }
        catch (Exception) { Snackbar.Add(L["PrintFailed"], Severity.Error); }
        finally { _printing = false; }
    }
}
