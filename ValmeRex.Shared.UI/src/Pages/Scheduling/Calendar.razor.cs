/*
 * Renders the /calendar page, which loads a day, week or month of appointments from the calendar
 * service and draws it as a timeline, a per-day list, a month table or a grid of lanes. Navigation
 * buttons and view switches change _currentDate or _viewMode and then call LoadCalendarData.
 * LoadCalendarData fetches only the DTO for the active mode, trims every loaded day to the shell's
 * clinic selection and sets _isLoading around the request. BuildRenderTree picks the sub-view from
 * _viewMode and the matching DTO. The day view can also be split into chair or doctor lanes;
 * SetDayGrouping fetches each column list once and DayLanes lays it out on a half-hour grid.
 * Clicking an appointment opens the booking edit route, and clicking a free lane cell opens the
 * new-booking route.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Globalization;
using System.Linq;

namespace ValmeRex.Shared.UI.Pages.Scheduling;

/// <summary>
/// The Authorize attribute limits this routable page to authorized users, and the component writes
/// its whole render tree by hand in BuildRenderTree.
/// </summary>
[Authorize]
[Route("/calendar")]
public class Calendar : ComponentBase
{
    /// <summary>
    /// Length of one row of the lane grid in minutes. DayLanes divides times by it to pick rows, so
    /// a 12-hour day becomes 24 rows.
    /// </summary>
    private const int SlotMinutes = 30;

    /// <summary>
    /// These four SVG path strings are passed as the Icon or StartIcon of the MudBlazor buttons and
    /// the empty state. The two chevrons also carry the rtl-mirror class where they are used.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string ChevronLeftIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.41 7.41L14 6l-6 6 6 6 1.41-1.41L10.83 12z\"/>";
    private const string ChevronRightIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 6L8.59 7.41 13.17 12l-4.58 4.59L10 18l6-6z\"/>";
    private const string NoEventsIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm3.23 9.41l1.06 1.06 2.44-2.44 2.44 2.44 1.06-1.06-2.44-2.44 2.44-2.44-1.06-1.06-2.44 2.44-2.44-2.44-1.06 1.06 2.44 2.44z\"/>";

    /// <summary>
    /// Active view: "day", "week" or "month". The render branch, LoadCalendarData, GetPeriodTitle
    /// and the period switches all compare against these exact strings, and any other value matches
    /// none of them.
    /// </summary>
    private string _viewMode = "week";
    /// <summary>
    /// Each load refreshes only the DTO for the active view. The other two keep whatever was last
    /// fetched and are not rendered until their view is active again.
    /// </summary>
    private CalendarDayDto? _currentDay;
    private CalendarWeekDto? _currentWeek;
    private CalendarMonthDto? _currentMonth;
    /// <summary>
    /// Starts true, so the first render, before OnInitializedAsync finishes, shows the skeleton
    /// instead of an empty section.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Anchor date for every fetch. In day view it is the day itself, in week view any day of the
    /// wanted week, and in month view its year and month select the month.
    /// </summary>
    private DateTime _currentDate = DateTime.Today;

    private bool _isRtl => CultureState.GetCurrentCulture().TextInfo.IsRightToLeft;

    [Inject] private CultureState CultureState { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IEmployeeService EmployeeService { get; set; } = null!;
    [Inject] private IBookingResourceService ResourceService { get; set; } = null!;
    /// <summary>
    /// Used only to resolve BranchSelection optionally. Where that service is not registered,
    /// GetService returns null and every branch filter keeps all items.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private ICalendarService CalendarService { get; set; } = null!;
    /// <summary>The shell-wide clinic selection (empty = All clinics).</summary>
    private Shared.UI.Services.BranchSelection? Branch => Services.GetService<Shared.UI.Services.BranchSelection>();

    /// <summary>
    /// Sequence numbers passed to the builder are fixed per call site. Inside loops every iteration
    /// reuses the same numbers, so the diff matches repeated siblings by their order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Everything the page shows is handed to ModuleGuard as its ChildContent, together with
        // the module name "Calendar".
        __builder.OpenComponent<ModuleGuard>(0);
        __builder.AddComponentParameter(1, "Module", "Calendar");
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<PageHeader>(3);
            __builder2.AddComponentParameter(4, "Title", (string)L["AppointmentCalendar"]);
            __builder2.AddComponentParameter(5, "Eyebrow", (string)L["Operations"]);
            __builder2.AddAttribute(6, "Actions", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<MudButton>(7);
                __builder3.AddComponentParameter(8, "Variant", Variant.Filled);
                __builder3.AddComponentParameter(9, "Color", Color.Primary);
                __builder3.AddComponentParameter(10, "StartIcon", AddIcon);
                // This button and the empty-state button in the day view both call
                // CreateNewBooking, which opens the booking form with no prefilled time or lane.
                __builder3.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewBooking));
                __builder3.AddAttribute(12, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(13, L["NewAppointment"])));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();

            __builder2.OpenElement(15, "div");
            __builder2.AddAttribute(16, "class", "calendar-toolbar");
            __builder2.OpenElement(17, "div");
            __builder2.AddAttribute(18, "class", "calendar-nav");

            __builder2.OpenComponent<MudButton>(19);
            __builder2.AddComponentParameter(20, "Variant", Variant.Outlined);
            __builder2.AddComponentParameter(21, "Size", Size.Small);
            // Resets the anchor to today without changing the view, then reloads.
            __builder2.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToToday));
            __builder2.AddAttribute(23, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(24, L["Today"])));
            __builder2.CloseComponent();

            __builder2.OpenComponent<MudIconButton>(26);
            __builder2.AddComponentParameter(27, "aria-label", L["PreviousPeriod"]);
            __builder2.AddComponentParameter(28, "title", L["PreviousPeriod"]);
            __builder2.AddComponentParameter(29, "Icon", ChevronLeftIcon);
            __builder2.AddComponentParameter(30, "Size", Size.Small);
            __builder2.AddComponentParameter(31, "Class", "rtl-mirror");
            __builder2.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPeriod));
            __builder2.CloseComponent();

            __builder2.OpenComponent<MudIconButton>(34);
            __builder2.AddComponentParameter(35, "aria-label", L["NextPeriod"]);
            __builder2.AddComponentParameter(36, "title", L["NextPeriod"]);
            __builder2.AddComponentParameter(37, "Icon", ChevronRightIcon);
            __builder2.AddComponentParameter(38, "Size", Size.Small);
            __builder2.AddComponentParameter(39, "Class", "rtl-mirror");
            __builder2.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPeriod));
            __builder2.CloseComponent();

            __builder2.OpenElement(42, "span");
            __builder2.AddAttribute(43, "class", "calendar-nav__period");
            // GetPeriodTitle builds the label from _currentDate, or from the loaded week's start
            // and end in week view.
            __builder2.AddContent(44, GetPeriodTitle());
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.OpenElement(46, "div");
            __builder2.AddAttribute(47, "class", "calendar-views");
            // Each tuple pairs the mode string stored in _viewMode with the localizer key of its
            // label. The foreach variable is fresh on every iteration, so each onclick lambda
            // captures its own mode.
            foreach (var (mode, label) in new[] { ("day", "DayView"), ("week", "WeekView"), ("month", "MonthView") })
            {
                __builder2.OpenElement(48, "button");
                __builder2.AddAttribute(49, "type", "button");
                // The button of the current mode gets is-active; the others keep a trailing space
                // in their class string.
                __builder2.AddAttribute(50, "class", "calendar-view-btn " + (_viewMode == mode ? "is-active" : ""));
                __builder2.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetViewMode(mode)));
                __builder2.AddContent(52, L[label]);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();

            __builder2.OpenComponent<Section>(66);
            __builder2.AddComponentParameter(67, "Bordered", true);
            __builder2.AddAttribute(68, "ChildContent", (RenderFragment)(__builder3 =>
            {
                // The loading skeleton takes precedence. Otherwise a view renders only when its
                // DTO is non-null, so a failed first load leaves the section empty instead of
                // throwing.
                if (_isLoading)
                {
                    __builder3.OpenComponent<SkeletonLoader>(69);
                    __builder3.AddComponentParameter(70, "Rows", 6);
                    __builder3.CloseComponent();
                }
                else if (_viewMode == "day" && _currentDay is not null)
                {
                    RenderDayView(__builder3);
                }
                else if (_viewMode == "week" && _currentWeek is not null)
                {
                    RenderWeekView(__builder3);
                }
                else if (_viewMode == "month" && _currentMonth is not null)
                {
                    RenderMonthView(__builder3);
                }
            }));
            __builder2.CloseComponent();

            // Fixed legend of four colour modifiers with their localizer keys; it does not depend
            // on the loaded data.
            __builder2.OpenElement(294, "div");
            __builder2.AddAttribute(295, "class", "calendar-legend");
            __builder2.OpenElement(296, "span");
            __builder2.AddAttribute(297, "class", "calendar-legend__label");
            __builder2.AddContent(298, L["Status"]);
            __builder2.AddContent(299, ":");
            __builder2.CloseElement();
            foreach (var (modifier, label) in new[] { ("info", "Confirmed"), ("warning", "Pending"), ("success", "Completed"), ("danger", "Absent") })
            {
                __builder2.OpenElement(301, "span");
                __builder2.AddAttribute(302, "class", "calendar-legend__item");
                // The only variable part of this markup is a modifier taken from the fixed array
                // above.
                __builder2.AddMarkupContent(303, $"<span class=\"calendar-legend__dot calendar-legend__dot--{modifier}\"></span> ");
                __builder2.AddContent(304, L[label]);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    private void RenderDayView(RenderTreeBuilder __builder)
    {
        // Called only after BuildRenderTree checked _currentDay for null, which is what the
        // null-forgiving operator relies on.
        var day = _currentDay!;

        __builder.OpenElement(71, "div");
        __builder.AddAttribute(72, "class", "calendar-day");

        __builder.OpenElement(73, "div");
        __builder.AddAttribute(74, "class", "calendar-day__stats");
        // Three headline counters read directly from the DTO. Each modifier string begins with a
        // space so it can be appended to the base class.
        foreach (var (value, modifier, label) in new[]
                 {
                     (day.TotalAppointments, "", "Total"),
                     (day.ConfirmedCount, " calendar-day__stat-value--info", "Confirmed"),
                     (day.CompletedCount, " calendar-day__stat-value--success", "Completed")
                 })
        {
            __builder.OpenElement(75, "div");
            __builder.AddAttribute(76, "class", "calendar-day__stat");
            __builder.OpenElement(77, "div");
            __builder.AddAttribute(78, "class", "calendar-day__stat-value ds-tabular" + modifier);
            __builder.AddContent(79, value);
            __builder.CloseElement();
            __builder.OpenElement(81, "div");
            __builder.AddAttribute(82, "class", "calendar-day__stat-label");
            __builder.AddContent(83, L[label]);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(105, "div");
        __builder.AddAttribute(106, "class", "calendar-views calendar-day__grouping");
        // The grouping buttons switch between the plain timeline and lanes by chair or doctor,
        // with labels looked up as "CalendarGroup_" plus the grouping name.
        foreach (var grouping in new[] { "list", "chair", "doctor" })
        {
            __builder.OpenElement(107, "button");
            __builder.AddAttribute(108, "type", "button");
            __builder.AddAttribute(109, "class", "calendar-view-btn " + (_dayGrouping == grouping ? "is-active" : ""));
            __builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetDayGrouping(grouping)));
            __builder.AddContent(111, L["CalendarGroup_" + grouping]);
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // Any grouping other than "list" hands the whole body to DayLanes. DayLanes also covers a
        // day with no appointments by drawing an empty grid.
        if (_dayGrouping != "list")
        {
            __builder.AddContent(112, DayLanes());
        }
        else if (day.Appointments.Any())
        {
            __builder.OpenElement(113, "ol");
            __builder.AddAttribute(114, "class", "calendar-timeline");
            // Timeline items are listed in order of start time.
            foreach (var appointment in day.Appointments.OrderBy(a => a.Start))
            {
                __builder.OpenElement(115, "li");
                __builder.AddAttribute(116, "class", "calendar-timeline__item");
                __builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewAppointment(appointment.Id)));

                __builder.OpenElement(118, "div");
                __builder.AddAttribute(119, "class", "calendar-timeline__time ds-mono");
                __builder.AddContent(120, appointment.Start.ToString("HH:mm"));
                __builder.CloseElement();

                __builder.OpenElement(122, "span");
                __builder.AddAttribute(123, "class", "calendar-timeline__dot");
                // The appointment's Color is written into a CSS custom property on the dot.
                __builder.AddAttribute(124, "style", "--dot-color: " + appointment.Color);
                __builder.CloseElement();

                __builder.OpenElement(126, "div");
                __builder.AddAttribute(127, "class", "calendar-timeline__body");
                __builder.OpenElement(128, "div");
                __builder.AddAttribute(129, "class", "calendar-timeline__title");
                __builder.AddContent(130, appointment.Title);
                __builder.CloseElement();
                // LaneSubtitle joins reason, doctor and resource and skips empty parts. The meta
                // line is left out when all three are empty.
                var subtitle = LaneSubtitle(appointment);
                if (!string.IsNullOrEmpty(subtitle))
                {
                    __builder.OpenElement(131, "div");
                    __builder.AddAttribute(132, "class", "calendar-timeline__meta");
                    __builder.AddContent(133, subtitle);
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                __builder.OpenElement(135, "span");
                // StatusKey lower-cases the status for the class modifier. The label below looks
                // the raw status up as a localizer key, using an empty key when Status is null.
                __builder.AddAttribute(136, "class", "calendar-status calendar-status--" + StatusKey(appointment.Status));
                __builder.AddMarkupContent(137, "<span class=\"calendar-status__dot\"></span> ");
                __builder.AddContent(138, L[appointment.Status ?? string.Empty]);
                __builder.CloseElement();

                // The chevron has no click handler of its own. Its click bubbles to the list
                // item's onclick, which opens the booking.
                __builder.OpenComponent<MudIconButton>(140);
                __builder.AddComponentParameter(141, "aria-label", L["Details"]);
                __builder.AddComponentParameter(142, "title", L["Details"]);
                __builder.AddComponentParameter(143, "Icon", ChevronRightIcon);
                __builder.AddComponentParameter(144, "Size", Size.Small);
                __builder.AddComponentParameter(145, "Class", "calendar-timeline__chevron rtl-mirror");
                __builder.CloseComponent();

                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else
        {
            // Reached only in list grouping when the day has no appointments.
            __builder.OpenComponent<EmptyState>(146);
            __builder.AddComponentParameter(147, "Icon", NoEventsIcon);
            __builder.AddComponentParameter(148, "Title", (string)L["NoAppointmentsToday"]);
            __builder.AddComponentParameter(149, "Subtitle", (string)L["NoAppointmentsScheduled"]);
            __builder.AddAttribute(150, "ActionContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudButton>(151);
                __builder2.AddComponentParameter(152, "Variant", Variant.Filled);
                __builder2.AddComponentParameter(153, "Color", Color.Primary);
                __builder2.AddComponentParameter(154, "StartIcon", AddIcon);
                __builder2.AddComponentParameter(155, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewBooking));
                __builder2.AddAttribute(156, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(157, L["NewAppointment"])));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        __builder.CloseElement();
    }

    private void RenderWeekView(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(158, "div");
        __builder.AddAttribute(159, "class", "calendar-week");
        // BuildRenderTree null-checked _currentWeek before calling this method.
        foreach (var day in _currentWeek!.Days)
        {
            // Only the date parts are compared, so a Date that carries a time of day still marks
            // today's column.
            var isToday = day.Date.Date == DateTime.Today;
            __builder.OpenElement(160, "div");
            __builder.AddAttribute(161, "class", "calendar-week__day " + (isToday ? "is-today" : ""));

            __builder.OpenElement(162, "div");
            __builder.AddAttribute(163, "class", "calendar-week__head");
            __builder.OpenElement(164, "span");
            __builder.AddAttribute(165, "class", "calendar-week__dow");
            __builder.AddContent(166, day.Date.ToString("ddd"));
            __builder.CloseElement();
            __builder.OpenElement(168, "span");
            __builder.AddAttribute(169, "class", "calendar-week__dom ds-tabular");
            __builder.AddContent(170, day.Date.Day);
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(172, "div");
            __builder.AddAttribute(173, "class", "calendar-week__body");
            if (day.Appointments.Any())
            {
                // At most six appointments are listed per day, earliest first. A day with 9
                // bookings shows six of them and "+3" below.
                foreach (var apt in day.Appointments.OrderBy(a => a.Start).Take(6))
                {
                    __builder.OpenElement(174, "button");
                    __builder.AddAttribute(175, "type", "button");
                    __builder.AddAttribute(176, "class", "calendar-week__apt");
                    __builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewAppointment(apt.Id)));
                    __builder.OpenElement(178, "span");
                    __builder.AddAttribute(179, "class", "calendar-week__apt-dot");
                    __builder.AddAttribute(180, "style", "--dot-color: " + apt.Color);
                    __builder.CloseElement();
                    __builder.OpenElement(182, "span");
                    __builder.AddAttribute(183, "class", "calendar-week__apt-time ds-mono");
                    __builder.AddContent(184, apt.Start.ToString("HH:mm"));
                    __builder.CloseElement();
                    __builder.OpenElement(186, "span");
                    __builder.AddAttribute(187, "class", "calendar-week__apt-name");
                    __builder.AddContent(188, apt.PatientName);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The overflow figure is the total count minus the six shown; Count() enumerates
                // Appointments again each time.
                if (day.Appointments.Count() > 6)
                {
                    __builder.OpenElement(189, "div");
                    __builder.AddAttribute(190, "class", "calendar-week__more ds-tabular");
                    __builder.AddMarkupContent(191, "+");
                    __builder.AddContent(192, day.Appointments.Count() - 6);
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.OpenElement(193, "div");
                __builder.AddAttribute(194, "class", "calendar-week__empty");
                __builder.AddContent(195, L["NoAppointmentsWeek"]);
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    private void RenderMonthView(RenderTreeBuilder __builder)
    {
        var month = _currentMonth!;

        __builder.OpenElement(196, "div");
        __builder.AddAttribute(197, "class", "calendar-month");

        __builder.OpenElement(198, "div");
        __builder.AddAttribute(199, "class", "calendar-month__hero");
        __builder.OpenElement(200, "div");
        __builder.AddAttribute(201, "class", "calendar-month__hero-text");
        __builder.OpenElement(202, "div");
        __builder.AddAttribute(203, "class", "calendar-month__hero-eyebrow");
        __builder.AddContent(204, L["MonthView"]);
        __builder.CloseElement();
        __builder.OpenElement(206, "div");
        __builder.AddAttribute(207, "class", "calendar-month__hero-name");
        __builder.AddContent(208, month.MonthName);
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(210, "div");
        __builder.AddAttribute(211, "class", "calendar-month__hero-stats");
        // StatsByStatus pairs are shown in the DTO's own order, and each key is printed as given,
        // not passed through the localizer.
        foreach (var stat in month.StatsByStatus)
        {
            __builder.OpenElement(212, "div");
            __builder.AddAttribute(213, "class", "calendar-month__hero-stat");
            __builder.OpenElement(214, "span");
            __builder.AddAttribute(215, "class", "calendar-month__hero-stat-value ds-tabular");
            __builder.AddContent(216, stat.Value);
            __builder.CloseElement();
            __builder.OpenElement(218, "span");
            __builder.AddAttribute(219, "class", "calendar-month__hero-stat-label");
            __builder.AddContent(220, stat.Key);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenComponent<MudTable<CalendarDayDto>>(222);
        // Only days with at least one appointment become table rows, so a month with no bookings
        // shows the headers with no rows.
        __builder.AddComponentParameter(223, "Items", month.Days.Where(d => d.TotalAppointments > 0));
        __builder.AddComponentParameter(224, "Hover", true);
        __builder.AddAttribute(225, "HeaderContent", (RenderFragment)(__builder2 =>
        {
            // These header keys line up with the six cells written per row: the date cell, then
            // five counters in the same order.
            foreach (var label in new[] { "Date", "Total", "Confirmed", "Completed", "Pending", "Absent" })
            {
                __builder2.OpenComponent<MudTh>(226);
                __builder2.AddAttribute(227, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(228, L[label])));
                __builder2.CloseComponent();
            }
        }));
        __builder.AddAttribute(249, "RowTemplate", (RenderFragment<CalendarDayDto>)(context => __builder2 =>
        {
            __builder2.OpenComponent<MudTd>(250);
            __builder2.AddComponentParameter(251, "DataLabel", (string)L["Date"]);
            __builder2.AddAttribute(252, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenElement(253, "button");
                __builder3.AddAttribute(254, "type", "button");
                __builder3.AddAttribute(255, "class", "calendar-month__date-btn");
                // Clicking a row's date calls SelectDay, which switches to the day view for that
                // date.
                __builder3.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectDay(context.Date)));
                __builder3.AddContent(257, context.Date.ToString("ddd d MMM"));
                __builder3.CloseElement();
            }));
            __builder2.CloseComponent();

            // Each counter cell gets the same localized label as its header through DataLabel. The
            // leading-space modifier picks the cell's colour class.
            foreach (var (label, modifier, count) in new[]
                     {
                         ("Total", "", context.TotalAppointments),
                         ("Confirmed", " calendar-month__cell--info", context.ConfirmedCount),
                         ("Completed", " calendar-month__cell--success", context.CompletedCount),
                         ("Pending", " calendar-month__cell--warning", context.PendingCount),
                         ("Absent", " calendar-month__cell--danger", context.AbsentCount)
                     })
            {
                __builder2.OpenComponent<MudTd>(259);
                __builder2.AddComponentParameter(260, "DataLabel", (string)L[label]);
                __builder2.AddAttribute(261, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(262, "span");
                    __builder3.AddAttribute(263, "class", "ds-tabular calendar-month__cell" + modifier);
                    __builder3.AddContent(264, count);
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();

        __builder.CloseElement();
    }

    /// <summary>Filters an already-loaded day's appointments to the selected
    /// clinic (no-op while "All clinics" is selected).</summary>
    private void KeepBranch(CalendarDayDto? day)
    {
        // Replaces Appointments with a filtered list. When no BranchSelection is registered, the
        // null-coalescing default keeps every appointment.
        if (day is not null)
            day.Appointments = day.Appointments.Where(a => Branch?.Includes(a.BranchId) ?? true).ToList();
    }

    protected override async Task OnInitializedAsync()
    {
        // Blazor renders again after this await completes, and that render clears the skeleton
        // after the first load.
        await LoadCalendarData();
    }

    private async Task LoadCalendarData()
    {
        // Sets the loading flag and requests a render, so the skeleton replaces the current view
        // while the service call is awaited.
        _isLoading = true;
        StateHasChanged();
        try
        {
            // Only the DTO for the active mode is fetched. The month request uses just the year
            // and month of the anchor date.
            switch (_viewMode)
            {
                case "day":
                    _currentDay = await CalendarService.GetDayAsync(_currentDate);
                    break;
                case "week":
                    _currentWeek = await CalendarService.GetWeekAsync(_currentDate);
                    break;
                case "month":
                    _currentMonth = await CalendarService.GetMonthAsync(_currentDate.Year, _currentDate.Month);
                    break;
            }
            // All three DTOs are filtered after every load, including ones fetched earlier.
            // Filtering again with the same selection leaves a list unchanged.
            KeepBranch(_currentDay);
            _currentWeek?.Days.ForEach(KeepBranch);
            _currentMonth?.Days.ForEach(KeepBranch);
        }
        catch (Exception ex)
        {
            // Any exception from the service becomes a localized error snackbar carrying the
            // exception message. The assignment after the await never runs, so the mode's DTO
            // keeps its previous value.
            Snackbar.Add(L["ErrorLoadingData", ex.Message], Severity.Error);
        }
        // Set outside the try, so the page leaves the loading state after both success and
        // failure. No StateHasChanged follows, so the next render comes from Blazor once the
        // calling handler or OnInitializedAsync completes.
        _isLoading = false;
    }

    /// <summary>
    /// Day view uses the culture's long date pattern, and month view shows the anchor's month name
    /// and year. Week view shows the week DTO's bounds; with no week loaded, both parts are empty
    /// and only the dash remains.
    /// </summary>
    private string GetPeriodTitle() => _viewMode switch
    {
        "day" => _currentDate.ToString("D"),
        "week" => $"{_currentWeek?.WeekStart:d MMM} – {_currentWeek?.WeekEnd:d MMM yyyy}",
        "month" => _currentDate.ToString("MMMM yyyy"),
        _ => string.Empty
    };

    private async Task SetViewMode(string mode)
    {
        // Choosing the view that is already active changes nothing and does not reload.
        if (_viewMode == mode) return;
        _viewMode = mode;
        await LoadCalendarData();
    }

    private async Task GoToToday()
    {
        _currentDate = DateTime.Today;
        await LoadCalendarData();
    }

    /// <summary>
    /// Moves the anchor one period back in the current view. AddMonths clamps the day: the 31st
    /// moved back into a 30-day month lands on the 30th and stays there for later moves.
    /// </summary>
    private async Task PreviousPeriod()
    {
        _currentDate = _viewMode switch
        {
            "day" => _currentDate.AddDays(-1),
            "week" => _currentDate.AddDays(-7),
            "month" => _currentDate.AddMonths(-1),
            _ => _currentDate
        };
        await LoadCalendarData();
    }

    /// <summary>
    /// Works like PreviousPeriod with the same step per view. An unknown mode leaves the date
    /// unchanged and only reloads.
    /// </summary>
    private async Task NextPeriod()
    {
        _currentDate = _viewMode switch
        {
            "day" => _currentDate.AddDays(1),
            "week" => _currentDate.AddDays(7),
            "month" => _currentDate.AddMonths(1),
            _ => _currentDate
        };
        await LoadCalendarData();
    }

    private void ViewAppointment(Guid bookingId)
    {
        // Opens the edit route of the booking whose id was captured when the item was rendered.
        NavigationManager.NavigateTo($"/bookings/{bookingId}/edit");
    }

    /// <summary>
    /// Sets the anchor and forces day view before a single reload. Going through SetViewMode would
    /// return early if day view were already active.
    /// </summary>
    private async Task SelectDay(DateTime date)
    {
        _currentDate = date;
        _viewMode = "day";
        await LoadCalendarData();
    }

    private void CreateNewBooking()
    {
        NavigationManager.NavigateTo("/bookings/new");
    }

    // ---------------------------------------------------------------
    // Day lanes — a second dimension for the day view
    // ---------------------------------------------------------------
    private string _dayGrouping = "list";
    /// <summary>
    /// Lane columns as (Id, Name) pairs. Both lists start empty, SetDayGrouping fills each on first
    /// use, and the filled list is kept for later switches.
    /// </summary>
    private List<(Guid? Id, string Name)> _chairs = new();
    private List<(Guid? Id, string Name)> _doctors = new();

    /// <summary>
    /// Stores the grouping first, then fetches the lane list for that kind only if it has none yet.
    /// The re-render after the handler shows the lanes with the list cached at that point.
    /// </summary>
    private async Task SetDayGrouping(string grouping)
    {
        _dayGrouping = grouping;

        if (grouping == "chair" && _chairs.Count == 0)
        {
            var result = await ResourceService.GetActiveResourcesAsync();
            // A null Response becomes an empty sequence. A resource is kept when its BranchId
            // passes the clinic selection, or always when no selection service exists.
            _chairs = (result.Response ?? Array.Empty<BookingResourceDto>())
                .Where(r => Branch?.Includes(r.BranchId) ?? true)
                .Select(r => ((Guid?)r.Id, r.Name)).ToList();
        }
        else if (grouping == "doctor" && _doctors.Count == 0)
        {
            var result = await EmployeeService.GetActiveEmployeesAsync();
            var employees = result.Response?.ToList() ?? new List<EmployeeDto>();
            // When at least one employee has IsClinician set, only those employees become lanes.
            // When none does, every active employee is used, so the grouping does not lose all its
            // columns merely for lack of the flag.
            var clinicians = employees.Any(e => e.IsClinician)
                ? employees.Where(e => e.IsClinician)
                : (IEnumerable<EmployeeDto>)employees;
            _doctors = clinicians.Select(e => ((Guid?)e.Id, e.Name)).ToList();
        }
    }

    /// <summary>
    /// Example: reason "Check-up", no doctor and resource "Chair 2" give "Check-up · Chair 2".
    /// </summary>
    private static string LaneSubtitle(CalendarEventDto appointment) =>
        string.Join(" · ", new[] { appointment.Reason, appointment.DoctorName, appointment.ResourceName }
            .Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>Which generated column (chair / doctor) an appointment sits
    /// in for the current grouping.</summary>
    private Guid? LaneKeyFor(CalendarEventDto appointment) =>
        _dayGrouping == "chair" ? appointment.ResourceId : appointment.DoctorId;

    /// <summary>
    /// Builds the lane grid. Column 1 holds the times and row 1 the lane names, which is why every
    /// zero-based row and column index gets +2 in grid-row and grid-column.
    /// </summary>
    private RenderFragment DayLanes() => __builder =>
    {
        var byChair = _dayGrouping == "chair";
        // A copy of the cached list, so adding the not-assigned lane leaves _chairs and _doctors
        // unchanged.
        var lanes = (byChair ? _chairs : _doctors).ToList();

        // Anything booked for nobody (or an unknown column) gets its own lane,
        // so it can never silently disappear from view.
        bool Unassigned(CalendarEventDto a) =>
            LaneKeyFor(a) is not Guid id || lanes.All(l => l.Id != id);
        // The not-assigned lane is added last, and only when some appointment has a null key or a
        // key that matches no lane. This is what lets the placement loop below fall back to the
        // last index.
        if (_currentDay!.Appointments.Any(Unassigned))
            lanes.Add((null, L["NotAssigned"]));

        // All-day appointments count in the not-assigned check above, but they are never placed on
        // the grid or counted for busy cells.
        var timed = _currentDay.Appointments.Where(a => !a.IsAllDay).ToList();
        // The grid always covers 08:00 to 20:00 and stretches to include the earliest start and
        // latest end among the timed appointments.
        var firstHour = timed.Count == 0
            ? _currentDay.Date.Date.AddHours(8)
            : new[] { _currentDay.Date.Date.AddHours(8), timed.Min(a => a.Start) }.Min();
        var lastHour = timed.Count == 0
            ? _currentDay.Date.Date.AddHours(20)
            : new[] { _currentDay.Date.Date.AddHours(20), timed.Max(a => a.End) }.Max();
        // Snap to the half-hour grid, covering at least 8:00–20:00.
        var dayStart = _currentDay.Date.Date.AddMinutes(Math.Floor((firstHour - _currentDay.Date.Date).TotalMinutes / SlotMinutes) * SlotMinutes);
        // Example: earliest start 07:45 and latest end 20:10 give dayStart floor(465/30)*30 = 450
        // minutes, which is 07:30. The span to 20:10 is 760 minutes, so ceil(760/30) gives 26
        // slots. With nothing outside 08:00–20:00, dayStart is 08:00 and there are 24 slots.
        var slots = (int)Math.Ceiling((lastHour - dayStart).TotalMinutes / SlotMinutes);

        // Row index of a time, clamped to the grid. slots is at least 24 here, so the clamp range
        // is never empty. In the example above, 07:45 is row 0.
        int RowOf(DateTime time) => Math.Clamp((int)((time - dayStart).TotalMinutes / SlotMinutes), 0, slots - 1);

        __builder.OpenElement(320, "div");
        __builder.AddAttribute(321, "class", "calendar-lanes");
        // Lane and slot counts are passed to CSS custom properties for the grid layout.
        __builder.AddAttribute(322, "style", $"--lane-count: {lanes.Count}; --slot-count: {slots}");
        __builder.AddMarkupContent(323, "<div class=\"calendar-lanes__corner\"></div>");
        for (int c = 0; c < lanes.Count; c++)
        {
            __builder.OpenElement(324, "div");
            __builder.AddAttribute(325, "class", "calendar-lanes__head");
            __builder.AddAttribute(326, "style", $"grid-column: {c + 2}");
            __builder.AddContent(327, lanes[c].Name);
            __builder.CloseElement();
        }

        for (int s = 0; s < slots; s++)
        {
            var slotStart = dayStart.AddMinutes(s * SlotMinutes);
            __builder.OpenElement(328, "div");
            __builder.AddAttribute(329, "class", "calendar-lanes__time ds-mono");
            __builder.AddAttribute(330, "style", $"grid-row: {s + 2}");
            __builder.AddContent(331, slotStart.ToString("HH:mm"));
            __builder.CloseElement();
            for (int c = 0; c < lanes.Count; c++)
            {
                var lane = lanes[c];
                // A cell is busy when a timed appointment in this lane overlaps its half-open
                // interval. For a 09:00 cell, a booking from 08:45 to 09:15 counts, but one ending
                // exactly at 09:00 does not.
                var busy = timed.Any(a => LaneKeyFor(a) == lane.Id && a.Start < slotStart.AddMinutes(SlotMinutes) && a.End > slotStart);
                __builder.OpenElement(332, "button");
                __builder.AddAttribute(333, "type", "button");
                __builder.AddAttribute(334, "class", "calendar-lanes__cell " + (busy ? "is-busy" : string.Empty));
                __builder.AddAttribute(335, "style", $"grid-row: {s + 2}; grid-column: {c + 2}");
                __builder.AddAttribute(336, "aria-label", $"{lane.Name} {slotStart:HH:mm}");
                // Busy cells are disabled, so BookSlot is reached only from cells with no
                // overlapping appointment in that lane.
                __builder.AddAttribute(337, "disabled", busy);
                // slotStart and lane are declared inside the loop bodies, so each button's lambda
                // captures its own slot and lane.
                __builder.AddAttribute(338, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BookSlot(slotStart, lane.Id, byChair)));
                __builder.CloseElement();
            }
        }

        foreach (var appointment in timed)
        {
            // A key that matches no lane sends the appointment to the last lane, which at this
            // point is the not-assigned lane added above. A null key matches that lane directly.
            var lane = lanes.FindIndex(l => l.Id == LaneKeyFor(appointment));
            if (lane < 0)
                lane = lanes.Count - 1;
            var startRow = RowOf(appointment.Start);
            // The row span is the duration rounded up to whole slots, with a minimum of one. A
            // booking from 09:00 to 10:15 lasts 75 minutes and spans 3 rows.
            var spanRows = Math.Max(1, (int)Math.Ceiling((appointment.End - appointment.Start).TotalMinutes / SlotMinutes));
            __builder.OpenElement(339, "div");
            __builder.AddAttribute(340, "class", "calendar-lanes__event");
            // role and tabindex make the event block focusable and announce it as a button; only a
            // click handler is attached.
            __builder.AddAttribute(341, "role", "button");
            __builder.AddAttribute(342, "tabindex", "0");
            // The span is capped at the rows left below startRow, so an event never reaches past
            // the last grid row.
            __builder.AddAttribute(343, "style", $"grid-column: {lane + 2}; grid-row: {startRow + 2} / span {Math.Min(spanRows, slots - startRow)}; --dot-color: {appointment.Color}");
            __builder.AddAttribute(344, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewAppointment(appointment.Id)));
            __builder.OpenElement(345, "span");
            __builder.AddAttribute(346, "class", "calendar-lanes__event-time ds-mono");
            __builder.AddContent(347, appointment.Start.ToString("HH:mm"));
            __builder.CloseElement();
            __builder.OpenElement(349, "span");
            __builder.AddAttribute(350, "class", "calendar-lanes__event-title");
            __builder.AddContent(351, appointment.Title);
            __builder.CloseElement();
            if (!string.IsNullOrEmpty(appointment.Reason))
            {
                __builder.OpenElement(352, "span");
                __builder.AddAttribute(353, "class", "calendar-lanes__event-meta");
                __builder.AddContent(354, appointment.Reason);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>Opens the booking form at a free, empty cell of a lane.</summary>
    private void BookSlot(DateTime start, Guid? laneId, bool byChair)
    {
        // In chair grouping the lane id becomes a resourceId parameter, and in doctor grouping a
        // doctorId parameter. The not-assigned lane has no id and adds neither.
        var lane = laneId is Guid id ? (byChair ? $"&resourceId={id}" : $"&doctorId={id}") : string.Empty;
        // The start is formatted with the invariant culture, so the query keeps the fixed
        // yyyy-MM-ddTHH:mm pattern, for example ending in T09:30, whatever the UI culture is.
        NavigationManager.NavigateTo($"/bookings/new?start={start.ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture)}{lane}");
    }

    /// <summary>
    /// "Confirmed" becomes "confirmed" and a null status becomes "default"; the result is used as
    /// the calendar-status-- class modifier.
    /// </summary>
    private static string StatusKey(string? status) => status?.ToLowerInvariant() ?? "default";
}
