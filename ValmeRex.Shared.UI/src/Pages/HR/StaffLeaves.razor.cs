/*
 * Lets users list, filter, add and delete staff leave records through IStaffLeaveService, drawn
 * with a hand-built render tree: a page header, then a card holding an optional add form above a
 * data table. Load fills _items from the service, and reads _filterEmployeeId to choose between
 * the all-leaves call and the per-employee call. The form's inputs live in separate fields
 * (_formEmployeeId, _leaveType, _startDate, _endDate) until Save copies them into the _editing
 * DTO. Add must run before Save so that _editing exists. A successful save reloads the list from
 * the server, while a confirmed delete only trims the local list.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Components.Staff;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.HR;

// Staff leave management backed by IStaffLeaveService. Without an employee filter the page lists
// every leave (approved and pending); with one it loads only that employee's leaves.
[Authorize]
[Authorize(Policy = "hr.read")]
[Route("/staff-leaves")]
public class StaffLeaves : ComponentBase
{
    /// <summary>
    /// Inner SVG markup handed to MudBlazor as an icon string; the toolbar and empty-state Add
    /// buttons both use it as StartIcon.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    /// <summary>
    /// Icon markup for the per-row delete button.
    /// </summary>
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    /// <summary>
    /// Icon markup passed to the data table as EmptyIcon, next to the no-leaves title.
    /// </summary>
    private const string EmptyCalendarIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm3.23 9.41l1.06 1.06 2.44-2.44 2.44 2.44 1.06-1.06-2.44-2.44 2.44-2.44-1.06-1.06-2.44 2.44-2.44-2.44-1.06 1.06 2.44 2.44z\"/>";

    /// <summary>
    /// Used for fixed labels and also to look up a leave's Status string as a key in the status
    /// column.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IStaffLeaveService LeaveService { get; set; } = null!;

    /// <summary>
    /// Rows shown by the table. A successful Load replaces it, and a confirmed Delete removes from
    /// it in place.
    /// </summary>
    private List<StaffLeaveDto> _items = new();
    /// <summary>
    /// The leave being drafted. The form renders only while this is non-null and _showForm is true.
    /// Cancel clears both, but a successful Save only clears _showForm, so the old draft stays
    /// until the next Add replaces it.
    /// </summary>
    private StaffLeaveDto? _editing;
    /// <summary>
    /// Passed to the table as its Loading flag while a fetch is in progress.
    /// </summary>
    private bool _isLoading;
    private bool _showForm;
    /// <summary>
    /// Nullable because the date pickers report null when cleared; Save then falls back to today
    /// and tomorrow.
    /// </summary>
    private DateTime? _startDate;
    private DateTime? _endDate;
    // Employee filter (null = all).
    private Guid? _filterEmployeeId;
    // The modal id picked on the form, kept apart from the row being edited.
    private Guid? _formEmployeeId;
    /// <summary>
    /// The enum value behind the leave-type select. Save turns it into a string, and the table
    /// parses it back for display.
    /// </summary>
    private LeaveType _leaveType = LeaveType.Annual;

    /// <summary>
    /// On first load _filterEmployeeId is still null, so the page starts with GetLeavesAsync and
    /// shows every leave.
    /// </summary>
    protected override async Task OnInitializedAsync() => await Load();

    private async Task OnEmployeeFilterChanged(Guid? employeeId)
    {
        // Set before calling Load, because Load reads this field to choose which service call to
        // make.
        _filterEmployeeId = employeeId;
        await Load();
    }

    private async Task Load()
    {
        _isLoading = true;
        // The property pattern binds the id only when the filter has a value. A filter of id X
        // calls GetEmployeeLeavesAsync(X), and a null filter calls GetLeavesAsync.
        var result = _filterEmployeeId is { } employeeId
            ? await LeaveService.GetEmployeeLeavesAsync(employeeId)
            : await LeaveService.GetLeavesAsync();
        // When the result is not valid, _items is left as it was, so the table keeps showing the
        // previous rows.
        if (result.Valid)
        {
            // A null Response becomes an empty list. ToList builds a fresh List, so the RemoveAll
            // in Delete edits the page's own copy.
            _items = result.Response?.ToList() ?? [];
        }
        _isLoading = false;
    }

    private void Add()
    {
        // A new DTO on every Add gives RevealOnChange a fresh Key object, and Save always starts
        // from a blank record.
        _editing = new StaffLeaveDto();
        // Pre-selects the employee the list is filtered by, so filtering and then adding needs no
        // second pick. With no filter, the picker starts empty.
        _formEmployeeId = _filterEmployeeId;
        _leaveType = LeaveType.Annual;
        // Defaults the range to one day: opened on day D, the form shows D to D+1.
        _startDate = DateTime.Today;
        _endDate = DateTime.Today.AddDays(1);
        _showForm = true;
    }

    private void Cancel()
    {
        // Dropping the draft also discards any Reason typed into it; the other inputs are reset
        // the next time Add runs.
        _editing = null;
        _showForm = false;
    }

    // The leave endpoint creates a leave for one employee, so a record needs an employee.
    private async Task Save()
    {
        // Guards against Save running when no draft is open.
        if (_editing is null)
        {
            return;
        }
        // With no employee picked, Save warns and returns before touching the draft, so the form
        // stays open with its inputs intact.
        if (_formEmployeeId is not { } employeeId)
        {
            Snackbar.Add(L["ChooseAnEmployee"], Severity.Warning);
            return;
        }
        // The form fields are copied onto the DTO only here, right before the request is sent.
        _editing.EmployeeId = employeeId;
        // Stores the enum name; LeaveType.Sick becomes "Sick", which the table's Enum.TryParse
        // maps back to the localized label.
        _editing.LeaveType = _leaveType.ToString();
        // A cleared start date falls back to today, and a cleared end date (next line) to
        // tomorrow, matching the defaults set in Add.
        _editing.StartDate = _startDate ?? DateTime.Today;
        _editing.EndDate = _endDate ?? DateTime.Today.AddDays(1);

        // Every save is a new request built from the DTO created in Add; this page has no update
        // path.
        var result = await LeaveService.RequestLeaveAsync(_editing);
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            // Reloads instead of appending, so the list shows the stored record and still respects
            // the current employee filter.
            await Load();
        }
        else
        {
            // The server message goes through ServerMessages.Translate with the localizer. The
            // form stays open so the user can correct the input and retry.
            Snackbar.Add(ServerMessages.Translate(L, result.GetErrorMessage()), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // Finds the row's employee name for the confirmation dialog. It is null when no row in
        // _items has this id.
        var employeeName = _items.FirstOrDefault(x => x.Id == id)?.EmployeeName;
        // Declining the dialog returns before any service call.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, employeeName))
        {
            return;
        }
        var result = await LeaveService.DeleteLeaveAsync(id);
        if (result.Valid)
        {
            // Updates the list locally instead of reloading; RemoveAll drops every row whose Id
            // matches.
            _items.RemoveAll(x => x.Id == id);
            Snackbar.Add(L["Deleted"], Severity.Success);
        }
        else
        {
            // The delete error is shown as returned, without passing through
            // ServerMessages.Translate.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Maps each enum member to a localized label key, and any value not listed falls back to
    /// "Other". Both the select options and the table's type column use it, so the two always show
    /// the same wording.
    /// </summary>
    private string LeaveTypeLabel(LeaveType type) => type switch
    {
        LeaveType.Annual => L["AnnualLeave"],
        LeaveType.Sick => L["SickLeave"],
        LeaveType.Maternity => L["MaternityLeave"],
        LeaveType.Paternity => L["PaternityLeave"],
        LeaveType.Unpaid => L["UnpaidLeave"],
        LeaveType.Emergency => L["EmergencyLeave"],
        _ => L["Other"]
    };

    // The tone a leave's status badge wears.
    private StatusTone GetStatusTone(string status) => status switch
    {
        "Approved" => StatusTone.Success,
        "Rejected" => StatusTone.Danger,
        _ => StatusTone.Warning
    };

    /// <summary>
    /// Each sequence number is a fixed literal that Blazor's diff uses to match frames between
    /// renders. They must stay constant and in source order, so new frames need fresh numbers
    /// rather than computed ones. The (string) casts turn LocalizedString into the string that the
    /// parameters expect.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["StaffLeaves"]);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(5);
            card.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                // The form needs both flags, and the table is always rendered beneath it.
                if (_showForm && _editing is not null)
                {
                    BuildLeaveForm(content);
                }
                BuildLeaveTable(content);
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // The add form: employee, leave type, dates, reason and the save/cancel buttons.
    private void BuildLeaveForm(RenderTreeBuilder builder)
    {
        // Gets the current draft as its Key and WhenShown set to true; since Add creates a new DTO
        // each time, every opening of the form passes a different key.
        builder.OpenComponent<RevealOnChange>(7);
        builder.AddComponentParameter(8, "Key", _editing);
        builder.AddComponentParameter(9, "WhenShown", true);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(11);
        builder.AddComponentParameter(12, "Class", "pa-4 mb-4 mt-4");
        builder.AddComponentParameter(13, "Elevation", 2);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(15);
            paper.AddAttribute(16, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(17);
                grid.AddComponentParameter(18, "xs", 12);
                grid.AddComponentParameter(19, "sm", 6);
                grid.AddAttribute(20, "ChildContent", (RenderFragment)(item =>
                {
                    // Marked Required for the form. Its ValueChanged writes _formEmployeeId, and
                    // because the callback is created on this component, the page re-renders after
                    // each pick.
                    item.OpenComponent<EmployeePicker>(21);
                    item.AddComponentParameter(22, "Required", true);
                    item.AddComponentParameter(23, "Value", _formEmployeeId);
                    item.AddComponentParameter(24, "ValueChanged",
                        EventCallback.Factory.Create<Guid?>(this, value => _formEmployeeId = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(26);
                grid.AddComponentParameter(27, "xs", 12);
                grid.AddComponentParameter(28, "sm", 6);
                grid.AddAttribute(29, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudSelect<LeaveType>>(30);
                    item.AddComponentParameter(31, "Variant", Variant.Outlined);
                    item.AddComponentParameter(32, "Label", (string)L["LeaveType"]);
                    item.AddComponentParameter(33, "Value", _leaveType);
                    item.AddComponentParameter(34, "ValueChanged",
                        EventCallback.Factory.Create<LeaveType>(this, value => _leaveType = value));
                    item.AddAttribute(35, "ChildContent", (RenderFragment)(options =>
                    {
                        // Enum.GetValues lists every member of LeaveType, so a member added later
                        // appears in the select automatically, labelled "Other" until
                        // LeaveTypeLabel maps it.
                        foreach (var type in Enum.GetValues<LeaveType>())
                        {
                            options.OpenComponent<MudSelectItem<LeaveType>>(36);
                            options.AddComponentParameter(37, "Value", type);
                            options.AddAttribute(38, "ChildContent",
                                (RenderFragment)(option => option.AddContent(39, LeaveTypeLabel(type))));
                            options.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(41);
                grid.AddComponentParameter(42, "xs", 12);
                grid.AddComponentParameter(43, "sm", 6);
                grid.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
                {
                    // Each picker is bound two-way through Date and DateChanged to its nullable
                    // field; Save applies the defaults when a date is left empty.
                    item.OpenComponent<MudDatePicker>(45);
                    item.AddComponentParameter(46, "Variant", Variant.Outlined);
                    item.AddComponentParameter(47, "Label", (string)L["StartDate"]);
                    item.AddComponentParameter(48, "Date", _startDate);
                    item.AddComponentParameter(49, "DateChanged",
                        EventCallback.Factory.Create<DateTime?>(this, value => _startDate = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(51);
                grid.AddComponentParameter(52, "xs", 12);
                grid.AddComponentParameter(53, "sm", 6);
                grid.AddAttribute(54, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudDatePicker>(55);
                    item.AddComponentParameter(56, "Variant", Variant.Outlined);
                    item.AddComponentParameter(57, "Label", (string)L["EndDate"]);
                    item.AddComponentParameter(58, "Date", _endDate);
                    item.AddComponentParameter(59, "DateChanged",
                        EventCallback.Factory.Create<DateTime?>(this, value => _endDate = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(61);
                grid.AddComponentParameter(62, "xs", 12);
                grid.AddAttribute(63, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(64);
                    item.AddComponentParameter(65, "Variant", Variant.Outlined);
                    item.AddComponentParameter(66, "Label", (string)L["Reason"]);
                    item.AddComponentParameter(67, "Lines", 2);
                    // The null-forgiving operator relies on BuildRenderTree calling this method
                    // only while _editing is non-null. Reason is written straight onto the draft,
                    // unlike the other inputs.
                    item.AddComponentParameter(68, "Value", _editing!.Reason);
                    item.AddComponentParameter(69, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => _editing!.Reason = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(71);
                grid.AddComponentParameter(72, "xs", 12);
                grid.AddAttribute(73, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(74);
                    item.AddComponentParameter(75, "Variant", Variant.Filled);
                    item.AddComponentParameter(76, "Color", Color.Primary);
                    // Save is async, and the factory overload awaits it and re-renders when it
                    // finishes, so the form closes and the reloaded list shows up.
                    item.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                    item.AddComponentParameter(78, "Class", "me-2");
                    item.AddAttribute(79, "ChildContent", (RenderFragment)(text => text.AddContent(80, (string)L["Save"])));
                    item.CloseComponent();

                    item.OpenComponent<MudButton>(82);
                    item.AddComponentParameter(83, "Variant", Variant.Text);
                    // Cancel is synchronous; the callback re-renders the page afterwards, so the
                    // form disappears.
                    item.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    item.AddAttribute(85, "ChildContent", (RenderFragment)(text => text.AddContent(86, (string)L["Cancel"])));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    // The leave list with its employee filter, add buttons and per-row delete action.
    private void BuildLeaveTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<StaffLeaveDto>>(87);
        // The cast chooses the IEnumerable parameter type the table expects for its Items.
        builder.AddComponentParameter(88, "Items", (IEnumerable<StaffLeaveDto>)_items);
        builder.AddComponentParameter(89, "Loading", _isLoading);
        // Built-in search is turned off; the list is narrowed only by the employee filter below,
        // which re-queries the server.
        builder.AddComponentParameter(90, "ShowSearch", false);
        builder.AddComponentParameter(91, "CountLabel", (string)L["StaffLeaves"]);
        builder.AddComponentParameter(92, "EmptyTitle", (string)L["NoLeaveRequestsFound"]);
        builder.AddComponentParameter(93, "EmptyIcon", EmptyCalendarIcon);

        builder.AddAttribute(94, "Filters", (RenderFragment)(filters =>
        {
            // Not Required, so clearing it sends null to OnEmployeeFilterChanged and the page goes
            // back to listing every employee's leaves.
            filters.OpenComponent<EmployeePicker>(95);
            filters.AddComponentParameter(96, "Value", _filterEmployeeId);
            filters.AddComponentParameter(97, "ValueChanged",
                EventCallback.Factory.Create<Guid?>(this, OnEmployeeFilterChanged));
            filters.AddComponentParameter(98, "Label", (string)L["FilterByEmployee"]);
            filters.AddComponentParameter(99, "Margin", Margin.Dense);
            filters.CloseComponent();
        }));

        builder.AddAttribute(100, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(101);
            toolbar.AddComponentParameter(102, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(103, "Color", Color.Primary);
            // Wired to the same Add as the empty-state button further down, so both open an
            // identical blank form.
            toolbar.AddComponentParameter(104, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            toolbar.AddComponentParameter(105, "StartIcon", AddIcon);
            toolbar.AddAttribute(106, "ChildContent", (RenderFragment)(text => text.AddContent(107, (string)L["Add"])));
            toolbar.CloseComponent();
        }));

        builder.AddAttribute(108, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(109);
            header.AddAttribute(110, "ChildContent", (RenderFragment)(text => text.AddContent(111, (string)L["EmployeeName"])));
            header.CloseComponent();
            header.OpenComponent<MudTh>(113);
            header.AddAttribute(114, "ChildContent", (RenderFragment)(text => text.AddContent(115, (string)L["LeaveType"])));
            header.CloseComponent();
            header.OpenComponent<MudTh>(117);
            header.AddAttribute(118, "ChildContent", (RenderFragment)(text => text.AddContent(119, (string)L["StartDate"])));
            header.CloseComponent();
            header.OpenComponent<MudTh>(121);
            header.AddAttribute(122, "ChildContent", (RenderFragment)(text => text.AddContent(123, (string)L["EndDate"])));
            header.CloseComponent();
            header.OpenComponent<MudTh>(125);
            header.AddAttribute(126, "ChildContent", (RenderFragment)(text => text.AddContent(127, (string)L["Status"])));
            header.CloseComponent();
            header.OpenComponent<MudTh>(129);
            header.AddAttribute(130, "ChildContent", (RenderFragment)(text => text.AddContent(131, (string)L["Actions"])));
            header.CloseComponent();
        }));

        // RowTemplate is a RenderFragment of StaffLeaveDto. The outer lambda receives each leave,
        // and the inner one writes that leave's cells.
        builder.AddAttribute(132, "RowTemplate", (RenderFragment<StaffLeaveDto>)(leave => row =>
        {
            row.OpenComponent<MudTd>(133);
            row.AddComponentParameter(134, "DataLabel", (string)L["EmployeeName"]);
            row.AddAttribute(135, "ChildContent", (RenderFragment)(cell => cell.AddContent(136, leave.EmployeeName)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(138);
            row.AddComponentParameter(139, "DataLabel", (string)L["LeaveType"]);
            // The stored string is parsed back to the enum for a localized label; "Sick" shows the
            // SickLeave text, while a string that does not parse is shown as it is.
            row.AddAttribute(140, "ChildContent", (RenderFragment)(cell =>
                cell.AddContent(141, Enum.TryParse<LeaveType>(leave.LeaveType, out var type)
                    ? LeaveTypeLabel(type)
                    : leave.LeaveType)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(143);
            row.AddComponentParameter(144, "DataLabel", (string)L["StartDate"]);
            // ToShortDateString formats with the current culture, so the date order follows the
            // user's locale.
            row.AddAttribute(145, "ChildContent", (RenderFragment)(cell => cell.AddContent(146, leave.StartDate.ToShortDateString())));
            row.CloseComponent();

            row.OpenComponent<MudTd>(148);
            row.AddComponentParameter(149, "DataLabel", (string)L["EndDate"]);
            row.AddAttribute(150, "ChildContent", (RenderFragment)(cell => cell.AddContent(151, leave.EndDate.ToShortDateString())));
            row.CloseComponent();

            row.OpenComponent<MudTd>(153);
            row.AddComponentParameter(154, "DataLabel", (string)L["Status"]);
            row.AddAttribute(155, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<StatusPill>(156);
                // The same Status string picks the tone and is also used as the localizer key for
                // the label. If no resource matches, IStringLocalizer returns the key itself, so
                // the raw status text appears.
                cell.AddComponentParameter(157, "Tone", GetStatusTone(leave.Status));
                cell.AddComponentParameter(158, "Label", (string)L[leave.Status]);
                cell.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(160);
            row.AddComponentParameter(161, "DataLabel", (string)L["Actions"]);
            row.AddAttribute(162, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(163);
                // Gives the icon-only button an accessible name and a hover tooltip in the current
                // language.
                cell.AddComponentParameter(164, "aria-label", L["Delete"]);
                cell.AddComponentParameter(165, "title", L["Delete"]);
                cell.AddComponentParameter(166, "Icon", DeleteIcon);
                cell.AddComponentParameter(167, "Size", Size.Small);
                cell.AddComponentParameter(168, "Color", Color.Error);
                cell.AddComponentParameter(169, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(leave.Id)));
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }));

        // Shown in place of rows when the table has no items, next to EmptyTitle and EmptyIcon,
        // and offers the same Add action as the toolbar.
        builder.AddAttribute(170, "EmptyAction", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudButton>(171);
            empty.AddComponentParameter(172, "Variant", Variant.Filled);
            empty.AddComponentParameter(173, "Color", Color.Primary);
            empty.AddComponentParameter(174, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
            empty.AddComponentParameter(175, "StartIcon", AddIcon);
            empty.AddAttribute(176, "ChildContent", (RenderFragment)(text => text.AddContent(177, (string)L["Add"])));
            empty.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
