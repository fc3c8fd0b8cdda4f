/*
 * A Blazor page, written as C# render-tree code instead of markup, that lists staff schedules for
 * a date range and lets the user add, edit and delete them in a modal dialog. BuildRenderTree
 * wraps everything in a module guard, and RenderPage hands render fragments to a data table and a
 * dialog. The date range fields drive LoadSchedules, which runs on first load and again after each
 * filter change, successful save and confirmed delete. New and Edit fill the form fields and open
 * the dialog. Save copies the separately bound picker values into _dto before sending it to the
 * service.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.Staff;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Only authenticated users can reach this page, which is served at the given route.
/// </summary>
[Authorize]
[Route("/staff-schedules")]
public class StaffSchedules : ComponentBase
{
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IStaffScheduleService Service { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Localization keys for the column headers. Their order must match the order of the AddCell
    /// calls in RenderRow, because headers and rows are built separately and line up only by
    /// position.
    /// </summary>
    private static readonly string[] HeaderKeys =
    [
        "EmployeeName", "ShiftDate", "StartTime", "EndTime", "ShiftType", "Status", "ResourceName", "Actions"
    ];

    /// <summary>
    /// The filter range defaults to today through one week ahead. It is nullable because the
    /// pickers can be cleared, and LoadSchedules supplies fallbacks in that case.
    /// </summary>
    private DateTime? _from = DateTime.Today;
    private DateTime? _to = DateTime.Today.AddDays(7);
    /// <summary>
    /// The dialog's date and time pickers bind to these nullable fields rather than to _dto. Save
    /// copies them into _dto only when they hold a value.
    /// </summary>
    private DateTime? _shiftDate;
    private TimeSpan? _startTime;
    private TimeSpan? _endTime;
    /// <summary>
    /// LoadSchedules replaces this list wholesale, and sets it to an empty list when the service
    /// reports failure.
    /// </summary>
    private List<StaffScheduleDto> _schedules = [];
    /// <summary>
    /// The form model. New and Edit replace it, and the shift type, break and notes inputs write
    /// into it directly.
    /// </summary>
    private StaffScheduleCreateUpdateDto _dto = new();
    /// <summary>
    /// Drives the dialog's Visible parameter. New and Edit set it; Cancel, a successful Save and
    /// the dialog's own VisibleChanged clear it.
    /// </summary>
    private bool _showDialog;
    /// <summary>
    /// Null means no employee has been picked yet, and Save refuses to continue in that case.
    /// </summary>
    private Guid? _employeeId;

    /// <summary>
    /// Whether the page content is shown is left to ModuleGuard, which gets the module name and
    /// RenderPage as its child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "StaffScheduling");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers are fixed literals per call site, because the renderer compares them
    /// between renders to diff the tree. Each fragment method starts its own numbering at 0.
    /// </summary>
    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["StaffSchedules"].Value);
        builder.CloseComponent();

        builder.OpenComponent<DataTable<StaffScheduleDto>>(2);
        builder.AddComponentParameter(3, "Items", (IEnumerable<StaffScheduleDto>)_schedules);
        // Search is turned off because filtering happens through the date pickers, which reload
        // from the service.
        builder.AddComponentParameter(4, "ShowSearch", false);
        builder.AddComponentParameter(5, "CountLabel", L["StaffScheduling"].Value);
        builder.AddComponentParameter(6, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(7, "EmptyIcon", Icons.Material.Filled.CalendarMonth);
        builder.AddComponentParameter(8, "Filters", (RenderFragment)RenderFilters);
        builder.AddComponentParameter(9, "ToolbarActions", (RenderFragment)RenderToolbarActions);
        builder.AddComponentParameter(10, "HeaderContent", (RenderFragment)RenderHeader);
        builder.AddComponentParameter(11, "RowTemplate", (RenderFragment<StaffScheduleDto>)RenderRow);
        builder.CloseComponent();

        builder.OpenComponent<MudDialog>(12);
        builder.AddComponentParameter(13, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(14, "Visible", _showDialog);
        // Keeps _showDialog in step when the dialog closes itself, so the next render does not
        // reopen it.
        builder.AddComponentParameter(15, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showDialog = value; }));
        builder.AddComponentParameter(16, "TitleContent", (RenderFragment)RenderDialogTitle);
        builder.AddComponentParameter(17, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddComponentParameter(18, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each picker's change handler stores the new date and immediately reloads the list.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L["DateFrom"].Value);
        builder.AddComponentParameter(3, "Date", _from);
        builder.AddComponentParameter(4, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnFromDateChanged));
        builder.AddComponentParameter(5, "Margin", Margin.Dense);
        builder.CloseComponent();

        builder.OpenComponent<MudDatePicker>(6);
        builder.AddComponentParameter(7, "Variant", Variant.Outlined);
        builder.AddComponentParameter(8, "Label", L["DateTo"].Value);
        builder.AddComponentParameter(9, "Date", _to);
        builder.AddComponentParameter(10, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnToDateChanged));
        builder.AddComponentParameter(11, "Margin", Margin.Dense);
        builder.CloseComponent();
    }

    private void RenderToolbarActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", Icons.Material.Filled.Add);
        // Opens a blank form through New.
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, New));
        builder.AddComponentParameter(5, "aria-label", L["Add"]);
        builder.AddComponentParameter(6, "ChildContent", Text(L["Add"].Value));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // Reusing sequence numbers 0–2 on every loop pass is the usual render-tree pattern for
        // repeated content.
        foreach (var key in HeaderKeys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddComponentParameter(1, "ChildContent", Text(L[key].Value));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds one row's cells. The lambdas close over context, so each row's Edit and Delete
    /// buttons act on that row's schedule.
    /// </summary>
    private RenderFragment RenderRow(StaffScheduleDto context) => builder =>
    {
        AddCell(builder, "EmployeeName", cell => cell.AddContent(0, context.EmployeeName));
        AddCell(builder, "ShiftDate", cell => cell.AddContent(0, context.ShiftDate.ToString("d")));
        // The escaped colon is needed in a TimeSpan custom format, and hh is the hour component
        // only. For example, 8 hours 30 minutes shows as "08:30".
        AddCell(builder, "StartTime", cell => cell.AddContent(0, context.StartTime.ToString("hh\\:mm")));
        AddCell(builder, "EndTime", cell => cell.AddContent(0, context.EndTime.ToString("hh\\:mm")));
        AddCell(builder, "ShiftType", cell =>
        {
            cell.OpenComponent<MudChip<string>>(0);
            cell.AddComponentParameter(1, "Size", (Size?)Size.Small);
            // The shift type name is itself used as a localization key, as are the status name
            // and, in the dialog, the enum member names.
            cell.AddComponentParameter(2, "ChildContent", Text(L[context.ShiftTypeName].Value));
            cell.CloseComponent();
        });
        AddCell(builder, "Status", cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            cell.AddComponentParameter(1, "Tone", GetScheduleTone(context.Status));
            cell.AddComponentParameter(2, "Label", L[context.StatusName].Value);
            cell.CloseComponent();
        });
        AddCell(builder, "ResourceName", cell => cell.AddContent(0, context.ResourceName));
        AddCell(builder, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
            cell.AddComponentParameter(2, "Size", Size.Small);
            cell.AddComponentParameter(3, "aria-label", L["Edit"]);
            cell.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(5);
            cell.AddComponentParameter(6, "Icon", Icons.Material.Filled.Delete);
            cell.AddComponentParameter(7, "Color", Color.Error);
            cell.AddComponentParameter(8, "Size", Size.Small);
            cell.AddComponentParameter(9, "aria-label", L["Delete"]);
            cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
            cell.CloseComponent();
        });
    };

    /// <summary>
    /// Wraps content in a table cell whose DataLabel repeats the header text. MudBlazor shows this
    /// label when the table collapses to a stacked layout on narrow screens.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    }

    private void RenderDialogTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "ChildContent", Text(L["StaffSchedule"].Value));
        builder.CloseComponent();
    }

    /// <summary>
    /// The employee, date and time inputs write to the separate page fields. Shift type, break
    /// minutes and notes write straight into _dto.
    /// </summary>
    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EmployeePicker>(0);
        builder.AddComponentParameter(1, "Required", true);
        builder.AddComponentParameter(2, "Margin", Margin.Dense);
        builder.AddComponentParameter(3, "Value", _employeeId);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => { _employeeId = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudDatePicker>(5);
        builder.AddComponentParameter(6, "Variant", Variant.Outlined);
        builder.AddComponentParameter(7, "Label", L["ShiftDate"].Value);
        builder.AddComponentParameter(8, "Margin", Margin.Dense);
        builder.AddComponentParameter(9, "Date", _shiftDate);
        builder.AddComponentParameter(10, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => { _shiftDate = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTimePicker>(11);
        builder.AddComponentParameter(12, "Variant", Variant.Outlined);
        builder.AddComponentParameter(13, "Label", L["StartTime"].Value);
        builder.AddComponentParameter(14, "Margin", Margin.Dense);
        builder.AddComponentParameter(15, "Time", _startTime);
        builder.AddComponentParameter(16, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => { _startTime = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTimePicker>(17);
        builder.AddComponentParameter(18, "Variant", Variant.Outlined);
        builder.AddComponentParameter(19, "Label", L["EndTime"].Value);
        builder.AddComponentParameter(20, "Margin", Margin.Dense);
        builder.AddComponentParameter(21, "Time", _endTime);
        builder.AddComponentParameter(22, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => { _endTime = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<ShiftType>>(23);
        builder.AddComponentParameter(24, "Variant", Variant.Outlined);
        builder.AddComponentParameter(25, "Label", L["ShiftType"].Value);
        builder.AddComponentParameter(26, "Margin", Margin.Dense);
        builder.AddComponentParameter(27, "Value", _dto.ShiftType);
        builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<ShiftType>(this, value => { _dto.ShiftType = value; }));
        builder.AddComponentParameter(29, "ChildContent", (RenderFragment)(items =>
        {
            // Lists every ShiftType member as an option, labelled by localizing the member's name.
            foreach (var t in Enum.GetValues<ShiftType>())
            {
                items.OpenComponent<MudSelectItem<ShiftType>>(0);
                items.AddComponentParameter(1, "Value", t);
                items.AddComponentParameter(2, "ChildContent", Text(L[t.ToString()].Value));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // Typed as double? so clearing the field stores null in BreakMinutes.
        builder.OpenComponent<MudNumericField<double?>>(30);
        builder.AddComponentParameter(31, "Variant", Variant.Outlined);
        builder.AddComponentParameter(32, "Label", L["BreakMinutes"].Value);
        builder.AddComponentParameter(33, "Margin", Margin.Dense);
        builder.AddComponentParameter(34, "Value", _dto.BreakMinutes);
        builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<double?>(this, value => { _dto.BreakMinutes = value; }));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(36);
        builder.AddComponentParameter(37, "Variant", Variant.Outlined);
        builder.AddComponentParameter(38, "Label", L["Notes"].Value);
        builder.AddComponentParameter(39, "Lines", 2);
        builder.AddComponentParameter(40, "Margin", Margin.Dense);
        builder.AddComponentParameter(41, "Value", _dto.Notes);
        builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _dto.Notes = value; }));
        builder.CloseComponent();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Text);
        // Cancel only hides the dialog. The form fields keep their values until New or Edit
        // overwrites them.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showDialog = false; }));
        builder.AddComponentParameter(3, "ChildContent", Text(L["Cancel"].Value));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(4);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddComponentParameter(6, "Color", Color.Primary);
        builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(8, "ChildContent", Text(L["Save"].Value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps a plain string as a render fragment so it can be passed as ChildContent.
    /// </summary>
    private static RenderFragment Text(string? text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Loads the default range before the first full render.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadSchedules();
    }

    /// <summary>
    /// Falls back to today when From is cleared, and to From plus 7 days when To is cleared. For
    /// example, with both cleared on the 10th, it queries the 10th to the 17th. A failed result
    /// leaves an empty table and shows no message.
    /// </summary>
    private async Task LoadSchedules()
    {
        var from = _from.HasValue ? _from.Value : DateTime.Today;
        var to = _to.HasValue ? _to.Value : from.AddDays(7);
        var result = await Service.GetSchedulesAsync(from, to);
        _schedules = result.Valid ? result.Response!.ToList() : [];
    }

    /// <summary>
    /// The EventCallback re-renders the component once the reload finishes, so the table shows the
    /// new range.
    /// </summary>
    private async Task OnFromDateChanged(DateTime? date)
    {
        _from = date;
        await LoadSchedules();
    }

    private async Task OnToDateChanged(DateTime? date)
    {
        _to = date;
        await LoadSchedules();
    }

    /// <summary>
    /// Maps a schedule status to a pill colour. Any status not listed falls back to Neutral.
    /// </summary>
    private static StatusTone GetScheduleTone(StaffScheduleStatus status) => status switch
    {
        StaffScheduleStatus.Scheduled => StatusTone.Brand,
        StaffScheduleStatus.Completed => StatusTone.Success,
        StaffScheduleStatus.Cancelled => StatusTone.Danger,
        _ => StatusTone.Neutral
    };

    /// <summary>
    /// Starts a fresh _dto so nothing carries over from an earlier edit. It preselects today and an
    /// 08:00–16:00 shift, leaves the employee empty, then opens the dialog.
    /// </summary>
    private void New()
    {
        _dto = new StaffScheduleCreateUpdateDto();
        _employeeId = null;
        _shiftDate = DateTime.Today;
        _startTime = TimeSpan.FromHours(8);
        _endTime = TimeSpan.FromHours(16);
        _showDialog = true;
    }

    /// <summary>
    /// Copies the row into a new _dto, including Id and ResourceId, which have no input in the
    /// dialog but are sent back unchanged. The employee, date and times are also copied into the
    /// picker fields that the dialog binds to.
    /// </summary>
    private void Edit(StaffScheduleDto s)
    {
        _dto = new StaffScheduleCreateUpdateDto
        {
            Id = s.Id,
            EmployeeId = s.EmployeeId,
            ShiftDate = s.ShiftDate,
            StartTime = s.StartTime,
            EndTime = s.EndTime,
            ShiftType = s.ShiftType,
            ResourceId = s.ResourceId,
            BreakMinutes = s.BreakMinutes,
            Notes = s.Notes
        };
        _employeeId = s.EmployeeId;
        _shiftDate = s.ShiftDate;
        _startTime = s.StartTime;
        _endTime = s.EndTime;
        _showDialog = true;
    }

    /// <summary>
    /// Requires an employee. A cleared date or time picker leaves _dto's existing value in place:
    /// for an edit that is the row's value, and for a new entry it is whatever the fresh DTO held.
    /// On success it closes the dialog and reloads. On failure the dialog stays open, and the
    /// server message is translated and shown.
    /// </summary>
    private async Task Save()
    {
        if (_employeeId is not { } employeeId)
        {
            Snackbar.Add(L["ChooseAnEmployee"], Severity.Warning);
            return;
        }
        _dto.EmployeeId = employeeId;
        if (_shiftDate.HasValue) _dto.ShiftDate = _shiftDate.Value;
        if (_startTime.HasValue) _dto.StartTime = _startTime.Value;
        if (_endTime.HasValue) _dto.EndTime = _endTime.Value;

        var result = await Service.CreateOrUpdateAsync(_dto);
        if (result.Valid)
        {
            _showDialog = false;
            await LoadSchedules();
        }
        else
        {
            Snackbar.Add(ServerMessages.Translate(L, result.GetErrorMessage()), Severity.Error);
        }
    }

    /// <summary>
    /// Asks for confirmation, naming the employee, and stops if it is declined. Otherwise it
    /// deletes by Id and then reloads the list so the table reflects the change.
    /// </summary>
    private async Task Delete(StaffScheduleDto s)
    {
        var confirmed = await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, s.EmployeeName);
        if (!confirmed) return;
        await Service.DeleteAsync(s.Id);
        await LoadSchedules();
    }
}
