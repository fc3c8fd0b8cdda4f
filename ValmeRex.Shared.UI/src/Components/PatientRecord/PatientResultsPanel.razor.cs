/*
 * Shows one patient's investigation results as a filterable table, or a notice instead when the
 * hybrid host has no network or the load fails. Results are fetched once per distinct PatientId in
 * OnParametersSetAsync through the data gate and the order-result service, then kept in _results.
 * Kind chips, the abnormal switch and the table search each write one field, and Filtered
 * recomputes the visible rows from those fields on every render. BuildRenderTree assembles the
 * page by hand, with helper methods that each wrap their output in a region.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.PatientRecord;

/// <summary>
/// Findings belonging to the patient, with an
/// <c>All / Lab / Imaging</c> chooser and an abnormal-only switch. Loads
/// the results once per patient, filters client-side.
/// </summary>
public class PatientResultsPanel : ComponentBase
{
    /// <summary>
    /// Markup passed as the alert Icon only in the offline branch of BuildRenderTree.
    /// </summary>
    private const string OfflineIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.35 10.04C18.67 6.59 15.64 4 12 4c-1.48 0-2.85.43-4.01 1.17l1.46 1.46C10.21 6.23 11.08 6 12 6c3.04 0 5.5 2.46 5.5 5.5v.5H19c1.66 0 3 1.34 3 3 0 1.13-.64 2.11-1.56 2.62l1.45 1.45C23.16 18.16 24 16.68 24 15c0-2.64-2.05-4.78-4.65-4.96zM3 5.27l2.75 2.74C2.56 8.15 0 10.77 0 14c0 3.31 2.69 6 6 6h11.73l2 2L21 20.73 4.27 4 3 5.27zM7.73 10l8 8H6c-2.21 0-4-1.79-4-4s1.79-4 4-4h1.73z\"/>";

    /// <summary>
    /// Markup handed to the DataTable as its EmptyIcon.
    /// </summary>
    private const string EmptyResultsIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M13,11.33L18,18H6l5-6.67V6h2 M15.96,4H8.04C7.62,4,7.39,4.48,7.65,4.81L9,6.5v4.17L3.2,18.4C2.71,19.06,3.18,20,4,20h16 c0.82,0,1.29-0.94,0.8-1.6L15,10.67V6.5l1.35-1.69C16.61,4.48,16.38,4,15.96,4L15.96,4z\"/></g>";

    [Parameter] public Guid PatientId { get; set; }

    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private CircuitDataGate Gate { get; set; } = null!;
    [Inject] private IOrderResultService OrderResults { get; set; } = null!;

    /// <summary>
    /// Offline is decided once per component instance, before the first parameter set, so
    /// OnParametersSetAsync can skip the fetch. It is true only on a hybrid host that has
    /// registered an IClientConnectivity reporting no network; with no such service registered, the
    /// panel stays online.
    /// </summary>
    protected override void OnInitialized()
    {
        _offline = HostMode.IsHybrid
            && Services.GetService<IClientConnectivity>() is { HasNetwork: false };
    }

    /// <summary>
    /// Full unfiltered result set for _loadedFor; it is replaced on every load, and set to empty on
    /// failure.
    /// </summary>
    private List<PatientResultDto> _results = new();
    /// <summary>
    /// Id of the patient last fetched, compared with PatientId to avoid refetching on unrelated
    /// parameter updates.
    /// </summary>
    private Guid? _loadedFor;
    private bool _loading;
    private bool _offline;
    private string? _error;
    private string _search = string.Empty;
    /// <summary>
    /// Either "all" or an InvestigationKind name, matched against r.Kind.ToString() in Filtered.
    /// </summary>
    private string _kind = "all";
    private bool _abnormalOnly;

    /// <summary>
    /// Deferred query rebuilt on each access, combining three conditions with AND. For example,
    /// with _kind "Lab", _abnormalOnly true and _search "hb", a row passes only if it is a Lab
    /// result, is flagged abnormal, and has "hb" in its name or category (case-insensitive, current
    /// culture) or in its order number (ordinal, case-insensitive). A blank search skips the text
    /// test, and a null Category counts as no match.
    /// </summary>
    private IEnumerable<PatientResultDto> Filtered =>
        _results.Where(r =>
            (_kind is null or "all" || r.Kind.ToString() == _kind)
            && (!_abnormalOnly || r.IsAbnormal)
            && (string.IsNullOrWhiteSpace(_search)
                || r.Name.Contains(_search, StringComparison.CurrentCultureIgnoreCase)
                || (r.Category?.Contains(_search, StringComparison.CurrentCultureIgnoreCase) ?? false)
                || r.OrderNumber.Contains(_search, StringComparison.OrdinalIgnoreCase)));

    protected override async Task OnParametersSetAsync()
    {
        // _loadedFor is assigned before the awaited call, so a failed load for the same PatientId
        // is not attempted again; only a change of patient starts a new fetch.
        if (_offline || PatientId == _loadedFor) return;
        _loadedFor = PatientId;

        // The first render during the await sees _loading true, so the table shows its loading
        // state.
        _loading = true;
        try
        {
            var result = await Gate.RunAsync(() => OrderResults.GetPatientResultsAsync(PatientId));
            // An invalid response, or a valid one with a null Response, both leave an empty list;
            // only the invalid case sets _error.
            _results = result.Valid ? result.Response ?? new() : new();
            _error = result.Valid ? null : L.ServerMessage(result.GetErrorMessage());
        }
        catch (Exception ex)
        {
            _results = new();
            // The exception text is shown in the error alert, which takes priority over the table
            // in BuildRenderTree.
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Maps a result's abnormal flag to a pill label: "H" gives FlagHigh, "L" gives FlagLow, and
    /// any other value, including null, gives the generic AbnormalResult text.
    /// </summary>
    private string FlagLabel(string? flag) => flag switch
    {
        "H" => L["FlagHigh"],
        "L" => L["FlagLow"],
        _ => L["AbnormalResult"],
    };

    /// <summary>
    /// Renders exactly one of three states, checked in order: offline notice, error alert, or the
    /// results table.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_offline)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Icon", OfflineIcon);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L["ConnectionRequiredMessage"].Value)));
            builder.CloseComponent();
            return;
        }

        if (_error != null)
        {
            builder.OpenComponent<MudAlert>(4);
            builder.AddComponentParameter(5, "Severity", Severity.Info);
            builder.AddComponentParameter(6, "Dense", true);
            builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, _error)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<DataTable<PatientResultDto>>(8);
        // Filtered is evaluated here on each render, so any filter change followed by a rerender
        // updates the rows shown.
        builder.AddComponentParameter(9, "Items", Filtered);
        builder.AddComponentParameter(10, "Loading", _loading);
        builder.AddComponentParameter(11, "SearchTerm", _search);
        // Callbacks created with this as receiver make the component rerender after the field is
        // set, which refreshes Filtered.
        builder.AddComponentParameter(12, "SearchTermChanged", EventCallback.Factory.Create<string>(this, term => _search = term));
        builder.AddComponentParameter(13, "SearchPlaceholder", L["SearchResults"].Value);
        builder.AddComponentParameter(14, "CountLabel", L["Results"].Value);
        builder.AddComponentParameter(15, "EmptyTitle", L["NoResultsYet"].Value);
        builder.AddComponentParameter(16, "EmptySubtitle", L["NoResultsYetHint"].Value);
        builder.AddComponentParameter(17, "EmptyIcon", EmptyResultsIcon);
        builder.AddComponentParameter(18, "SkeletonAction", false);
        builder.AddComponentParameter(19, "Filters", (RenderFragment)RenderFilters);
        builder.AddComponentParameter(20, "HeaderContent", (RenderFragment)RenderHeader);
        builder.AddComponentParameter(21, "RowTemplate", (RenderFragment<PatientResultDto>)RenderRow);
        builder.CloseComponent();
    }

    /// <summary>
    /// Kind chooser and abnormal-only switch, rendered into the table's Filters slot.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudChipSet<string>>(0);
        builder.AddComponentParameter(1, "SelectionMode", SelectionMode.SingleSelection);
        builder.AddComponentParameter(2, "Mandatory", "true");
        builder.AddComponentParameter(3, "CheckMark", false);
        builder.AddComponentParameter(4, "Size", Size.Small);
        builder.AddComponentParameter(5, "SelectedValue", _kind);
        builder.AddComponentParameter(6, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, value => _kind = value));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(chips =>
        {
            // The "all" chip is the only one marked Default; its value matches _kind's initial
            // value, and Filtered treats it as no kind restriction.
            RenderKindChip(chips, 0, "all", L["AllFilter"], isDefault: true);
            RenderKindChip(chips, 1, "Lab", L["InvestigationKind.Lab"], isDefault: false);
            RenderKindChip(chips, 2, "Imaging", L["InvestigationKind.Imaging"], isDefault: false);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(8);
        builder.AddComponentParameter(9, "Color", Color.Error);
        builder.AddComponentParameter(10, "Label", L["AbnormalOnly"].Value);
        builder.AddComponentParameter(11, "Value", _abnormalOnly);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _abnormalOnly = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// The region gives each chip its own sequence-number space, so calling this method repeatedly
    /// with the same inner numbers stays consistent for diffing.
    /// </summary>
    private static void RenderKindChip(RenderTreeBuilder builder, int sequence, string value, string label, bool isDefault)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Value", value);
        if (isDefault)
        {
            // Default is only emitted for the default chip; the others leave the parameter unset
            // rather than passing false.
            builder.AddComponentParameter(2, "Default", (bool?)true);
        }
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "SelectedColor", Color.Primary);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// These keys match the DataLabel keys used by RenderRow's cells, so the header text and the
    /// per-cell labels stay the same.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        RenderHeaderCell(builder, 0, "Date");
        RenderHeaderCell(builder, 1, "Investigation");
        RenderHeaderCell(builder, 2, "Result");
        RenderHeaderCell(builder, 3, "NormalRange");
        RenderHeaderCell(builder, 4, "OrderNumber");
    }

    private void RenderHeaderCell(RenderTreeBuilder builder, int sequence, string labelKey)
    {
        // The localized string is captured outside the fragment, so the lookup happens when the
        // header is built.
        string label = L[labelKey];
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The DataTable calls this with each filtered item as context to produce one row of five
    /// cells, in the same order as RenderHeader.
    /// </summary>
    private RenderFragment RenderRow(PatientResultDto context) => builder =>
    {
        RenderCell(builder, 0, "Date", cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "ds-tabular");
            // Converts the stored date to clinic time through the session before formatting it as
            // day/month/four-digit year.
            cell.AddContent(2, Session.ToClinicTime(context.Date).ToString("dd/MM/yyyy"));
            cell.CloseElement();
        });

        RenderCell(builder, 1, "Investigation", cell =>
        {
            cell.OpenElement(0, "div");
            cell.AddAttribute(1, "class", "patient-results__name");
            cell.AddContent(2, context.Name);
            cell.CloseElement();
            cell.OpenElement(3, "div");
            cell.AddAttribute(4, "class", "patient-results__meta");
            // Any kind other than Imaging is labelled as Lab. The category is appended after a
            // separator only when it is not blank.
            cell.AddContent(5, L[context.Kind == InvestigationKind.Imaging ? "InvestigationKind.Imaging" : "InvestigationKind.Lab"].Value);
            cell.AddContent(6, string.IsNullOrWhiteSpace(context.Category) ? "" : " · " + context.Category);
            cell.CloseElement();
        });

        RenderCell(builder, 2, "Result", cell => RenderResult(cell, context));

        RenderCell(builder, 3, "NormalRange", cell =>
        {
            // bdi with dir="ltr" keeps ranges such as numbers and dashes left-to-right inside a
            // right-to-left page; an empty range shows a dash instead.
            if (!string.IsNullOrWhiteSpace(context.ReferenceRange))
            {
                cell.OpenElement(0, "bdi");
                cell.AddAttribute(1, "dir", "ltr");
                cell.AddContent(2, context.ReferenceRange);
                cell.CloseElement();
                return;
            }
            cell.AddMarkupContent(3, "<span>—</span>");
        });

        RenderCell(builder, 4, "OrderNumber", cell =>
        {
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "ds-mono");
            cell.OpenElement(2, "bdi");
            cell.AddAttribute(3, "dir", "ltr");
            cell.AddContent(4, context.OrderNumber);
            cell.CloseElement();
            cell.CloseElement();
        });
    };

    /// <summary>
    /// Wraps one cell in its own region and MudTd; DataLabel is the text MudBlazor shows beside the
    /// cell when the table stacks on narrow screens.
    /// </summary>
    private void RenderCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lab results render as a value with an optional unit and an abnormal pill; every other kind
    /// renders as report text with optional collapsible details. The two branches use distinct
    /// sequence numbers because both share this builder.
    /// </summary>
    private void RenderResult(RenderTreeBuilder builder, PatientResultDto context)
    {
        if (context.Kind == InvestigationKind.Lab)
        {
            builder.OpenElement(0, "span");
            // The "abnormal" class is added only for flagged results, and leaves a trailing space
            // otherwise.
            builder.AddAttribute(1, "class", "patient-results__value " + (context.IsAbnormal ? "abnormal" : ""));
            builder.OpenElement(2, "bdi");
            builder.AddAttribute(3, "dir", "ltr");
            builder.AddContent(4, context.Result);
            // The unit is separated by one space and omitted when blank; for example, a result
            // "5.2" with unit "mmol/L" renders "5.2 mmol/L".
            builder.AddContent(5, string.IsNullOrWhiteSpace(context.Unit) ? "" : " " + context.Unit);
            builder.CloseElement();
            builder.CloseElement();

            // The flag pill appears only when IsAbnormal is true, and its text comes from
            // FlagLabel.
            if (context.IsAbnormal)
            {
                builder.OpenComponent<StatusPill>(6);
                builder.AddComponentParameter(7, "Tone", StatusTone.Danger);
                builder.AddComponentParameter(8, "Label", FlagLabel(context.AbnormalFlag));
                builder.AddComponentParameter(9, "PillSize", StatusSize.Small);
                builder.AddComponentParameter(10, "CssClass", "ms-1");
                builder.CloseComponent();
            }
            return;
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "patient-results__report");
        builder.AddContent(13, context.Result);
        builder.CloseElement();

        // A native details/summary element keeps long findings collapsed until opened, and is
        // omitted when Details is blank.
        if (!string.IsNullOrWhiteSpace(context.Details))
        {
            builder.OpenElement(14, "details");
            builder.AddAttribute(15, "class", "patient-results__details");
            builder.OpenElement(16, "summary");
            builder.AddContent(17, L["Findings"].Value);
            builder.CloseElement();
            builder.OpenElement(18, "div");
            builder.AddContent(19, context.Details);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
