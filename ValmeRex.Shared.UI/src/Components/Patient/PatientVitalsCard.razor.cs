/*
 * Renders a patient's examination history as a card whose body is chosen by state: a progress bar
 * while loading, an alert on error, a text when nothing is left to show, or else the table.
 * OnParametersSetAsync fills _visits, either from the Examinations parameter or by calling the
 * examination service through the circuit gate, and Show filters and sorts them. BuildRenderTree,
 * BuildContent and BuildTable only read that state: _visits, _loading, _error and _showAll.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Patient;

/// <summary>
/// The patient-file "Vital Signs" card: a table of the recorded examinations,
/// each cell flagged (error palette colour) when the value is outside its
/// range. Fetches the examinations by itself unless a history is passed in
/// through <see cref="Examinations"/>.
/// </summary>
public class PatientVitalsCard : ComponentBase
{
    /// <summary>Rows shown before "view all" is clicked.</summary>
    private const int CollapsedCount = 5;

    /// <summary>
    /// Used only when Examinations is null; it is then the key that decides whether a new fetch is
    /// needed.
    /// </summary>
    [Parameter, EditorRequired] public Guid PatientId { get; set; }
    /// <summary>
    /// When non-null this wins over fetching. A change is noticed by reference only, so changing
    /// the items of the same collection instance does not refresh the table.
    /// </summary>
    [Parameter] public IEnumerable<ExaminationDto>? Examinations { get; set; }
    [Parameter] public string? Class { get; set; }
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private CircuitDataGate Gate { get; set; } = null!;
    [Inject] private IExaminationService ExaminationService { get; set; } = null!;

    /// <summary>
    /// The Examinations instance last passed to Show, kept for the reference comparison in
    /// OnParametersSetAsync.
    /// </summary>
    private IEnumerable<ExaminationDto>? _shownExaminations;
    /// <summary>
    /// Filtered, newest-first rows that all three render methods read.
    /// </summary>
    private List<ExaminationDto> _visits = new();
    /// <summary>
    /// Patient whose examinations were last requested. It is set before the fetch, so a failed
    /// fetch is not retried for the same patient.
    /// </summary>
    private Guid _loadedFor;
    private bool _loading;
    /// <summary>
    /// Set only by the view-all button; nothing here sets it back, so the table stays expanded
    /// across later parameter changes.
    /// </summary>
    private bool _showAll;
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Class", Class);
        // Sequence numbers are fixed literals so the renderer's diff can match frames between
        // renders.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(3);
            card.AddAttribute(4, "CardHeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(5);
                header.AddComponentParameter(6, "Typo", Typo.h6);
                header.AddAttribute(7, "ChildContent", (RenderFragment)(title => title.AddContent(8, L["VitalSigns"].Value)));
                header.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<MudCardContent>(10);
            card.AddAttribute(11, "ChildContent", (RenderFragment)BuildContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder content)
    {
        // Order matters: loading hides any earlier error or rows, and an error hides the
        // empty-state text.
        if (_loading)
        {
            content.OpenComponent<MudProgressLinear>(12);
            content.AddComponentParameter(13, "Color", Color.Primary);
            content.AddComponentParameter(14, "Indeterminate", true);
            content.CloseComponent();
            return;
        }
        if (_error != null)
        {
            content.OpenComponent<MudAlert>(15);
            content.AddComponentParameter(16, "Severity", Severity.Info);
            content.AddComponentParameter(17, "Dense", true);
            content.AddAttribute(18, "ChildContent", (RenderFragment)(alert => alert.AddContent(19, _error)));
            content.CloseComponent();
            return;
        }
        if (_visits.Count == 0)
        {
            content.OpenComponent<MudText>(20);
            content.AddComponentParameter(21, "Typo", Typo.body2);
            content.AddComponentParameter(22, "Color", Color.Secondary);
            content.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, L["NoVitalSignsRecorded"].Value)));
            content.CloseComponent();
            return;
        }

        content.OpenComponent<MudSimpleTable>(25);
        content.AddComponentParameter(26, "Dense", true);
        content.AddComponentParameter(27, "Hover", true);
        content.AddComponentParameter(28, "Style", "overflow-x:auto;");
        content.AddAttribute(29, "ChildContent", (RenderFragment)BuildTable);
        content.CloseComponent();

        // With 8 visits the table shows 5 rows and the button reads "View all (8)". With 5 or
        // fewer rows there is no button.
        if (!_showAll && _visits.Count > CollapsedCount)
        {
            content.OpenComponent<MudButton>(81);
            content.AddComponentParameter(82, "Variant", Variant.Text);
            content.AddComponentParameter(83, "Color", Color.Primary);
            content.AddComponentParameter(84, "Size", Size.Small);
            content.AddComponentParameter(85, "Class", "mt-2");
            // Creating the callback with this as receiver makes the component re-render after the
            // click, so BuildTable then takes every row.
            content.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showAll = true));
            content.AddAttribute(87, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(88, L["ViewAll"].Value);
                button.AddContent(89, " (");
                button.AddContent(90, _visits.Count);
                button.AddContent(91, ")");
            }));
            content.CloseComponent();
        }
    }

    private void BuildTable(RenderTreeBuilder table)
    {
        table.OpenElement(30, "thead");
        table.OpenElement(31, "tr");
        HeaderCell(table, 32, "Date");
        HeaderCell(table, 35, "BloodPressure");
        HeaderCell(table, 38, "HeartRate");
        HeaderCell(table, 41, "Temperature");
        HeaderCell(table, 44, "RespiratoryRate");
        HeaderCell(table, 47, "OxygenSaturation");
        HeaderCell(table, 50, "Weight");
        table.CloseElement();
        table.CloseElement();

        table.OpenElement(53, "tbody");
        // Take keeps the newest five, because Show already sorted by date descending.
        var rows = _showAll ? _visits : _visits.Take(CollapsedCount);
        foreach (var visit in rows)
        {
            // Each row reuses the same sequence numbers and sets no key, so rows are diffed by
            // position.
            table.OpenElement(54, "tr");

            table.OpenElement(55, "td");
            table.AddAttribute(56, "style", "white-space:nowrap;");
            table.AddContent(57, visit.Date.ToString("dd/MM/yyyy"));
            table.CloseElement();

            table.OpenElement(59, "td");
            // The flag comes from VitalSignLimits on both numbers. The text appears if either is
            // positive, so 120 over 0 shows "120/0".
            table.AddAttribute(60, "style", Flag(VitalSignLimits.IsBloodPressureAbnormal(visit.BloodPressureHigh, visit.BloodPressureLow)));
            table.AddContent(61, visit.BloodPressureHigh > 0 || visit.BloodPressureLow > 0
                ? $"{visit.BloodPressureHigh:0}/{visit.BloodPressureLow:0}"
                : "");
            table.CloseElement();

            table.OpenElement(63, "td");
            table.AddAttribute(64, "style", Flag(VitalSignLimits.IsHeartRateAbnormal(visit.HeartRate)));
            // Value leaves the cell empty for zero or negative readings. Whether such a cell is
            // also coloured depends on VitalSignLimits.
            table.AddContent(65, Value(visit.HeartRate, "0"));
            table.CloseElement();

            table.OpenElement(67, "td");
            table.AddAttribute(68, "style", Flag(VitalSignLimits.IsTemperatureAbnormal(visit.Temperature)));
            table.AddContent(69, Value(visit.Temperature, "0.0"));
            table.CloseElement();

            table.OpenElement(71, "td");
            table.AddAttribute(72, "style", Flag(VitalSignLimits.IsRespiratoryRateAbnormal(visit.RespiratoryRate)));
            table.AddContent(73, Value(visit.RespiratoryRate, "0"));
            table.CloseElement();

            table.OpenElement(75, "td");
            table.AddAttribute(76, "style", Flag(VitalSignLimits.IsSpO2Abnormal(visit.SpO2)));
            table.AddContent(77, Value(visit.SpO2, "0"));
            table.CloseElement();

            // Weight is shown but never flagged.
            table.OpenElement(79, "td");
            table.AddContent(80, Value(visit.Weight, "0.0"));
            table.CloseElement();

            table.CloseElement();
        }
        table.CloseElement();
    }

    /// <summary>
    /// Uses both sequence and sequence + 1. That is why callers pass 32, 35, 38 and so on, leaving
    /// a gap of three.
    /// </summary>
    private void HeaderCell(RenderTreeBuilder table, int sequence, string key)
    {
        table.OpenElement(sequence, "th");
        table.AddContent(sequence + 1, L[key].Value);
        table.CloseElement();
    }

    /// <summary>
    /// A passed-in history skips the service entirely. Otherwise a fetch happens only when
    /// PatientId differs from the last requested one.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Examinations != null)
        {
            if (!ReferenceEquals(Examinations, _shownExaminations))
            {
                _shownExaminations = Examinations;
                Show(Examinations);
            }
            return;
        }
        if (PatientId == _loadedFor) return;
        _loadedFor = PatientId;

        // After the first await inside the gate the framework renders, so the progress bar shows
        // while the call is pending. The finally block clears it on every path.
        _loading = true;
        try
        {
            var result = await Gate.RunAsync(() => ExaminationService.GetExaminationsByPatientAsync(PatientId));
            // An invalid result yields its error message and no rows. A valid one clears any
            // earlier error, and a null response becomes an empty list.
            _error = result.Valid ? null : result.GetErrorMessage();
            Show(result.Valid ? result.Response ?? Array.Empty<ExaminationDto>() : Array.Empty<ExaminationDto>());
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            // An exception shows its message, and the rows are emptied so no rows from an earlier
            // patient stay visible.
            _visits = new List<ExaminationDto>();
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Drops examinations whose seven readings are all zero or below, so they don't show as blank
    /// rows, then sorts newest first.
    /// </summary>
    private void Show(IEnumerable<ExaminationDto> examinations) =>
        _visits = examinations.Where(e => e.BloodPressureHigh > 0 || e.BloodPressureLow > 0 ||
                e.HeartRate > 0 || e.Temperature > 0 || e.RespiratoryRate > 0 || e.SpO2 > 0 || e.Weight > 0)
            .OrderByDescending(e => e.Date).ToList();

    /// <summary>
    /// Formats with the current culture, so 36.6 with "0.0" may appear as "36,6". Zero or negative
    /// values give "".
    /// </summary>
    private static string Value(double value, string format) => value > 0 ? value.ToString(format) : string.Empty;
    /// <summary>
    /// Returns an inline style using MudBlazor's error palette variable and bold text, or an empty
    /// style for normal values.
    /// </summary>
    private static string Flag(bool abnormal) => abnormal ? "color:var(--mud-palette-error);font-weight:600;" : string.Empty;
}
