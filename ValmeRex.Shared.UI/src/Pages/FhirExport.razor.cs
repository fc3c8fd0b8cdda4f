/*
 * Renders an authorized page with two tabs: one exports a single patient to FHIR, and one lists
 * earlier export logs. OnInitializedAsync loads the logs first. The autocomplete searches through
 * PatientService and stores the pick in _selectedPatient, which enables the export button.
 * ExportPatient asks the FHIR service for an export and keeps the result in _lastExport, which
 * drives the alert. On success it downloads the JSON, and in every case it reloads _logs. Download
 * fetches the JSON for a log entry by its Id and hands it to a browser-side downloadFile function
 * as base64.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Route("/fhir-export")]
public class FhirExport : ComponentBase
{
    /// <summary>
    /// Icons are inline SVG markup strings, passed as-is to the Icon parameters of the tab panels,
    /// the data table and the download button.
    /// </summary>
    private const string ExportIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4 9.11 4 6.6 5.64 5.35 8.04 2.34 8.36 0 10.91 0 14c0 3.31 2.69 6 6 6h13c2.76 0 5-2.24 5-5 0-2.64-2.05-4.78-4.65-4.96zM14 13v4h-4v-4H7l5-5 5 5h-3z\"/>";

    private const string LogsIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.870 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>";

    private const string EmptyLogsIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.25 2.52.77-1.28-3.52-2.09V8z\"/>";

    private const string DownloadIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";

    [Inject] private ISnackbar        Snackbar       { get; set; } = null!;
    [Inject] private IJSRuntime       JS             { get; set; } = null!;
    [Inject] private IPatientService  PatientService { get; set; } = null!;
    [Inject] private IFhirService     Service        { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L  { get; set; } = null!;

    private PatientDto?           _selectedPatient;
    private FhirExportLogDto?     _lastExport;
    private List<FhirExportLogDto> _logs = new();
    private bool                  _isLoadingLogs;

    /// <summary>
    /// Matching is exact and case-sensitive, so "Error" maps to Danger, while "error" or any
    /// unlisted status such as "Cancelled" falls to Neutral.
    /// </summary>
    private static StatusTone GetExportStatusTone(string status) => status switch
    {
        "Completed" or "Succeeded" or "Success" => StatusTone.Success,
        "Failed" or "Error" => StatusTone.Danger,
        "Pending" or "InProgress" => StatusTone.Info,
        _ => StatusTone.Neutral
    };

    /// <summary>
    /// The tree is built by hand, so each sequence number must stay unique and fixed for its source
    /// position. The renderer diffs by these numbers. Gaps such as 6, 25 and 43 are harmless, but
    /// reusing a number for a different frame would break diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        // Everything below is passed as ChildContent of ModuleGuard with the module name
        // "FhirInteroperability".
        builder.AddComponentParameter(1, "Module", "FhirInteroperability");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(guard =>
        {
            guard.OpenComponent<PageHeader>(3);
            guard.AddComponentParameter(4, "Title", (string)L["FhirExport"]);
            guard.AddComponentParameter(5, "Subtitle", (string)L["FhirExportHint"]);
            guard.CloseComponent();

            guard.OpenComponent<MudTabs>(7);
            guard.AddComponentParameter(8, "Elevation", 2);
            guard.AddComponentParameter(9, "Rounded", true);
            guard.AddComponentParameter(10, "ApplyEffectsToContainer", true);
            guard.AddComponentParameter(11, "TabPanelsClass", "pa-4");
            guard.AddAttribute(12, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(13);
                tabs.AddComponentParameter(14, "Text", (string)L["FhirExport"]);
                tabs.AddComponentParameter(15, "Icon", ExportIcon);
                // Tab content comes from method groups, so each render rebuilds the panels from
                // the current field values.
                tabs.AddAttribute(16, "ChildContent", (RenderFragment)BuildExportTab);
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(44);
                tabs.AddComponentParameter(45, "Text", (string)L["ExportLogs"]);
                tabs.AddComponentParameter(46, "Icon", LogsIcon);
                tabs.AddAttribute(47, "ChildContent", (RenderFragment)BuildLogsTab);
                tabs.CloseComponent();
            }));
            guard.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildExportTab(RenderTreeBuilder panel)
    {
        panel.OpenComponent<MudAutocomplete<PatientDto>>(17);
        panel.AddComponentParameter(18, "Variant", Variant.Outlined);
        panel.AddComponentParameter(19, "Label", (string)L["SearchPatients"]);
        // Value and ValueChanged form a manual two-way binding. Without the callback,
        // _selectedPatient would never change and the button would stay disabled.
        panel.AddComponentParameter(20, "Value", _selectedPatient);
        panel.AddComponentParameter(21, "SearchFunc",
            new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
        // Returns an empty string when the autocomplete asks for the text of a null value, such as
        // after the field is cleared.
        panel.AddComponentParameter(22, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
        panel.AddComponentParameter(23, "ValueChanged",
            EventCallback.Factory.Create<PatientDto>(this, new Action<PatientDto>(OnPatientSelected)));
        panel.AddComponentParameter(24, "Margin", Margin.Dense);
        panel.CloseComponent();

        panel.OpenComponent<MudButton>(26);
        panel.AddComponentParameter(27, "Variant", Variant.Filled);
        panel.AddComponentParameter(28, "Color", Color.Primary);
        panel.AddComponentParameter(29, "Class", "mt-2");
        panel.AddComponentParameter(30, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ExportPatient)));
        // Keeps the button disabled until a patient is chosen. ExportPatient repeats the null
        // check as well.
        panel.AddComponentParameter(31, "Disabled", _selectedPatient == null);
        panel.AddAttribute(32, "ChildContent", (RenderFragment)(button =>
        {
            button.AddContent(33, (string)L["ExportPatient"]);
        }));
        panel.CloseComponent();

        if (_lastExport != null)
        {
            // Copies the field into a local so the alert lambda renders the export that existed
            // when this fragment was built.
            var export = _lastExport;
            // This is the same success set that GetExportStatusTone maps to Success. Any other
            // status, including "Pending", shows as an error alert here.
            var succeeded = export.Status == "Completed" || export.Status == "Succeeded" || export.Status == "Success";

            panel.OpenComponent<MudAlert>(34);
            panel.AddComponentParameter(35, "Severity", succeeded ? Severity.Success : Severity.Error);
            panel.AddComponentParameter(36, "Class", "mt-2");
            panel.AddAttribute(37, "ChildContent", (RenderFragment)(alert =>
            {
                // StatusName is used as the localizer key. If no resource exists, the localizer
                // returns the key itself.
                alert.AddContent(38, L[export.StatusName].Value);
                alert.AddMarkupContent(39, " — ");
                alert.AddContent(40, export.FhirResourceId);
                alert.AddContent(41, " ");
                // The error text goes through the ServerMessage extension on the localizer before
                // it is shown.
                alert.AddContent(42, L.ServerMessage(export.ErrorMessage));
            }));
            panel.CloseComponent();
        }
    }

    private void BuildLogsTab(RenderTreeBuilder panel)
    {
        panel.OpenComponent<DataTable<FhirExportLogDto>>(48);
        // The cast makes the parameter value match the IEnumerable type of the Items parameter.
        panel.AddComponentParameter(49, "Items", (IEnumerable<FhirExportLogDto>)_logs);
        panel.AddComponentParameter(50, "Loading", _isLoadingLogs);
        panel.AddComponentParameter(51, "ShowSearch", false);
        panel.AddComponentParameter(52, "CountLabel", (string)L["ExportLogs"]);
        panel.AddComponentParameter(53, "EmptyTitle", (string)L["NoDataAvailable"]);
        panel.AddComponentParameter(54, "EmptyIcon", EmptyLogsIcon);
        panel.AddAttribute(55, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(56);
            header.AddAttribute(57, "ChildContent", (RenderFragment)(th => th.AddContent(58, (string)L["ResourceType"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(60);
            header.AddAttribute(61, "ChildContent", (RenderFragment)(th => th.AddContent(62, (string)L["FhirResourceId"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(64);
            header.AddAttribute(65, "ChildContent", (RenderFragment)(th => th.AddContent(66, (string)L["Status"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(68);
            header.AddAttribute(69, "ChildContent", (RenderFragment)(th => th.AddContent(70, (string)L["ExportedAt"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(72);
            header.AddAttribute(73, "ChildContent", (RenderFragment)(th => th.AddContent(74, (string)L["Error"])));
            header.CloseComponent();

            // This empty header cell lines up with the download column in each row.
            header.OpenComponent<MudTh>(76);
            header.CloseComponent();
        }));
        // RenderFragment<T> gives each row its own context, the log entry that the cell lambdas
        // below read from.
        panel.AddAttribute(77, "RowTemplate", (RenderFragment<FhirExportLogDto>)(context => row =>
        {
            row.OpenComponent<MudTd>(78);
            row.AddComponentParameter(79, "DataLabel", (string)L["ResourceType"]);
            row.AddAttribute(80, "ChildContent", (RenderFragment)(td => td.AddContent(81, context.ResourceType)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(83);
            row.AddComponentParameter(84, "DataLabel", (string)L["FhirResourceId"]);
            row.AddAttribute(85, "ChildContent", (RenderFragment)(td => td.AddContent(86, context.FhirResourceId)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(88);
            row.AddComponentParameter(89, "DataLabel", (string)L["Status"]);
            row.AddAttribute(90, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<StatusPill>(91);
                td.AddComponentParameter(92, "Tone", GetExportStatusTone(context.Status));
                td.AddComponentParameter(93, "Label", L[context.StatusName].Value);
                td.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(95);
            row.AddComponentParameter(96, "DataLabel", (string)L["ExportedAt"]);
            // "g" is the general short date and time pattern of the current culture.
            row.AddAttribute(97, "ChildContent", (RenderFragment)(td => td.AddContent(98, context.ExportedAt.ToString("g"))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(100);
            row.AddComponentParameter(101, "DataLabel", (string)L["Error"]);
            row.AddAttribute(102, "ChildContent", (RenderFragment)(td => td.AddContent(103, L.ServerMessage(context.ErrorMessage))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(105);
            row.AddComponentParameter(106, "DataLabel", (string)L["Download"]);
            row.AddAttribute(107, "ChildContent", (RenderFragment)(td =>
            {
                td.OpenComponent<MudIconButton>(108);
                td.AddComponentParameter(109, "Icon", DownloadIcon);
                td.AddComponentParameter(110, "Size", Size.Small);
                td.AddComponentParameter(111, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Download(context))));
                td.AddComponentParameter(112, "aria-label", L["Download"]);
                td.AddComponentParameter(113, "title", L["Download"]);
                td.CloseComponent();
            }));
            row.CloseComponent();
        }));
        panel.CloseComponent();
    }

    /// <summary>
    /// The flag is set before the await so the first render, which happens while the call is
    /// pending, shows the table as loading. If the result is invalid, the list stays empty.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _isLoadingLogs = true;
        var logsResult = await Service.GetExportLogsAsync();
        _logs = logsResult.Valid ? logsResult.Response!.ToList() : new();
        _isLoadingLogs = false;
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // A blank or whitespace-only query returns no matches without calling the service.
        if (string.IsNullOrWhiteSpace(value))
            return [];

        // The autocomplete's token is passed through so an outdated search can be cancelled when
        // the user types further.
        var result = await PatientService.SearchPatientsAsync(value, ct);
        return result.Valid
            ? result.Response!
            : Enumerable.Empty<PatientDto>();
    }

    private void OnPatientSelected(PatientDto patient)
    {
        // Only records the choice. The next render re-enables the button.
        _selectedPatient = patient;
    }

    private async Task ExportPatient()
    {
        if (_selectedPatient == null) return;

        // Exports by the patient's Id. The returned log entry carries its own Id, which Download
        // uses.
        var result = await Service.ExportPatientAsync(_selectedPatient.Id);

        // A failed call clears _lastExport, so the alert disappears and the snackbar carries the
        // error instead.
        _lastExport = result.Valid ? result.Response : null;

        if (!result.Valid)
        {
            Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
            // Still refresh the logs — the service recorded a Failed log row.
        }
        else
        {
            // A successful export downloads its file right away, through the same path the log
            // rows use.
            await Download(result.Response!);
        }

        // Reloads the logs after both success and failure, with the same steps as
        // OnInitializedAsync.
        _isLoadingLogs = true;
        var logsResult = await Service.GetExportLogsAsync();
        _logs = logsResult.Valid ? logsResult.Response!.ToList() : new();
        _isLoadingLogs = false;
    }

    private async Task Download(FhirExportLogDto export)
    {
        // The JSON is fetched by the log entry's Id, not by its ResourceId.
        var jsonResult = await Service.GetExportJsonAsync(export.Id);
        if (!jsonResult.Valid)
        {
            Snackbar.Add(L.ServerMessage(jsonResult.GetErrorMessage()), Severity.Error);
            return;
        }

        // The JSON is encoded as UTF-8 bytes and then as base64 so it crosses JS interop as plain
        // text. For example, "{}" becomes bytes 7B 7D and then "e30=".
        var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonResult.Response!));
        // The arguments are the file name, the MIME type and the base64 payload. The name joins
        // ResourceId in format "N" with ExportedAt as an eight-digit date, a hyphen and a
        // four-digit 24-hour time.
        await JS.InvokeVoidAsync(
            "downloadFile",
            $"fhir-{export.ResourceId:N}-{export.ExportedAt:yyyyMMdd-HHmm}.json",
            "application/fhir+json",
            base64);
    }
}
