using ValmeRex.Reporting.Interfaces;
using ValmeRex.Services;
using Microsoft.JSInterop;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Browser-side <see cref="IReportPrintService"/>: renders the report as PDF
/// with the shared report renderer and hands it to the page's print script.
/// </summary>
public sealed class BrowserReportPrintService : IReportPrintService
{
    private readonly IReportRenderService _renderer;
    private readonly IJSRuntime _js;

    public BrowserReportPrintService(IReportRenderService renderer, IJSRuntime js)
    {
        _renderer = renderer;
        _js = js;
    }

    public async Task<OperationResult> PrintAsync(string reportType, Guid entityId, CancellationToken cancellationToken = default)
    {
        var result = await _renderer.RenderAsync(reportType, entityId, "pdf", cancellationToken);
        if (!result.Valid || result.Response is null)
        {
            // Reports the renderer's first error, or a generic message when it gave none.
            return OperationResult.Failure(result.Errors.FirstOrDefault() ?? "The report could not be rendered.");
        }

        // The PDF crosses JS interop as a base64 string. printPdfContent is called by that name,
        // and the token can cancel the interop call.
        await _js.InvokeVoidAsync("printPdfContent", cancellationToken, Convert.ToBase64String(result.Response.Data));
        return OperationResult.Success();
    }
}
