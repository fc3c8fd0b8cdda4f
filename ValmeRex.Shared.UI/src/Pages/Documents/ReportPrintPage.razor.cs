/*
 * Fetches one report rendered for a single entity, keeps its PDF as base64 text and as a data URL,
 * and shows it in an inline iframe under a toolbar. OnInitializedAsync sets these fields once, and
 * BuildRenderTree reads them to choose what to draw: a progress bar, an error alert, nothing, or
 * the toolbar and viewer. Download passes the held base64 to the JavaScript function
 * "downloadFile". Print appears only when HostMode.IsHybrid and makes a separate PrintAsync call
 * by report code and entity id rather than reusing the held PDF; _printing holds that button's
 * state for the length of the call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Documents;

/// <summary>
/// Document preview. Renders the selected report as PDF and shows it in an inline browser
/// PDF viewer; the toolbar downloads, prints (hybrid host only) or goes back.
/// </summary>
[Authorize]
[Route("/print/{ReportType}/{EntityId:guid}")]
public class ReportPrintPage : ComponentBase
{
    /// <summary>Report code.</summary>
    [Parameter] public string ReportType { get; set; } = string.Empty;

    /// <summary>Primary entity id the report is rendered for.</summary>
    [Parameter] public Guid EntityId { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject] private BackNavigation Back { get; set; } = default!;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject] private HostMode HostMode { get; set; } = default!;

    [Inject] private IReportPrintService ReportPrintService { get; set; } = default!;

    [Inject] private IReportRenderService ReportRenderService { get; set; } = default!;

    private const string DownloadIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";

    private const string PrintIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z\"/>";

    /// <summary>
    /// The height is the viewport height less a fixed 220px, so in a 900px-tall window the viewer
    /// is 680px tall.
    /// </summary>
    private const string ViewerStyle =
        "width:100%;height:calc(100vh - 220px);border:1px solid var(--mud-palette-lines-default);border-radius:8px;";

    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync finishes, shows the
    /// progress bar instead of an empty page.
    /// </summary>
    private bool _loading = true;
    private string _title = string.Empty;

    private bool _printing;

    private string? _error;
    /// <summary>
    /// Set together with _fileName and _pdfDataUrl only after a valid render; while it is null
    /// there is nothing to show or download.
    /// </summary>
    private string? _pdfBase64;
    private string? _fileName;
    private string? _pdfDataUrl;

    /// <summary>
    /// The checks run in a fixed order: loading first, then error, then PDF. The error and PDF
    /// fields are therefore not looked at until initialization has finished, and an error takes
    /// precedence over any PDF.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", _title);
        builder.AddComponentParameter(2, "Subtitle", L["PrintPreviewSubtitle"].Value);
        builder.CloseComponent();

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
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, _error)));
            builder.CloseComponent();
            return;
        }

        // With no error and no PDF, only the header is drawn. This happens when an exception has
        // an empty Message, because that leaves _error empty.
        if (_pdfBase64 is null) return;

        builder.OpenComponent<MudStack>(10);
        builder.AddComponentParameter(11, "Spacing", 2);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudStack>(13);
            stack.AddComponentParameter(14, "Row", true);
            stack.AddComponentParameter(15, "Spacing", 2);
            stack.AddAttribute(16, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudButton>(17);
                toolbar.AddComponentParameter(18, "Variant", Variant.Filled);
                toolbar.AddComponentParameter(19, "Color", Color.Primary);
                toolbar.AddComponentParameter(20, "StartIcon", DownloadIcon);
                toolbar.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadPdf));
                toolbar.AddAttribute(22, "ChildContent", (RenderFragment)(label => label.AddContent(23, L["DownloadPdf"].Value)));
                toolbar.CloseComponent();

                // The print button keeps sequence numbers 24–31 even when it is skipped, so the
                // Back button's numbers stay the same in both host modes and diffing stays stable.
                if (HostMode.IsHybrid)
                {
                    toolbar.OpenComponent<MudButton>(24);
                    toolbar.AddComponentParameter(25, "Variant", Variant.Filled);
                    toolbar.AddComponentParameter(26, "Color", Color.Secondary);
                    toolbar.AddComponentParameter(27, "StartIcon", PrintIcon);
                    // Disabled while SilentPrint is awaiting, so further clicks cannot start a
                    // second print job during the first.
                    toolbar.AddComponentParameter(28, "Disabled", _printing);
                    toolbar.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SilentPrint));
                    toolbar.AddAttribute(30, "ChildContent", (RenderFragment)(label =>
                        label.AddContent(31, _printing ? L["Printing"].Value : L["Print"].Value)));
                    toolbar.CloseComponent();
                }

                toolbar.OpenComponent<MudButton>(32);
                toolbar.AddComponentParameter(33, "Variant", Variant.Outlined);
                toolbar.AddComponentParameter(34, "Color", Color.Secondary);
                toolbar.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                toolbar.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, L["Back"].Value)));
                toolbar.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenElement(39, "iframe");
            stack.AddAttribute(40, "title", _title);
            stack.AddAttribute(41, "src", _pdfDataUrl);
            stack.AddAttribute(42, "style", ViewerStyle);
            stack.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once per page instance. The title is set before the await, so the header already shows
    /// the report name during the loading render.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _title = L.ReportTitle(ReportType);
        try
        {
            var rendered = await ReportRenderService.RenderAsync(ReportType, EntityId);
            if (!rendered.Valid || rendered.Response is null)
            {
                // Shows the first server error if there is one, otherwise the localized fallback.
                // The return still passes through finally, so loading ends.
                _error = L.ServerMessage(rendered.Errors.FirstOrDefault() ?? L["DocumentRenderFailed"]);
                return;
            }

            // Base64 grows the data by a third: a 300,000-byte PDF becomes 400,000 characters,
            // plus the 28-character data-URL prefix in _pdfDataUrl.
            _pdfBase64 = Convert.ToBase64String(rendered.Response.Data);
            _fileName = rendered.Response.FileName;
            _pdfDataUrl = $"data:application/pdf;base64,{_pdfBase64}";
        }
        catch (Exception ex)
        {
            // Any exception is shown by its raw Message, without the ServerMessage translation
            // used for service errors.
            _error = ex.Message;
        }
        finally
        {
            // Clears loading on every path (success, service error or exception), so the page
            // never stays on the progress bar.
            _loading = false;
        }
    }

    /// <summary>
    /// The button exists only once _pdfBase64 is set, but a null FileName from the service still
    /// makes a click do nothing. If the JavaScript call throws, no snackbar is shown.
    /// </summary>
    private async Task DownloadPdf()
    {
        if (_pdfBase64 is null || _fileName is null) return;
        await JSRuntime.InvokeVoidAsync("downloadFile", _fileName, "application/pdf", _pdfBase64);
        Snackbar.Add(L["DocumentDownloaded"], Severity.Success);
    }
    private Task GoBack() => Back.GoBackAsync("/reports");

    /// <summary>
    /// Asks the print service to print by report code and entity id rather than sending the PDF
    /// already shown. Any exception becomes the generic PrintFailed message.
    /// </summary>
    private async Task SilentPrint()
    {
        // Set before the first await, so the render that follows the handler's first yield shows
        // the button disabled and labelled Printing.
        _printing = true;
        try
        {
            var result = await ReportPrintService.PrintAsync(ReportType, EntityId);
            Snackbar.Add(
                result.Valid ? L["SentToPrinter"] : L.ServerMessage(result.Errors.FirstOrDefault() ?? L["PrintFailed"]),
                result.Valid ? Severity.Success : Severity.Error);
        }
        catch (Exception)
        {
            Snackbar.Add(L["PrintFailed"], Severity.Error);
        }
        finally
        {
            // The flag resets on every path so the button is enabled again.
            _printing = false;
        }
    }
}
