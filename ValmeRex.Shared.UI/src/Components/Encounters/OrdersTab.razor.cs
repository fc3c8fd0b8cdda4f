// OrdersTab partial: investigation status, order search, and priority logic.
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Encounters;

/// <summary>
/// OrdersTab — Order entry (Laboratory & Imaging). Investigation search and creation.
/// </summary>
public partial class OrdersTab : ComponentBase
{
    /// <summary>
    /// Used only to look up IClientConnectivity on demand, because that service may not be
    /// registered; GetService returns null in that case instead of throwing.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    [Inject] private IOrderResultService OrderResults { get; set; } = null!;
    [Inject] private ILookupService LookupService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    /// <summary>The dto parameter.</summary>
    [Parameter] public ExaminationCreateUpdateDto Dto { get; set; } = new();

    // Search state
    private string _orderSearch = string.Empty;
    /// <summary>
    /// Current dropdown matches, capped at ten by OnOrderSearchChanged.
    /// </summary>
    private List<MedicalInvestigationDto> _orderResults = new();
    private List<MedicalInvestigationDto> _commonInvestigations = new();
    private bool _orderOpen;
    /// <summary>
    /// Position of the highlighted dropdown row, reset to 0 on each new result set and moved by the
    /// arrow keys.
    /// </summary>
    private int _activeIndex;
    /// <summary>
    /// Investigation details by Id, filled from the common list, ids resolved at startup, search
    /// results and added items, so attached orders can show names.
    /// </summary>
    private Dictionary<Guid, MedicalInvestigationDto> _investigationCache = new();

    /// <summary>Status per attached order (by investigation), keyed for
    /// fast lookup while rendering. Loaded when the parameters are set.</summary>
    private Dictionary<Guid, VisitOrderStatusDto> _statuses = new();
    /// <summary>
    /// Examination Id the current _statuses were loaded for; together with _statusesLoaded it
    /// decides whether a reload is needed.
    /// </summary>
    private Guid? _statusesFor;
    private bool _statusesLoaded;
    private bool _loadingStatuses;
    /// <summary>
    /// Worked out again on every parameter set, before the status refresh reads it.
    /// </summary>
    private bool _offline;

    protected override async Task OnParametersSetAsync()
    {
        // Offline only in hybrid mode when a connectivity service exists and reports no network;
        // without that service the tab counts as online.
        _offline = HostMode.IsHybrid
            && Services.GetService<IClientConnectivity>() is { } conn
            && !conn.HasNetwork;
        // Reloads on the first parameter set and whenever Dto.Id changes, for example when another
        // examination is shown; other parameter updates keep the loaded statuses.
        if (!_statusesLoaded || Dto.Id != _statusesFor)
            await RefreshStatusesAsync();
    }

    private async Task RefreshStatusesAsync()
    {
        // Marked before the await, so a parameter set arriving mid-fetch for the same Id does not
        // start a second load.
        _statusesLoaded = true;
        _statusesFor = Dto.Id;
        // A Dto with no Id, or offline mode, has no server statuses to fetch, so the map is
        // emptied.
        if (Dto.Id is not { } examinationId || _offline)
        {
            _statuses = new();
            return;
        }
        _loadingStatuses = true;
        try
        {
            var result = await OrderResults.GetVisitOrdersAsync(examinationId);
            // The Id check drops a reply that arrives after Dto has switched examinations;
            // duplicate statuses for one investigation keep only the first.
            if (result.Valid && result.Response is not null && Dto.Id == examinationId)
                _statuses = result.Response
                    .GroupBy(s => s.InvestigationId)
                    .ToDictionary(g => g.Key, g => g.First());
        }
        catch (Exception)
        {
            // Any failure leaves no statuses, so each order is judged by its own Result field in
            // CanRemove.
            _statuses = new();
        }
        finally
        {
            // Cleared on success, failure and a discarded reply alike.
            _loadingStatuses = false;
        }
    }

    /// <summary>
    /// Stage-to-tone mapping for the status badge; Placed and any stage not listed fall to "warn".
    /// </summary>
    private static string StageClass(VisitOrderStage stage) => stage switch
    {
        VisitOrderStage.Completed => "ok",
        VisitOrderStage.Reported => "info",
        VisitOrderStage.Scheduled => "brand",
        VisitOrderStage.Cancelled => "outline",
        _ => "warn"
    };

    /// <summary>
    /// "H" and "L" get their own labels; null or any other flag shows the generic abnormal text.
    /// </summary>
    private string FlagLabel(string? flag) => flag switch
    {
        "H" => L["FlagHigh"],
        "L" => L["FlagLow"],
        _ => L["AbnormalResult"]
    };

    /// <summary>Removing is only offered before lab results exist.</summary>
    private static bool CanRemove(VisitOrderStatusDto? status, InvestigationCreateDto order)
        => status is null
            ? string.IsNullOrWhiteSpace(order.Result)
            : status.Stage is VisitOrderStage.Placed or VisitOrderStage.Scheduled
                or VisitOrderStage.Cancelled;

    /// <summary>
    /// Loads the investigation list once; the first four become quick-pick shortcuts and every
    /// entry is cached by Id.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // A null lookup result is treated as an empty list.
        var common = (await LookupService.GetMedicalInvestigationsAsync())?.ToList() ?? new();
        _commonInvestigations = common.Take(4).ToList();
        foreach (var i in common) _investigationCache[i.Id] = i;

