/*
 * Renders an audit-trail page by building its render tree in C# rather than from a markup
 * template. The page shows summary metrics and per-action and per-entity breakdowns from
 * AuditService statistics, a table of log entries, and a dialog that shows a row's old and new
 * values. OnInitializedAsync sets a 30-day range and calls LoadData, which fetches statistics and
 * then logs into shared fields that the builder methods read on the next render. Filter controls
 * only store their values, and nothing is fetched again until the Search button calls LoadData.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Administration;

/// <summary>
/// Authorize with no policy uses the default policy, which requires an authenticated user. The
/// route makes the component reachable at /audit-trail.
/// </summary>
[Authorize]
[Route("/audit-trail")]
public class AuditTrail : ComponentBase
{
    /// <summary>
    /// These constants hold SVG markup strings. They are passed unchanged as the Icon parameter to
    /// MetricCard, MudIcon, MudIconButton and the table's empty state.
    /// </summary>
    private const string TotalActionsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7 0c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm2 14H7v-2h7v2zm3-4H7v-2h10v2zm0-4H7V7h10v2z\"/>";
    private const string TodayIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11zM7 10h5v5H7z\"/>";
    private const string UsersIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>";
    private const string FailedLoginsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 1L3 5v6c0 5.55 3.84 10.74 9 12 5.16-1.26 9-6.45 9-12V5l-9-4zm0 10.99h7c-.53 4.12-3.28 7.79-7 8.94V12H5V6.3l7-3.11v8.8z\"/>";
    private const string HistoryIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.25 2.52.77-1.28-3.52-2.09V8z\"/>";
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string ExportIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";
    private const string DetailsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z\"/>";

    /// <summary>
    /// The null-forgiving initializers only silence nullable warnings, because the injected
    /// properties are set before any lifecycle method or render runs.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IAuditService AuditService { get; set; } = null!;
    
    /// <summary>
    /// Starts as an empty DTO so that renders before the first load finishes do not dereference a
    /// null statistics object.
    /// </summary>
    private AuditStatisticsDto _statistics = new();
    private List<AuditLogDto> _logs = new();
    /// <summary>
    /// Starts true so the first render, which can happen while OnInitializedAsync is still
    /// awaiting, shows the table in its loading state and disables Search.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// An empty string stands for "all" in the select options, and LoadLogs turns it into a null
    /// filter value.
    /// </summary>
    private string _filterAction = "";
    private string _filterEntity = "";
    /// <summary>
    /// Stays null until OnInitializedAsync assigns it, which is why the load methods read it with
    /// null-conditional access.
    /// </summary>
    private DateRange _dateRange;
    /// <summary>
    /// The visibility flag and the selected row are set together by ShowDetails, and only the flag
    /// is cleared on close.
    /// </summary>
    private bool _showDetailsDialog;
    private AuditLogDto? _selectedLog;
    /// <summary>
    /// With a count of one, calls to LoadData run one after another. A second Search click waits
    /// instead of interleaving writes to _statistics, _logs and _isLoading.
    /// </summary>
    private readonly SemaphoreSlim _loadLock = new(1, 1);

    /// <summary>
    /// The whole page is passed as ChildContent to ModuleGuard with the module name "AuditTrail",
    /// so all visible content is produced inside that component.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "AuditTrail");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each call site uses a fixed sequence literal so the diffing algorithm can match frames
    /// between renders. The dialog is always in the tree, and only its Visible parameter changes.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["AuditTrail"]);
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildGridContent);
        builder.CloseComponent();

        builder.OpenComponent<MudDialog>(4);
        builder.AddComponentParameter(5, "Visible", _showDetailsDialog);
        // Writing the new value back keeps the field in step when MudDialog closes itself. Without
        // it, a later render would pass a stale true.
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showDetailsDialog = value; }));
        builder.AddAttribute(7, "TitleContent", (RenderFragment)BuildDialogTitle);
        builder.AddAttribute(8, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.AddAttribute(9, "DialogActions", (RenderFragment)BuildDialogActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each helper receives its own sequence and opens a region around its output, so the helpers
    /// can number their frames from zero without colliding.
    /// </summary>
    private void BuildGridContent(RenderTreeBuilder builder)
    {
        AddMetricItem(builder, 0, L["TotalActionsLast30"], _statistics.TotalActions.ToString(), TotalActionsIcon);
        AddMetricItem(builder, 1, L["TodaysActionsCount"], _statistics.TodayActions.ToString(), TodayIcon);
        AddMetricItem(builder, 2, L["ActiveUsersCount"], _statistics.UniqueUsers.ToString(), UsersIcon);
        // Failed logins are read from the per-action counts under the key "LoginFailed", and a
        // missing key shows 0.
        AddMetricItem(builder, 3, L["FailedLoginsCount"], _statistics.ActionsByType.GetValueOrDefault("LoginFailed", 0).ToString(), FailedLoginsIcon);

        AddBreakdownItem(builder, 4, L["ActionsByType"], _statistics.ActionsByType, GetLocalizedAction, GetActionColor);
        // Entity bars share one color because no per-entity color mapping exists.
        AddBreakdownItem(builder, 5, L["ActionsByEntity"], _statistics.ActionsByEntity, GetLocalizedEntity, _ => Color.Primary);

        AddLogTableItem(builder, 6);
    }

    /// <summary>
    /// Gives a MudItem 3 of 12 columns on medium screens, so the four metric cards fill one row
    /// there and stack at full width on small screens.
    /// </summary>
    private void AddMetricItem(RenderTreeBuilder builder, int sequence, string label, string value, string icon)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", 3);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MetricCard>(0);
            item.AddComponentParameter(1, "Label", label);
            item.AddComponentParameter(2, "Value", value);
            item.AddComponentParameter(3, "Icon", icon);
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a half-width card with a title. It shows at most the eight largest counts as bar
    /// rows, or a "no data" text when the sequence is empty. Example: with ten action types
    /// present, the two smallest counts are left out.
    /// </summary>
    private void AddBreakdownItem(RenderTreeBuilder builder, int sequence, string title,
        IEnumerable<KeyValuePair<string, int>> counts, Func<string, string> getLabel, Func<string, Color> getColor)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", 6);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(0);
            item.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(0);
                card.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudText>(0);
                    content.AddComponentParameter(1, "Typo", Typo.h6);
                    content.AddComponentParameter(2, "Class", "mb-3");
                    content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
                    content.CloseComponent();

                    // The two branches use separate sequence ranges (4–6 and 7–9), so switching
                    // between data and no data replaces frames instead of patching one component
                    // type into another.
                    if (counts.Any())
                    {
                        content.OpenComponent<MudStack>(4);
                        content.AddComponentParameter(5, "Spacing", 2);
                        content.AddAttribute(6, "ChildContent", (RenderFragment)(stack =>
                        {
                            // OrderByDescending is a stable sort, so equal counts keep the order
                            // in which the dictionary enumerates them.
                            foreach (var entry in counts.OrderByDescending(x => x.Value).Take(8))
                            {
                                AddBreakdownRow(stack, entry, getLabel, getColor);
                            }
                        }));
                        content.CloseComponent();
                    }
                    else
                    {
                        content.OpenComponent<MudText>(7);
                        content.AddComponentParameter(8, "Typo", Typo.body2);
                        content.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["NoDataAvailable"])));
                        content.CloseComponent();
                    }
                }));
                card.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each row shows the label, a bar and the raw count. The bar length is the entry's share of
    /// TotalActions, not of the eight rows shown. Example: 30 of 120 total actions gives a bar at
    /// 25.
    /// </summary>
    private void AddBreakdownRow(RenderTreeBuilder builder, KeyValuePair<string, int> entry,
        Func<string, string> getLabel, Func<string, Color> getColor)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<MudText>(0);
            row.AddComponentParameter(1, "Style", "width: 120px;");
            row.AddComponentParameter(2, "Typo", Typo.body2);
            row.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, getLabel(entry.Key))));
            row.CloseComponent();

            row.OpenComponent<MudProgressLinear>(4);
            row.AddComponentParameter(5, "Value", GetPercentage(entry.Value, _statistics.TotalActions));
            row.AddComponentParameter(6, "Color", getColor(entry.Key));
            row.AddComponentParameter(7, "Class", "flex-grow-1");
            row.CloseComponent();

            row.OpenComponent<MudText>(8);
            row.AddComponentParameter(9, "Typo", Typo.body2);
            row.AddComponentParameter(10, "Class", "ms-2");
            row.AddComponentParameter(11, "Style", "width: 50px;");
            row.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(0, entry.Value)));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The table reads _logs and _isLoading directly, so it updates on whichever render follows a
    /// load. Its built-in search is turned off because filtering goes through the Filters fragment
    /// and the Search button.
    /// </summary>
    private void AddLogTableItem(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<DataTable<AuditLogDto>>(0);
            item.AddComponentParameter(1, "Items", (IEnumerable<AuditLogDto>)_logs);
            item.AddComponentParameter(2, "Loading", _isLoading);
            item.AddComponentParameter(3, "ShowSearch", false);
            item.AddComponentParameter(4, "CountLabel", (string)L["AuditTrail"]);
            item.AddComponentParameter(5, "EmptyTitle", (string)L["NoRecordsFound"]);
            item.AddComponentParameter(6, "EmptyIcon", HistoryIcon);
            item.AddComponentParameter(7, "PageSizeOptions", new[] { 25, 50, 100 });
            item.AddAttribute(8, "Filters", (RenderFragment)BuildFilters);
            item.AddAttribute(9, "ToolbarActions", (RenderFragment)BuildToolbarActions);
            item.AddAttribute(10, "HeaderContent", (RenderFragment)BuildHeaderContent);
            // Each log is mapped to a fragment that calls BuildRow with that log, which supplies
            // the table's per-row template.
            item.AddAttribute(11, "RowTemplate", (RenderFragment<AuditLogDto>)(log => row => BuildRow(row, log)));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The option values are the raw action and entity strings sent to the service, with the empty
    /// string first meaning no filter. Changing a control only stores the value, and the list is
    /// reloaded only when Search is clicked.
    /// </summary>
    private void BuildFilters(RenderTreeBuilder builder)
    {
        AddFilterSelect(builder, 0, _filterAction, OnFilterActionChanged, L["ActionColumn"], new (string Value, string Text)[]
        {
            ("", L["AllActions"]),
            ("Create", L["CreateAction"]),
            ("Read", L["ReadAction"]),
            ("Update", L["UpdateAction"]),
            ("Delete", L["DeleteAction"]),
            ("Login", L["LoginAction"]),
            ("Logout", L["LogoutAction"]),
            ("LoginFailed", L["LoginFailed"])
        });

        AddFilterSelect(builder, 1, _filterEntity, OnFilterEntityChanged, L["EntityColumn"], new (string Value, string Text)[]
        {
            ("", L["AllFilter"]),
            ("Patient", L["Patient"]),
            ("Booking", L["Booking"]),
            ("Examination", L["ExaminationEntity"]),
            ("Invoice", L["InvoiceEntity"]),
            ("User", L["UserEntity"])
        });

        builder.OpenComponent<MudDateRangePicker>(2);
        builder.AddComponentParameter(3, "DateRange", _dateRange);
        builder.AddComponentParameter(4, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, OnDateRangeChanged));
        builder.AddComponentParameter(5, "Label", (string)L["DateRange"]);
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(7, "Margin", Margin.Dense);
        builder.AddComponentParameter(8, "Style", "width: 300px;");
        builder.CloseComponent();
    }

    /// <summary>
    /// Creating the EventCallback with this as receiver makes Blazor re-render the page after
    /// onChanged runs, so the select shows the value just stored.
    /// </summary>
    private void AddFilterSelect(RenderTreeBuilder builder, int sequence, string value, Action<string> onChanged,
        string label, (string Value, string Text)[] options)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Variant", Variant.Outlined);
        builder.AddComponentParameter(5, "Margin", Margin.Dense);
        builder.AddComponentParameter(6, "Style", "width: 150px;");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            // Every option reuses sequence 0 because each sits at the same position inside the
            // loop. Without keys, the diff matches options by order.
            foreach (var option in options)
            {
                content.OpenComponent<MudSelectItem<string>>(0);
                content.AddComponentParameter(1, "Value", option.Value);
                content.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, option.Text)));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The Search button runs LoadData and is disabled while _isLoading is true. The Export button
    /// runs ExportLogs, which only shows an informational snackbar.
    /// </summary>
    private void BuildToolbarActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadData));
        builder.AddComponentParameter(4, "Disabled", _isLoading);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIcon>(0);
            content.AddComponentParameter(1, "Icon", SearchIcon);
            content.AddComponentParameter(2, "Class", "me-1");
            content.CloseComponent();
            content.AddContent(3, " ");
            content.AddContent(4, (string)L["Search"]);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(6);
        builder.AddComponentParameter(7, "Variant", Variant.Outlined);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportLogs));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIcon>(0);
            content.AddComponentParameter(1, "Icon", ExportIcon);
            content.AddComponentParameter(2, "Class", "me-1");
            content.CloseComponent();
            content.AddContent(3, " ");
            content.AddContent(4, (string)L["Export"]);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// These seven keys must stay in the same order as the seven AddCell calls in BuildRow, because
    /// headers and cells are matched only by position.
    /// </summary>
    private void BuildHeaderContent(RenderTreeBuilder builder)
    {
        foreach (var key in new[] { "Timestamp", "User", "ActionColumn", "EntityColumn", "Description", "IPAddress", "Details" })
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(header => header.AddContent(0, (string)L[key])));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds one table row. Missing user names show the localized "System" label, and the Details
    /// button appears only when the entry has old or new values.
    /// </summary>
    private void BuildRow(RenderTreeBuilder builder, AuditLogDto log)
    {
        // ToLocalTime uses the time zone of the process rendering the component, and "g" gives the
        // current culture's short date and short time.
        AddCell(builder, 0, L["Timestamp"], cell => cell.AddContent(0, log.Timestamp.ToLocalTime().ToString("g")));
        AddCell(builder, 1, L["User"], cell => cell.AddContent(0, log.UserName ?? L["System"]));
        AddCell(builder, 2, L["ActionColumn"], cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            cell.AddComponentParameter(1, "Tone", GetActionTone(log.Action));
            cell.AddComponentParameter(2, "Label", GetLocalizedAction(log.Action));
            cell.CloseComponent();
        });
        AddCell(builder, 3, L["EntityColumn"], cell => cell.AddContent(0, GetLocalizedEntity(log.EntityType)));
        AddCell(builder, 4, L["Description"], cell =>
        {
            cell.OpenComponent<MudText>(0);
            cell.AddComponentParameter(1, "Typo", Typo.body2);
            cell.AddComponentParameter(2, "Style", "max-width: 300px; overflow: hidden; text-overflow: ellipsis;");
            cell.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, log.Description)));
            cell.CloseComponent();
        });
        AddCell(builder, 5, L["IPAddress"], cell => cell.AddContent(0, log.IpAddress));
        AddCell(builder, 6, L["Details"], cell =>
        {
            if (!string.IsNullOrEmpty(log.OldValues) || !string.IsNullOrEmpty(log.NewValues))
            {
                cell.OpenComponent<MudIconButton>(0);
                cell.AddComponentParameter(1, "Icon", DetailsIcon);
                cell.AddComponentParameter(2, "Size", Size.Small);
                // The lambda captures this row's log, so each button opens the dialog for its own
                // entry.
                cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowDetails(log)));
                cell.AddAttribute(4, "aria-label", (string)L["Details"]);
                cell.AddAttribute(5, "title", (string)L["Details"]);
                cell.CloseComponent();
            }
        });
    }

    /// <summary>
    /// Wraps each cell in its own region so BuildRow can number cells 0 to 6 while each cell's
    /// content numbers its frames from zero. The column label is passed to MudTd as DataLabel.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string dataLabel, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", dataLabel);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildDialogTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["ChangeDetails"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders nothing until a row is selected. Old values take half the width, and new values take
    /// half when old values exist and the full 12 columns otherwise. Example: an entry with only
    /// new values gets md 12.
    /// </summary>
    private void BuildDialogContent(RenderTreeBuilder builder)
    {
        if (_selectedLog == null)
        {
            return;
        }

        var log = _selectedLog;
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            var hasOldValues = !string.IsNullOrEmpty(log.OldValues);
            if (hasOldValues)
            {
                // The background is given as a CSS custom property, so its actual color comes from
                // the stylesheet.
                AddValuesItem(grid, 0, 6, L["PreviousValues"], "var(--shell-color-danger-bg)", log.OldValues);
            }
            if (!string.IsNullOrEmpty(log.NewValues))
            {
                AddValuesItem(grid, 1, hasOldValues ? 6 : 12, L["NewValues"], "var(--shell-color-success-bg)", log.NewValues);
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows a subtitle and a scrolling paper capped at 300px high. The formatted JSON sits in a
    /// pre element whose pre-wrap style keeps the indentation and still wraps long lines.
    /// </summary>
    private void AddValuesItem(RenderTreeBuilder builder, int sequence, int md, string title, string background, string json)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", md);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudText>(0);
            item.AddComponentParameter(1, "Typo", Typo.subtitle2);
            item.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
            item.CloseComponent();

            item.OpenComponent<MudPaper>(3);
            item.AddComponentParameter(4, "Class", "pa-2 mt-1");
            item.AddComponentParameter(5, "Style", $"background-color: {background}; max-height: 300px; overflow: auto;");
            item.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenElement(0, "pre");
                paper.AddAttribute(1, "style", "font-size: 12px; white-space: pre-wrap;");
                paper.AddContent(2, FormatJson(json));
                paper.CloseElement();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Clearing the flag through an EventCallback re-renders the page with Visible false.
    /// _selectedLog is kept until another row is chosen.
    /// </summary>
    private void BuildDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showDetailsDialog = false; }));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, (string)L["Close"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// The default range runs from midnight 30 days ago to midnight today. The first render happens
    /// while LoadData is awaiting, with _isLoading still true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _dateRange = new DateRange(DateTime.Today.AddDays(-30), DateTime.Today);
        await LoadData();
    }

    /// <summary>
    /// Sets the loading state and renders it before the service calls, then loads statistics
    /// followed by logs. Any exception shows a snackbar with the message as the format argument. If
    /// statistics fail, the logs are not fetched and the previous list stays. The final render
    /// comes from Blazor when this task completes inside OnInitializedAsync or the click callback.
    /// </summary>
    private async Task LoadData()
    {
        await _loadLock.WaitAsync();
        try
        {
            _isLoading = true;
            // Pushes the loading state to the screen before the slow calls; otherwise the table
            // and button would not change until the load ended.
            await InvokeAsync(StateHasChanged);
            await LoadStatistics();
            await LoadLogs();
        }
        catch (Exception ex)
        {
            Snackbar.Add(L["ErrorLoadingAuditData", ex.Message], Severity.Error);
        }
        finally
        {
            // Clearing the flag and releasing the semaphore in finally ensures a failed load
            // neither leaves the page in its loading state nor blocks later loads.
            _isLoading = false;
            _loadLock.Release();
        }
    }

    /// <summary>
    /// Statistics depend only on the date range and ignore the action and entity filters. Adding a
    /// day moves the upper bound from the start of the end day to the start of the following day,
    /// so entries logged during the end day fall before it.
    /// </summary>
    private async Task LoadStatistics()
    {
        _statistics = await AuditService.GetStatisticsAsync(
            _dateRange?.Start,
            _dateRange?.End?.AddDays(1));
    }

    /// <summary>
    /// Blank selections become null so the service receives no filter for them. The request asks
    /// for a page of 100 entries, even though the table offers page sizes up to 100.
    /// </summary>
    private async Task LoadLogs()
    {
        var filter = new AuditFilterDto
        {
            Action = string.IsNullOrEmpty(_filterAction) ? null : _filterAction,
            EntityType = string.IsNullOrEmpty(_filterEntity) ? null : _filterEntity,
            FromDate = _dateRange?.Start,
            ToDate = _dateRange?.End?.AddDays(1),
            PageSize = 100
        };
        
        _logs = await AuditService.GetLogsAsync(filter);
    }

    /// <summary>
    /// Only stores the selection, and the next Search click sends it to the service.
    /// </summary>
    private void OnFilterActionChanged(string value)
    {
        _filterAction = value;
    }

    /// <summary>
    /// Only stores the selection, and the next Search click sends it to the service.
    /// </summary>
    private void OnFilterEntityChanged(string value)
    {
        _filterEntity = value;
    }

    /// <summary>
    /// A cleared picker can pass null here, which the load methods treat as no date bounds.
    /// </summary>
    private void OnDateRangeChanged(DateRange value)
    {
        _dateRange = value;
    }

    /// <summary>
    /// Stores the row before raising the flag, so the render that opens the dialog already has
    /// content to show.
    /// </summary>
    private void ShowDetails(AuditLogDto log)
    {
        _selectedLog = log;
        _showDetailsDialog = true;
    }

    /// <summary>
    /// Only shows an informational message, and no log data is written anywhere.
    /// </summary>
    private async Task ExportLogs()
    {
        Snackbar.Add(L["AuditExportInfo"], Severity.Info);
    }

    /// <summary>
    /// Casting to double before dividing prevents integer division (30 / 120 would give 0). The
    /// zero-total check returns 0 instead of the NaN that 0.0 / 0 would give.
    /// </summary>
    private double GetPercentage(int value, int total)
    {
        return total != 0 ? (double)value / total * 100 : 0;
    }

    /// <summary>
    /// Maps the same action keys as GetActionTone and GetLocalizedAction. A new action type needs
    /// an entry in all three, or it falls back to the default color, the muted tone and its raw
    /// name.
    /// </summary>
    private Color GetActionColor(string action) => action switch
    {
        "Create" => Color.Success,
        "Read" => Color.Info,
        "Update" => Color.Warning,
        "Delete" => Color.Error,
        "Login" => Color.Primary,
        "Logout" => Color.Secondary,
        "LoginFailed" => Color.Error,
        "PasswordChanged" => Color.Warning,
        "ExportData" => Color.Info,
        "PrintReport" => Color.Info,
        _ => Color.Default
    };

    /// <summary>
    /// Gives the pill tone for each action in the table rows, in parallel with the bar colors
    /// above. Unknown actions get the muted tone.
    /// </summary>
    private StatusTone GetActionTone(string action) => action switch
    {
        "Create" => StatusTone.Success,
        "Read" => StatusTone.Info,
        "Update" => StatusTone.Warning,
        "Delete" => StatusTone.Danger,
        "Login" => StatusTone.Brand,
        "Logout" => StatusTone.Neutral,
        "LoginFailed" => StatusTone.Danger,
        "PasswordChanged" => StatusTone.Warning,
        "ExportData" => StatusTone.Info,
        "PrintReport" => StatusTone.Info,
        _ => StatusTone.Muted
    };

    /// <summary>
    /// Unknown actions return their raw string, so new action types still show something readable.
    /// </summary>
    private string GetLocalizedAction(string action) => action switch
    {
        "Create" => L["CreateAction"],
        "Read" => L["ReadAction"],
        "Update" => L["UpdateAction"],
        "Delete" => L["DeleteAction"],
        "Login" => L["LoginAction"],
        "Logout" => L["LogoutAction"],
        "LoginFailed" => L["LoginFailed"],
        "PasswordChanged" => L["PasswordChanged"],
        "ExportData" => L["ExportDataAction"],
        "PrintReport" => L["PrintReportAction"],
        _ => action
    };

    /// <summary>
    /// A null entity matches no constant and reaches the discard arm, where ?? replaces it with the
    /// localized "unknown" label. Any other unmatched string is shown as it is.
    /// </summary>
    private string GetLocalizedEntity(string entity) => entity switch
    {
        "Patient" => L["Patient"],
        "Booking" => L["Booking"],
        "Examination" => L["ExaminationEntity"],
        "Invoice" => L["InvoiceEntity"],
        "User" => L["UserEntity"],
        _ => entity ?? L["UnknownEntityType"]
    };

    /// <summary>
    /// Deserializing to object yields a JsonElement, which is serialized again with indentation.
    /// Text that is not valid JSON, or any other failure, is caught and returned unchanged, and
    /// empty input gives an empty string.
    /// </summary>
    private string FormatJson(string json)
    {
        if (string.IsNullOrEmpty(json)) return "";
        try
        {
            var obj = JsonSerializer.Deserialize<object>(json);
            return JsonSerializer.Serialize(obj, new JsonSerializerOptions { WriteIndented = true });
        }
        catch
        {
            return json;
        }
    }
}
