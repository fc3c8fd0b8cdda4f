/*
 * Renders a registry report from optional date, year and month query values instead of an entity
 * id, then shows the PDF in an inline iframe with Download and Back buttons. OnInitializedAsync
 * packs the query values that are present into a string dictionary, calls RenderParametricAsync
 * once, and sets the fields that BuildRenderTree reads. Loading, error and PDF states follow the
 * same order as in ReportPrintPage, and there is no print action. Download sends the held base64
 * to the JavaScript function "downloadFile".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValmeRex.Reporting.Interfaces;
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
/// Parametric report preview: renders any registry report that takes
/// filters (date/year/month) rather than a single entity. The filters arrive as query strings and
/// are forwarded to <see cref="IReportRenderService"/>; the result is shown in an inline PDF
/// viewer the same way <see cref="ReportPrintPage"/> does it, with download / back actions.
/// </summary>
[Authorize]
[Route("/rprint/{ReportType}")]
public class ReportPrintParamsPage : ComponentBase
{
    /// <summary>Report code from the registry.</summary>
    [Parameter] public string ReportType { get; set; } = string.Empty;

    /// <summary>Date query string forwarded to the render parameters.</summary>
    [SupplyParameterFromQuery]
    public string? Date { get; set; }

    /// <summary>Year query string forwarded to the render parameters.</summary>
    [SupplyParameterFromQuery]
    public int? Year { get; set; }

    /// <summary>Month query string forwarded to the render parameters.</summary>
    [SupplyParameterFromQuery]
    public int? Month { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Inject] private BackNavigation Back { get; set; } = default!;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject] private IReportRenderService ReportRenderService { get; set; } = default!;

    private const string DownloadIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";

    /// <summary>
    /// The height is the viewport height less a fixed 220px, so in an 800px-tall window the viewer
    /// is 580px tall.
    /// </summary>
    private const string ViewerStyle =
        "width:100%;height:calc(100vh - 220px);border:1px solid var(--mud-palette-lines-default);border-radius:8px;";

    /// <summary>
    /// True until OnInitializedAsync finishes, so the first render draws only the header and
    /// progress bar.
    /// </summary>
    private bool _loading = true;
    private string _title = string.Empty;

    private string? _error;
    /// <summary>
    /// Set together with _fileName and _pdfDataUrl only when the service returns a valid response.
    /// </summary>
    private string? _pdfBase64;
    private string? _fileName;
    private string? _pdfDataUrl;

    /// <summary>
    /// Loading is checked before error and error before PDF, so an error hides any PDF. Sequence
    /// numbers 24 and 31 are unused, and the remaining ones stay fixed literals so diffing is
    /// stable.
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

        // Reached when initialization ended with no PDF and an empty _error, such as an exception
        // with an empty Message; only the header is drawn.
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

                toolbar.OpenComponent<MudButton>(25);
                toolbar.AddComponentParameter(26, "Variant", Variant.Outlined);
                toolbar.AddComponentParameter(27, "Color", Color.Secondary);
                // Back uses an inline lambda rather than a named method and passes the same
                // "/reports" argument as ReportPrintPage.
                toolbar.AddComponentParameter(28, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Back.GoBackAsync("/reports")));
                toolbar.AddAttribute(29, "ChildContent", (RenderFragment)(label => label.AddContent(30, L["Back"].Value)));
                toolbar.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenElement(32, "iframe");
            stack.AddAttribute(33, "title", _title);
            stack.AddAttribute(34, "src", _pdfDataUrl);
            stack.AddAttribute(35, "style", ViewerStyle);
            stack.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Keys are added only for values that are present. For example, ?year=2024&amp;month=3 gives
    /// {"year":"2024","month":"3"}, and with no query values the service receives an empty
    /// dictionary.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _title = L.ReportTitle(ReportType);
        var parameters = new Dictionary<string, string>();
        // Date is forwarded as raw text without parsing; a whitespace-only value counts as absent.
        if (!string.IsNullOrWhiteSpace(Date)) parameters["date"] = Date!;
        if (Year.HasValue) parameters["year"] = Year.Value.ToString();
        // Month is not range-checked here, so ?month=13 is forwarded as "13" and any check is left
        // to the render service.
        if (Month.HasValue) parameters["month"] = Month.Value.ToString();

        try
        {
            var rendered = await ReportRenderService.RenderParametricAsync(ReportType, parameters);
            if (!rendered.Valid || rendered.Response is null)
            {
                // The first service error goes through ServerMessage, falling back to
                // DocumentRenderFailed when the list is empty; finally still clears loading after
                // this return.
                _error = L.ServerMessage(rendered.Errors.FirstOrDefault() ?? L["DocumentRenderFailed"]);
                return;
            }

            // Base64 makes the data a third larger: 300,000 bytes become 400,000 characters, and
            // the data URL adds 28 more for its prefix.
            _pdfBase64 = Convert.ToBase64String(rendered.Response.Data);
            _fileName = rendered.Response.FileName;
            _pdfDataUrl = $"data:application/pdf;base64,{_pdfBase64}";
        }
        catch (Exception ex)
        {
            // The exception's raw Message is shown as-is in the alert.
            _error = ex.Message;
        }
        finally
        {
            // Loading ends on every path, so the page always leaves the progress bar.
            _loading = false;
        }
    }

    /// <summary>
    /// Returns quietly when FileName came back null, even though the button is visible. The success
    /// snackbar appears only after the JavaScript call completes without throwing.
    /// </summary>
    private async Task DownloadPdf()
    {
        if (_pdfBase64 is null || _fileName is null) return;
        await JSRuntime.InvokeVoidAsync("downloadFile", _fileName, "application/pdf", _pdfBase64);
        Snackbar.Add(L["DocumentDownloaded"], Severity.Success);
    }
}
