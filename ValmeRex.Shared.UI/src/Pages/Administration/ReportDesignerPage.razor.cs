/*
 * Lists report types with whether each is customized, lets the user pick one, asks the template
 * service for an editable template id for that type, and shows the designer for that id in an
 * iframe. The render tree is built by hand: BuildRenderTree wraps BuildPageContent in a
 * ModuleGuard, and BuildPageContent nests BuildToolbar inside a row stack. The render methods,
 * event handlers and initialization all share the fields for the type list, selection, opened id,
 * base URL and nonce. Summaries load before a default type is chosen. Open and restore each reload
 * the summaries after success so the badge and restore button match server state.
 */
using ValmeRex.Reporting.DTOs;
using ValmeRex.Reporting.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Administration;

/// <summary>
/// Report designer workspace. A template is opened through keyed server
/// resolution (the client never decides the identity) and edited in the
/// report designer service, shown in an embedded frame.
/// </summary>
[Microsoft.AspNetCore.Authorization.Authorize(Policy = ValmeRex.Reporting.Contracts.ReportingOperations.Read)]
[Microsoft.AspNetCore.Authorization.Authorize(Policy = ValmeRex.Reporting.Contracts.ReportingOperations.Write)]
[Route("/admin/report-designer")]
public class ReportDesignerPage : ComponentBase
{
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IReportDesignerAddressProvider ReportDesignerAddressProvider { get; set; } = default!;
    [Inject] private IReportTemplateService ReportTemplateService { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render shows only the header and a progress bar until
    /// OnInitializedAsync finishes.
    /// </summary>
    private bool _loading = true;
    private List<ReportTypeSummaryDto> _reportTypes = new();
    /// <summary>
    /// Empty means nothing is selected, and both OpenSelectedAsync and RestoreFactoryDefaultAsync
    /// return early without calling the server.
    /// </summary>
    private string _selectedReportType = string.Empty;
    /// <summary>
    /// Disables the Open and Restore buttons while the template id request is running.
    /// </summary>
    private bool _resolving;
    /// <summary>
    /// Stays null until an open succeeds, and the iframe is rendered only while this holds a
    /// non-empty Guid.
    /// </summary>
    private Guid? _openedTemplateId;
    /// <summary>
    /// Fetched on the first Open click and then reused for every later DesignerUrl.
    /// </summary>
    private string? _designerBaseUrl;
    /// <summary>
    /// The "N" format gives 32 hex digits without dashes, and each successful open or restore
    /// replaces it, so the iframe src changes.
    /// </summary>
    private string _designerNonce = Guid.NewGuid().ToString("N");

    /// <summary>The summary of the selected report type (drives the badge/actions).</summary>
    private ReportTypeSummaryDto? CurrentSummary =>
        _reportTypes.FirstOrDefault(t => t.ReportType == _selectedReportType);

    /// <summary>
    /// The designer URL for the opened template. apiBase is the designer
    /// service base and mockMode stays off. A unique nonce busts any cached
    /// frame so the edited layout is re-read on every (re)open.
    /// </summary>
    private string DesignerUrl =>
        $"{_designerBaseUrl}/designer/index.html?apiBase={_designerBaseUrl}/_fr&mockMode=false&templateId={_openedTemplateId}&_={_designerNonce}";

    /// <summary>
    /// The page content is passed as ModuleGuard's ChildContent for the "ReportBuilder" module, so
    /// the guard decides whether any of it renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "ReportBuilder");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(3);
        builder.AddComponentParameter(4, "Title", L["ReportDesigner"].Value);
        builder.AddComponentParameter(5, "Subtitle", L["ReportDesignerSubtitle"].Value);
        builder.AddComponentParameter(6, "Eyebrow", L["ReportsAndPrinting"].Value);
        builder.CloseComponent();

        // The three states are checked in order: loading, then an empty list, then the normal
        // view; the early returns keep the toolbar and frame out of the first two.
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(7);
            builder.AddComponentParameter(8, "Indeterminate", true);
            builder.AddComponentParameter(9, "Color", Color.Primary);
            builder.CloseComponent();
            return;
        }

