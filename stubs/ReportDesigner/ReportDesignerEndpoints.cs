// Stand-in for the online report designer, which is outside code and not served here: a plain page
// that shows the opened template's layout in a text area and saves it back (no layout editor), and
// the /_fr routes it calls, over IReportTemplateService.
using ValmeRex.Reporting.Contracts;
using ValmeRex.Reporting.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ValmeRex.ReportDesigner;

public static class ReportDesignerEndpoints
{
    /// <summary>
    /// GET /designer/index.html?apiBase=…/_fr&amp;templateId=… (the page the report designer page
    /// embeds), GET /_fr/templates/{id} (the template with its layout) and PUT /_fr/templates/{id}
    /// (the layout as plain text, saved through SaveFrxAsync).
    /// </summary>
    public static IEndpointRouteBuilder MapReportDesignerStandIn(this IEndpointRouteBuilder app)
    {
        app.MapGet("/designer/index.html", () =>
            Results.Stream(typeof(ReportDesignerEndpoints).Assembly.GetManifestResourceStream("ValmeRex.ReportDesigner.index.html")!, "text/html; charset=utf-8"));

        var api = app.MapGroup("/_fr/templates");
        api.MapGet("{id:guid}", async (Guid id, IReportTemplateService templates, CancellationToken ct) =>
                await templates.GetByIdAsync(id, ct) is { Valid: true } found
                    ? Results.Json(found.Response)
                    : Results.NotFound())
            .RequireAuthorization(ReportingOperations.Read);
        api.MapPut("{id:guid}", async (Guid id, HttpRequest request, IReportTemplateService templates, CancellationToken ct) =>
            {
                using var reader = new StreamReader(request.Body);
                var saved = await templates.SaveFrxAsync(id, await reader.ReadToEndAsync(ct), ct);
                return saved.Valid
                    ? Results.Json(new { message = saved.Response })
                    : Results.BadRequest(new { error = saved.GetErrorMessage() });
            })
            .RequireAuthorization(ReportingOperations.Write);
        return app;
    }
}
