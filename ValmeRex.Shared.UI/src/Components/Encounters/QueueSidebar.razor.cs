/*
 * Renders a sidebar listing bookings as a queue, with three status counts, a text search box and
 * three filter tabs. The parent supplies Bookings and SelectedBookingId, and is told which row was
 * chosen through OnBookingSelected. The search text and active tab live only in two private
 * fields. Typing or clicking a tab updates those fields, the event triggers a re-render, and
 * BuildRenderTree reads the computed properties again, so counts, tabs and the filtered,
 * number-ordered rows are rebuilt on each render rather than cached.
 */
using ValmeRex.Services.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace ValmeRex.Shared.UI.Components.Encounters;

public class QueueSidebar : ComponentBase
{
    /// <summary>
    /// Static icon markup that AddMarkupContent inserts into the search box as raw HTML, so it is
    /// not escaped.
    /// </summary>
    private const string SearchIconMarkup =
        "<span class=\"enc-search-icon\" aria-hidden=\"true\"><svg width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><circle cx=\"11\" cy=\"11\" r=\"8\"></circle>\n                    <line x1=\"21\" y1=\"21\" x2=\"16.65\" y2=\"16.65\"></line></svg></span>\n            ";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    [Parameter]
    public List<BookingDto> Bookings { get; set; } = new();

    [Parameter]
    public Guid? SelectedBookingId { get; set; }

    [Parameter]
    public EventCallback<Guid> OnBookingSelected { get; set; }

    [Parameter]
    public string Class { get; set; } = "";

    /// <summary>
    /// Bound to the search input; empty or whitespace-only text means no search filter.
    /// </summary>
    private string _search = string.Empty;
    /// <summary>
    /// Key of the selected tab, compared with TabEntry keys; "all", or any key not handled in
    /// FilteredBookings, leaves the list unfiltered by status.
    /// </summary>
    private string _activeFilter = "all";

    /// <summary>
    /// The first two counts split unexamined, non-absent bookings by IsAssistChecked, while
    /// SeenCount counts every examined booking, absent or not. Absent unexamined bookings fall in
    /// none of the three. All three are taken over the whole of Bookings and ignore the search and
    /// the tab.
    /// </summary>
    private int InRoomCount => Bookings.Count(b => !b.IsExamined && !b.IsAbsent && b.IsAssistChecked);
    private int WaitingCount => Bookings.Count(b => !b.IsExamined && !b.IsAbsent && !b.IsAssistChecked);
    private int SeenCount => Bookings.Count(b => b.IsExamined);

    /// <summary>
    /// Rebuilt on every access, so tab counts follow the current Bookings; the All tab counts every
    /// booking, absent ones included.
    /// </summary>
    private IEnumerable<TabEntry> _tabs => new[]
    {
        new TabEntry("all", L["All"], Bookings.Count),
        new TabEntry("waiting", L["Waiting"], WaitingCount),
        new TabEntry("seen", L["EncStatusSeen"], SeenCount)
    };