        // Orders created on another device arrive with InvestigationId set but
        // no name (only a code is stored), so resolve the ones not already
        // cached from the lookup above — otherwise they'd render as a raw GUID.
        var missing = Dto.Investigations.Select(i => i.InvestigationId)
            .Where(id => !_investigationCache.ContainsKey(id)).ToList();
        // Skips the second lookup when every attached order is already cached.
        if (missing.Count > 0)
        {
            var resolved = await LookupService.GetMedicalInvestigationsByIdsAsync(missing);
            foreach (var i in resolved ?? [])
                _investigationCache[i.Id] = i;
        }
    }

    // Translates the enum to its display label.
    private string KindLabel(MedicalInvestigationDto inv)
        => L[inv.Kind == InvestigationKind.Imaging ? "InvestigationKind.Imaging" : "InvestigationKind.Lab"];

    /// <summary>
    /// Two characters are needed before searching: "a" clears and closes the dropdown, "ab" queries
    /// the lookup service.
    /// </summary>
    private async Task OnOrderSearchChanged(ChangeEventArgs e)
    {
        _orderSearch = e.Value?.ToString() ?? "";
        if (_orderSearch.Length < 2) { _orderResults.Clear(); _orderOpen = false; return; }
        var results = await LookupService.SearchMedicalInvestigationsAsync(_orderSearch);
        // Ignore stale responses from an earlier keystroke.
        if (_orderSearch != (e.Value?.ToString() ?? "")) return;
        _orderResults = results?.Take(10).ToList() ?? new();
        _activeIndex = 0;
        // Cached so a result picked later still resolves to a name.
        foreach (var i in _orderResults) _investigationCache[i.Id] = i;
        // The dropdown opens only when there is at least one match.
        _orderOpen = _orderResults.Count > 0;
        StateHasChanged();
    }

    private void AddInvestigation(MedicalInvestigationDto inv)
    {
        // Adding an investigation already on the order does nothing, so each investigation appears
        // at most once.
        if (Dto.Investigations.Any(i => i.InvestigationId == inv.Id)) return;
        _investigationCache[inv.Id] = inv;
        Dto.Investigations.Add(new InvestigationCreateDto { InvestigationId = inv.Id });
        // Clears the search box and closes the dropdown after a pick.
        _orderSearch = string.Empty;
        _orderResults.Clear();
        _orderOpen = false;
    }

    private void RemoveInvestigation(InvestigationCreateDto inv) => Dto.Investigations.Remove(inv);

    private void OnOrderSearchKeyDown(KeyboardEventArgs e)
    {
        // While the list is closed or empty, only ArrowDown acts, reopening it if earlier results
        // remain.
        if (!_orderOpen || _orderResults.Count is 0)
        {
            if (e.Key is "ArrowDown" && _orderResults.Count > 0) _orderOpen = true;
            return;
        }
        switch (e.Key)
        {
            case "ArrowDown":
                // Stops at the last row: with 3 results and index 2, ArrowDown keeps 2.
                _activeIndex = Math.Min(_orderResults.Count - 1, _activeIndex + 1);
                return;
            case "ArrowUp":
                _activeIndex = Math.Max(0, _activeIndex - 1);
                return;
            case "Enter":
                // Clamp keeps the index inside the list even if the results changed since it was
                // set.
                AddInvestigation(_orderResults[Math.Clamp(_activeIndex, 0, _orderResults.Count - 1)]);
                return;
            case "Escape":
                _orderOpen = false;
                return;
        }
    }

    /// <summary>
    /// Cycles Routine → Urgent → STAT → Routine; any other value resets to Routine.
    /// </summary>
    private static void CyclePriority(InvestigationCreateDto inv)
        => inv.Priority = inv.Priority switch
        {
            LabOrderPriority.Routine => LabOrderPriority.Urgent,
            LabOrderPriority.Urgent => LabOrderPriority.STAT,
            _ => LabOrderPriority.Routine
        };

    private string PriorityLabel(LabOrderPriority priority) => priority switch
    {
        LabOrderPriority.Urgent => L["Urgent"],
        LabOrderPriority.STAT => L["Stat"],
        _ => L["Routine"]
    };

    /// <summary>The tonal color of a priority badge, so urgency reads at a glance.</summary>
    private static string PriorityTone(LabOrderPriority priority) => priority switch
    {
        LabOrderPriority.Urgent => "warn",
        LabOrderPriority.STAT => "danger",
        _ => "info"
    };

    /// <summary>Turnaround time as shown on the order row — hours, or days
    /// once they divide evenly into whole days.</summary>
    private string Turnaround(int hours) => hours >= 48 && hours % 24 == 0
        ? L["EncDaysShort", hours / 24]
        : L["EncHoursShort", hours];

    /// <summary>
    /// Closes after a 150 ms delay instead of at once; the continuation runs outside the render
    /// context, so the re-render goes through InvokeAsync.
    /// </summary>
    private void CloseOrderDropdown() { Task.Delay(150).ContinueWith(_ => { _orderOpen = false; InvokeAsync(StateHasChanged); }); }
}