        if (_reportTypes.Count == 0)
        {
            builder.OpenComponent<MudAlert>(10);
            builder.AddComponentParameter(11, "Severity", Severity.Warning);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content =>
                content.AddContent(13, L["NoReportTemplatesFound"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudStack>(14);
        builder.AddComponentParameter(15, "Row", true);
        builder.AddComponentParameter(16, "Wrap", (Wrap?)Wrap.Wrap);
        builder.AddComponentParameter(17, "Class", "mb-3");
        builder.AddComponentParameter(18, "Spacing", 2);
        builder.AddComponentParameter(19, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddAttribute(20, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();

        // Guid.Empty is rejected as well as null, so a server response of an all-zero id shows no
        // frame.
        if (_openedTemplateId is Guid templateId && templateId != Guid.Empty)
        {
            builder.OpenElement(55, "iframe");
            // With base B, id G and nonce N, the src is
            // B/designer/index.html?apiBase=B/_fr&mockMode=false&templateId=G&_=N.
            builder.AddAttribute(56, "src", DesignerUrl);
            builder.AddAttribute(57, "title", L["ReportDesigner"].Value);
            builder.AddAttribute(58, "style", "width:100%;height:calc(100vh - 220px);border:1px solid var(--mud-palette-lines-default);border-radius:8px;");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Renders the type picker, the Open and Restore buttons and, when the selection matches a
    /// loaded summary, a status pill.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<string>>(21);
        builder.AddComponentParameter(22, "Label", L["Template"].Value);
        builder.AddComponentParameter(23, "Variant", Variant.Outlined);
        builder.AddComponentParameter(24, "Dense", true);
        builder.AddComponentParameter(25, "Style", "flex:1 1 280px;min-width:0;max-width:480px");
        builder.AddComponentParameter(26, "Value", _selectedReportType);
        // Picking a type only stores it; the frame keeps showing the previously opened template
        // until Open is clicked.
        builder.AddComponentParameter(27, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => _selectedReportType = value));
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(items =>
        {
            // Sequence numbers 29 to 34 repeat for every item because they mark positions in the
            // source, not in the output.
            foreach (var rt in _reportTypes)
            {
                items.OpenComponent<MudSelectItem<string>>(29);
                items.AddComponentParameter(30, "Value", rt.ReportType);
                items.AddAttribute(31, "ChildContent", (RenderFragment)(item =>
                {
                    item.AddContent(32, L.ReportTitle(rt.ReportType));
                    item.AddMarkupContent(33, " — ");
                    item.AddContent(34, rt.IsCustomized ? L["Customized"].Value : L["SystemDefault"].Value);
                }));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(36);
        builder.AddComponentParameter(37, "Variant", Variant.Filled);
        builder.AddComponentParameter(38, "Color", Color.Primary);
        builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSelectedAsync));
        builder.AddComponentParameter(40, "Disabled", _resolving);
        builder.AddAttribute(41, "ChildContent", (RenderFragment)(content =>
            content.AddContent(42, L["Open"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(44);
        builder.AddComponentParameter(45, "Variant", Variant.Outlined);
        builder.AddComponentParameter(46, "Color", Color.Warning);
        builder.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RestoreFactoryDefaultAsync));
        // A null summary makes the comparison fail, so Restore stays disabled unless the selected
        // type is loaded and reports IsCustomized as true.
        builder.AddComponentParameter(48, "Disabled", _resolving || CurrentSummary?.IsCustomized != true);
        builder.AddAttribute(49, "ChildContent", (RenderFragment)(content =>
            content.AddContent(50, L["RestoreFactoryDefault"].Value)));
        builder.CloseComponent();

        var summary = CurrentSummary;
        if (summary is not null)
        {
            builder.OpenComponent<StatusPill>(51);
            builder.AddComponentParameter(52, "PillSize", StatusSize.Small);
            builder.AddComponentParameter(53, "Tone", summary.IsCustomized ? StatusTone.Info : StatusTone.Neutral);
            builder.AddComponentParameter(54, "Label", summary.IsCustomized ? L["Customized"].Value : L["SystemDefault"].Value);
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Summaries are loaded first so the default choice below can look at the list; if the call
        // fails the list stays empty and the warning alert is shown.
        await RefreshSummariesAsync();
        // Prefers the "Prescription" type, then the first listed type, and otherwise leaves the
        // selection empty.
        _selectedReportType = _reportTypes.FirstOrDefault(t => t.ReportType == "Prescription")?.ReportType
                              ?? _reportTypes.FirstOrDefault()?.ReportType
                              ?? string.Empty;
        _loading = false;
    }

    /// <summary>
    /// Resolves the selected type's editable design through keyed server
    /// resolution (the client never decides the identity) and opens the
    /// designer on that template.
    /// </summary>
    private async Task OpenSelectedAsync()
    {
        if (string.IsNullOrEmpty(_selectedReportType)) return;
        // The base URL is requested before _resolving is set, so the buttons stay enabled while it
        // is fetched.
        _designerBaseUrl ??= await ReportDesignerAddressProvider.GetBaseUrlAsync();
        _resolving = true;

        // Only the report type is sent; the template id comes from the server response.
        var result = await ReportTemplateService.GetOrCreateEditableTemplateIdAsync(_selectedReportType);
        // Cleared before the validity check so the buttons re-enable on the error path too.
        _resolving = false;
        if (!result.Valid)
        {
            // All server errors are shown in one snackbar, joined with "; ".
            Snackbar.Add(string.Join("; ", result.Errors), Severity.Error);
            return;
        }

        // Setting the id and a new nonce together changes the iframe src, so reopening the same
        // template still reloads the frame.
        _openedTemplateId = result.Response;
        _designerNonce = Guid.NewGuid().ToString("N");
        // Reloaded after opening so the badge and restore button show the server's current
        // IsCustomized state for the type.
        await RefreshSummariesAsync();
    }

    /// <summary>Restores the selected type's editable design to its factory default.</summary>
    private async Task RestoreFactoryDefaultAsync()
    {
        if (string.IsNullOrEmpty(_selectedReportType)) return;
        var confirmed = await DialogService.ShowMessageBoxAsync(
            L["RestoreFactoryDefault"],
            L["RestoreFactoryDefaultConfirm"],
            yesText: L["RestoreFactoryDefault"], cancelText: L["Cancel"]);
        // The result is a nullable bool; both a dismissed dialog (null) and Cancel (false) abort
        // before the server is called.
        if (confirmed != true) return;

        // Restore leaves _openedTemplateId as it is, so a frame that is already open stays on the
        // same template id.
        var result = await ReportTemplateService.RestoreFactoryDefaultAsync(_selectedReportType);
        if (!result.Valid)
        {
            Snackbar.Add(string.Join("; ", result.Errors), Severity.Error);
            return;
        }
        Snackbar.Add(L["FactoryDefaultRestored"], Severity.Success);
        // Unique nonce so the reopened frame reads the restored design fresh.
        _designerNonce = Guid.NewGuid().ToString("N");
        // Reloading the summaries lets the pill and the Restore button show the state the server
        // now reports.
        await RefreshSummariesAsync();
    }

    /// <summary>
    /// The list is replaced only when the result is valid and has a response; otherwise the
    /// previous list is kept and no error is shown.
    /// </summary>
    private async Task RefreshSummariesAsync()
    {
        var typesResult = await ReportTemplateService.GetReportTypeSummariesAsync();
        if (typesResult.Valid && typesResult.Response is not null)
            _reportTypes = typesResult.Response.ToList();
    }
}
