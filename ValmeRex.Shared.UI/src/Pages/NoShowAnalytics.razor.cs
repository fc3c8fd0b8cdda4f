/*
 * Renders an authorized page where the user picks a date range and views no-show statistics for
 * it. On first load, and on each click of the analyze button, LoadData sends the current start and
 * end dates to INoShowAnalyticsService and stores the returned NoShowAnalyticsDto in _data.
 * BuildRenderTree reads _data and _loading on every render: with data it shows three metric cards
 * and three tables, and while the first load is running it shows a spinner. The date pickers only
 * update the two date fields; nothing is fetched again until the button is pressed. Errors from
 * the service go to a snackbar, and the last good result stays on screen.
 */
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Access needs an authenticated user, and the page is reached at the route below; the markup is
/// written by hand in BuildRenderTree rather than in a Razor template.
/// </summary>
[Authorize]
[Route("/no-show-analytics")]
public class NoShowAnalytics : ComponentBase
{
    /// <summary>
    /// Raw SVG inner markup passed as the Icon parameter of the total-appointments MetricCard; the
    /// two constants below feed the other two cards in the same way.
    /// </summary>
    private const string AppointmentsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 12h-5v5h5v-5zM16 1v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2h-1V1h-2zm3 18H5V8h14v11z\"/>";
    private const string NoShowsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9.31 17l2.44-2.44L14.19 17l1.06-1.06-2.44-2.44 2.44-2.44L14.19 10l-2.44 2.44L9.31 10l-1.06 1.06 2.44 2.44-2.44 2.44L9.31 17zM19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11z\"/>";
    private const string RateIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><g><path d=\"M7.5,11C9.43,11,11,9.43,11,7.5S9.43,4,7.5,4S4,5.57,4,7.5S5.57,11,7.5,11z M7.5,6C8.33,6,9,6.67,9,7.5S8.33,9,7.5,9 S6,8.33,6,7.5S6.67,6,7.5,6z\"/></g></g><g><rect height=\"2\" transform=\"matrix(0.7071 -0.7071 0.7071 0.7071 -4.9706 12)\" width=\"20.63\" x=\"1.69\" y=\"11\"/></g><g><g><path d=\"M16.5,13c-1.93,0-3.5,1.57-3.5,3.5s1.57,3.5,3.5,3.5s3.5-1.57,3.5-3.5S18.43,13,16.5,13z M16.5,18 c-0.83,0-1.5-0.67-1.5-1.5s0.67-1.5,1.5-1.5s1.5,0.67,1.5,1.5S17.33,18,16.5,18z\"/></g></g></g></g>";

