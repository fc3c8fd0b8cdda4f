/*
 * Renders the staff performance page: a localized header, then one tab holding a data table with a
 * from/to date filter and a Generate button. The render tree is built by hand, and nested render
 * fragments fill the table's slots for filters, toolbar, header and rows. The date fields, the row
 * list and the loading flag are shared between rendering and LoadData. Rows are fetched only when
 * Generate is clicked; picking dates just stores them for the next load.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Route("/staff-performance")]
public class StaffPerformance : ComponentBase
{
    private const string TabIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><g><path d=\"M7.5,21H2V9h5.5V21z M14.75,3h-5.5v18h5.5V3z M22,11h-5.5v10H22V11z\"/></g>";
    private const string EmptyIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><g><path d=\"M16,11V3H8v6H2v12h20V11H16z M10,5h4v14h-4V5z M4,11h4v8H4V11z M20,19h-4v-6h4V19z\"/></g>";
    /// <summary>
    /// Whitespace-only markup placed between sibling cells and pickers, so the rendered markup
    /// keeps its line breaks and indentation.
    /// </summary>
    private const string Spacing = "\r\n                ";

    [Inject] private CurrencyFormatter Money { get; set; } = default!;
    [Inject] private IStaffPerformanceService Service { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// The default range runs from one month before today up to today. AddMonths clamps to the end
    /// of a shorter month, so the 31st maps to that month's last day.
    /// </summary>
    private DateTime? _from = DateTime.Today.AddMonths(-1);
    private DateTime? _to = DateTime.Today;
    /// <summary>
    /// Starts empty, so the table shows its empty state until a load succeeds. Each successful load
    /// replaces the whole list.
    /// </summary>
    private List<StaffPerformanceDto> _data = new();
    private bool _isLoading;

    /// <summary>
    /// The whole page is passed as ChildContent to ModuleGuard under the "StaffPerformance" module
    /// key, so the guard controls whether any of it renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "StaffPerformance");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers are fixed literals that rise across every fragment in this class (0 to 91).
    /// Blazor's diff relies on them staying stable between renders, so new elements need unused
    /// numbers.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(3);
        builder.AddComponentParameter(4, "Title", L["StaffPerformance"].Value);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n");

        builder.OpenComponent<MudTabs>(6);
        builder.AddComponentParameter(7, "Elevation", 2);
        builder.AddComponentParameter(8, "Rounded", true);
        builder.AddComponentParameter(9, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(10, "TabPanelsClass", "pa-4");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(12);
            tabs.AddComponentParameter(13, "Text", L["StaffPerformance"].Value);
            tabs.AddComponentParameter(14, "Icon", TabIcon);
            tabs.AddAttribute(15, "ChildContent", (RenderFragment)RenderTable);
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        // The jumps in sequence numbers (23, 39, 46, 66) leave room for the ranges used inside
        // each fragment: filters 24–38, toolbar 40–45, header 47–63 and rows 67–91.
        builder.OpenComponent<DataTable<StaffPerformanceDto>>(16);
        builder.AddComponentParameter(17, "Items", (IEnumerable<StaffPerformanceDto>)_data);
        builder.AddComponentParameter(18, "Loading", _isLoading);
        builder.AddComponentParameter(19, "ShowSearch", false);
        builder.AddComponentParameter(20, "CountLabel", L["StaffPerformance"].Value);
        builder.AddComponentParameter(21, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(22, "EmptyIcon", EmptyIcon);
        builder.AddAttribute(23, "Filters", (RenderFragment)RenderFilters);
        builder.AddAttribute(39, "ToolbarActions", (RenderFragment)RenderToolbar);
        builder.AddAttribute(46, "HeaderContent", (RenderFragment)RenderHeader);
        // RowTemplate is curried: the table passes each item, and the fragment returned for it
        // renders that item's cells through RenderRow.
        builder.AddAttribute(66, "RowTemplate", (RenderFragment<StaffPerformanceDto>)(item => row => RenderRow(row, item)));
        builder.CloseComponent();
    }

    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDatePicker>(24);
        builder.AddComponentParameter(25, "Variant", Variant.Outlined);
        builder.AddComponentParameter(26, "Label", L["From"].Value);
        builder.AddComponentParameter(27, "Date", _from);
        // The callback only records the new date. The table is not reloaded until Generate is
        // clicked.
        builder.AddComponentParameter(28, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnFromChanged));
        builder.AddComponentParameter(29, "Margin", Margin.Dense);
        builder.AddComponentParameter(30, "Style", "min-width:160px;");
        builder.CloseComponent();
        builder.AddMarkupContent(31, Spacing);

        builder.OpenComponent<MudDatePicker>(32);
        builder.AddComponentParameter(33, "Variant", Variant.Outlined);
        builder.AddComponentParameter(34, "Label", L["To"].Value);
        builder.AddComponentParameter(35, "Date", _to);
        builder.AddComponentParameter(36, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnToChanged));
        builder.AddComponentParameter(37, "Margin", Margin.Dense);
        builder.AddComponentParameter(38, "Style", "min-width:160px;");
        builder.CloseComponent();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(40);
        builder.AddComponentParameter(41, "Variant", Variant.Filled);
        builder.AddComponentParameter(42, "Color", Color.Primary);
        // LoadData is wrapped as an EventCallback. Blazor re-renders once when the awaited call
        // yields, showing the loading state, and again when the task completes.
        builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadData));
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(45, L["Generate"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each header cell takes three sequence numbers (cell, ChildContent, text), so the cell at 47
    /// uses 47–49, the spacer takes 50, and the next cell starts at 51.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        AddHeaderCell(builder, 47, "Employee");
        builder.AddMarkupContent(50, Spacing);
        AddHeaderCell(builder, 51, "PatientsToday");
        builder.AddMarkupContent(54, Spacing);
        AddHeaderCell(builder, 55, "PatientsThisMonth");
        builder.AddMarkupContent(58, Spacing);
        AddHeaderCell(builder, 59, "Revenue");
        builder.AddMarkupContent(62, Spacing);
        AddHeaderCell(builder, 63, "NoShowRate");
    }

    /// <summary>
    /// The key is used both to name the column and to look up its localized header text.
    /// </summary>
    private void AddHeaderCell(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 2, L[key].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each data cell uses its base number for MudTd, +1 for DataLabel and +2 for ChildContent, and
    /// its content uses +3. For example, base 67 gives 67, 68, 69, with the name at 70.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, StaffPerformanceDto item)
    {
        AddDataCell(builder, 67, "Employee", content => content.AddContent(70, item.EmployeeName));
        builder.AddMarkupContent(71, Spacing);
        AddDataCell(builder, 72, "PatientsToday", content => content.AddContent(75, item.PatientsSeenToday));
        builder.AddMarkupContent(76, Spacing);
        AddDataCell(builder, 77, "PatientsThisMonth", content => content.AddContent(80, item.PatientsSeenThisMonth));
        builder.AddMarkupContent(81, Spacing);
        AddDataCell(builder, 82, "Revenue", content => content.AddContent(85, Money.Format(item.RevenueThisMonth)));
        builder.AddMarkupContent(86, Spacing);
        AddDataCell(builder, 87, "NoShowRate", content =>
        {
            // "F1" gives one decimal place in the current culture, so a rate of 12 shows as
            // "12.0%".
            content.AddContent(90, item.NoShowRatePercent.ToString("F1"));
            content.AddContent(91, "%");
        });
    }

    private void AddDataCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns without doing anything if either date is empty. The finally block clears the loading
    /// flag even when the service call throws.
    /// </summary>
    private async Task LoadData()
    {
        if (!_from.HasValue || !_to.HasValue)
        {
            return;
        }

        _isLoading = true;
        try
        {
            var response = await Service.GetAllPerformanceAsync(_from.Value, _to.Value);
            // When the response is not valid, the previously shown rows stay in place.
            if (response.Valid)
            {
                // Response is assumed to be non-null when Valid is true. ToList builds a new list
                // for the table.
                _data = response.Response!.ToList();
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    private void OnFromChanged(DateTime? date)
    {
        _from = date;
    }

    /// <summary>
    /// Like OnFromChanged, this only stores the value for the next LoadData call.
    /// </summary>
    private void OnToChanged(DateTime? date)
    {
        _to = date;
    }
}
