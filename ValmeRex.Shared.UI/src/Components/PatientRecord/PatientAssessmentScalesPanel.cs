/*
 * Shows one patient's assessment-scale results in a table and lets the user add or delete results,
 * using an inline dialog for new entries. Scale definitions and results come through the
 * `CircuitDataGate` from `IAssessmentScaleService`. The scale list is cached in `_scales` and
 * fetched only while that list is empty. `_loadedFor` stops the panel reloading when parameters
 * are set again for the same patient. A connectivity check, made once at initialization, can
 * switch the whole panel into an offline notice that skips every load.
 */
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Size = MudBlazor.Size;

namespace ValmeRex.Shared.UI.Components.PatientRecord;

/// <summary>
/// Patient-scoped assessment scales panel.
/// Uses the shared DataTable primitive for list; loads with CircuitDataGate.
/// </summary>
public class PatientAssessmentScalesPanel : ComponentBase
{
    /// <summary>
    /// Inline SVG path markup passed as the `Icon`, `EmptyIcon` and `StartIcon` parameters of
    /// MudBlazor components.
    /// </summary>
    private const string CloudOffIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4c-1.48 0-2.85.43-4.01 1.17l1.46 1.46C10.21 6.23 11.08 6 12 6c3.04 0 5.5 2.46 5.5 5.5v.5H19c1.66 0 3 1.34 3 3 0 1.13-.64 2.11-1.56 2.62l1.45 1.45C23.16 18.16 24 16.68 24 15c0-2.64-2.05-4.78-4.65-4.96zM3 5.27l2.75 2.74C2.56 8.15 0 10.77 0 14c0 3.31 2.69 6 6 6h11.73l2 2L21 20.73 4.27 4 3 5.27zM7.73 10l8 8H6c-2.21 0-4-1.79-4-4s1.79-4 4-4h1.73z\"/>";
    private const string AssessmentIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V5h14v14zM7 10h2v7H7zm4-3h2v10h-2zm4 6h2v4h-2z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Changing this value to a different patient triggers a fresh result load in
    /// `OnParametersSetAsync`; setting the same value again does not.
    /// </summary>
    [Parameter] [EditorRequired] public Guid PatientId { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    /// <summary>
    /// Resolved lazily in `OnInitialized` so the panel still works when no connectivity service is
    /// registered.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private HostMode HostMode { get; set; } = default!;
    [Inject] private CircuitDataGate Gate { get; set; } = default!;
    [Inject] private IAssessmentScaleService AssessmentService { get; set; } = null!;

    /// <summary>
    /// Patient whose results were last requested. It starts as `Guid.Empty`, so a `PatientId` of
    /// `Guid.Empty` never triggers a load.
    /// </summary>
    private Guid _loadedFor;
    /// <summary>
    /// Set once in `OnInitialized` and never cleared, so a panel that starts offline stays offline
    /// until it is recreated.
    /// </summary>
    private bool _offline;
    /// <summary>
    /// Scale definitions that feed the dialog's scale picker. Clearing this list is what makes
    /// `LoadResults` fetch the definitions again.
    /// </summary>
    private List<AssessmentScaleDefinitionDto> _scales = [];
    private List<AssessmentResultDto> _results = [];
    private bool _isLoading;
    private string? _error;
    /// <summary>
    /// Bound two-way to the `MudDialog` `Visible` parameter, so it also turns false when the dialog
    /// closes itself.
    /// </summary>
    private bool _showAssessmentDialog;
    /// <summary>
    /// Draft being edited in the dialog. It is replaced by `ShowNewAssessment` on each open and
    /// left in place after a save.
    /// </summary>
    private AssessmentResultCreateDto? _newResult;

    /// <summary>
    /// Each branch uses its own range of sequence numbers (0–3, 4–7, 8–18), and the dialog uses
    /// 19–25. This lets Blazor's diff tell the alert, error and table subtrees apart when the state
    /// switches between them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Offline wins over an error, and an error replaces the table entirely. While a load is in
        // progress, the table shows its own loading state instead.
        if (_offline)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Icon", CloudOffIcon);
            builder.AddAttribute(3, "ChildContent", LocalizedText("ConnectionRequiredMessage"));
            builder.CloseComponent();
        }
        else if (_error != null)
        {
            // `_error` holds the raw exception message from the last failed load and stays until a
            // later load succeeds.
            builder.OpenComponent<MudAlert>(4);
            builder.AddComponentParameter(5, "Severity", Severity.Info);
            builder.AddComponentParameter(6, "Dense", true);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(b => b.AddContent(0, _error)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DataTable<AssessmentResultDto>>(8);
            builder.AddComponentParameter(9, "Items", (IEnumerable<AssessmentResultDto>)_results);
            builder.AddComponentParameter(10, "Loading", _isLoading);
            builder.AddComponentParameter(11, "ShowSearch", false);
            builder.AddComponentParameter(12, "CountLabel", L["PatientAssessments"].Value);
            builder.AddComponentParameter(13, "EmptyTitle", L["NoAssessmentsFound"].Value);
            builder.AddComponentParameter(14, "EmptyIcon", AssessmentIcon);
            // The same button fragment is supplied as both the toolbar action and the empty-state
            // action (`EmptyAction`), so a new assessment can be started whether or not rows
            // exist.
            builder.AddAttribute(15, "ToolbarActions", (RenderFragment)AddNewAssessmentButton);
            builder.AddAttribute(16, "HeaderContent", (RenderFragment)(b =>
            {
                AddHeaderCell(b, "Date");
                AddHeaderCell(b, "Scale");
                AddHeaderCell(b, "Category");
                AddHeaderCell(b, "Score");
                AddHeaderCell(b, "Severity");
                AddHeaderCell(b, "Notes");
                AddHeaderCell(b, "Actions");
            }));
            // Builds one row per result. Each cell's `DataLabel` gives MudBlazor a localized
            // caption for the stacked mobile layout.
            builder.AddAttribute(17, "RowTemplate", (RenderFragment<AssessmentResultDto>)(item => b =>
            {
                b.OpenComponent<MudTd>(0);
                b.AddComponentParameter(1, "DataLabel", L["Date"].Value);
                // The "d" format gives the short date pattern of the current culture, so the time
                // part is dropped.
                b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddContent(0, item.AssessmentDate.ToString("d"))));
                b.CloseComponent();

                b.OpenComponent<MudTd>(3);
                b.AddComponentParameter(4, "DataLabel", L["Scale"].Value);
                b.AddAttribute(5, "ChildContent", (RenderFragment)(c => c.AddContent(0, item.ScaleName)));
                b.CloseComponent();

                b.OpenComponent<MudTd>(6);
                b.AddComponentParameter(7, "DataLabel", L["Category"].Value);
                b.AddAttribute(8, "ChildContent", (RenderFragment)(c => c.AddContent(0, item.ScaleCategory)));
                b.CloseComponent();

                b.OpenComponent<MudTd>(9);
                b.AddComponentParameter(10, "DataLabel", L["Score"].Value);
                b.AddAttribute(11, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<MudStack>(0);
                    c.AddComponentParameter(1, "Row", true);
                    c.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
                    c.AddComponentParameter(3, "Spacing", 1);
                    c.AddAttribute(4, "ChildContent", (RenderFragment)(s =>
                    {
                        s.OpenElement(0, "strong");
                        s.AddContent(1, item.TotalScore);
                        s.CloseElement();
                        s.OpenComponent<MudText>(2);
                        s.AddComponentParameter(3, "Typo", Typo.caption);
                        s.AddAttribute(4, "ChildContent", (RenderFragment)(t =>
                        {
                            t.AddContent(0, "/ ");
                            t.AddContent(1, item.MaxScore);
                        }));
                        s.CloseComponent();
                    }));
                    c.CloseComponent();
                    c.OpenComponent<MudProgressLinear>(5);
                    // The divisor is clamped to at least 1 to avoid dividing by zero. For example,
                    // 18 of 27 gives about 66.7, while a `MaxScore` of 0 gives `TotalScore` × 100,
                    // which can exceed 100.
                    c.AddComponentParameter(6, "Value", (double)item.TotalScore / Math.Max(item.MaxScore, 1) * 100d);
                    c.AddComponentParameter(7, "Color", GetScoreColor(item.TotalScore, item.MaxScore));
                    c.AddComponentParameter(8, "Size", Size.Small);
                    c.CloseComponent();
                }));
                b.CloseComponent();

                b.OpenComponent<MudTd>(12);
                b.AddComponentParameter(13, "DataLabel", L["Severity"].Value);
                b.AddAttribute(14, "ChildContent", (RenderFragment)(c =>
                {
                    // Tone comes from matching the label text, and a missing label shows "-" with
                    // a neutral tone.
                    c.OpenComponent<StatusPill>(0);
                    c.AddComponentParameter(1, "Tone", GetSeverityTone(item.SeverityLabel));
                    c.AddComponentParameter(2, "Label", item.SeverityLabel ?? "-");
                    c.CloseComponent();
                }));
                b.CloseComponent();

                b.OpenComponent<MudTd>(15);
                b.AddComponentParameter(16, "DataLabel", L["Notes"].Value);
                b.AddAttribute(17, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<MudText>(0);
                    c.AddComponentParameter(1, "Typo", Typo.body2);
                    c.AddAttribute(2, "ChildContent", (RenderFragment)(t => t.AddContent(0, item.ClinicalNotes ?? "-")));
                    c.CloseComponent();
                }));
                b.CloseComponent();

                b.OpenComponent<MudTd>(18);
                b.AddComponentParameter(19, "DataLabel", L["Actions"].Value);
                b.AddAttribute(20, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<MudIconButton>(0);
                    c.AddComponentParameter(1, "Icon", DeleteIcon);
                    c.AddComponentParameter(2, "Size", Size.Small);
                    c.AddComponentParameter(3, "Color", Color.Error);
                    // The lambda captures this row's `item`, so each button deletes its own result
                    // id.
                    c.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteResult(item.Id)));
                    c.AddAttribute(5, "aria-label", L["Delete"].Value);
                    c.AddAttribute(6, "title", L["Delete"].Value);
                    c.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.AddAttribute(18, "EmptyAction", (RenderFragment)AddNewAssessmentButton);
            builder.CloseComponent();
        }

        // Rendered in every branch, including offline, but it only becomes visible through
        // `ShowNewAssessment`.
        builder.OpenComponent<MudDialog>(19);
        builder.AddComponentParameter(20, "Options", new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true });
        builder.AddComponentParameter(21, "Visible", _showAssessmentDialog);
        // Keeps `_showAssessmentDialog` in step when the dialog closes itself, so the next open is
        // not seen as an unchanged parameter.
        builder.AddComponentParameter(22, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showAssessmentDialog = value));
        builder.AddAttribute(23, "TitleContent", (RenderFragment)(b =>
        {
            b.OpenComponent<MudText>(0);
            b.AddComponentParameter(1, "Typo", Typo.h6);
            b.AddAttribute(2, "ChildContent", LocalizedText("NewAssessment"));
            b.CloseComponent();
        }));
        builder.AddAttribute(24, "DialogContent", (RenderFragment)(b =>
        {
            // Before the first open there is no draft to bind, so the dialog body stays empty.
            if (_newResult == null) return;

            b.OpenComponent<MudSelect<Guid>>(0);
            b.AddComponentParameter(1, "Label", L["SelectScale"].Value);
            b.AddComponentParameter(2, "Variant", Variant.Outlined);
            b.AddComponentParameter(3, "Class", "mb-2");
            b.AddComponentParameter(4, "Value", _newResult.ScaleDefinitionId);
            // Each edit writes straight into the draft DTO. The null-forgiving operator is needed
            // because the callback runs later, outside the null check above.
            b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => _newResult!.ScaleDefinitionId = value));
            b.AddAttribute(6, "ChildContent", (RenderFragment)(items =>
            {
                // Inactive scale definitions are hidden from the picker, although they stay in
                // `_scales`.
                foreach (var s in _scales.Where(x => x.IsActive))
                {
                    items.OpenComponent<MudSelectItem<Guid>>(0);
                    items.AddComponentParameter(1, "Value", s.Id);
                    items.AddAttribute(2, "ChildContent", (RenderFragment)(t =>
                    {
                        t.AddContent(0, s.Name);
                        t.AddContent(1, " (");
                        t.AddContent(2, s.Category);
                        t.AddContent(3, ")");
                    }));
                    items.CloseComponent();
                }
            }));
            b.CloseComponent();

            // `Min` of 0 blocks negative scores in the field. No upper bound against the chosen
            // scale's maximum is applied here.
            b.OpenComponent<MudNumericField<int>>(7);
            b.AddComponentParameter(8, "Label", L["TotalScore"].Value);
            b.AddComponentParameter(9, "Variant", Variant.Outlined);
            b.AddComponentParameter(10, "Class", "mb-2");
            b.AddComponentParameter(11, "Min", 0);
            b.AddComponentParameter(12, "Value", _newResult.TotalScore);
            b.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _newResult!.TotalScore = value));
            b.CloseComponent();

            b.OpenComponent<MudTextField<string>>(14);
            b.AddComponentParameter(15, "Label", L["SeverityLabel"].Value);
            b.AddComponentParameter(16, "Variant", Variant.Outlined);
            b.AddComponentParameter(17, "Class", "mb-2");
            b.AddComponentParameter(18, "HelperText", L["SeverityLabelHint"].Value);
            b.AddComponentParameter(19, "Value", _newResult.SeverityLabel);
            b.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newResult!.SeverityLabel = value));
            b.CloseComponent();

            // Free text sent to the service as-is; the dialog does not parse or validate it.
            b.OpenComponent<MudTextField<string>>(21);
            b.AddComponentParameter(22, "Label", L["AnswersJSON"].Value);
            b.AddComponentParameter(23, "Lines", 4);
            b.AddComponentParameter(24, "Variant", Variant.Outlined);
            b.AddComponentParameter(25, "Class", "mb-2");
            b.AddComponentParameter(26, "Value", _newResult.AnswersJson);
            b.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newResult!.AnswersJson = value));
            b.CloseComponent();

            b.OpenComponent<MudTextField<string>>(28);
            b.AddComponentParameter(29, "Label", L["ClinicalNotes"].Value);
            b.AddComponentParameter(30, "Lines", 3);
            b.AddComponentParameter(31, "Variant", Variant.Outlined);
            b.AddComponentParameter(32, "Value", _newResult.ClinicalNotes);
            b.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newResult!.ClinicalNotes = value));
            b.CloseComponent();
        }));
        builder.AddAttribute(25, "DialogActions", (RenderFragment)(b =>
        {
            b.OpenComponent<MudButton>(0);
            b.AddComponentParameter(1, "Variant", Variant.Text);
            // Cancel only hides the dialog and keeps the draft in memory. The next open replaces
            // it anyway.
            b.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showAssessmentDialog = false));
            b.AddAttribute(3, "ChildContent", LocalizedText("Cancel"));
            b.CloseComponent();

            b.OpenComponent<MudButton>(4);
            b.AddComponentParameter(5, "Color", Color.Primary);
            b.AddComponentParameter(6, "Variant", Variant.Filled);
            // The dialog stays open when saving fails, so the user can correct the entry.
            b.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAssessment));
            b.AddAttribute(8, "ChildContent", LocalizedText("Save"));
            b.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns a fragment that looks up the localized string when it renders, not when it is
    /// created.
    /// </summary>
    private RenderFragment LocalizedText(string key) => b => b.AddContent(0, L[key].Value);

    /// <summary>
    /// Sequence numbers restart at 0 on each call, which is valid because every header cell is its
    /// own component frame.
    /// </summary>
    private void AddHeaderCell(RenderTreeBuilder builder, string key)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", LocalizedText(key));
        builder.CloseComponent();
    }

    /// <summary>
    /// Used as a method-group `RenderFragment`, so one definition serves both table slots.
    /// </summary>
    private void AddNewAssessmentButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNewAssessment));
        builder.AddAttribute(5, "ChildContent", LocalizedText("NewAssessment"));
        builder.CloseComponent();
    }

    /// <summary>
    /// `_offline` becomes true only in hybrid hosting when a connectivity service is registered and
    /// reports no network. If the service is missing, or the host is not hybrid, the panel counts
    /// as online.
    /// </summary>
    protected override void OnInitialized()
    {
        _offline = HostMode.IsHybrid &&
            Services.GetService<ValmeRex.Sync.Client.Abstractions.IClientConnectivity>() is { HasNetwork: false };
    }

    /// <summary>
    /// Runs after every parameter set, but it loads only when the patient differs from the last one
    /// requested and the panel is not offline.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // `_loadedFor` is updated before the await, so a second parameter set for the same patient
        // during a load does not start a duplicate load.
        if (_offline || PatientId == _loadedFor) return;
        _loadedFor = PatientId;
        _results = []; // render neutral: the DataTable loading slot, not "no results"
        await LoadResults();
    }

    /// <summary>
    /// Public hook for a parent to refresh both results and scale definitions. `StateHasChanged` is
    /// needed because this call does not come from a UI event of this component.
    /// </summary>
    public async Task ReloadAsync()
    {
        if (_offline) return;
        _scales = []; // force scale reload too; a newly added scale must appear in the dialog
        await LoadResults();
        StateHasChanged();
    }

    /// <summary>
    /// Shared by the initial load, `ReloadAsync`, and the save and delete paths. It always ends
    /// with `_isLoading` false and either fresh results with `_error` cleared, or an empty list
    /// with `_error` set.
    /// </summary>
    private async Task LoadResults()
    {
        _isLoading = true;
        try
        {
            // Definitions are fetched only when the cache is empty, so switching patients reuses
            // the scales already loaded.
            if (_scales.Count == 0)
            {
                var s = await Gate.RunAsync(() => AssessmentService.GetScaleDefinitionsAsync());
                _scales = s.Response?.ToList() ?? [];
            }
            // A null `Response` becomes an empty list, which the table shows as its empty state,
            // not as an error.
            var result = await Gate.RunAsync(() => AssessmentService.GetResultsByPatientAsync(PatientId));
            _results = result.Response?.ToList() ?? [];
            _error = null;
        }
        catch (Exception ex)
        {
            // Any exception from either call lands here, including a failure on the scale fetch,
            // which skips the results fetch.
            _error = ex.Message;
            _results = [];
        }
        finally
        {
            // Runs in `finally` so the table never stays stuck in its loading state after a
            // failure.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Starts a fresh draft for the current patient, which drops any values left from an earlier
    /// cancelled or saved entry.
    /// </summary>
    private void ShowNewAssessment()
    {
        // `ScaleDefinitionId` keeps its default until the user picks a scale. `AnswersJson` starts
        // as an empty JSON object.
        _newResult = new AssessmentResultCreateDto
        {
            PatientId = PatientId,
            AnswersJson = "{}"
        };
        _showAssessmentDialog = true;
    }

    /// <summary>
    /// Calls the service directly, not through `Gate`. Only a valid result closes the dialog and
    /// reloads the list.
    /// </summary>
    private async Task SaveAssessment()
    {
        if (_newResult == null) return;

        try
        {
            var result = await AssessmentService.CreateResultAsync(_newResult);
            // A valid result reloads the results only. The scale cache is kept.
            if (result.Valid)
            {
                Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
                _showAssessmentDialog = false;
                await LoadResults();
            }
            else
            {
                // Service-side validation failures show as an error snackbar, and the dialog stays
                // open with the draft intact.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Asks for confirmation first, then deletes and reloads on success. Failures are reported
    /// through the snackbar and leave the list as it was.
    /// </summary>
    private async Task DeleteResult(Guid id)
    {
        var confirm = await DialogService.ShowMessageBoxAsync(L["Confirm"], L["DeleteConfirmation"],
            L["Yes"], L["No"]);
        // The message box returns a nullable bool, so a dismissed box (null) is treated the same
        // as "No".
        if (confirm != true) return;

        try
        {
            var result = await AssessmentService.DeleteResultAsync(id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                await LoadResults();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Buckets the score fraction into four colors, with lower fractions getting calmer colors. For
    /// example, 5/20 = 0.25 falls in the second bucket, so it gets `Info`. A `maxScore` of 0 or
    /// less counts as 0, which gives `Success`.
    /// </summary>
    private static Color GetScoreColor(int score, int maxScore)
    {
        // Unlike the progress value, this guard maps a zero or negative max to 0 instead of
        // clamping the divisor to 1.
        var percentage = maxScore > 0 ? (double)score / maxScore : 0;
        return percentage switch
        {
            < 0.25 => Color.Success,
            < 0.50 => Color.Info,
            < 0.75 => Color.Warning,
            _ => Color.Error,
        };
    }

    /// <summary>
    /// Matches the free-text severity label without regard to case. For example, "Moderately
    /// Severe" lowercases to "moderately severe" and maps to `Danger`.
    /// </summary>
    private static StatusTone GetSeverityTone(string? severity)
    {
        // A null label makes the whole switch input null, which falls to the `Neutral` default, as
        // does any unrecognized text.
        return severity?.ToLowerInvariant() switch
        {
            "minimal" or "none" => StatusTone.Success,
            "mild" => StatusTone.Info,
            "moderate" => StatusTone.Warning,
            "moderately severe" or "severe" => StatusTone.Danger,
            _ => StatusTone.Neutral,
        };
    }
}
