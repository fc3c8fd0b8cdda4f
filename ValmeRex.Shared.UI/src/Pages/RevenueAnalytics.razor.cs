/*
 * Renders the authorized revenue analytics page by building its Blazor render tree in code instead
 * of markup. The page sits inside a ModuleGuard and holds a header and one tab, whose panel is
 * drawn by BuildPanel. The panel shows a From/To date filter and a Generate button. The button
 * runs LoadAnalytics, which fetches figures for the chosen range into _data. Once _data is set,
 * the panel also shows stat cards, two side-by-side tables and a monthly trend table, all built
 * from small helpers that return nested RenderFragments.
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
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize, Route("/revenue-analytics")]
public class RevenueAnalytics : ComponentBase
{
    /// <summary>
    /// SVG path markup strings, passed as the tab icon and as each table's empty-state icon.
    /// </summary>
    private const string AnalyticsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zM9 17H7v-5h2v5zm4 0h-2v-3h2v3zm0-5h-2v-2h2v2zm4 5h-2V7h2v10z\"/>";
    private const string ServiceIcon = "<path d=\"M0,0h24v24H0V0z\" fill=\"none\"/><g><path d=\"M19.5,3.5L18,2l-1.5,1.5L15,2l-1.5,1.5L12,2l-1.5,1.5L9,2L7.5,3.5L6,2v14H3v3c0,1.66,1.34,3,3,3h12c1.66,0,3-1.34,3-3V2 L19.5,3.5z M15,20H6c-0.55,0-1-0.45-1-1v-1h10V20z M19,19c0,0.55-0.45,1-1,1s-1-0.45-1-1v-3H8V5h11V19z\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"7\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"7\"/><rect height=\"2\" width=\"6\" x=\"9\" y=\"10\"/><rect height=\"2\" width=\"2\" x=\"16\" y=\"10\"/></g>";
    private const string ProviderIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 6c1.1 0 2 .9 2 2s-.9 2-2 2-2-.9-2-2 .9-2 2-2m0 10c2.7 0 5.8 1.29 6 2H6c.23-.72 3.31-2 6-2m0-12C9.79 4 8 5.790 8 8s1.79 4 4 4 4-1.79 4-4-1.79-4-4-4zm0 10c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    private const string TrendIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M16 6l2.29 2.29-4.88 4.88-4-4L2 16.59 3.41 18l6-6 4 4 6.3-6.29L22 12V6h-6z\"/>";

    /// <summary>
    /// Formats every monetary decimal shown in the stat cards and table cells.
    /// </summary>
    [Inject] private CurrencyFormatter Money { get; set; } = default!;

    [Inject] private IRevenueAnalyticsService Service { get; set; } = default!;

    /// <summary>
    /// Supplies the display text. Indexer results are LocalizedString, which converts implicitly to
    /// string wherever a helper takes a string parameter.
    /// </summary>
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// The default range runs from three months before today's date to today, both at midnight, and
    /// is set once per component instance. The fields are nullable because the pickers report null
    /// when cleared.
    /// </summary>
    private DateTime? _from = DateTime.Today.AddMonths(-3);
    private DateTime? _to = DateTime.Today;
    /// <summary>
    /// Stays null until the first successful load, and BuildPanel draws only the filter row while
    /// it is null. A later invalid response leaves the earlier result in place.
    /// </summary>
    private RevenueAnalyticsDto? _data;
    /// <summary>
    /// Passed to every DataTable as its Loading flag, so only tables already on screen from an
    /// earlier result can show it.
    /// </summary>
    private bool _isLoading;

    /// <summary>
    /// Each lambda builder numbers its frames from 0 in its own sequence space. The numbers must
    /// stay constant per call site so that Blazor's diffing can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "RevenueAnalytics");
        // The whole page is handed to ModuleGuard as ChildContent, together with the module name
        // "RevenueAnalytics".
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<PageHeader>(0);
            page.AddComponentParameter(1, "Title", L["RevenueAnalytics"].Value);
            page.CloseComponent();
            page.OpenComponent<MudTabs>(2);
            page.AddComponentParameter(3, "Elevation", 2);
            page.AddComponentParameter(4, "Rounded", true);
            page.AddComponentParameter(5, "ApplyEffectsToContainer", true);
            page.AddComponentParameter(6, "TabPanelsClass", "pa-4");
            page.AddComponentParameter(7, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(0);
                tabs.AddComponentParameter(1, "Text", L["RevenueAnalytics"].Value);
                tabs.AddComponentParameter(2, "Icon", AnalyticsIcon);
                // The method group becomes a RenderFragment. BuildPanel therefore runs again on
                // each render of the tab panel and reads the fields as they are at that moment.
                tabs.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildPanel);
                tabs.CloseComponent();
            }));
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildPanel(RenderTreeBuilder panel)
    {
        panel.OpenComponent<MudGrid>(0);
        panel.AddComponentParameter(1, "Class", "mb-4");
        panel.AddComponentParameter(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(0);
            grid.AddComponentParameter(1, "xs", 4);
            // The setter only writes the field. Because the EventCallback is created with this as
            // receiver, ComponentBase re-renders the page after each date change.
            grid.AddComponentParameter(2, "ChildContent", DatePicker(L["From"], _from, value => _from = value));
            grid.CloseComponent();
            grid.OpenComponent<MudItem>(3);
            grid.AddComponentParameter(4, "xs", 4);
            grid.AddComponentParameter(5, "ChildContent", DatePicker(L["To"], _to, value => _to = value));
            grid.CloseComponent();
            grid.OpenComponent<MudItem>(6);
            grid.AddComponentParameter(7, "xs", 4);
            grid.AddComponentParameter(8, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(0);
                item.AddComponentParameter(1, "Variant", Variant.Filled);
                item.AddComponentParameter(2, "Color", Color.Primary);
                // ComponentBase re-renders once when LoadAnalytics first awaits, showing
                // _isLoading as true, and again when its task completes, showing the new _data.
                item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAnalytics));
                item.AddComponentParameter(4, "Class", "mt-4");
                item.AddComponentParameter(5, "ChildContent", Text(L["Generate"]));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        panel.CloseComponent();

        // Nested fragments run later, when child components render. Copying the field into a local
        // binds them to this render's non-null result.
        if (_data is null) return;
        var data = _data;

        // Statements after the early return share the panel's sequence space, so they continue at
        // 3 through 9 rather than restarting.
        panel.OpenComponent<MudGrid>(3);
        panel.AddComponentParameter(4, "ChildContent", (RenderFragment)(grid =>
        {
            grid.AddContent(0, StatCard(L["TotalRevenue"], Money.Format(data.TotalRevenue), Color.Success));
            grid.AddContent(1, StatCard(L["TotalExpenses"], Money.Format(data.TotalExpenses), Color.Error));
            // Zero counts as a profit, so 0 shows in the success colour, while -50 shows in the
            // error colour.
            grid.AddContent(2, StatCard(L["NetProfit"], Money.Format(data.NetProfit), data.NetProfit >= decimal.Zero ? Color.Success : Color.Error));
            // A null colour makes StatCard omit the Color parameter, so MudText keeps its default
            // colour.
            grid.AddContent(3, StatCard(L["AvgRevenuePerVisit"], Money.Format(data.AverageRevenuePerVisit), null));
        }));
        panel.CloseComponent();

        panel.OpenComponent<MudGrid>(5);
        panel.AddComponentParameter(6, "Class", "mt-4");
        panel.AddComponentParameter(7, "ChildContent", (RenderFragment)(grid =>
        {
            // Each cells delegate must return its values in the same order as the column header
            // array. Table reads values[i] for every column, so a shorter array throws and extra
            // entries are ignored.
            grid.AddContent(0, HalfColumn(L["RevenueByService"], Table<RevenueByServiceDto>(
                data.RevenueByService, L["RevenueByService"], ServiceIcon,
                new string[] { L["Service"], L["Revenue"], L["Count"] },
                row => new object?[] { row.ServiceName, Money.Format(row.Revenue), row.Count })));
            grid.AddContent(1, HalfColumn(L["RevenueByProvider"], Table<RevenueByProviderDto>(
                data.RevenueByProvider, L["RevenueByProvider"], ProviderIcon,
                new string[] { L["Provider"], L["Revenue"], L["Patients"] },
                row => new object?[] { row.ProviderName, Money.Format(row.Revenue), row.PatientCount })));
        }));
        panel.CloseComponent();

        // The monthly trend table spans the full width below the two half-width tables. Its title
        // gets an mt-4 top margin instead of being wrapped in a grid item.
        panel.AddContent(8, SectionTitle(L["MonthlyTrend"], "mt-4"));
        panel.AddContent(9, Table<RevenueTrendDto>(
            data.MonthlyTrend, L["MonthlyTrend"], TrendIcon,
            new string[] { L["Period"], L["Revenue"], L["Expenses"] },
            row => new object?[] { row.Period, Money.Format(row.Revenue), Money.Format(row.Expenses) }));
    }

    /// <summary>
    /// Date receives the value captured when the fragment was created. DateChanged routes the
    /// picked value, which may be null, back through setter.
    /// </summary>
    private RenderFragment DatePicker(string label, DateTime? value, Action<DateTime?> setter) => b =>
    {
        b.OpenComponent<MudDatePicker>(0);
        b.AddComponentParameter(1, "Variant", Variant.Outlined);
        b.AddComponentParameter(2, "Label", label);
        b.AddComponentParameter(3, "Margin", Margin.Dense);
        b.AddComponentParameter(4, "Date", value);
        b.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, setter));
        b.CloseComponent();
    };

    /// <summary>
    /// A width of xs 3 lets the four cards fill one 12-column MudGrid row. Likewise the filter
    /// items at xs 4 fit three per row and HalfColumn at xs 6 fits two per row.
    /// </summary>
    private static RenderFragment StatCard(string label, string amount, Color? color) => b =>
    {
        b.OpenComponent<MudItem>(0);
        b.AddComponentParameter(1, "xs", 3);
        b.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudPaper>(0);
            item.AddComponentParameter(1, "Class", "pa-4");
            item.AddComponentParameter(2, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudText>(0);
                paper.AddComponentParameter(1, "Typo", Typo.caption);
                paper.AddComponentParameter(2, "ChildContent", Text(label));
                paper.CloseComponent();
                paper.OpenComponent<MudText>(3);
                paper.AddComponentParameter(4, "Typo", Typo.h5);
                // When no colour is given, sequence 5 is skipped, which is allowed because
                // sequence numbers only need to increase.
                if (color.HasValue) paper.AddComponentParameter(5, "Color", color.Value);
                paper.AddComponentParameter(6, "ChildContent", Text(amount));
                paper.CloseComponent();
            }));
            item.CloseComponent();
        }));
        b.CloseComponent();
    };

    private static RenderFragment HalfColumn(string title, RenderFragment table) => b =>
    {
        b.OpenComponent<MudItem>(0);
        b.AddComponentParameter(1, "xs", 6);
        b.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
        {
            item.AddContent(0, SectionTitle(title, null));
            item.AddContent(1, table);
        }));
        b.CloseComponent();
    };

    private static RenderFragment SectionTitle(string title, string? cssClass) => b =>
    {
        b.OpenComponent<MudText>(0);
        b.AddComponentParameter(1, "Typo", Typo.h6);
        if (cssClass is not null) b.AddComponentParameter(2, "Class", cssClass);
        b.AddComponentParameter(3, "ChildContent", Text(title));
        b.CloseComponent();
    };

    /// <summary>
    /// Wraps the shared DataTable with search turned off, one MudTh header per column name and a
    /// row template. countLabel is passed through as the table's CountLabel parameter.
    /// </summary>
    private RenderFragment Table<TItem>(IEnumerable<TItem> items, string countLabel, string emptyIcon, string[] columns, Func<TItem, object?[]> cells) => b =>
    {
        b.OpenComponent<DataTable<TItem>>(0);
        b.AddComponentParameter(1, "Items", items);
        b.AddComponentParameter(2, "Loading", _isLoading);
        b.AddComponentParameter(3, "ShowSearch", false);
        b.AddComponentParameter(4, "CountLabel", countLabel);
        b.AddComponentParameter(5, "EmptyTitle", L["NoDataAvailable"].Value);
        b.AddComponentParameter(6, "EmptyIcon", emptyIcon);
        b.AddComponentParameter(7, "HeaderContent", (RenderFragment)(header =>
        {
            foreach (var column in columns)
            {
                header.OpenComponent<MudTh>(0);
                header.AddComponentParameter(1, "ChildContent", Text(column));
                header.CloseComponent();
            }
        }));
        b.AddComponentParameter(8, "RowTemplate", (RenderFragment<TItem>)(context => row =>
        {
            // cells is called once per row, and its values are matched to columns by position.
            // Each cell also gets its column name as DataLabel.
            var values = cells(context);
            for (var i = 0; i < columns.Length; i++)
            {
                // The element is copied into a per-iteration local because the for-loop variable i
                // is shared across iterations. If the td lambda read values[i] directly, it would
                // run after the loop and index with the final i.
                var value = values[i];
                row.OpenComponent<MudTd>(0);
                row.AddComponentParameter(1, "DataLabel", columns[i]);
                // The object overload of AddContent renders the value's string form. Counts and
                // Period therefore appear unformatted, while money values arrive already formatted
                // as strings.
                row.AddComponentParameter(2, "ChildContent", (RenderFragment)(td => td.AddContent(0, value)));
                row.CloseComponent();
            }
        }));
        b.CloseComponent();
    };

    private static RenderFragment Text(string? value) => b => b.AddContent(0, value);

    /// <summary>
    /// Returns without calling the service if either date is cleared. Only a response with Valid
    /// set replaces _data. The finally block clears _isLoading even when the call throws, and the
    /// exception still propagates to the event handler.
    /// </summary>
    private async Task LoadAnalytics()
    {
        if (!_from.HasValue || !_to.HasValue) return;
        _isLoading = true;
        try
        {
            var r = await Service.GetAnalyticsAsync(_from.Value, _to.Value);
            if (r.Valid) _data = r.Response;
        }
        finally { _isLoading = false; }
    }
}
