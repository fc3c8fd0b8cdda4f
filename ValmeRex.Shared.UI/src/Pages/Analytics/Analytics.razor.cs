/*
 * Renders a four-tab analytics page: patient timeline, staff performance, financial summary and
 * room and doctor utilization, built by hand in BuildRenderTree rather than from Razor markup.
 * Each tab keeps its own filter fields, and these are updated by date-picker or autocomplete
 * callbacks. A filter button, or picking a patient, calls the matching loader, which queries an
 * injected service and stores the result in a list or summary field. Because every callback is
 * created with this page as receiver, Blazor re-renders the page after each handler, and the tab
 * renderers then read the updated fields. A single _isLoading flag is shared by all three loaders
 * and passed to every DataTable.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Threading;
using Microsoft.AspNetCore.Authorization;

namespace ValmeRex.Shared.UI.Pages.Analytics;

/// <summary>
/// Both policies must pass to reach the page, because ASP.NET Core authorization requires every
/// Authorize attribute on a component to succeed.
/// </summary>
[Authorize(Policy = AppPermissions.Analytics.ViewTimeline)]
[Authorize(Policy = AppPermissions.Analytics.ViewStaffPerformance)]
[Route("/analytics")]
public class Analytics : ComponentBase
{
    /// <summary>
    /// The icon constants hold inline SVG element markup with no outer svg tag. They are passed as
    /// the Icon of a tab panel or the EmptyIcon of a data table and are used only as opaque
    /// strings.
    /// </summary>
    private const string TimelineIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><g><path d=\"M23,8c0,1.1-0.9,2-2,2c-0.18,0-0.35-0.02-0.51-0.07l-3.56,3.55C16.98,13.64,17,13.82,17,14c0,1.1-0.9,2-2,2s-2-0.9-2-2 c0-0.18,0.02-0.36,0.07-0.52l-2.55-2.55C10.36,10.98,10.18,11,10,11s-0.36-0.02-0.52-0.07l-4.55,4.56C4.98,15.65,5,15.82,5,16 c0,1.1-0.9,2-2,2s-2-0.9-2-2s0.9-2,2-2c0.18,0,0.35,0.02,0.51,0.07l4.56-4.55C8.02,9.36,8,9.18,8,9c0-1.1,0.9-2,2-2s2,0.9,2,2 c0,0.18-0.02,0.36-0.07,0.52l2.55,2.55C14.64,12.02,14.82,12,15,12s0.36,0.02,0.52,0.07l3.55-3.56C19.02,8.35,19,8.18,19,8 c0-1.1,0.9-2,2-2S23,6.9,23,8z\"/></g></g></g>";
    private const string StaffIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zM9 17H7v-7h2v7zm4 0h-2V7h2v10zm4 0h-2v-4h2v4z\"/>";
    private const string StaffEmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V5h14v14zM7 10h2v7H7zm4-3h2v10h-2zm4 6h2v4h-2z\"/>";
    private const string FinancialIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"7\" width=\"3\" x=\"4\" y=\"10\"/><rect height=\"7\" width=\"3\" x=\"10.5\" y=\"10\"/><rect height=\"3\" width=\"20\" x=\"2\" y=\"19\"/><rect height=\"7\" width=\"3\" x=\"17\" y=\"10\"/><polygon points=\"12,1 2,6 2,8 22,8 22,6\"/></g></g>";
    private const string ResourcesIcon = "<path d=\"M14 6v15H3v-2h2V3h9v1h5v15h2v2h-4V6h-3zm-4 5v2h2v-2h-2z\"/>";
    private const string RoomsEmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 19V4h-4V3H5v16H3v2h12V6h2v15h4v-2h-2zm-6 0H7V5h6v14zm-3-8h2v2h-2z\"/>";
    private const string DoctorsEmptyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,6h-4V4c0-1.1-0.9-2-2-2h-4C8.9,2,8,2.9,8,4v2H4C2.9,6,2,6.9,2,8v12c0,1.1,0.9,2,2,2h16c1.1,0,2-0.9,2-2V8 C22,6.9,21.1,6,20,6z M10,4h4v2h-4V4z M20,20H4V8h16V20z\"/><polygon points=\"13,10 11,10 11,13 8,13 8,15 11,15 11,18 13,18 13,15 16,15 16,13 13,13\"/></g></g>";

    /// <summary>
    /// All services come from dependency injection. The null-forgiving initializers only silence
    /// nullable warnings, and the values exist once the component is built.
    /// </summary>
    [Inject] CurrencyFormatter Money { get; set; } = null!;
    [Inject] IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] ISnackbar Snackbar { get; set; } = null!;
    [Inject] IPatientService PatientService { get; set; } = null!;
    [Inject] IResourceUtilizationService ResourceService { get; set; } = null!;
    [Inject] IFinancialReportService FinancialService { get; set; } = null!;
    [Inject] IStaffAnalyticsService StaffService { get; set; } = null!;
    [Inject] IPatientTimelineService TimelineService { get; set; } = null!;

    /// <summary>
    /// The result lists start empty rather than null, so each table renders its empty state before
    /// any filter is applied and the renderers never need a null check.
    /// </summary>
    private List<PatientTimelineEntryDto> _timeline = [];
    private List<StaffPerformanceDto> _staffPerformance = [];
    private List<ResourceUtilizationDto> _roomUtil = [];
    private List<DoctorUtilizationDto> _doctorUtil = [];
    /// <summary>
    /// Stays null until a financial load succeeds, and the summary cards are only rendered while it
    /// is non-null.
    /// </summary>
    private FinancialSummaryDto? _financialSummary;
    /// <summary>
    /// This flag is shared by every table on every tab, so a load on one tab also shows the loading
    /// state on the other tabs' tables.
    /// </summary>
    private bool _isLoading;

    // Filters
    private PatientDto? _selectedPatient;
    /// <summary>
    /// A null date means the filter is not chosen yet. The loaders return without querying until
    /// every date they need has a value.
    /// </summary>
    private DateTime? _staffFrom, _staffTo;
    private DateTime? _finFrom, _finTo;
    private DateTime? _resourceDate;

    /// <summary>
    /// Sequence numbers restart inside each nested RenderFragment lambda, because every lambda gets
    /// its own builder frame.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["Analytics"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTabs>(0);
                content.AddComponentParameter(1, "Elevation", 2);
                content.AddComponentParameter(2, "Rounded", true);
                content.AddComponentParameter(3, "ApplyEffectsToContainer", true);
                content.AddComponentParameter(4, "TabPanelsClass", "pa-4");
                content.AddAttribute(5, "ChildContent", (RenderFragment)(tabs =>
                {
                    // Each tab's content is passed as a method group converted to RenderFragment,
                    // so a tab body is built only when MudTabs renders that panel's ChildContent.
                    AddTab(tabs, 0, L["PatientTimeline"].Value, TimelineIcon, RenderTimelineTab);
                    AddTab(tabs, 1, L["StaffPerformance"].Value, StaffIcon, RenderStaffTab);
                    AddTab(tabs, 2, L["Financial"].Value, FinancialIcon, RenderFinancialTab);
                    AddTab(tabs, 3, L["Resources"].Value, ResourcesIcon, RenderResourcesTab);
                }));
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The search field is always rendered. The timeline below it appears only after a selected
    /// patient's events have loaded.
    /// </summary>
    private void RenderTimelineTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 3);
        builder.AddComponentParameter(2, "Class", "mb-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 12);
            grid.AddComponentParameter(2, "sm", 6);
            grid.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudAutocomplete<PatientDto>>(0);
                item.AddComponentParameter(1, "Variant", Variant.Outlined);
                item.AddComponentParameter(2, "Label", L["SearchByPatient"].Value);
                // Value is passed one-way and ValueChanged routes each selection through
                // OnPatientSelected, so the timeline loads in the same step that stores the
                // patient.
                item.AddComponentParameter(3, "Value", _selectedPatient);
                item.AddComponentParameter(4, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                // Guards against a null item so the display text falls back to an empty string
                // instead of throwing.
                item.AddComponentParameter(5, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
                // With this set, clearing the text makes the autocomplete send null through
                // ValueChanged, which OnPatientSelected handles by only clearing _selectedPatient.
                item.AddComponentParameter(6, "ResetValueOnEmptyText", true);
                item.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        // The MudTimeline is left out entirely when there are no entries, so no empty timeline
        // frame is rendered.
        if (_timeline.Count > 0)
        {
            builder.OpenComponent<MudTimeline>(4);
            builder.AddComponentParameter(5, "TimelinePosition", TimelinePosition.Start);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(timeline =>
            {
                foreach (var entry in _timeline)
                {
                    timeline.OpenComponent<MudTimelineItem>(0);
                    // The event type string drives two things: it picks the dot colour through
                    // GetTimelineColor, and it is also used as the localization key for the title
                    // just below.
                    timeline.AddComponentParameter(1, "Color", GetTimelineColor(entry.EventType));
                    timeline.AddComponentParameter(2, "Size", Size.Small);
                    timeline.AddAttribute(3, "ItemContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudText>(0);
                        content.AddComponentParameter(1, "Typo", Typo.subtitle2);
                        content.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, L[entry.EventType].Value)));
                        content.CloseComponent();

                        content.OpenComponent<MudText>(3);
                        content.AddComponentParameter(4, "Typo", Typo.body2);
                        content.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, entry.Description)));
                        content.CloseComponent();

                        content.OpenComponent<MudText>(6);
                        content.AddComponentParameter(7, "Typo", Typo.caption);
                        content.AddComponentParameter(8, "Color", Color.Default);
                        // The day-month-year order and the 24-hour clock are fixed by this
                        // pattern. The slash is a custom-format placeholder, so it is replaced by
                        // the current culture's date separator.
                        content.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, entry.EventDate.ToString("dd/MM/yyyy HH:mm"))));
                        content.CloseComponent();
                    }));
                    timeline.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }

    private void RenderStaffTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "mb-4");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            // The pickers only store the chosen dates. Nothing loads until the filter button runs
            // LoadStaffPerformance.
            AddDatePicker(grid, 0, L["From"].Value, _staffFrom, EventCallback.Factory.Create<DateTime?>(this, value => _staffFrom = value));
            AddDatePicker(grid, 1, L["To"].Value, _staffTo, EventCallback.Factory.Create<DateTime?>(this, value => _staffTo = value));
            AddFilterButton(grid, 2, LoadStaffPerformance);
        }));
        builder.CloseComponent();

        AddTable<StaffPerformanceDto>(builder, 3, _staffPerformance, L["StaffPerformance"].Value, StaffEmptyIcon,
            Headers(L["Employee"].Value, L["TotalAppointments"].Value, L["Completed"].Value,
                L["CompletionRate"].Value, L["Revenue"].Value, L["Rating"].Value),
            context => row =>
            {
                AddCell(row, 0, L["Employee"].Value, cell => cell.AddContent(0, context.EmployeeName));
                AddCell(row, 1, L["TotalAppointments"].Value, cell => cell.AddContent(0, context.TotalAppointments));
                AddCell(row, 2, L["Completed"].Value, cell => cell.AddContent(0, context.CompletedAppointments));
                // P0 multiplies by 100 and rounds to a whole percent in the current culture's
                // format. For example, a rate of 0.756 shows as about 76 percent.
                AddCell(row, 3, L["CompletionRate"].Value, cell => cell.AddContent(0, context.CompletionRate.ToString("P0")));
                AddCell(row, 4, L["Revenue"].Value, cell => cell.AddContent(0, Money.Format(context.Revenue)));
                AddCell(row, 5, L["Rating"].Value, cell => cell.AddContent(0, context.AverageRating.ToString("F1")));
            });
    }

    private void RenderFinancialTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "mb-4");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            AddDatePicker(grid, 0, L["From"].Value, _finFrom, EventCallback.Factory.Create<DateTime?>(this, value => _finFrom = value));
            AddDatePicker(grid, 1, L["To"].Value, _finTo, EventCallback.Factory.Create<DateTime?>(this, value => _finTo = value));
            AddFilterButton(grid, 2, LoadFinancial);
        }));
        builder.CloseComponent();

        if (_financialSummary != null)
        {
            // The non-null summary is copied into a local before the lambda captures it. The
            // grid's ChildContent runs later, when the grid renders, and the local keeps the value
            // that passed the null check.
            var summary = _financialSummary;
            builder.OpenComponent<MudGrid>(3);
            builder.AddComponentParameter(4, "Class", "mb-4");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                AddSummaryCard(grid, 0, Money.Format(summary.TotalRevenue), L["Revenue"].Value, Color.Success);
                AddSummaryCard(grid, 1, Money.Format(summary.TotalExpenses), L["Expenses"].Value, Color.Error);
                AddSummaryCard(grid, 2, Money.Format(summary.NetIncome), L["NetIncome"].Value, Color.Primary);
                // Passing null here means AddSummaryCard sets no Color, so this card keeps
                // MudText's default colour while the money cards are coloured.
                AddSummaryCard(grid, 3, summary.CollectionRate.ToString("P0"), L["CollectionRate"].Value, null);
            }));
            builder.CloseComponent();
        }
    }

    private void RenderResourcesTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "mb-4");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            AddDatePicker(grid, 0, L["Date"].Value, _resourceDate, EventCallback.Factory.Create<DateTime?>(this, value => _resourceDate = value));
            AddFilterButton(grid, 1, LoadResources);
        }));
        builder.CloseComponent();

        // The rooms and doctors tables sit one after the other under their own titles. Both are
        // filled by a single LoadResources call for the chosen date.
        AddSectionTitle(builder, 3, L["Rooms"].Value, "mb-2");
        AddTable<ResourceUtilizationDto>(builder, 4, _roomUtil, L["Rooms"].Value, RoomsEmptyIcon,
            Headers(L["Room"].Value, L["Type"].Value, L["Utilization"].Value),
            context => row =>
            {
                AddCell(row, 0, L["Room"].Value, cell => cell.AddContent(0, context.RoomName));
                AddCell(row, 1, L["Type"].Value, cell => cell.AddContent(0, context.RoomType));
                // Rooms above 80 percent use the error colour. The comparison is strict, so a rate
                // of exactly 0.8 stays primary while 0.81 turns red.
                AddCell(row, 2, L["Utilization"].Value, Utilization(context.UtilizationRate, context.UtilizationRate > 0.8m ? Color.Error : Color.Primary));
            });

        AddSectionTitle(builder, 5, L["Doctors"].Value, "mb-2 mt-4");
        AddTable<DoctorUtilizationDto>(builder, 6, _doctorUtil, L["Doctors"].Value, DoctorsEmptyIcon,
            Headers(L["Doctor"].Value, L["Available"].Value, L["Booked"].Value, L["Utilization"].Value),
            context => row =>
            {
                AddCell(row, 0, L["Doctor"].Value, cell => cell.AddContent(0, context.EmployeeName));
                AddCell(row, 1, L["Available"].Value, cell => cell.AddContent(0, context.AvailableSlots));
                AddCell(row, 2, L["Booked"].Value, cell => cell.AddContent(0, context.BookedSlots));
                AddCell(row, 3, L["Utilization"].Value, Utilization(context.UtilizationRate, Color.Secondary));
            });
    }

    /// <summary>
    /// Every helper wraps its output in a region, so the caller's sequence number covers the whole
    /// block. The helper's own numbering then restarts at 0 without clashing with the caller's
    /// frames.
    /// </summary>
    private static void AddTab(RenderTreeBuilder builder, int sequence, string text, string icon, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "Icon", icon);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// This helper is static because it does not need the page. The caller builds the DateChanged
    /// callback with the page as receiver so that the picked date triggers a re-render.
    /// </summary>
    private static void AddDatePicker(RenderTreeBuilder builder, int sequence, string label, DateTime? date, EventCallback<DateTime?> dateChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 4);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudDatePicker>(0);
            item.AddComponentParameter(1, "Variant", Variant.Outlined);
            item.AddComponentParameter(2, "Label", label);
            item.AddComponentParameter(3, "Date", date);
            item.AddComponentParameter(4, "DateChanged", dateChanged);
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Unlike the static helpers, this one needs the instance for the localized caption and for the
    /// callback receiver. The click's mouse arguments are dropped and onClick runs as is, and the
    /// page re-renders after the returned task completes.
    /// </summary>
    private void AddFilterButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 4);
        builder.AddComponentParameter(3, "Class", "d-flex align-end");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(0);
            item.AddComponentParameter(1, "Variant", Variant.Outlined);
            item.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            item.AddAttribute(3, "ChildContent", (RenderFragment)(button => button.AddContent(0, L["Filter"].Value)));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddSectionTitle(RenderTreeBuilder builder, int sequence, string title, string cssClass)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", cssClass);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// xs 6 and sm 3 lay out the four cards as two per row on narrow screens and four per row from
    /// the small breakpoint up.
    /// </summary>
    private static void AddSummaryCard(RenderTreeBuilder builder, int sequence, string value, string label, Color? color)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 6);
        builder.AddComponentParameter(2, "sm", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            item.AddComponentParameter(1, "Class", "pa-3 text-center");
            item.AddComponentParameter(2, "Elevation", 2);
            item.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudText>(0);
                paper.AddComponentParameter(1, "Typo", Typo.h5);
                // The Color parameter is added only when one is given. Skipping sequence 2 is
                // allowed, because sequence numbers only need to increase within a builder, not to
                // be contiguous.
                if (color.HasValue)
                    paper.AddComponentParameter(2, "Color", color.Value);
                paper.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, value)));
                paper.CloseComponent();

                paper.OpenComponent<MudText>(4);
                paper.AddComponentParameter(5, "Typo", Typo.caption);
                paper.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps the shared DataTable with the page-wide loading flag and the localized empty-state
    /// title. Each tab supplies the items, the count label, the empty icon, the header fragment and
    /// the row template.
    /// </summary>
    private void AddTable<TItem>(RenderTreeBuilder builder, int sequence, IEnumerable<TItem> items, string countLabel, string emptyIcon, RenderFragment header, RenderFragment<TItem> row)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DataTable<TItem>>(0);
        builder.AddComponentParameter(1, "Items", items);
        builder.AddComponentParameter(2, "Loading", _isLoading);
        builder.AddComponentParameter(3, "ShowSearch", false);
        builder.AddComponentParameter(4, "CountLabel", countLabel);
        builder.AddComponentParameter(5, "EmptyTitle", L["NoRecordsFound"].Value);
        builder.AddComponentParameter(6, "EmptyIcon", emptyIcon);
        builder.AddAttribute(7, "HeaderContent", header);
        builder.AddAttribute(8, "RowTemplate", row);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Returns a fragment that writes one MudTh per title, in the order given. Column order must
    /// match the order of the AddCell calls in the paired row template.
    /// </summary>
    private static RenderFragment Headers(params string[] titles) => builder =>
    {
        foreach (var title in titles)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(th => th.AddContent(0, title)));
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// DataLabel repeats the header text on the cell, which MudBlazor shows next to the value when
    /// the table switches to its stacked small-screen layout.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", label);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The rate is a fraction: MudProgressLinear expects 0 to 100, so it is scaled. For example,
    /// 0.42 gives a bar value of 42 and the text 42 percent after the bar.
    /// </summary>
    private static RenderFragment Utilization(decimal rate, Color color) => cell =>
    {
        cell.OpenComponent<MudProgressLinear>(0);
        cell.AddComponentParameter(1, "Color", color);
        cell.AddComponentParameter(2, "Value", (double)(rate * 100));
        cell.AddComponentParameter(3, "Class", "my-1");
        cell.CloseComponent();
        cell.AddContent(4, " ");
        cell.AddContent(5, rate.ToString("P0"));
    };

    private async Task<IEnumerable<PatientDto>> SearchPatients(string term, CancellationToken ct)
    {
        // Blank or whitespace input returns no suggestions without calling the service.
        if (string.IsNullOrWhiteSpace(term)) return [];
        var result = await PatientService.SearchPatientsAsync(term, ct);
        // An invalid result and a null response both give an empty list, so the autocomplete never
        // receives null.
        return result.Valid ? result.Response ?? [] : [];
    }

    private async Task OnPatientSelected(PatientDto patient)
    {
        _selectedPatient = patient;
        // On null, only the selection is cleared. The previously loaded timeline stays in
        // _timeline and keeps rendering.
        if (patient == null) return;

        var result = await TimelineService.GetTimelineAsync(patient.Id);
        // On a failed or empty response _timeline keeps its earlier contents, so the previous
        // patient's events remain visible.
        if (result.Valid && result.Response != null)
            _timeline = result.Response.ToList();
    }

    private async Task LoadStaffPerformance()
    {
        // Both ends of the range must be set. If either is missing, the click does nothing and
        // gives no message.
        if (!_staffFrom.HasValue || !_staffTo.HasValue) return;
        // Setting the flag before the await lets the first re-render, which happens when the
        // handler yields, show the table as loading.
        _isLoading = true;
        try
        {
            var result = await StaffService.GetStaffPerformanceAsync(_staffFrom.Value, _staffTo.Value);
            if (result.Valid && result.Response != null)
                _staffPerformance = result.Response.ToList();
        }
        finally { _isLoading = false; }
    }

    private async Task LoadFinancial()
    {
        if (!_finFrom.HasValue || !_finTo.HasValue) return;
        _isLoading = true;
        try
        {
            var result = await FinancialService.GetFinancialSummaryAsync(_finFrom.Value, _finTo.Value);
            // A valid response replaces the summary even when Response is null, which hides the
            // cards. An invalid result leaves the earlier summary in place.
            if (result.Valid) _financialSummary = result.Response;
        }
        finally { _isLoading = false; }
    }

    private async Task LoadResources()
    {
        if (!_resourceDate.HasValue) return;
        _isLoading = true;
        try
        {
            // Rooms are fetched before doctors, one after the other. Each list is replaced only on
            // its own valid, non-null result, so one failure leaves that table's old rows while
            // the other still updates.
            var roomResult = await ResourceService.GetRoomUtilizationAsync(_resourceDate.Value);
            if (roomResult.Valid && roomResult.Response != null)
                _roomUtil = roomResult.Response.ToList();

            // This call runs only if the room call did not throw, because an exception skips
            // straight to the finally block.
            var docResult = await ResourceService.GetDoctorUtilizationAsync(_resourceDate.Value);
            if (docResult.Valid && docResult.Response != null)
                _doctorUtil = docResult.Response.ToList();
        }
        finally { _isLoading = false; }
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Any other event type, including differently cased
    /// names, falls back to Color.Default.
    /// </summary>
    private Color GetTimelineColor(string eventType) => eventType switch
    {
        "Examination" => Color.Primary,
        "Booking" => Color.Info,
        "LabResult" => Color.Secondary,
        "Prescription" => Color.Warning,
        _ => Color.Default
    };
}