    /// <summary>
    /// All four services are set by dependency injection before any lifecycle method runs, so null!
    /// only silences the nullable warning. CultureState supplies the culture for day names, and L
    /// supplies every visible label.
    /// </summary>
    [Inject] private CultureState CultureState { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private INoShowAnalyticsService AnalyticsService { get; set; } = null!;

    /// <summary>
    /// The default range runs from one month before today to today. The same defaults come back
    /// when a picker is cleared and again as fallbacks in LoadData, so the service never receives a
    /// null date.
    /// </summary>
    private DateTime? _startDate = DateTime.Today.AddMonths(-1);
    private DateTime? _endDate = DateTime.Today;

    /// <summary>
    /// Holds the last successful result. It is replaced only when a load succeeds, so a failed
    /// reload leaves the previous tables on screen.
    /// </summary>
    private NoShowAnalyticsDto? _data;
    /// <summary>
    /// True only while LoadData is awaiting the service. The render shows the spinner only when
    /// _data is also null, so reloads over existing data show no spinner.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// Each sequence number is a fixed literal tied to its place in the code, as Blazor's diffing
    /// expects. Rows made inside the foreach loops reuse the same numbers on every pass, so each
    /// row is matched by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The whole page, including the results, is passed as ModuleGuard's ChildContent with the
        // module key "NoShowAnalytics". What ModuleGuard does with that content is decided inside
        // that component.
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "NoShowAnalytics");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
        {
            // The browser title joins the localized page name and a fixed suffix as two separate
            // content nodes.
            page.OpenComponent<PageTitle>(3);
            page.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(5, L["NoShowAnalytics"].Value);
                title.AddContent(6, " - ValmeRex");
            }));
            page.CloseComponent();
            page.AddMarkupContent(7, "\r\n\r\n");

            page.OpenComponent<PageHeader>(8);
            page.AddComponentParameter(9, "Title", L["NoShowAnalytics"].Value);
            page.CloseComponent();
            page.AddMarkupContent(10, "\r\n\r\n");

            // Filter bar: two date pickers and the analyze button placed in one centered row.
            page.OpenComponent<MudPaper>(11);
            page.AddComponentParameter(12, "Class", "pa-4 mb-4");
            page.AddComponentParameter(13, "Elevation", 2);
            page.AddAttribute(14, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudStack>(15);
                paper.AddComponentParameter(16, "Row", true);
                paper.AddComponentParameter(17, "Spacing", 2);
                paper.AddComponentParameter(18, "AlignItems", (AlignItems?)AlignItems.Center);
                paper.AddAttribute(19, "ChildContent", (RenderFragment)(stack =>
                {
                    // The start picker is bound one way. Date pushes _startDate in, and
                    // DateChanged writes the user's choice back.
                    stack.OpenComponent<MudDatePicker>(20);
                    stack.AddComponentParameter(21, "Variant", Variant.Outlined);
                    stack.AddComponentParameter(22, "Date", _startDate);
                    // Creating the callback with this as receiver makes the page re-render after
                    // it runs, so the picker shows the updated value. A cleared value (null) is
                    // turned back into the default start date, not stored as null.
                    stack.AddComponentParameter(23, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, d =>
                    {
                        _startDate = d ?? DateTime.Today.AddMonths(-1);
                    }));
                    stack.AddComponentParameter(24, "Label", L["StartDate"].Value);
                    stack.AddComponentParameter(25, "Style", "max-width:200px;");
                    stack.CloseComponent();
                    stack.AddMarkupContent(26, "\r\n        ");

                    stack.OpenComponent<MudDatePicker>(27);
                    stack.AddComponentParameter(28, "Variant", Variant.Outlined);
                    stack.AddComponentParameter(29, "Date", _endDate);
                    // Same pattern as the start picker: clearing the end date resets it to today.
                    // The start date is not checked against the end date here; both go to the
                    // service as they are.
                    stack.AddComponentParameter(30, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, d =>
                    {
                        _endDate = d ?? DateTime.Today;
                    }));
                    stack.AddComponentParameter(31, "Label", L["EndDate"].Value);
                    stack.AddComponentParameter(32, "Style", "max-width:200px;");
                    stack.CloseComponent();
                    stack.AddMarkupContent(33, "\r\n        ");

                    stack.OpenComponent<MudButton>(34);
                    stack.AddComponentParameter(35, "Variant", Variant.Filled);
                    stack.AddComponentParameter(36, "Color", Color.Primary);
                    // The button is the only control that reloads after the first load. Because
                    // LoadData returns a Task, Blazor renders once when the method first awaits
                    // and again when it completes.
                    stack.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadData));
                    stack.AddAttribute(38, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(39, L["Analyze"].Value);
                    }));
                    stack.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            page.CloseComponent();

            // Results are built only once a load has succeeded. After that this branch always
            // wins, even during a later reload, because _data is never reset to null.
            if (_data != null)
            {
                // The current result is copied into a local, and the nested lambdas below capture
                // that local.
                var data = _data;

                page.OpenElement(40, "div");
                page.AddAttribute(41, "class", "dashboard-metrics");

                // Three summary cards sit inside the dashboard-metrics div. Counts are shown with
                // plain ToString and the rate as a percentage.
                page.OpenComponent<MetricCard>(42);
                page.AddComponentParameter(43, "Label", L["TotalAppointments"].Value);
                page.AddComponentParameter(44, "Value", data.TotalAppointments.ToString());
                page.AddComponentParameter(45, "Icon", AppointmentsIcon);
                page.CloseComponent();
                page.AddMarkupContent(46, "\r\n        ");

                page.OpenComponent<MetricCard>(47);
                page.AddComponentParameter(48, "Label", L["NoShows"].Value);
                page.AddComponentParameter(49, "Value", data.NoShowCount.ToString());
                page.AddComponentParameter(50, "Icon", NoShowsIcon);
                page.CloseComponent();
                page.AddMarkupContent(51, "\r\n        ");

                page.OpenComponent<MetricCard>(52);
                page.AddComponentParameter(53, "Label", L["NoShowRate"].Value);
                // The "P1" format multiplies by 100 and keeps one decimal, so 0.125 shows as 12.5
                // % in the thread's current culture. That may differ from the culture CultureState
                // uses for day names.
                page.AddComponentParameter(54, "Value", data.NoShowRate.ToString("P1"));
                page.AddComponentParameter(55, "Icon", RateIcon);
                page.CloseComponent();
                page.CloseElement();

                // Two half-width panels: xs 12 gives full width on small screens, and md 6 places
                // them side by side from the medium breakpoint up.
                page.OpenComponent<MudGrid>(56);
                page.AddComponentParameter(57, "Class", "mt-4");
                page.AddAttribute(58, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(59);
                    grid.AddComponentParameter(60, "xs", 12);
                    grid.AddComponentParameter(61, "md", 6);
                    grid.AddAttribute(62, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(63);
                        item.AddComponentParameter(64, "Class", "pa-4");
                        item.AddComponentParameter(65, "Elevation", 2);
                        item.AddAttribute(66, "ChildContent", (RenderFragment)(card =>
                        {
                            card.OpenComponent<MudText>(67);
                            card.AddComponentParameter(68, "Typo", Typo.h6);
                            card.AddComponentParameter(69, "Class", "mb-3");
                            card.AddAttribute(70, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(71, L["NoShowsByDayOfWeek"].Value);
                            }));
                            card.CloseComponent();
                            card.AddMarkupContent(72, "\r\n                ");

                            card.OpenComponent<MudSimpleTable>(73);
                            card.AddComponentParameter(74, "Dense", true);
                            card.AddComponentParameter(75, "Hover", true);
                            card.AddComponentParameter(76, "Striped", true);
                            card.AddAttribute(77, "ChildContent", (RenderFragment)(table =>
                            {
                                table.OpenElement(78, "thead");
                                table.OpenElement(79, "tr");
                                table.OpenElement(80, "th");
                                table.AddContent(81, L["Day"].Value);
                                table.CloseElement();
                                table.OpenElement(82, "th");
                                table.AddContent(83, L["Count"].Value);
                                table.CloseElement();
                                table.CloseElement();
                                table.CloseElement();
                                table.AddMarkupContent(84, "\r\n                    ");
                                table.OpenElement(85, "tbody");
                                // Rows follow the order in which NoShowsByDayOfWeek enumerates,
                                // with no sorting here. An empty collection leaves only the header
                                // row.
                                foreach (var entry in data.NoShowsByDayOfWeek)
                                {
                                    table.OpenElement(86, "tr");
                                    table.OpenElement(87, "td");
                                    // Each key goes through DayName, so a key such as "Monday" is
                                    // shown as the day's name in the current UI culture.
                                    table.AddContent(88, DayName(entry.Key));
                                    table.CloseElement();
                                    table.OpenElement(89, "td");
                                    table.AddContent(90, entry.Value);
                                    table.CloseElement();
                                    table.CloseElement();
                                }
                                table.CloseElement();
                            }));
                            card.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                    grid.AddMarkupContent(91, "\r\n        ");

                    grid.OpenComponent<MudItem>(92);
                    grid.AddComponentParameter(93, "xs", 12);
                    grid.AddComponentParameter(94, "md", 6);
                    grid.AddAttribute(95, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(96);
                        item.AddComponentParameter(97, "Class", "pa-4");
                        item.AddComponentParameter(98, "Elevation", 2);
                        item.AddAttribute(99, "ChildContent", (RenderFragment)(card =>
                        {
                            card.OpenComponent<MudText>(100);
                            card.AddComponentParameter(101, "Typo", Typo.h6);
                            card.AddComponentParameter(102, "Class", "mb-3");
                            card.AddAttribute(103, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(104, L["TopNoShowPatients"].Value);
                            }));
                            card.CloseComponent();
                            card.AddMarkupContent(105, "\r\n                ");

                            card.OpenComponent<MudSimpleTable>(106);
                            card.AddComponentParameter(107, "Dense", true);
                            card.AddComponentParameter(108, "Hover", true);
                            card.AddComponentParameter(109, "Striped", true);
                            card.AddAttribute(110, "ChildContent", (RenderFragment)(table =>
                            {
                                table.OpenElement(111, "thead");
                                table.OpenElement(112, "tr");
                                table.OpenElement(113, "th");
                                table.AddContent(114, L["Patient"].Value);
                                table.CloseElement();
                                table.OpenElement(115, "th");
                                table.AddContent(116, L["Count"].Value);
                                table.CloseElement();
                                table.CloseElement();
                                table.CloseElement();
                                table.AddMarkupContent(117, "\r\n                    ");
                                table.OpenElement(118, "tbody");
                                // Patients are listed in the order the service supplies them. The
                                // key is written as given and the value is the no-show count.
                                foreach (var entry in data.TopNoShowPatients)
                                {
                                    table.OpenElement(119, "tr");
                                    table.OpenElement(120, "td");
                                    table.AddContent(121, entry.Key);
                                    table.CloseElement();
                                    table.OpenElement(122, "td");
                                    table.AddContent(123, entry.Value);
                                    table.CloseElement();
                                    table.CloseElement();
                                }
                                table.CloseElement();
                            }));
                            card.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                page.CloseComponent();

                // A second grid holds one full-width panel for the monthly breakdown.
                page.OpenComponent<MudGrid>(124);
                page.AddComponentParameter(125, "Class", "mt-4");
                page.AddAttribute(126, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(127);
                    grid.AddComponentParameter(128, "xs", 12);
                    grid.AddAttribute(129, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudPaper>(130);
                        item.AddComponentParameter(131, "Class", "pa-4");
                        item.AddComponentParameter(132, "Elevation", 2);
                        item.AddAttribute(133, "ChildContent", (RenderFragment)(card =>
                        {
                            card.OpenComponent<MudText>(134);
                            card.AddComponentParameter(135, "Typo", Typo.h6);
                            card.AddComponentParameter(136, "Class", "mb-3");
                            card.AddAttribute(137, "ChildContent", (RenderFragment)(text =>
                            {
                                text.AddContent(138, L["NoShowsByMonth"].Value);
                            }));
                            card.CloseComponent();
                            card.AddMarkupContent(139, "\r\n                ");

                            card.OpenComponent<MudSimpleTable>(140);
                            card.AddComponentParameter(141, "Dense", true);
                            card.AddComponentParameter(142, "Hover", true);
                            card.AddComponentParameter(143, "Striped", true);
                            card.AddAttribute(144, "ChildContent", (RenderFragment)(table =>
                            {
                                table.OpenElement(145, "thead");
                                table.OpenElement(146, "tr");
                                table.OpenElement(147, "th");
                                table.AddContent(148, L["Month"].Value);
                                table.CloseElement();
                                table.OpenElement(149, "th");
                                table.AddContent(150, L["Count"].Value);
                                table.CloseElement();
                                table.CloseElement();
                                table.CloseElement();
                                table.AddMarkupContent(151, "\r\n                    ");
                                table.OpenElement(152, "tbody");
                                // Month keys are written as they are, with no date formatting or
                                // reordering in this component.
                                foreach (var entry in data.NoShowsByMonth)
                                {
                                    table.OpenElement(153, "tr");
                                    table.OpenElement(154, "td");
                                    table.AddContent(155, entry.Key);
                                    table.CloseElement();
                                    table.OpenElement(156, "td");
                                    table.AddContent(157, entry.Value);
                                    table.CloseElement();
                                    table.CloseElement();
                                }
                                table.CloseElement();
                            }));
                            card.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                page.CloseComponent();
            }
            else if (_loading)
            {
                // Shown only while a load is running and no earlier result exists, which in
                // practice means the first load. If no data has arrived and nothing is loading,
                // the page shows just the filter bar.
                page.OpenComponent<MudProgressCircular>(158);
                page.AddComponentParameter(159, "Indeterminate", true);
                page.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loads with the default one-month range as soon as the component starts. The spinner appears
    /// while this first request is awaited.
    /// </summary>
    protected override async Task OnInitializedAsync() => await LoadData();

    /// <summary>
    /// Enum.TryParse turns a key such as "Friday" into DayOfWeek.Friday. GetDayName then returns
    /// that day's name in the culture from CultureState. Keys that do not parse are returned
    /// unchanged.
    /// </summary>
    private string DayName(string day) =>
        Enum.TryParse<DayOfWeek>(day, out var dow)
            ? CultureState.GetCurrentCulture().DateTimeFormat.GetDayName(dow)
            : day;

    /// <summary>
    /// Shared by the first load and the button. It keeps _loading set while the request is awaited
    /// and then either stores the result or reports the error.
    /// </summary>
    private async Task LoadData()
    {
        // This is set before the first await so the render that happens during the await can see
        // it and show the spinner.
        _loading = true;

        // The ?? fallbacks match the picker defaults. They only matter if the fields ever hold
        // null, because the DateChanged handlers already replace null.
        var result = await AnalyticsService.GetAnalyticsAsync(
            _startDate ?? DateTime.Today.AddMonths(-1),
            _endDate ?? DateTime.Today);

        // On success the DTO replaces _data as a whole. On failure the service's error message
        // goes to a snackbar, and _data keeps its earlier value, possibly null.
        if (result.Valid)
            _data = result.Response;
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);

        // This runs after the await. The render that follows hides the spinner and shows either
        // the new data or, after a failure, whatever was shown before.
        _loading = false;
    }
}
