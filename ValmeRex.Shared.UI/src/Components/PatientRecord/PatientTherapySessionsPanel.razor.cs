/*
 * Shows a patient's therapy sessions and therapy goals as tabs, with an extra detail tab for one
 * chosen session and dialogs to create or edit sessions and to add goals. PatientId flows through
 * OnParametersSetAsync into LoadData. LoadData fetches sessions and then goals from
 * ITherapySessionService through the injected gate and stores them in _sessions and _goals, which
 * the render tree reads. Every save, status change or delete calls the service, reports the
 * outcome in a snackbar and, on success, reruns LoadData. The two dialogs are always in the tree;
 * boolean flags and the _editSession and _newGoal drafts decide what they show. A hybrid host
 * without network gets only an alert, and nothing is loaded.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.PatientRecord;

/// <summary>
/// The whole UI is built in C# through BuildRenderTree rather than markup. Every Open/Close pair
/// must balance within its builder. Each sequence number must stay fixed for its call site so
/// Blazor's diffing can match frames between renders. Nested RenderFragments get their own
/// builders, so a number only has to be distinct within the fragment it is written in.
/// </summary>
public class PatientTherapySessionsPanel : ComponentBase
{
    /// <summary>
    /// Switching to another patient clears the panel and reloads it. Setting the same value again
    /// is ignored through the _loadedFor check.
    /// </summary>
    [Parameter][EditorRequired] public Guid PatientId { get; set; }

    /// <summary>
    /// Used only to look up IClientConnectivity. GetService returns null rather than throwing when
    /// that service is not registered, and OnInitialized treats null as online.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    /// <summary>
    /// Only the two fetches in LoadData go through Gate.RunAsync. The save, status and delete calls
    /// below reach TherapyService directly.
    /// </summary>
    [Inject] private CircuitDataGate Gate { get; set; } = null!;
    [Inject] private HostMode HostMode { get; set; } = null!;
    /// <summary>
    /// Supplies every visible label. Keys are looked up by name, and in places by an enum or status
    /// name, so those names must exist as resource keys to show translated text.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    /// <summary>
    /// The single data source for this panel: list, create, update and delete for sessions, and
    /// list, create, status change and delete for goals.
    /// </summary>
    [Inject] private ITherapySessionService TherapyService { get; set; } = null!;

    /// <summary>
    /// These lists are never changed in place. LoadData and OnParametersSetAsync assign fresh
    /// lists, and the tables read whichever list is current at render time.
    /// </summary>
    private List<TherapySessionDto> _sessions = new();
    private List<TherapyGoalDto> _goals = new();

    /// <summary>
    /// The patient whose data the lists currently hold. It starts as Guid.Empty, so a PatientId of
    /// Guid.Empty counts as already loaded and triggers no fetch.
    /// </summary>
    private Guid _loadedFor;
    /// <summary>
    /// Set once in OnInitialized and not updated anywhere else in this class. While true, loading
    /// is skipped and only the connection alert renders.
    /// </summary>
    private bool _offline;
    /// <summary>
    /// Holds the message of the last exception thrown during LoadData. While it is non-null, an
    /// alert replaces the whole tab area. Only a LoadData run that finishes both fetches for the
    /// current patient clears it.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Set by a row click. While it is non-null, a third tab shows this session's SOAP notes and
    /// pain levels. A patient change clears it.
    /// </summary>
    private TherapySessionDto? _viewSession;
    /// <summary>
    /// True while a load for the current patient is in flight. Only the sessions tab reads it,
    /// swapping its table for a progress bar.
    /// </summary>
    private bool _isLoading;

    /// <summary>
    /// Session dialog state: the visibility flag, the draft DTO that the dialog fields write into,
    /// and the date. The date is kept outside the draft because the picker binds a nullable
    /// DateTime; SaveSession copies it in on save.
    /// </summary>
    private bool _showSessionDialog;
    private TherapySessionCreateUpdateDto? _editSession;
    private DateTime? _sessionDate = DateTime.Today;

    /// <summary>
    /// Goal dialog state in the same shape: the visibility flag, the create-only draft, and the
    /// target date that SaveGoal copies into the draft.
    /// </summary>
    private bool _showGoalDialog;
    private TherapyGoalCreateDto? _newGoal;
    private DateTime? _goalTargetDate;

    /// <summary>
    /// Runs once per component instance.
    /// </summary>
    protected override void OnInitialized()
    {
        // The property pattern matches only a non-null service whose HasNetwork is false. A
        // missing service or a non-hybrid host therefore counts as online.
        _offline = HostMode.IsHybrid
                   && Services.GetService<IClientConnectivity>() is { HasNetwork: false };
    }

    protected override async Task OnParametersSetAsync()
    {
        // When offline, the panel never loads and _loadedFor stays unset. Otherwise a repeated
        // PatientId returns early without refetching, for example when a parent re-renders and
        // passes the same patient again.
        if (_offline || PatientId == _loadedFor) return;

        // Recorded before the await, so a second parameter pass for the same patient while the
        // load is still running is also skipped.
        _loadedFor = PatientId;
        // Clearing the selection and the lists first matters because Blazor renders while the load
        // awaits. The previous patient's rows and detail tab then disappear instead of showing
        // under the new patient.
        _viewSession = null;
        _sessions = new List<TherapySessionDto>();
        _goals = new List<TherapyGoalDto>();

        // Awaited so Blazor renders a second time once both lists have arrived.
        await LoadData();
    }

    /// <summary>
    /// Shared by the first load and by every successful mutation. It always refetches both lists
    /// and never patches them locally.
    /// </summary>
    private async Task LoadData()
    {
        // Captured so every step after an await can tell whether PatientId has moved on. Example:
        // while patient A is loading, the parent switches to B. A's sessions arrive, patientId (A)
        // no longer equals PatientId (B), and the method returns without touching B's lists. The
        // finally block then leaves B's _isLoading alone.
        var patientId = PatientId;
        // The progress bar becomes visible because Blazor renders when an async lifecycle method
        // or event handler first yields. That happens at the await just below.
        _isLoading = true;
        try
        {
            // Sessions are fetched before goals, one after the other. An exception here skips the
            // goals fetch and goes to the catch block.
            var sessionsResult = await Gate.RunAsync(() => TherapyService.GetSessionsByPatientAsync(patientId));
            if (patientId != PatientId) return;
            // Only Response is read. A null Response yields an empty list, so the table shows no
            // rows instead of failing.
            _sessions = sessionsResult.Response?.ToList() ?? new List<TherapySessionDto>();

            // The patient check is repeated after this second await. A switch that happens between
            // the two fetches still keeps A's goals out of B's panel.
            var goalsResult = await Gate.RunAsync(() => TherapyService.GetGoalsByPatientAsync(patientId));
            if (patientId != PatientId) return;
            // Same null handling as for sessions. A missing goal list renders the DataTable's
            // empty state.
            _goals = goalsResult.Response?.ToList() ?? new List<TherapyGoalDto>();

            // Reached only when both fetches completed for the same patient. An earlier error
            // therefore stays on screen until a full load succeeds.
            _error = null;
        }
        catch (Exception ex)
        {
            // The exception message is shown as it is in the alert. A failure from a superseded
            // patient's load is dropped.
            if (patientId == PatientId) _error = ex.Message;
        }
        finally
        {
            // Skipped for a superseded load, because the newer load owns the flag and clears it
            // itself.
            if (patientId == PatientId) _isLoading = false;
        }
    }

    #region Rendering

    /// <summary>
    /// Picks exactly one main area, in priority order: the offline alert, then the error alert,
    /// then the tabs. Both dialogs are appended in every branch, so their Visible flags still work
    /// when an alert replaces the tabs.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_offline)
        {
            builder.OpenComponent<MudAlert>(0);
            builder.AddComponentParameter(1, "Severity", Severity.Info);
            builder.AddComponentParameter(2, "Icon", Icons.Material.Filled.CloudOff);
            // The alert body is a localized message. The offline state is never left while this
            // component instance lives.
            builder.AddAttribute(3, "ChildContent", new RenderFragment(b => b.AddContent(4, L["ConnectionRequiredMessage"].Value)));
            builder.CloseComponent();
        }
        else if (_error != null)
        {
            // Load failures use Info severity in dense layout, with the raw exception text from
            // LoadData as the body.
            builder.OpenComponent<MudAlert>(5);
            builder.AddComponentParameter(6, "Severity", Severity.Info);
            builder.AddComponentParameter(7, "Dense", true);
            builder.AddAttribute(8, "ChildContent", new RenderFragment(b => b.AddContent(9, _error)));
            builder.CloseComponent();
        }
        else
        {
            // The tab strip holds two fixed tabs plus an optional third. Its panels are padded
            // through the TabPanelsClass string.
            builder.OpenComponent<MudTabs>(10);
            builder.AddComponentParameter(11, "Elevation", 2);
            builder.AddComponentParameter(12, "Rounded", true);
            builder.AddComponentParameter(13, "ApplyEffectsToContainer", true);
            builder.AddComponentParameter(14, "TabPanelsClass", "pa-4");
            builder.AddAttribute(15, "ChildContent", new RenderFragment(RenderTabs));
            builder.CloseComponent();
        }

        // Rendered after the if/else chain so the dialogs exist whichever branch ran.
        RenderSessionDialog(builder);
        RenderGoalDialog(builder);
    }

    /// <summary>
    /// The Sessions and Goals tabs are always present. Their sequence numbers jump to the starting
    /// points of the number blocks used by the matching content methods, which only keeps the
    /// numbering readable.
    /// </summary>
    private void RenderTabs(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(16);
        tabs.AddComponentParameter(17, "Text", L["Sessions"].Value);
        tabs.AddComponentParameter(18, "Icon", Icons.Material.Filled.EventNote);
        tabs.AddAttribute(19, "ChildContent", new RenderFragment(RenderSessionsTab));
        tabs.CloseComponent();

        tabs.OpenComponent<MudTabPanel>(143);
        tabs.AddComponentParameter(144, "Text", L["Goals"].Value);
        tabs.AddComponentParameter(145, "Icon", Icons.Material.Filled.Flag);
        tabs.AddAttribute(146, "ChildContent", new RenderFragment(RenderGoalsTab));
        tabs.CloseComponent();

        // The detail tab exists only after a row click. Its title passes SessionNumber as a format
        // argument to the localized SessionNumberTitle string.
        if (_viewSession != null)
        {
            tabs.OpenComponent<MudTabPanel>(238);
            tabs.AddComponentParameter(239, "Text", L["SessionNumberTitle", _viewSession.SessionNumber].Value);
            tabs.AddComponentParameter(240, "Icon", Icons.Material.Filled.Article);
            tabs.AddAttribute(241, "ChildContent", new RenderFragment(RenderSessionDetailTab));
            tabs.CloseComponent();
        }
    }

    /// <summary>
    /// Renders a header row with the New Session button, then either a progress bar during a load
    /// or the paged session table. The header comes before the loading check, so New Session stays
    /// usable while data loads.
    /// </summary>
    private void RenderSessionsTab(RenderTreeBuilder b)
    {
        // A row stack with space-between pushes the heading to one side and the button to the
        // other. The nullable casts supply the enum values in the nullable form these parameters
        // are declared with.
        b.OpenComponent<MudStack>(20);
        b.AddComponentParameter(21, "Row", true);
        b.AddComponentParameter(22, "Justify", (Justify?)Justify.SpaceBetween);
        b.AddComponentParameter(23, "AlignItems", (AlignItems?)AlignItems.Center);
        b.AddComponentParameter(24, "Class", "mb-3");
        b.AddAttribute(25, "ChildContent", new RenderFragment(header =>
        {
            header.OpenComponent<MudText>(26);
            header.AddComponentParameter(27, "Typo", Typo.h6);
            header.AddAttribute(28, "ChildContent", new RenderFragment(t => t.AddContent(29, L["SessionHistory"].Value)));
            header.CloseComponent();

            header.OpenComponent<MudButton>(31);
            header.AddComponentParameter(32, "Variant", Variant.Filled);
            header.AddComponentParameter(33, "Color", Color.Primary);
            header.AddComponentParameter(34, "StartIcon", Icons.Material.Filled.Add);
            // EventCallback.Factory.Create with this as receiver makes Blazor re-render the panel
            // after ShowNewSession returns, and that re-render opens the dialog.
            header.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNewSession));
            header.AddAttribute(36, "ChildContent", new RenderFragment(t => t.AddContent(37, L["NewSession"].Value)));
            header.CloseComponent();
        }));
        b.CloseComponent();

        // The early return leaves the builder balanced. The header stack is already closed, and
        // the progress bar is closed before returning.
        if (_isLoading)
        {
            b.OpenComponent<MudProgressLinear>(38);
            b.AddComponentParameter(39, "Indeterminate", true);
            b.CloseComponent();
            return;
        }

        // The table is bound to the current _sessions list. A reload replaces the list, and the
        // next render picks up the new one.
        b.OpenComponent<MudTable<TherapySessionDto>>(40);
        b.AddComponentParameter(41, "Items", (IEnumerable<TherapySessionDto>)_sessions);
        b.AddComponentParameter(42, "Hover", true);
        b.AddComponentParameter(43, "Dense", true);
        b.AddComponentParameter(44, "Striped", true);
        // A row click opens the detail tab. The null check skips click events that carry no item.
        b.AddComponentParameter(45, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<TherapySessionDto>>(this, e =>
        {
            if (e.Item != null)
            {
                ViewSession(e.Item);
            }
        }));
        // Header order must match the RowTemplate cell order: Session, Date, Type, Duration,
        // PainStart, PainEnd, Status, Actions. The Date header is written inline with its own
        // sequence numbers instead of going through AddHeaderCell.
        b.AddAttribute(46, "HeaderContent", new RenderFragment(h =>
        {
            // Passing 49 as textSequence makes AddHeaderCell append a '#' after this header's
            // text.
            AddHeaderCell(h, 47, 48, 49, L["Session"].Value);
            h.OpenComponent<MudTh>(52);
            h.AddAttribute(53, "ChildContent", new RenderFragment(t => t.AddContent(54, L["Date"].Value)));
            h.CloseComponent();
            AddHeaderCell(h, 56, 57, 58, L["Type"].Value);
            AddHeaderCell(h, 60, 61, 62, L["Duration"].Value);
            AddHeaderCell(h, 64, 65, 66, L["PainStart"].Value);
            AddHeaderCell(h, 68, 69, 70, L["PainEnd"].Value);
            AddHeaderCell(h, 72, 73, 74, L["Status"].Value);
            AddHeaderCell(h, 76, 77, 78, L["Actions"].Value);
        }));
        // Called once per session, with context bound to that row. Each MudTd's DataLabel repeats
        // its column name, which MudBlazor shows beside the value when the table switches to its
        // stacked small-screen layout.
        b.AddAttribute(79, "RowTemplate", new RenderFragment<TherapySessionDto>(context => row =>
        {
            row.OpenComponent<MudTd>(80);
            row.AddComponentParameter(81, "DataLabel", L["Session"].Value);
            // The session number is added as an object and rendered with its default string
            // conversion.
            row.AddAttribute(82, "ChildContent", new RenderFragment(t => t.AddContent(83, context.SessionNumber)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(85);
            row.AddComponentParameter(86, "DataLabel", L["Date"].Value);
            // "d" is the current culture's short date pattern, so the date format follows the
            // active locale.
            row.AddAttribute(87, "ChildContent", new RenderFragment(t => t.AddContent(88, context.SessionDate.ToString("d"))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(90);
            row.AddComponentParameter(91, "DataLabel", L["Type"].Value);
            row.AddAttribute(92, "ChildContent", new RenderFragment(t => t.AddContent(93, context.TherapyType)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(95);
            row.AddComponentParameter(96, "DataLabel", L["Duration"].Value);
            row.AddAttribute(97, "ChildContent", new RenderFragment(t =>
            {
                // Three content frames build, for example, "45", a space and the localized minute
                // unit.
                t.AddContent(98, context.DurationMinutes);
                t.AddContent(99, " ");
                t.AddContent(100, L["MinUnit"].Value);
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(102);
            row.AddComponentParameter(103, "DataLabel", L["PainStart"].Value);
            // A missing pain level shows '-'. A present one shows the bare number, without the
            // '/10' suffix used in the detail tab.
            row.AddAttribute(104, "ChildContent", new RenderFragment(t => t.AddContent(105, context.PainLevelStart?.ToString() ?? "-")));
            row.CloseComponent();

            row.OpenComponent<MudTd>(107);
            row.AddComponentParameter(108, "DataLabel", L["PainEnd"].Value);
            row.AddAttribute(109, "ChildContent", new RenderFragment(t => t.AddContent(110, context.PainLevelEnd?.ToString() ?? "-")));
            row.CloseComponent();

            row.OpenComponent<MudTd>(112);
            row.AddComponentParameter(113, "DataLabel", L["Status"].Value);
            row.AddAttribute(114, "ChildContent", new RenderFragment(t =>
            {
                t.OpenComponent<StatusPill>(115);
                t.AddComponentParameter(116, "PillSize", StatusSize.Small);
                // The session status colour goes through GetSessionStatusColor and then the
                // ToStatusTone extension. The label uses the status name as a localizer key.
                t.AddComponentParameter(117, "Tone", GetSessionStatusColor(context.Status).ToStatusTone());
                t.AddComponentParameter(118, "Label", L[context.StatusName].Value);
                t.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(120);
            row.AddComponentParameter(121, "DataLabel", L["Actions"].Value);
            row.AddAttribute(122, "ChildContent", new RenderFragment(t =>
            {
                t.OpenComponent<MudIconButton>(123);
                t.AddComponentParameter(124, "Icon", Icons.Material.Filled.Edit);
                t.AddComponentParameter(125, "Size", Size.Small);
                // Edit opens the dialog on a copy of this row, and Delete asks for confirmation
                // before deleting by Id. Both lambdas capture this row's context, so each button
                // acts on its own session.
                t.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditSession(context)));
                t.AddComponentParameter(127, "aria-label", L["Edit"]);
                t.AddComponentParameter(128, "title", L["Edit"]);
                t.CloseComponent();

                t.OpenComponent<MudIconButton>(130);
                t.AddComponentParameter(131, "Icon", Icons.Material.Filled.Delete);
                t.AddComponentParameter(132, "Size", Size.Small);
                t.AddComponentParameter(133, "Color", Color.Error);
                t.AddComponentParameter(134, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteSession(context.Id)));
                t.AddComponentParameter(135, "aria-label", L["Delete"]);
                t.AddComponentParameter(136, "title", L["Delete"]);
                t.CloseComponent();
            }));
            row.CloseComponent();
        }));
        // The pager gets localized texts for rows-per-page, the info line format and the show-all
        // option.
        b.AddAttribute(137, "PagerContent", new RenderFragment(p =>
        {
            p.OpenComponent<MudTablePager>(138);
            p.AddComponentParameter(139, "RowsPerPageString", L["RowsPerPage"].Value);
            p.AddComponentParameter(140, "InfoFormat", L["PagerInfoFormat"].Value);
            p.AddComponentParameter(141, "AllItemsText", L["All"].Value);
            p.CloseComponent();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Uses the shared DataTable primitive with search turned off. The Add Goal button is supplied
    /// twice, as a toolbar action and as the empty-state action, and both call ShowNewGoal. Unlike
    /// the sessions tab, this tab does not read _isLoading.
    /// </summary>
    private void RenderGoalsTab(RenderTreeBuilder b)
    {
        b.OpenComponent<DataTable<TherapyGoalDto>>(147);
        b.AddComponentParameter(148, "Items", (IEnumerable<TherapyGoalDto>)_goals);
        b.AddComponentParameter(149, "ShowSearch", false);
        b.AddComponentParameter(150, "CountLabel", L["TherapyGoals"].Value);
        b.AddComponentParameter(151, "EmptyTitle", L["NoDataAvailable"].Value);
        b.AddComponentParameter(152, "EmptyIcon", Icons.Material.Outlined.Flag);
        b.AddAttribute(153, "ToolbarActions", new RenderFragment(t =>
        {
            t.OpenComponent<MudButton>(154);
            t.AddComponentParameter(155, "Variant", Variant.Filled);
            t.AddComponentParameter(156, "Color", Color.Primary);
            t.AddComponentParameter(157, "StartIcon", Icons.Material.Filled.Add);
            t.AddComponentParameter(158, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNewGoal));
            t.AddAttribute(159, "ChildContent", new RenderFragment(c => c.AddContent(160, L["AddGoal"].Value)));
            t.CloseComponent();
        }));
        // The header cells must stay in the same order as the cells built in RowTemplate below:
        // Description, Target, Progress, TargetDate, Status, Actions.
        b.AddAttribute(161, "HeaderContent", new RenderFragment(h =>
        {
            AddHeaderCell(h, 162, 163, 164, L["Description"].Value);
            AddHeaderCell(h, 166, 167, 168, L["Target"].Value);
            AddHeaderCell(h, 170, 171, 172, L["Progress"].Value);
            AddHeaderCell(h, 174, 175, 176, L["TargetDate"].Value);
            AddHeaderCell(h, 178, 179, 180, L["Status"].Value);
            AddHeaderCell(h, 182, 183, 184, L["Actions"].Value);
        }));
        b.AddAttribute(185, "RowTemplate", new RenderFragment<TherapyGoalDto>(context => row =>
        {
            row.OpenComponent<MudTd>(186);
            row.AddComponentParameter(187, "DataLabel", L["Description"].Value);
            row.AddAttribute(188, "ChildContent", new RenderFragment(t => t.AddContent(189, context.Description)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(191);
            row.AddComponentParameter(192, "DataLabel", L["Target"].Value);
            row.AddAttribute(193, "ChildContent", new RenderFragment(t => t.AddContent(194, context.TargetMetric)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(196);
            row.AddComponentParameter(197, "DataLabel", L["Progress"].Value);
            // Missing progress shows '-'. A missing target date below does the same, and a present
            // one uses the culture's short date pattern.
            row.AddAttribute(198, "ChildContent", new RenderFragment(t => t.AddContent(199, context.CurrentProgress ?? "-")));
            row.CloseComponent();

            row.OpenComponent<MudTd>(201);
            row.AddComponentParameter(202, "DataLabel", L["TargetDate"].Value);
            row.AddAttribute(203, "ChildContent", new RenderFragment(t => t.AddContent(204, context.TargetDate?.ToString("d") ?? "-")));
            row.CloseComponent();

            row.OpenComponent<MudTd>(206);
            row.AddComponentParameter(207, "DataLabel", L["Status"].Value);
            row.AddAttribute(208, "ChildContent", new RenderFragment(t =>
            {
                t.OpenComponent<StatusPill>(209);
                t.AddComponentParameter(210, "Tone", GetGoalStatusTone(context.Status));
                // The goal status name is passed as the label directly, without a localizer
                // lookup.
                t.AddComponentParameter(211, "Label", context.StatusName);
                t.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(213);
            row.AddComponentParameter(214, "DataLabel", L["Actions"].Value);
            row.AddAttribute(215, "ChildContent", new RenderFragment(t =>
            {
                // Only Active goals get the mark-achieved button, which sets Achieved in one step.
                // Every goal keeps the delete button.
                if (context.Status == TherapyGoalStatus.Active)
                {
                    t.OpenComponent<MudIconButton>(216);
                    t.AddComponentParameter(217, "Icon", Icons.Material.Filled.CheckCircle);
                    t.AddComponentParameter(218, "Size", Size.Small);
                    t.AddComponentParameter(219, "Color", Color.Success);
                    t.AddComponentParameter(220, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateGoalStatus(context.Id, TherapyGoalStatus.Achieved)));
                    t.AddComponentParameter(221, "aria-label", L["MarkAchieved"]);
                    t.AddComponentParameter(222, "title", L["MarkAchieved"]);
                    t.CloseComponent();
                }

                t.OpenComponent<MudIconButton>(223);
                t.AddComponentParameter(224, "Icon", Icons.Material.Filled.Delete);
                t.AddComponentParameter(225, "Size", Size.Small);
                t.AddComponentParameter(226, "Color", Color.Error);
                t.AddComponentParameter(227, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteGoal(context.Id)));
                t.AddComponentParameter(228, "aria-label", L["Delete"]);
                t.AddComponentParameter(229, "title", L["Delete"]);
                t.CloseComponent();
            }));
            row.CloseComponent();
        }));
        // Shown by DataTable when the goal list is empty. It offers the same Add Goal entry point
        // as the toolbar.
        b.AddAttribute(230, "EmptyAction", new RenderFragment(t =>
        {
            t.OpenComponent<MudButton>(231);
            t.AddComponentParameter(232, "Variant", Variant.Filled);
            t.AddComponentParameter(233, "Color", Color.Primary);
            t.AddComponentParameter(234, "StartIcon", Icons.Material.Filled.Add);
            t.AddComponentParameter(235, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNewGoal));
            t.AddAttribute(236, "ChildContent", new RenderFragment(c => c.AddContent(237, L["AddGoal"].Value)));
            t.CloseComponent();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Depends on _viewSession being set; RenderTabs adds this tab only when it is, and the
    /// null-forgiving operators rely on that. The four SOAP cards sit in a grid, full width on xs
    /// and two per row from md up. Each card falls back to the localized NoData text when its note
    /// is null.
    /// </summary>
    private void RenderSessionDetailTab(RenderTreeBuilder b)
    {
        b.OpenComponent<MudGrid>(242);
        b.AddAttribute(243, "ChildContent", new RenderFragment(grid =>
        {
            grid.OpenComponent<MudItem>(244);
            grid.AddComponentParameter(245, "xs", 12);
            grid.AddComponentParameter(246, "md", 6);
            grid.AddAttribute(247, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudPaper>(248);
                item.AddComponentParameter(249, "Class", "pa-4");
                item.AddComponentParameter(250, "Elevation", 1);
                item.AddAttribute(251, "ChildContent", new RenderFragment(paper =>
                {
                    paper.OpenComponent<MudText>(252);
                    paper.AddComponentParameter(253, "Typo", Typo.h6);
                    paper.AddComponentParameter(254, "Color", Color.Primary);
                    paper.AddComponentParameter(255, "Class", "mb-3");
                    paper.AddAttribute(256, "ChildContent", new RenderFragment(t =>
                    {
                        // The letter prefix is a fixed string, and only the word after it is
                        // localized. The other three cards follow the same pattern with O, A and
                        // P.
                        t.AddContent(257, "S - ");
                        t.AddContent(258, L["Subjective"].Value);
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(260);
                    paper.AddAttribute(261, "ChildContent", new RenderFragment(t => t.AddContent(262, _viewSession!.Subjective ?? L["NoData"].Value)));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(264);
            grid.AddComponentParameter(265, "xs", 12);
            grid.AddComponentParameter(266, "md", 6);
            grid.AddAttribute(267, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudPaper>(268);
                item.AddComponentParameter(269, "Class", "pa-4");
                item.AddComponentParameter(270, "Elevation", 1);
                item.AddAttribute(271, "ChildContent", new RenderFragment(paper =>
                {
                    paper.OpenComponent<MudText>(272);
                    paper.AddComponentParameter(273, "Typo", Typo.h6);
                    paper.AddComponentParameter(274, "Color", Color.Primary);
                    paper.AddComponentParameter(275, "Class", "mb-3");
                    paper.AddAttribute(276, "ChildContent", new RenderFragment(t =>
                    {
                        t.AddContent(277, "O - ");
                        t.AddContent(278, L["Objective"].Value);
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(280);
                    paper.AddAttribute(281, "ChildContent", new RenderFragment(t => t.AddContent(282, _viewSession!.Objective ?? L["NoData"].Value)));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(284);
            grid.AddComponentParameter(285, "xs", 12);
            grid.AddComponentParameter(286, "md", 6);
            grid.AddAttribute(287, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudPaper>(288);
                item.AddComponentParameter(289, "Class", "pa-4");
                item.AddComponentParameter(290, "Elevation", 1);
                item.AddAttribute(291, "ChildContent", new RenderFragment(paper =>
                {
                    paper.OpenComponent<MudText>(292);
                    paper.AddComponentParameter(293, "Typo", Typo.h6);
                    paper.AddComponentParameter(294, "Color", Color.Primary);
                    paper.AddComponentParameter(295, "Class", "mb-3");
                    paper.AddAttribute(296, "ChildContent", new RenderFragment(t =>
                    {
                        t.AddContent(297, "A - ");
                        t.AddContent(298, L["Assessment"].Value);
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(300);
                    paper.AddAttribute(301, "ChildContent", new RenderFragment(t => t.AddContent(302, _viewSession!.Assessment ?? L["NoData"].Value)));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(304);
            grid.AddComponentParameter(305, "xs", 12);
            grid.AddComponentParameter(306, "md", 6);
            grid.AddAttribute(307, "ChildContent", new RenderFragment(item =>
            {
                item.OpenComponent<MudPaper>(308);
                item.AddComponentParameter(309, "Class", "pa-4");
                item.AddComponentParameter(310, "Elevation", 1);
                item.AddAttribute(311, "ChildContent", new RenderFragment(paper =>
                {
                    paper.OpenComponent<MudText>(312);
                    paper.AddComponentParameter(313, "Typo", Typo.h6);
                    paper.AddComponentParameter(314, "Color", Color.Primary);
                    paper.AddComponentParameter(315, "Class", "mb-3");
                    paper.AddAttribute(316, "ChildContent", new RenderFragment(t =>
                    {
                        t.AddContent(317, "P - ");
                        t.AddContent(318, L["Plan"].Value);
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(320);
                    paper.AddAttribute(321, "ChildContent", new RenderFragment(t => t.AddContent(322, _viewSession!.Plan ?? L["NoData"].Value)));
                    paper.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        b.CloseComponent();

        // The pain block appears when either level is set, and a missing side prints '-'. Example:
        // start 7 with no end renders "Start: 7/10", an arrow, then "End: -/10".
        if (_viewSession!.PainLevelStart.HasValue || _viewSession.PainLevelEnd.HasValue)
        {
            b.OpenComponent<MudPaper>(323);
            b.AddComponentParameter(324, "Class", "pa-4 mt-4");
            b.AddComponentParameter(325, "Elevation", 1);
            b.AddAttribute(326, "ChildContent", new RenderFragment(paper =>
            {
                paper.OpenComponent<MudText>(327);
                paper.AddComponentParameter(328, "Typo", Typo.h6);
                paper.AddComponentParameter(329, "Class", "mb-2");
                paper.AddAttribute(330, "ChildContent", new RenderFragment(t => t.AddContent(331, L["PainLevel"].Value)));
                paper.CloseComponent();

                paper.OpenComponent<MudStack>(333);
                paper.AddComponentParameter(334, "Row", true);
                paper.AddComponentParameter(335, "Spacing", 4);
                paper.AddComponentParameter(336, "AlignItems", (AlignItems?)AlignItems.Center);
                paper.AddAttribute(337, "ChildContent", new RenderFragment(stack =>
                {
                    stack.OpenComponent<MudText>(338);
                    stack.AddAttribute(339, "ChildContent", new RenderFragment(t =>
                    {
                        t.AddContent(340, L["Start"].Value);
                        t.AddContent(341, ": ");
                        t.OpenElement(342, "strong");
                        t.AddContent(343, _viewSession!.PainLevelStart?.ToString() ?? "-");
                        t.AddContent(344, "/10");
                        t.CloseElement();
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<MudIcon>(346);
                    stack.AddComponentParameter(347, "Icon", Icons.Material.Filled.ArrowForward);
                    stack.AddComponentParameter(348, "Class", "rtl-mirror");
                    stack.CloseComponent();

                    stack.OpenComponent<MudText>(350);
                    stack.AddAttribute(351, "ChildContent", new RenderFragment(t =>
                    {
                        t.AddContent(352, L["End"].Value);
                        t.AddContent(353, ": ");
                        t.OpenElement(354, "strong");
                        t.AddContent(355, _viewSession!.PainLevelEnd?.ToString() ?? "-");
                        t.AddContent(356, "/10");
                        t.CloseElement();
                    }));
                    stack.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            b.CloseComponent();
        }
    }

    /// <summary>
    /// The dialog is always in the tree. Visible follows _showSessionDialog, and VisibleChanged
    /// writes back when the dialog closes itself, so the flag and the dialog stay in step. Cancel
    /// only hides it; the draft stays in _editSession until the next ShowNewSession or EditSession
    /// replaces it.
    /// </summary>
    private void RenderSessionDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(357);
        // Medium maximum width with FullWidth lets the dialog fill up to that width, which leaves
        // room for the multi-line SOAP fields.
        builder.AddComponentParameter(358, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        builder.AddComponentParameter(359, "Visible", _showSessionDialog);
        builder.AddComponentParameter(360, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showSessionDialog = value));
        builder.AddAttribute(361, "TitleContent", new RenderFragment(title =>
        {
            title.OpenComponent<MudText>(362);
            title.AddComponentParameter(363, "Typo", Typo.h6);
            title.AddAttribute(364, "ChildContent", new RenderFragment(RenderSessionDialogTitle));
            title.CloseComponent();
        }));
        builder.AddAttribute(366, "DialogContent", new RenderFragment(content =>
        {
            // Before the first New Session or Edit there is no draft, and the content renders
            // empty.
            if (_editSession == null) return;

            content.OpenComponent<MudGrid>(367);
            content.AddAttribute(368, "ChildContent", new RenderFragment(grid =>
            {
                grid.OpenComponent<MudItem>(369);
                grid.AddComponentParameter(370, "xs", 6);
                grid.AddAttribute(371, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudTextField<string>>(372);
                    item.AddComponentParameter(373, "Label", L["TherapyType"].Value);
                    item.AddComponentParameter(374, "Variant", Variant.Outlined);
                    item.AddComponentParameter(375, "Value", _editSession!.TherapyType);
                    // Each field writes straight into the draft DTO. Nothing reaches the service
                    // until SaveSession runs.
                    item.AddComponentParameter(376, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editSession!.TherapyType = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(378);
                grid.AddComponentParameter(379, "xs", 3);
                grid.AddAttribute(380, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudDatePicker>(381);
                    item.AddComponentParameter(382, "Label", L["Date"].Value);
                    item.AddComponentParameter(383, "Variant", Variant.Outlined);
                    // Bound to _sessionDate rather than the draft, because the picker works with
                    // DateTime?. SaveSession copies the value across.
                    item.AddComponentParameter(384, "Date", _sessionDate);
                    item.AddComponentParameter(385, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _sessionDate = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(387);
                grid.AddComponentParameter(388, "xs", 3);
                grid.AddAttribute(389, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudNumericField<int>>(390);
                    item.AddComponentParameter(391, "Label", L["DurationMin"].Value);
                    item.AddComponentParameter(392, "Variant", Variant.Outlined);
                    // The field limits the duration to 5 through 480 minutes. SaveSession sends
                    // whatever value the draft holds.
                    item.AddComponentParameter(393, "Min", 5);
                    item.AddComponentParameter(394, "Max", 480);
                    item.AddComponentParameter(395, "Value", _editSession!.DurationMinutes);
                    item.AddComponentParameter(396, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _editSession!.DurationMinutes = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(398);
                grid.AddComponentParameter(399, "xs", 12);
                grid.AddAttribute(400, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudText>(401);
                    item.AddComponentParameter(402, "Typo", Typo.subtitle2);
                    item.AddComponentParameter(403, "Color", Color.Primary);
                    item.AddComponentParameter(404, "Class", "mt-2");
                    item.AddAttribute(405, "ChildContent", new RenderFragment(t => t.AddContent(406, L["SoapNotes"].Value)));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(408);
                grid.AddComponentParameter(409, "xs", 12);
                grid.AddAttribute(410, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudTextField<string>>(411);
                    // The label combines a fixed letter with the localized word, just like the
                    // card headings in the detail tab.
                    item.AddComponentParameter(412, "Label", $"S - {L["Subjective"]}");
                    item.AddComponentParameter(413, "Lines", 3);
                    item.AddComponentParameter(414, "Variant", Variant.Outlined);
                    item.AddComponentParameter(415, "Value", _editSession!.Subjective);
                    item.AddComponentParameter(416, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editSession!.Subjective = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(418);
                grid.AddComponentParameter(419, "xs", 12);
                grid.AddAttribute(420, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudTextField<string>>(421);
                    item.AddComponentParameter(422, "Label", $"O - {L["Objective"]}");
                    item.AddComponentParameter(423, "Lines", 3);
                    item.AddComponentParameter(424, "Variant", Variant.Outlined);
                    item.AddComponentParameter(425, "Value", _editSession!.Objective);
                    item.AddComponentParameter(426, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editSession!.Objective = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(428);
                grid.AddComponentParameter(429, "xs", 12);
                grid.AddAttribute(430, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudTextField<string>>(431);
                    item.AddComponentParameter(432, "Label", $"A - {L["Assessment"]}");
                    item.AddComponentParameter(433, "Lines", 3);
                    item.AddComponentParameter(434, "Variant", Variant.Outlined);
                    item.AddComponentParameter(435, "Value", _editSession!.Assessment);
                    item.AddComponentParameter(436, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editSession!.Assessment = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(438);
                grid.AddComponentParameter(439, "xs", 12);
                grid.AddAttribute(440, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudTextField<string>>(441);
                    item.AddComponentParameter(442, "Label", $"P - {L["Plan"]}");
                    item.AddComponentParameter(443, "Lines", 3);
                    item.AddComponentParameter(444, "Variant", Variant.Outlined);
                    item.AddComponentParameter(445, "Value", _editSession!.Plan);
                    item.AddComponentParameter(446, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editSession!.Plan = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(448);
                grid.AddComponentParameter(449, "xs", 4);
                grid.AddAttribute(450, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudNumericField<int?>>(451);
                    item.AddComponentParameter(452, "Label", L["PainStart"].Value);
                    item.AddComponentParameter(453, "Variant", Variant.Outlined);
                    // Pain levels are limited to 0 through 10 here, matching the '/10' shown in
                    // the detail tab. The functional score below is limited to 0 through 100.
                    item.AddComponentParameter(454, "Min", (int?)0);
                    item.AddComponentParameter(455, "Max", (int?)10);
                    item.AddComponentParameter(456, "Value", _editSession!.PainLevelStart);
                    item.AddComponentParameter(457, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _editSession!.PainLevelStart = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(459);
                grid.AddComponentParameter(460, "xs", 4);
                grid.AddAttribute(461, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudNumericField<int?>>(462);
                    item.AddComponentParameter(463, "Label", L["PainEnd"].Value);
                    item.AddComponentParameter(464, "Variant", Variant.Outlined);
                    item.AddComponentParameter(465, "Min", (int?)0);
                    item.AddComponentParameter(466, "Max", (int?)10);
                    item.AddComponentParameter(467, "Value", _editSession!.PainLevelEnd);
                    item.AddComponentParameter(468, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _editSession!.PainLevelEnd = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(470);
                grid.AddComponentParameter(471, "xs", 4);
                grid.AddAttribute(472, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudNumericField<int?>>(473);
                    item.AddComponentParameter(474, "Label", L["FunctionalScore"].Value);
                    item.AddComponentParameter(475, "Variant", Variant.Outlined);
                    item.AddComponentParameter(476, "Min", (int?)0);
                    item.AddComponentParameter(477, "Max", (int?)100);
                    item.AddComponentParameter(478, "Value", _editSession!.FunctionalScore);
                    item.AddComponentParameter(479, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _editSession!.FunctionalScore = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(481);
                grid.AddComponentParameter(482, "xs", 12);
                grid.AddAttribute(483, "ChildContent", new RenderFragment(item =>
                {
                    item.OpenComponent<MudSelect<TherapySessionStatus>>(484);
                    item.AddComponentParameter(485, "Label", L["Status"].Value);
                    item.AddComponentParameter(486, "Variant", Variant.Outlined);
                    item.AddComponentParameter(487, "Value", _editSession!.Status);
                    item.AddComponentParameter(488, "ValueChanged", EventCallback.Factory.Create<TherapySessionStatus>(this, value => _editSession!.Status = value));
                    item.AddAttribute(489, "ChildContent", new RenderFragment(select =>
                    {
                        // Offers every value of the enum, each labelled by looking up its name in
                        // the localizer. Reusing sequence 490 on every pass is how Blazor expects
                        // repeated content in a loop to be numbered.
                        foreach (var s in Enum.GetValues<TherapySessionStatus>())
                        {
                            select.OpenComponent<MudSelectItem<TherapySessionStatus>>(490);
                            select.AddComponentParameter(491, "Value", s);
                            select.AddAttribute(492, "ChildContent", new RenderFragment(t => t.AddContent(493, L[s.ToString()].Value)));
                            select.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(494, "DialogActions", new RenderFragment(actions =>
        {
            actions.OpenComponent<MudButton>(495);
            actions.AddComponentParameter(496, "Variant", Variant.Text);
            // Cancel only clears the visibility flag. Fields already typed stay in the draft
            // object until a new draft replaces it.
            actions.AddComponentParameter(497, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showSessionDialog = false));
            actions.AddAttribute(498, "ChildContent", new RenderFragment(t => t.AddContent(499, L["Cancel"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(501);
            actions.AddComponentParameter(502, "Color", Color.Primary);
            actions.AddComponentParameter(503, "Variant", Variant.Filled);
            // Save runs SaveSession. The dialog closes only when the service reports success.
            actions.AddComponentParameter(504, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSession));
            actions.AddAttribute(505, "ChildContent", new RenderFragment(t => t.AddContent(506, L["Save"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSessionDialogTitle(RenderTreeBuilder builder)
    {
        // A draft with an Id is an existing session and gets the edit title. A null draft, or one
        // without an Id, gets the new-session title.
        builder.AddContent(365, _editSession?.Id.HasValue == true ? L["EditSession"].Value : L["NewSession"].Value);
    }

    /// <summary>
    /// Add-only dialog: there is no edit path for goals, and the title is always AddGoal.
    /// </summary>
    private void RenderGoalDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(508);
        builder.AddComponentParameter(509, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(510, "Visible", _showGoalDialog);
        builder.AddComponentParameter(511, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showGoalDialog = value));
        builder.AddAttribute(512, "TitleContent", new RenderFragment(title =>
        {
            title.OpenComponent<MudText>(513);
            title.AddComponentParameter(514, "Typo", Typo.h6);
            title.AddAttribute(515, "ChildContent", new RenderFragment(t => t.AddContent(516, L["AddGoal"].Value)));
            title.CloseComponent();
        }));
        builder.AddAttribute(517, "DialogContent", new RenderFragment(content =>
        {
            // As in the session dialog, nothing renders until ShowNewGoal has created a draft.
            if (_newGoal == null) return;

            content.OpenComponent<MudTextField<string>>(518);
            content.AddComponentParameter(519, "AutoFocus", true);
            content.AddComponentParameter(520, "Label", L["Description"].Value);
            // Required and RequiredError only mark the field. SaveGoal passes the draft on as it
            // stands and relies on CreateGoalAsync's result to report a rejection.
            content.AddComponentParameter(521, "Required", true);
            content.AddComponentParameter(522, "RequiredError", L["Required"].Value);
            content.AddComponentParameter(523, "Variant", Variant.Outlined);
            content.AddComponentParameter(524, "Class", "mb-2");
            content.AddComponentParameter(525, "Value", _newGoal.Description);
            content.AddComponentParameter(526, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newGoal!.Description = value));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(528);
            content.AddComponentParameter(529, "Label", L["TargetMetric"].Value);
            content.AddComponentParameter(530, "Variant", Variant.Outlined);
            content.AddComponentParameter(531, "Class", "mb-2");
            content.AddComponentParameter(532, "Value", _newGoal.TargetMetric);
            content.AddComponentParameter(533, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _newGoal!.TargetMetric = value));
            content.CloseComponent();

            content.OpenComponent<MudDatePicker>(535);
            content.AddComponentParameter(536, "Label", L["TargetDate"].Value);
            content.AddComponentParameter(537, "Variant", Variant.Outlined);
            // Bound to _goalTargetDate, which ShowNewGoal sets three months ahead and SaveGoal
            // copies into the draft. Clearing the picker sends a null target date.
            content.AddComponentParameter(538, "Date", _goalTargetDate);
            content.AddComponentParameter(539, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _goalTargetDate = value));
            content.CloseComponent();
        }));
        builder.AddAttribute(540, "DialogActions", new RenderFragment(actions =>
        {
            actions.OpenComponent<MudButton>(541);
            actions.AddComponentParameter(542, "Variant", Variant.Text);
            actions.AddComponentParameter(543, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showGoalDialog = false));
            actions.AddAttribute(544, "ChildContent", new RenderFragment(t => t.AddContent(545, L["Cancel"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(547);
            actions.AddComponentParameter(548, "Color", Color.Primary);
            actions.AddComponentParameter(549, "Variant", Variant.Filled);
            // The dialog closes only if SaveGoal gets a valid result. On failure it stays open
            // with the typed values.
            actions.AddComponentParameter(550, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveGoal));
            actions.AddAttribute(551, "ChildContent", new RenderFragment(t => t.AddContent(552, L["Save"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Takes all three sequence numbers from the caller, so each header cell keeps distinct, fixed
    /// numbers within the header builder. Cell text is added as given, with no localizer lookup
    /// here.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int openSequence, int contentSequence, int textSequence, string text)
    {
        builder.OpenComponent<MudTh>(openSequence);
        builder.AddAttribute(contentSequence, "ChildContent", new RenderFragment(t =>
        {
            t.AddContent(textSequence, text);
            // Ties the '#' suffix to the one call that passes 49, the Session column. Any other
            // call passing 49 would get a '#' as well.
            if (textSequence == 49)
            {
                t.AddContent(50, "#");
            }
        }));
        builder.CloseComponent();
    }

    #endregion

    #region Session Management

    /// <summary>
    /// Only stores the selection. The re-render that follows the row-click callback adds the detail
    /// tab.
    /// </summary>
    private void ViewSession(TherapySessionDto session)
    {
        _viewSession = session;
    }

    /// <summary>
    /// Starts a fresh draft for the current patient with a 60-minute duration, Completed status and
    /// today's date. The draft has no Id, which SaveSession and the dialog title read as a new
    /// session.
    /// </summary>
    private void ShowNewSession()
    {
        _editSession = new TherapySessionCreateUpdateDto
        {
            PatientId = PatientId,
            DurationMinutes = 60, // Default
            Status = TherapySessionStatus.Completed
        };
        _sessionDate = DateTime.Today;
        _showSessionDialog = true;
    }

    private void EditSession(TherapySessionDto s)
    {
        // Copies the row into a new create/update DTO, so edits in the dialog never touch the
        // object shown in the table, and cancelling leaves the list unchanged. Setting Id here
        // sends SaveSession down the update path.
        _editSession = new TherapySessionCreateUpdateDto
        {
            Id = s.Id,
            PatientId = s.PatientId,
            TreatmentSeriesId = s.TreatmentSeriesId,
            TherapyType = s.TherapyType,
            DurationMinutes = s.DurationMinutes,
            Subjective = s.Subjective,
            Objective = s.Objective,
            Assessment = s.Assessment,
            Plan = s.Plan,
            PainLevelStart = s.PainLevelStart,
            PainLevelEnd = s.PainLevelEnd,
            FunctionalScore = s.FunctionalScore,
            GoalsProgress = s.GoalsProgress,
            Status = s.Status
        };
        // Until save, the date lives in _sessionDate rather than in the draft.
        _sessionDate = s.SessionDate;
        _showSessionDialog = true;
    }

    /// <summary>
    /// Copies the picker date into the draft, then creates or updates depending on whether the
    /// draft has an Id. On success it closes the dialog and reloads both lists. On failure the
    /// dialog stays open with the draft intact, and the service's error message appears in a
    /// snackbar.
    /// </summary>
    private async Task SaveSession()
    {
        if (_editSession == null) return;

        // A cleared picker (null) saves the session with DateTime.Today, that is today at
        // midnight.
        _editSession.SessionDate = _sessionDate ?? DateTime.Today;

        OperationResult<TherapySessionDto> result;
        if (_editSession.Id.HasValue)
        {
            result = await TherapyService.UpdateSessionAsync(_editSession);
        }
        else
        {
            result = await TherapyService.CreateSessionAsync(_editSession);
        }

        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showSessionDialog = false;
            // The reload is what makes the new or changed row appear; _sessions is never patched
            // locally.
            await LoadData();
        }
        else
        {
            // The error text comes from the result through GetErrorMessage.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Asks for confirmation first. ShowMessageBoxAsync yields a nullable bool, and only an
    /// explicit true continues, so choosing No or dismissing the box deletes nothing.
    /// </summary>
    private async Task DeleteSession(Guid id)
    {
        bool? confirmed = await DialogService.ShowMessageBoxAsync(
            L["Confirm"],
            L["DeleteConfirmation"],
            yesText: L["Yes"],
            noText: L["No"]);

        if (confirmed == true)
        {
            var result = await TherapyService.DeleteSessionAsync(id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                // A successful delete refetches both tables from the service.
                await LoadData();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
    }

    #endregion

    #region Goal Management

    /// <summary>
    /// Always starts a blank draft for the current patient, with a target date three months from
    /// today. AddMonths clamps to the last day of the target month when that month lacks the same
    /// day number.
    /// </summary>
    private void ShowNewGoal()
    {
        _newGoal = new TherapyGoalCreateDto { PatientId = PatientId };
        _goalTargetDate = DateTime.Today.AddMonths(3);
        _showGoalDialog = true;
    }

    private async Task SaveGoal()
    {
        if (_newGoal == null) return;
        // The picker value may be null, in which case the goal is created without a target date.
        _newGoal.TargetDate = _goalTargetDate;

        var result = await TherapyService.CreateGoalAsync(_newGoal);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showGoalDialog = false;
            // Reloads both lists so the new goal appears in the goals table.
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Sends only the goal Id and the new status. The row button that calls this appears only for
    /// Active goals and always passes Achieved. Success reloads both lists, which removes the
    /// button for that goal.
    /// </summary>
    private async Task UpdateGoalStatus(Guid id, TherapyGoalStatus status)
    {
        var result = await TherapyService.UpdateGoalStatusAsync(id, status);
        if (result.Valid)
        {
            Snackbar.Add(L["StatusUpdated"], Severity.Success);
            await LoadData();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Follows the same confirm, delete and reload flow as DeleteSession: only an explicit true
    /// from the message box continues.
    /// </summary>
    private async Task DeleteGoal(Guid id)
    {
        bool? confirmed = await DialogService.ShowMessageBoxAsync(
            L["Confirm"],
            L["DeleteConfirmation"],
            yesText: L["Yes"],
            noText: L["No"]);

        if (confirmed == true)
        {
            var result = await TherapyService.DeleteGoalAsync(id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                await LoadData();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Maps session status to a MudBlazor colour, which the row's StatusPill converts to a tone.
    /// Any status not listed renders as Default.
    /// </summary>
    private static Color GetSessionStatusColor(TherapySessionStatus status) => status switch
    {
        TherapySessionStatus.Canceled => Color.Warning,
        TherapySessionStatus.Completed => Color.Success,
        TherapySessionStatus.NoShow => Color.Error,
        TherapySessionStatus.Rescheduled => Color.Info,
        _ => Color.Default
    };

    /// <summary>
    /// Maps goal status straight to a StatusTone. Any unlisted value falls back to Neutral.
    /// </summary>
    private static StatusTone GetGoalStatusTone(TherapyGoalStatus status) => status switch
    {
        TherapyGoalStatus.Active => StatusTone.Info,
        TherapyGoalStatus.Achieved => StatusTone.Success,
        TherapyGoalStatus.PartiallyAchieved => StatusTone.Warning,
        TherapyGoalStatus.NotAchieved => StatusTone.Danger,
        _ => StatusTone.Neutral
    };

    #endregion
}