    private IEnumerable<BookingDto> FilteredBookings
    {
        get
        {
            var filtered = Bookings.AsEnumerable();

            // The waiting filter keeps every unexamined, non-absent booking, assist-checked ones
            // included, so it holds more rows than WaitingCount counts; the seen filter uses the
            // same condition as SeenCount.
            if (_activeFilter == "waiting")
                filtered = filtered.Where(b => !b.IsExamined && !b.IsAbsent);
            else if (_activeFilter == "seen")
                filtered = filtered.Where(b => b.IsExamined);

            // Case-insensitive substring match on name or code; a null field gives null, which is
            // not true, so it never matches. Example: the search " ann " becomes "ann" and matches
            // a patient named "Joanna".
            if (!string.IsNullOrWhiteSpace(_search))
            {
                var term = _search.Trim().ToLower();
                filtered = filtered.Where(b =>
                    b.PatientName?.ToLower().Contains(term) == true ||
                    b.PatientCode?.ToLower().Contains(term) == true);
            }

            // Rows always appear in ascending Number, whatever order the parent passes.
            return filtered.OrderBy(b => b.Number);
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders; the
    /// loops reuse the same numbers on each pass, and any element added here needs its own unused
    /// number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "enc-queue " + Class);
        builder.AddAttribute(2, "aria-label", L["EncTodaysQueue"].Value);

        // Header: title, date, stats and search
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "enc-queue-hd");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "enc-title-row");
        builder.OpenElement(7, "h2");
        builder.AddContent(8, L["EncTodaysQueue"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n            ");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "enc-date");
        // Day and month names follow the current culture.
        builder.AddContent(12, DateTime.Today.ToString("ddd · d MMM"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n\n        ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "enc-stats");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "enc-stat now");
        builder.OpenElement(18, "b");
        builder.AddContent(19, InRoomCount);
        builder.CloseElement();
        builder.AddContent(20, " ");
        builder.AddContent(21, L["EncInRoom"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n            ");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "enc-stat");
        builder.OpenElement(25, "b");
        builder.AddContent(26, WaitingCount);
        builder.CloseElement();
        builder.AddContent(27, " ");
        builder.AddContent(28, L["Waiting"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n            ");
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "enc-stat");
        builder.OpenElement(32, "b");
        builder.AddContent(33, SeenCount);
        builder.CloseElement();
        builder.AddContent(34, " ");
        builder.AddContent(35, L["EncSeen"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(36, "\n\n        ");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "enc-queue-search");
        builder.AddMarkupContent(39, SearchIconMarkup);
        builder.OpenElement(40, "input");
        builder.AddAttribute(41, "type", "search");
        builder.AddAttribute(42, "placeholder", L["SearchPatients"].Value);
        builder.AddAttribute(43, "title", L["EncSearchPatient"].Value);
        builder.AddAttribute(44, "aria-label", L["EncSearchPatient"].Value);
        // The value attribute and the oninput binder give two-way binding: each keystroke writes
        // _search, and because this component is the callback's receiver it re-renders and the
        // list is filtered again at once.
        builder.AddAttribute(45, "value", BindConverter.FormatValue(_search));
        builder.AddAttribute(46, "oninput",
            EventCallback.Factory.CreateBinder(this, value => _search = value, _search));
        // Tells the renderer that the binder above updates the value attribute, so it keeps the
        // DOM value in step with _search.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Closes the header div opened at sequence 3.
        builder.CloseElement();
        builder.AddMarkupContent(47, "\n\n    ");

        // Filter tabs
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "enc-queue-tabs");
        builder.AddAttribute(50, "role", "tablist");
        foreach (var tab in _tabs)
        {
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "enc-queue-tab");
            builder.AddAttribute(53, "role", "tab");
            builder.AddAttribute(54, "aria-selected", _activeFilter == tab.Key ? "true" : "false");
            // Each loop pass captures its own tab, so each button sets its own key; the re-render
            // that follows applies the new filter and aria-selected.
            builder.AddAttribute(55, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _activeFilter = tab.Key));
            builder.AddContent(56, tab.Label);
            builder.AddMarkupContent(57, "\n                ");
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "enc-count");
            builder.AddContent(60, tab.Count);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(61, "\n\n    ");

        // Queue rows
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "enc-queue-list");
        foreach (var booking in FilteredBookings)
        {
            var statusCss = BookingStatusCss(booking);
            var statusLabel = BookingStatusLabel(booking);

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "enc-qrow");
            builder.AddAttribute(66, "role", "option");
            builder.AddAttribute(67, "tabindex", "0");
            // A null value makes Blazor omit the attribute, so only the selected row carries
            // aria-current.
            builder.AddAttribute(68, "aria-current", booking.Id == SelectedBookingId ? "true" : null);
            // Selection is only reported to the parent; this component never changes
            // SelectedBookingId itself, so the highlight moves only when the parent passes a new
            // value.
            builder.AddAttribute(69, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBookingSelected.InvokeAsync(booking.Id)));
            builder.AddAttribute(70, "onkeydown",
                EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) =>
                {
                    // Enter and Space act like a click for keyboard users; the returned task is
                    // discarded rather than awaited.
                    if (e.Key == "Enter" || e.Key == " ")
                        _ = OnBookingSelected.InvokeAsync(booking.Id);
                }));

            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "class", "enc-qrow-num");
            builder.AddAttribute(73, "aria-hidden", "true");
            builder.AddContent(74, booking.Number);
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n                ");

            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "enc-qrow-body");
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "enc-qrow-name");
            builder.AddContent(80, booking.PatientName);
            builder.CloseElement();
            builder.AddMarkupContent(81, "\n                    ");
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "enc-qrow-meta");
            builder.OpenElement(84, "span");
            builder.AddContent(85, booking.SlotType);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(86, "\n                ");

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "enc-qrow-time");
            // A booking without a StartDate shows no time.
            builder.AddContent(89, booking.StartDate?.ToString("HH:mm"));
            builder.AddMarkupContent(90, "\n                    ");
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "enc-status " + statusCss);
            builder.AddContent(93, statusLabel);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Checks run in priority order, absent before examined, so an examined booking that is also
    /// marked absent shows "absent" here while it still counts in SeenCount. BookingStatusLabel
    /// follows the same order, so the CSS class and the text always agree.
    /// </summary>
    private string BookingStatusCss(BookingDto b)
    {
        if (b.IsAbsent) return "absent";
        if (b.IsExamined) return "done";
        if (b.IsAssistChecked) return "in-progress";
        return "waiting";
    }

    /// <summary>
    /// Each LocalizedString result converts implicitly to its string value.
    /// </summary>
    private string BookingStatusLabel(BookingDto b)
    {
        if (b.IsAbsent) return L["Absent"];
        if (b.IsExamined) return L["EncStatusSeen"];
        if (b.IsAssistChecked) return L["EncStatusInRoom"];
        return L["Waiting"];
    }

    /// <summary>
    /// One filter tab: the key compared with _activeFilter, its localized label and its badge
    /// count.
    /// </summary>
    private record TabEntry(string Key, string Label, int Count);
}
