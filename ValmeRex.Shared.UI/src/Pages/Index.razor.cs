/*
 * Builds the authorized root dashboard page by hand-writing the Blazor render tree. The page has a
 * header with refresh and new-patient buttons, four metric cards, a lab-cases card when that
 * module is on, and sections for quick actions, recent activity, today's appointment status,
 * patient demographics and examination trends. RefreshData is the only loader: OnInitializedAsync
 * runs it once, and the Refresh button runs it again. It fetches four datasets from
 * IDashboardService one after another, stores them in fields and re-renders. BuildRenderTree and
 * its private section renderers only read those fields, and each section falls back to an
 * EmptyState when its data is missing or empty.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Dental;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Route("/") makes this component the application's root page, and Authorize marks it as needing
/// an authenticated user wherever the router enforces authorization.
/// </summary>
[Authorize]
[Route("/")]
public class Index : ComponentBase
{
    /// <summary>
    /// Inline SVG markup strings passed as the Icon or StartIcon parameter of MudButton, MudIcon,
    /// MetricCard and EmptyState; being const, every render shares the same text.
    /// </summary>
    private const string IconRefresh = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";
    private const string IconPersonAdd = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    private const string IconPeople = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>";
    private const string IconCalendar = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>";
    private const string IconMedical = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,6h-4V4c0-1.1-0.9-2-2-2h-4C8.9,2,8,2.9,8,4v2H4C2.9,6,2,6.9,2,8v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8 C22,6.9,21.1,6,20,6z M10,4h4v2h-4V4z M16,15h-3v3h-2v-3H8v-2h3v-3h2v3h3V15z\"/></g></g>";
    private const string IconHourglass = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M6,2l0.01,6L10,12l-3.99,4.01L6,22h12v-6l-4-4l4-3.99V2H6z M16,16.5V20H8v-3.5l4-4L16,16.5z\"/></g>";
    private const string IconEventNote = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 10H7v2h10v-2zm2-7h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11zm-5-5H7v2h7v-2z\"/>";
    private const string IconSearch = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string IconArrowForward = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4l-1.41 1.41L16.17 11H4v2h12.17l-5.58 5.59L12 20l8-8z\"/>";
    private const string IconHistory = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.030 9-9s-4.03-9-9-9zm-1 5v5l4.25 2.52.77-1.28-3.52-2.09V8z\"/>";
    private const string IconEventBusy = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm3.23 9.41l1.06 1.06 2.44-2.44 2.44 2.44 1.06-1.06-2.44-2.44 2.44-2.44-1.06-1.06-2.44 2.44-2.44-2.44-1.06 1.06 2.44 2.44z\"/>";
    private const string IconPieChart = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm7.93 9H13V4.07c3.61.45 6.48 3.32 6.93 6.93zM4 12c0-4.07 3.06-7.44 7-7.93v15.86c-3.94-.49-7-3.86-7-7.930zm9 7.93V13h6.93c-.45 3.61-3.32 6.48-6.93 6.93z\"/>";
    private const string IconBarChart = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"11\" width=\"4\" x=\"4\" y=\"9\"/><rect height=\"7\" width=\"4\" x=\"16\" y=\"13\"/><rect height=\"16\" width=\"4\" x=\"10\" y=\"4\"/></g></g>";

    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync finishes, shows
    /// only the skeleton and a disabled Refresh button.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Never null: it starts as an empty DTO and is replaced by a new empty one on load failure, so
    /// BuildRenderTree can read counts without null checks.
    /// </summary>
    private DashboardStatsDto _stats = new();
    /// <summary>
    /// Each list is replaced whole by RefreshData rather than mutated, and starts empty so the
    /// section renderers show their empty states until data arrives.
    /// </summary>
    private List<RecentActivityDto> _recentActivities = new();
    private List<ExaminationTrendDto> _examinationTrends = new();
    /// <summary>
    /// Null both before the first load and after a failed load; RenderDemographics treats null and
    /// an empty gender distribution alike.
    /// </summary>
    private PatientDemographicsDto? _demographics;

    /// <summary>
    /// Session supplies the current user for the greeting and IsModuleEnabled for the lab card; the
    /// null! initializers only silence nullability checks, since injection sets these properties
    /// before rendering.
    /// </summary>
    [Inject] private AppSessionState Session { get; set; } = null!;
    /// <summary>
    /// The indexer with extra arguments formats the localized template with them, as WelcomeLine
    /// and ActivityText do with a name or subject.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDashboardService DashboardService { get; set; } = null!;

    /// <summary>
    /// Read on every render, so the greeting can change between renders as the clock moves.
    /// </summary>
    private string WelcomeLine
    {
        get
        {
            var name = Session.CurrentUser?.DisplayName;
            // A missing or whitespace-only display name gets the generic welcome, with no
            // time-of-day greeting.
            if (string.IsNullOrWhiteSpace(name))
                return L["WelcomeMessage"];

            // Uses the local clock of the machine running the component.
            var hour = DateTime.Now.Hour;
            // Hours 0–11 give morning, 12–17 afternoon, and 18–23 evening; for example 17:59 has
            // Hour 17 and picks GreetingAfternoon, while 18:00 picks GreetingEvening.
            var key = hour < 12 ? "GreetingMorning" : hour < 18 ? "GreetingAfternoon" : "GreetingEvening";
            return L[key, name];
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals because the renderer's diff matches frames by them; a
    /// new call needs its own unused constant, not a computed value. Every section renders through
    /// this method, and the loading check decides whether anything below the header appears.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle's child content sets the document title to the localized dashboard label.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Dashboard"].Value)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenComponent<PageHeader>(4);
        builder.AddComponentParameter(5, "Title", L["Dashboard"].Value);
        builder.AddComponentParameter(6, "Subtitle", WelcomeLine);
        builder.AddComponentParameter(7, "Eyebrow", L["Workspace"].Value);
        // The header's Actions fragment runs with its own builder, so its sequence numbers only
        // need to be unique inside the fragment.
        builder.AddAttribute(8, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(9);
            actions.AddComponentParameter(10, "Variant", Variant.Outlined);
            actions.AddComponentParameter(11, "StartIcon", IconRefresh);
            // Binding with this as receiver makes the component re-render after the returned Task
            // completes; the MouseEventArgs is discarded because RefreshData takes no arguments.
            actions.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshData));
            // Tied to _isLoading, so the button can't start a second refresh while one is running,
            // including the initial load.
            actions.AddComponentParameter(13, "Disabled", _isLoading);
            actions.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(15, L["Refresh"].Value)));
            actions.CloseComponent();
            actions.AddMarkupContent(16, "\n        ");
            actions.OpenComponent<MudButton>(17);
            actions.AddComponentParameter(18, "Variant", Variant.Filled);
            actions.AddComponentParameter(19, "Color", Color.Primary);
            actions.AddComponentParameter(20, "StartIcon", IconPersonAdd);
            actions.AddComponentParameter(21, "Href", "patients/new");
            actions.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, L["NewPatient"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();

        // While loading, the header stays visible and the skeleton replaces every other section;
        // the early return skips all metric and section building.
        if (_isLoading)
        {
            builder.OpenComponent<SkeletonLoader>(24);
            builder.AddComponentParameter(25, "Rows", 4);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "dashboard-metrics");

        builder.OpenComponent<MetricCard>(28);
        builder.AddComponentParameter(29, "Label", L["TotalPatients"].Value);
        // N0 formats with the current culture's group separator and no decimals, for example 12345
        // shows as 12,345 under en-US.
        builder.AddComponentParameter(30, "Value", _stats.TotalPatients.ToString("N0"));
        builder.AddComponentParameter(31, "Icon", IconPeople);
        // The plus sign and the Up trend are fixed, whatever the count, so 0 new patients shows as
        // +0 followed by the localized this-month text.
        builder.AddComponentParameter(32, "Delta", $"+{_stats.NewPatientsThisMonth} {L["ThisMonth"]}");
        builder.AddComponentParameter(33, "Trend", MetricTrend.Up);
        builder.CloseComponent();
        builder.AddMarkupContent(34, "\n\n        ");

        builder.OpenComponent<MetricCard>(35);
        builder.AddComponentParameter(36, "Label", L["TodaysAppointments"].Value);
        builder.AddComponentParameter(37, "Value", _stats.TotalBookingsToday.ToString("N0"));
        builder.AddComponentParameter(38, "Icon", IconCalendar);
        builder.AddComponentParameter(39, "Delta", $"{_stats.PendingBookingsToday} {L["Pending"]}");
        // Any pending booking switches the card to the Warning trend: 3 pending gives Warning, 0
        // gives Neutral.
        builder.AddComponentParameter(40, "Trend", _stats.PendingBookingsToday > 0 ? MetricTrend.Warning : MetricTrend.Neutral);
        builder.CloseComponent();
        builder.AddMarkupContent(41, "\n\n        ");

        builder.OpenComponent<MetricCard>(42);
        builder.AddComponentParameter(43, "Label", L["ExaminationsToday"].Value);
        builder.AddComponentParameter(44, "Value", _stats.CompletedExaminationsToday.ToString("N0"));
        builder.AddComponentParameter(45, "Icon", IconMedical);
        builder.AddComponentParameter(46, "Delta", $"{_stats.ExaminationsThisMonth} {L["ThisMonth"]}");
        builder.AddComponentParameter(47, "Trend", MetricTrend.Up);
        builder.CloseComponent();
        builder.AddMarkupContent(48, "\n\n        ");

        // Waiting counts bookings neither completed nor absent, so pending bookings stay in the
        // count. Example: 20 total, 12 completed and 3 absent give 5. The floor at zero stops a
        // negative figure: 10 total, 8 completed and 4 absent would give -2 and show 0.
        var waiting = Math.Max(0, _stats.TotalBookingsToday - _stats.CompletedExaminationsToday - _stats.AbsentBookingsToday);
        builder.OpenComponent<MetricCard>(49);
        builder.AddComponentParameter(50, "Label", L["WaitingNow"].Value);
        builder.AddComponentParameter(51, "Value", waiting.ToString("N0"));
        builder.AddComponentParameter(52, "Icon", IconHourglass);
        builder.AddComponentParameter(53, "Description", L["StillToBeSeenToday"].Value);
        builder.CloseComponent();

        builder.CloseElement();

        // Rendered without parameters, and only when the session reports the DentalLab module as
        // enabled.
        if (Session.IsModuleEnabled("DentalLab"))
        {
            builder.OpenComponent<LabCasesDueCard>(54);
            builder.CloseComponent();
        }

        // Two grid columns: quick actions and recent activity on the left, appointment status and
        // demographics on the right. The trends section is placed after the grid closes.
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "dashboard-grid");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "dashboard-grid__col");

        builder.OpenComponent<Section>(59);
        builder.AddComponentParameter(60, "Title", L["QuickActions"].Value);
        builder.AddComponentParameter(61, "Bordered", true);
        builder.AddComponentParameter(62, "Description", L["QuickActionsDescription"].Value);
        // The method group becomes the Section's child content, so it is invoked with the
        // section's builder and reads the fields at render time.
        builder.AddAttribute(63, "ChildContent", (RenderFragment)RenderQuickActions);
        builder.CloseComponent();
        // The jump from 63 to 161 leaves 64–160 to the quick-actions renderer, so the literal
        // sequence numbers used across the page never collide.
        builder.AddMarkupContent(161, "\n\n            ");

        builder.OpenComponent<Section>(162);
        builder.AddComponentParameter(163, "Title", L["RecentActivity"].Value);
        builder.AddComponentParameter(164, "Bordered", true);
        builder.AddAttribute(165, "ChildContent", (RenderFragment)RenderRecentActivity);
        builder.CloseComponent();

        builder.CloseElement();
        // The numbers after 165 skip the range 166–184 that RenderRecentActivity uses.
        builder.AddMarkupContent(185, "\n\n        ");

        builder.OpenElement(186, "div");
        builder.AddAttribute(187, "class", "dashboard-grid__col");

        builder.OpenComponent<Section>(188);
        builder.AddComponentParameter(189, "Title", L["TodaysAppointmentStatus"].Value);
        builder.AddComponentParameter(190, "Bordered", true);
        builder.AddAttribute(191, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(192);
            actions.AddComponentParameter(193, "Variant", Variant.Text);
            actions.AddComponentParameter(194, "Size", Size.Small);
            actions.AddComponentParameter(195, "Href", "bookings");
            actions.AddAttribute(196, "ChildContent", (RenderFragment)(content => content.AddContent(197, L["ViewToday"].Value)));
            actions.CloseComponent();
        }));
        // The status renderer owns numbers 199–281, which is why the next literal here is 282.
        builder.AddAttribute(198, "ChildContent", (RenderFragment)RenderAppointmentStatus);
        builder.CloseComponent();
        builder.AddMarkupContent(282, "\n\n            ");

        builder.OpenComponent<Section>(283);
        builder.AddComponentParameter(284, "Title", L["PatientDemographics"].Value);
        builder.AddComponentParameter(285, "Bordered", true);
        // The demographics renderer uses 287–322, and the trends section continues from 323.
        builder.AddAttribute(286, "ChildContent", (RenderFragment)RenderDemographics);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Outside both grid columns, so the trend chart spans the full width below them.
        builder.OpenComponent<Section>(323);
        builder.AddComponentParameter(324, "Title", L["ExaminationTrends"].Value);
        builder.AddComponentParameter(325, "Bordered", true);
        builder.AddComponentParameter(326, "Description", L["Last7Days"].Value);
        builder.AddAttribute(327, "ChildContent", (RenderFragment)RenderExaminationTrends);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each RenderQuickAction call reuses sequence numbers 0–22, so each is wrapped in its own
    /// region. A region gives its contents a separate numbering scope, which keeps the four
    /// structurally identical links apart during diffing.
    /// </summary>
    private void RenderQuickActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "quick-actions");

        builder.OpenRegion(66);
        RenderQuickAction(builder, "patients/new", IconPersonAdd, L["NewPatient"].Value, L["AddNewRecord"].Value);
        builder.CloseRegion();
        builder.AddMarkupContent(89, "\n                    ");

        builder.OpenRegion(90);
        RenderQuickAction(builder, "bookings/new", IconEventNote, L["NewBooking"].Value, L["ScheduleQuickVisit"].Value);
        builder.CloseRegion();
        builder.AddMarkupContent(113, "\n                    ");

        builder.OpenRegion(114);
        RenderQuickAction(builder, "examinations", IconMedical, L["StartExamination"].Value, L["OpenClinicalEncounter"].Value);
        builder.CloseRegion();
        builder.AddMarkupContent(137, "\n                    ");

        builder.OpenRegion(138);
        RenderQuickAction(builder, "patients", IconSearch, L["FindPatient"].Value, L["SearchRecords"].Value);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// Static because it touches no instance state: it writes a link with an icon, a title and a
    /// hint line, and a trailing arrow icon. Text passes through AddContent, so title and hint are
    /// rendered as text, not markup; href is written as given.
    /// </summary>
    private static void RenderQuickAction(RenderTreeBuilder builder, string href, string icon, string title, string hint)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "quick-action");
        builder.AddAttribute(2, "href", href);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "quick-action__icon");
        builder.OpenComponent<MudIcon>(5);
        builder.AddComponentParameter(6, "Icon", icon);
        builder.AddComponentParameter(7, "Size", Size.Small);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n                        ");

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "quick-action__body");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "quick-action__title");
        builder.AddContent(13, title);
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n                            ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "quick-action__hint");
        builder.AddContent(17, hint);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n                        ");

        builder.OpenComponent<MudIcon>(19);
        builder.AddComponentParameter(20, "Icon", IconArrowForward);
        builder.AddComponentParameter(21, "Size", Size.Small);
        // The arrow gets both the chevron class and rtl-mirror, so the stylesheet can treat it
        // apart from the leading icon.
        builder.AddComponentParameter(22, "Class", "quick-action__chevron rtl-mirror");
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Only the first six entries appear, out of the up to ten that RefreshData requests; an empty
    /// list renders the EmptyState instead of the list.
    /// </summary>
    private void RenderRecentActivity(RenderTreeBuilder builder)
    {
        if (_recentActivities.Any())
        {
            builder.OpenElement(166, "ol");
            builder.AddAttribute(167, "class", "activity-feed");
            // Sequence numbers repeat on every pass of the loop; with no keys, the diff matches
            // items by position, so an entry inserted at the top updates every row.
            foreach (var activity in _recentActivities.Take(6))
            {
                builder.OpenElement(168, "li");
                builder.AddAttribute(169, "class", "activity-feed__item");
                builder.OpenElement(170, "span");
                // Unknown activity types fall through ActivityDotClass to the neutral dot
                // modifier.
                builder.AddAttribute(171, "class", "activity-feed__dot " + ActivityDotClass(activity.Type));
                builder.CloseElement();
                builder.AddMarkupContent(172, "\n                                ");
                builder.OpenElement(173, "div");
                builder.AddAttribute(174, "class", "activity-feed__body");
                builder.OpenElement(175, "div");
                builder.AddAttribute(176, "class", "activity-feed__title");
                builder.AddContent(177, ActivityText(activity));
                builder.CloseElement();
                builder.AddMarkupContent(178, "\n                                    ");
                builder.OpenElement(179, "div");
                builder.AddAttribute(180, "class", "activity-feed__time ds-tabular");
                // Formatted with the current culture, for example a timestamp of 5 March at 14:07
                // shows as 5 Mar 14:07 under English culture.
                builder.AddContent(181, activity.Timestamp.ToString("d MMM HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<EmptyState>(182);
        builder.AddComponentParameter(183, "Icon", IconHistory);
        builder.AddComponentParameter(184, "Title", L["NoRecentActivity"].Value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The bars appear only when there is at least one booking today; zero bookings show the empty
    /// state with a prompt instead. Each RenderStatusBar call reuses numbers 0–24, so each runs in
    /// its own region.
    /// </summary>
    private void RenderAppointmentStatus(RenderTreeBuilder builder)
    {
        if (_stats.TotalBookingsToday > 0)
        {
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "status-bars");

            // Each share is taken against the same total and computed on its own: 20 bookings with
            // 12 completed, 5 pending and 3 absent give 60, 25 and 15. Nothing forces the three to
            // add up to 100.
            var completedPct = GetPercentage(_stats.CompletedExaminationsToday, _stats.TotalBookingsToday);
            var pendingPct = GetPercentage(_stats.PendingBookingsToday, _stats.TotalBookingsToday);
            var absentPct = GetPercentage(_stats.AbsentBookingsToday, _stats.TotalBookingsToday);

            builder.OpenRegion(201);
            RenderStatusBar(builder, L["Completed"].Value, _stats.CompletedExaminationsToday, _stats.TotalBookingsToday, completedPct, "status-bar__fill--success");
            builder.CloseRegion();
            builder.AddMarkupContent(226, "\n                            ");

            builder.OpenRegion(227);
            RenderStatusBar(builder, L["Pending"].Value, _stats.PendingBookingsToday, _stats.TotalBookingsToday, pendingPct, "status-bar__fill--warning");
            builder.CloseRegion();
            builder.AddMarkupContent(252, "\n                            ");

            builder.OpenRegion(253);
            RenderStatusBar(builder, L["Absent"].Value, _stats.AbsentBookingsToday, _stats.TotalBookingsToday, absentPct, "status-bar__fill--danger");
            builder.CloseRegion();

            builder.CloseElement();
            return;
        }

        builder.OpenComponent<EmptyState>(278);
        builder.AddComponentParameter(279, "Icon", IconEventBusy);
        builder.AddComponentParameter(280, "Title", L["NoAppointmentsToday"].Value);
        builder.AddComponentParameter(281, "Subtitle", L["StartByAddingAppointment"].Value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows a label, the count as strong text, " / ", the total, and the rounded percentage, then
    /// a track whose fill width is the unrounded percentage.
    /// </summary>
    private static void RenderStatusBar(RenderTreeBuilder builder, string label, int count, int total, double percentage, string fillModifier)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "status-bar");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "status-bar__head");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "status-bar__label");
        builder.AddContent(6, label);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n                                    ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "status-bar__value ds-tabular");
        builder.OpenElement(10, "strong");
        builder.AddContent(11, count);
        builder.CloseElement();
        builder.AddContent(12, " / ");
        builder.AddContent(13, total);
        builder.AddMarkupContent(14, "\n                                        ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "status-bar__pct");
        // The 0 format rounds for display only, so 33.333 shows as 33% while the fill width keeps
        // the full value.
        builder.AddContent(17, percentage.ToString("0"));
        builder.AddContent(18, "%");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n                                ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "status-bar__track");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "status-bar__fill " + fillModifier);
        // Invariant formatting keeps the decimal point a dot; under a culture that writes commas,
        // ordinary interpolation would produce an invalid CSS width such as 33,5%.
        builder.AddAttribute(24, "style", FormattableString.Invariant($"width: {percentage}%"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Shown only when demographics loaded and have at least one gender entry; once that holds, the
    /// age-group block renders even if it has no groups, leaving an empty chip row.
    /// </summary>
    private void RenderDemographics(RenderTreeBuilder builder)
    {
        if (_demographics != null && _demographics.GenderDistribution.Any())
        {
            builder.OpenElement(287, "div");
            builder.AddAttribute(288, "class", "demographics");

            builder.OpenElement(289, "div");
            builder.AddAttribute(290, "class", "demographics__group");
            builder.OpenElement(291, "div");
            builder.AddAttribute(292, "class", "demographics__label");
            builder.AddContent(293, L["GenderDistribution"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(294, "\n                            ");
            builder.OpenElement(295, "div");
            builder.AddAttribute(296, "class", "demographics__chips");
            // Gender chips follow the collection's own enumeration order, while age groups below
            // are sorted.
            foreach (var gender in _demographics.GenderDistribution)
            {
                builder.OpenElement(297, "span");
                // GenderChipClass adds a colour modifier for Male and Female only; other keys get
                // just the base chip class.
                builder.AddAttribute(298, "class", "demographic-chip " + GenderChipClass(gender.Key));
                // The chip label comes from LocalizerExtensions.Lookup, given the raw gender key.
                builder.AddContent(299, LocalizerExtensions.Lookup(L, gender.Key));
                builder.AddMarkupContent(300, "\n                                        ");
                builder.OpenElement(301, "span");
                builder.AddAttribute(302, "class", "demographic-chip__count ds-tabular");
                builder.AddContent(303, gender.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(304, "\n                        ");

            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "demographics__group");
            builder.OpenElement(307, "div");
            builder.AddAttribute(308, "class", "demographics__label");
            builder.AddContent(309, L["AgeGroups"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(310, "\n                            ");
            builder.OpenElement(311, "div");
            builder.AddAttribute(312, "class", "demographics__chips");
            // Sorted with the key type's default comparer; if the keys are text, "18-30" sorts
            // before "5-17", because the comparison is by characters, not by numeric value.
            foreach (var ageGroup in _demographics.AgeGroupDistribution.OrderBy(g => g.Key))
            {
                builder.OpenElement(313, "span");
                builder.AddAttribute(314, "class", "demographic-chip");
                builder.AddContent(315, ageGroup.Key);
                builder.AddMarkupContent(316, "\n                                        ");
                builder.OpenElement(317, "span");
                builder.AddAttribute(318, "class", "demographic-chip__count ds-tabular");
                builder.AddContent(319, ageGroup.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            return;
        }

        builder.OpenComponent<EmptyState>(320);
        builder.AddComponentParameter(321, "Icon", IconPieChart);
        builder.AddComponentParameter(322, "Title", L["NoPatientData"].Value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Bars are scaled against the busiest day among the last seven entries. Example: counts 2, 5
    /// and 0 with a maximum of 5 give heights 40%, 100% and 0%, and the 0% bar is raised to the 4%
    /// floor.
    /// </summary>
    private void RenderExaminationTrends(RenderTreeBuilder builder)
    {
        if (_examinationTrends.Any())
        {
            builder.OpenElement(328, "div");
            builder.AddAttribute(329, "class", "sparkline-chart");

            // Keeps the service's order and at most the last seven entries, even though
            // RefreshData already asks for seven days.
            var lastWeek = _examinationTrends.TakeLast(7).ToList();
            var maxCount = lastWeek.Max(t => t.Count);
            // When every count is zero, the divisor becomes 1 so the division is defined; every
            // height is then 0 and renders at the 4% floor.
            if (maxCount == 0)
                maxCount = 1;

            foreach (var trend in lastWeek)
            {
                var height = trend.Count * 100.0 / maxCount;
                builder.OpenElement(330, "div");
                builder.AddAttribute(331, "class", "sparkline-bar");
                builder.OpenElement(332, "div");
                builder.AddAttribute(333, "class", "sparkline-bar__count ds-tabular");
                builder.AddContent(334, trend.Count);
                builder.CloseElement();
                builder.AddMarkupContent(335, "\n                        ");
                builder.OpenElement(336, "div");
                builder.AddAttribute(337, "class", "sparkline-bar__track");
                builder.OpenElement(338, "div");
                builder.AddAttribute(339, "class", "sparkline-bar__fill");
                // Invariant formatting with 0.## keeps a dot decimal and at most two places: 1 out
                // of 3 gives 33.333…, written as 33.33%.
                builder.AddAttribute(340, "style", FormattableString.Invariant($"height: {Math.Max(height, 4.0):0.##}%"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(341, "\n                        ");
                builder.OpenElement(342, "div");
                builder.AddAttribute(343, "class", "sparkline-bar__date ds-mono");
                builder.OpenElement(344, "span");
                builder.AddAttribute(345, "class", "sparkline-bar__day");
                // ddd gives the current culture's abbreviated day name; the second span adds day
                // and month, such as 5 Mar.
                builder.AddContent(346, trend.Date.ToString("ddd"));
                builder.CloseElement();
                builder.AddMarkupContent(347, "\n                            ");
                builder.OpenElement(348, "span");
                builder.AddAttribute(349, "class", "sparkline-bar__dom");
                builder.AddContent(350, trend.Date.ToString("d MMM"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            return;
        }

        builder.OpenComponent<EmptyState>(351);
        builder.AddComponentParameter(352, "Icon", IconBarChart);
        builder.AddComponentParameter(353, "Title", L["NoExaminationData"].Value);
        builder.CloseComponent();
    }

    /// <summary>
    /// The first render has already happened with _isLoading true, so the skeleton shows while this
    /// awaits the data.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await RefreshData();
    }

    /// <summary>
    /// The four service calls run one after another, not in parallel. The catch handles every
    /// Exception type, so control always reaches the reset of _isLoading below.
    /// </summary>
    private async Task RefreshData()
    {
        _isLoading = true;
        // Forces a render before the first await, so a refresh started by the button shows the
        // skeleton and disables itself straight away.
        StateHasChanged();

        try
        {
            _stats = await DashboardService.GetDashboardStatsAsync();
            _demographics = await DashboardService.GetPatientDemographicsAsync();

            // Ten entries are requested although RenderRecentActivity shows at most six.
            var activities = await DashboardService.GetRecentActivitiesAsync(10);
            // Materializing once means later renders enumerate a stored list instead of re-running
            // whatever sequence the service returned.
            _recentActivities = activities.ToList();

            var trends = await DashboardService.GetExaminationTrendsAsync(7);
            _examinationTrends = trends.ToList();
        }
        catch (Exception ex)
        {
            // The exception message goes to the console, and the page gives no error display
            // beyond the empty states.
            Console.WriteLine($"Dashboard data load error: {ex.Message}");
            // Any failure discards all four datasets, including those already loaded, so the page
            // never mixes fresh data with missing pieces. For example, if activities fail after
            // stats and demographics succeed, stats and demographics are cleared too.
            _stats = new DashboardStatsDto();
            _demographics = null;
            _recentActivities = new List<RecentActivityDto>();
            _examinationTrends = new List<ExaminationTrendDto>();
        }

        _isLoading = false;
        // Renders the loaded data or the empty states; when the button triggered the refresh, the
        // event callback adds one more render after this.
        StateHasChanged();
    }

    /// <summary>
    /// Human-readable, localized line for a recent-activity entry.
    /// </summary>
    private string ActivityText(RecentActivityDto activity)
    {
        // A null or empty subject skips localization entirely and shows the stored description as
        // it is.
        if (string.IsNullOrEmpty(activity.Subject))
            return activity.Description;

        // Known types put the subject into a localized template, for example Type "Booking" with a
        // subject fills ActivityBooking with that subject. Any other type falls back to the
        // description.
        return activity.Type switch
        {
            "Patient" => L["ActivityNewPatient", activity.Subject],
            "Booking" => L["ActivityBooking", activity.Subject],
            "Examination" => L["ActivityExamination", activity.Subject],
            _ => activity.Description
        };
    }

    /// <summary>Percentage of a count against a total, guarding divide-by-zero.</summary>
    private static double GetPercentage(int value, int total)
        => total <= 0 ? 0 : value * 100.0 / total;

    /// <summary>Semantic colour class for an activity feed dot, by record type.</summary>
    private static string ActivityDotClass(string type) => type switch
    {
        "Patient" => "activity-feed__dot--brand",
        "Booking" => "activity-feed__dot--info",
        "Examination" => "activity-feed__dot--success",
        _ => "activity-feed__dot--neutral",
    };

    /// <summary>Semantic colour class for a demographic chip, by gender name.</summary>
    private static string GenderChipClass(string gender) => gender switch
    {
        "Male" => "demographic-chip--info",
        "Female" => "demographic-chip--brand",
        _ => string.Empty,
    };
}
