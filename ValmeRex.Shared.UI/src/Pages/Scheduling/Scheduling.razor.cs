/*
 * Builds the authorized scheduling page entirely in C# render-tree code: a header, then a card
 * holding three tabs for rooms, available slots and staff shifts. Each tab is a DataTable fed from
 * a list field that the scheduling service fills, and filters, add buttons, row actions and inline
 * forms all call back into async handlers on this class. Those handlers write the list, form and
 * flag fields and reload from the service after each successful save or delete, and Blazor
 * rerenders when each callback finishes. The room form edits the RoomDto in _editingRoom directly,
 * while the shift form keeps date and time in separate nullable fields that SaveShift copies into
 * the create DTO. The small Add* helpers give every table, cell, button and field the same
 * MudBlazor settings and localized text, with resource keys passed as plain strings.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Scheduling;

/// <summary>
/// Only authorized users can reach the page at /scheduling; it has no .razor markup, so
/// BuildRenderTree below is its whole UI.
/// </summary>
[Authorize]
[Route("/scheduling")]
public class Scheduling : ComponentBase
{
    /// <summary>
    /// SVG path markup passed as the Icon or EmptyIcon parameter of tabs, buttons and empty tables;
    /// each pair gives a tab icon and the icon shown when that tab's table is empty.
    /// </summary>
    private const string RoomsIcon = "<path d=\"M14 6v15H3v-2h2V3h9v1h5v15h2v2h-4V6h-3zm-4 5v2h2v-2h-2z\"/>";
    private const string RoomsEmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 19V4h-4V3H5v16H3v2h12V6h2v15h4v-2h-2zm-6 0H7V5h6v14zm-3-8h2v2h-2z\"/>";
    private const string SlotsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16.53 11.06L15.47 10l-4.88 4.88-2.12-2.12-1.06 1.06L10.59 17l5.94-5.94zM19 3h-1V1h-2v2H8V1H6v2H5c-1.11 0-1.99.9-1.99 2L3 19c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V8h14v11z\"/>";
    private const string SlotsEmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 3h-1V1h-2v2H8V1H6v2H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm0 16H5V9h14v10zM5 7V5h14v2H5zm5.56 10.46l5.93-5.93-1.06-1.06-4.87 4.87-2.11-2.11-1.06 1.06z\"/>";
    private const string ShiftsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8z\"/><path d=\"M12.5 7H11v6l5.25 3.15.75-1.23-4.5-2.67z\"/>";
    private const string ShiftsEmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11.99 2C6.47 2 2 6.48 2 12s4.47 10 9.99 10C17.52 22 22 17.52 22 12S17.52 2 11.99 2zM12 20c-4.42 0-8-3.58-8-8s3.58-8 8-8 8 3.58 8 8-3.58 8-8 8zm.5-13H11v6l5.25 3.15.75-1.23-4.5-2.67z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    /// <summary>
    /// Applied to every date cell and both date-picker kinds, so a date is always entered and shown
    /// as day, month, year.
    /// </summary>
    private const string DateFormat = "dd/MM/yyyy";
    /// <summary>
    /// The backslash makes the colon a literal, which TimeSpan custom format strings require; a
    /// start of 8 hours 5 minutes renders as "08:05".
    /// </summary>
    private const string TimeFormat = "hh\\:mm";

    /// <summary>
    /// Every label, header and message goes through this localizer by key, so each key string used
    /// below needs an entry in AppStrings or the key text itself may show.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IEmployeeService EmployeeService { get; set; } = default!;
    /// <summary>
    /// Source of every list on the page and target of each save and delete; its results carry Valid
    /// and Response, and GetErrorMessage is called on failures.
    /// </summary>
    [Inject] private ISchedulingService SchedulingService { get; set; } = default!;

    /// <summary>
    /// Rooms list bound to the rooms table; replaced as a whole, never patched, after init, save
    /// and delete.
    /// </summary>
    private List<RoomDto> _rooms = [];
    private List<AvailableSlotDto> _availableSlots = [];
    private List<StaffShiftDto> _shifts = [];
    /// <summary>
    /// One flag for all three tables, so while any loader runs every table reports Loading; it
    /// starts true so the tables show loading before the first fetch finishes.
    /// </summary>
    private bool _isLoading = true;
    private bool _showRoomForm;
    private bool _showShiftForm;
    /// <summary>
    /// Both the model of the room form and the room being edited; the form renders only when this
    /// is set and _showRoomForm is true.
    /// </summary>
    private RoomDto? _editingRoom;
    /// <summary>
    /// Filter date for the slots tab; null means LoadAvailableSlots skips the fetch and leaves the
    /// current list.
    /// </summary>
    private DateTime? _slotDate = DateTime.Today;
    /// <summary>
    /// The shift filter starts as today through seven days later; both ends must be set before
    /// shifts load.
    /// </summary>
    private DateTime? _shiftStartDate = DateTime.Today;
    private DateTime? _shiftEndDate = DateTime.Today.AddDays(7);
    /// <summary>
    /// Create DTO for a new shift; Type and BreakMinutes bind to it directly, while date and times
    /// live in the fields below until SaveShift copies them in.
    /// </summary>
    private StaffShiftCreateDto? _shiftCreate;
    private DateTime? _shiftFormDate = DateTime.Today;
    /// <summary>
    /// These defaults of 08:00 and 16:00 match the fallbacks in SaveShift, and AddShift does not
    /// reset them, so a second new shift starts with the last picked times.
    /// </summary>
    private TimeSpan? _shiftFormStart = new TimeSpan(8, 0, 0);
    private TimeSpan? _shiftFormEnd = new TimeSpan(16, 0, 0);

    /// <summary>
    /// Sequence numbers restart at 0 in each nested RenderFragment because each fragment is built
    /// in its own builder; within one builder they must stay fixed per call site for Blazor's diff.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["Scheduling"].Value);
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
                    // Each tab's content is passed as a method group, so the tab rebuilds from the
                    // current fields on every render.
                    AddTabPanel(tabs, "Rooms", RoomsIcon, BuildRoomsTab);
                    AddTabPanel(tabs, "AvailableSlots", SlotsIcon, BuildSlotsTab);
                    AddTabPanel(tabs, "StaffShifts", ShiftsIcon, BuildShiftsTab);
                }));
                content.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildRoomsTab(RenderTreeBuilder builder)
    {
        // The form sits above the table in the same tab and appears only while both conditions
        // hold; clearing either hides it.
        if (_showRoomForm && _editingRoom != null)
        {
            // The edited room object is passed as Key, so the component is given a new Key each
            // time a different room is opened.
            builder.OpenComponent<RevealOnChange>(0);
            builder.AddComponentParameter(1, "Key", _editingRoom);
            builder.AddComponentParameter(2, "WhenShown", true);
            builder.CloseComponent();
            // Cancel only hides the form; because EditRoom hands the row's own object to the form,
            // field changes already made stay on that object after cancel.
            AddFormPaper(builder, BuildRoomFields, () => _showRoomForm = false, SaveRoom);
        }

        // The table starts at sequence 10 so its frames keep the same sequence numbers whether or
        // not the form frames before it are rendered.
        builder.OpenComponent<DataTable<RoomDto>>(10);
        builder.AddComponentParameter(11, "Items", _rooms);
        builder.AddComponentParameter(12, "Loading", _isLoading);
        builder.AddComponentParameter(13, "ShowSearch", false);
        builder.AddComponentParameter(14, "CountLabel", L["Rooms"].Value);
        builder.AddComponentParameter(15, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(16, "EmptyIcon", RoomsEmptyIcon);
        builder.AddAttribute(17, "ToolbarActions", (RenderFragment)(toolbar => AddAddButton(toolbar, Variant.Filled, AddRoom)));
        builder.AddAttribute(18, "HeaderContent", (RenderFragment)(header =>
            AddHeaderCells(header, "Name", "Code", "Type", "Location", "Capacity", "Status", "Actions")));
        // RenderFragment<RoomDto> turns each room into a row; the AddCell calls must follow the
        // same order as the header keys above or columns misalign.
        builder.AddAttribute(19, "RowTemplate", (RenderFragment<RoomDto>)(context => row =>
        {
            AddCell(row, "Name", Text(context.Name));
            AddCell(row, "Code", Text(context.Code));
            AddCell(row, "Type", cell => AddChip(cell, context.Type));
            AddCell(row, "Location", Text(context.Location));
            AddCell(row, "Capacity", cell => cell.AddContent(0, context.Capacity));
            AddCell(row, "Status", cell =>
            {
                // The two pill branches use separate sequence numbers, 0 to 2 and 3 to 5, so
                // switching between Active and Inactive is diffed as distinct frames.
                if (context.IsActive)
                {
                    cell.OpenComponent<StatusPill>(0);
                    cell.AddComponentParameter(1, "Tone", StatusTone.Success);
                    cell.AddComponentParameter(2, "Label", L["Active"].Value);
                    cell.CloseComponent();
                    return;
                }
                cell.OpenComponent<StatusPill>(3);
                cell.AddComponentParameter(4, "Tone", StatusTone.Muted);
                cell.AddComponentParameter(5, "Label", L["Inactive"].Value);
                cell.CloseComponent();
            });
            AddCell(row, "Actions", cell =>
            {
                // Each callback captures its own row's room through the lambda, so the click acts
                // on that row only.
                AddIconButton(cell, "Edit", EditIcon, null, EventCallback.Factory.Create<MouseEventArgs>(this, () => EditRoom(context)));
                AddIconButton(cell, "Delete", DeleteIcon, Color.Error, EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteRoom(context)));
            });
        }));
        builder.AddAttribute(20, "EmptyAction", (RenderFragment)(empty => AddAddButton(empty, Variant.Filled, AddRoom)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every field reads and writes _editingRoom with the null-forgiving operator; this is only
    /// reached through BuildRoomsTab after it has checked _editingRoom is not null.
    /// </summary>
    private void BuildRoomFields(RenderTreeBuilder grid)
    {
        AddGridItem(grid, 4, item =>
        {
            item.OpenComponent<MudTextField<string>>(0);
            item.AddComponentParameter(1, "AutoFocus", true);
            item.AddComponentParameter(2, "Variant", Variant.Outlined);
            item.AddComponentParameter(3, "Label", L["Name"].Value);
            item.AddComponentParameter(4, "Required", true);
            item.AddComponentParameter(5, "RequiredError", L["Required"].Value);
            item.AddComponentParameter(6, "Value", _editingRoom!.Name);
            // Writes straight into the room object on each change; nothing is saved until SaveRoom
            // runs.
            item.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editingRoom!.Name = value));
            item.CloseComponent();
        });
        AddGridItem(grid, 4, item => AddTextField(item, "Code", _editingRoom!.Code, value => _editingRoom!.Code = value));
        // Stored values are these fixed English words; only the displayed text of each option is
        // localized.
        AddGridItem(grid, 4, item => AddSelect(item, _editingRoom!.Type, value => _editingRoom!.Type = value,
            "Consultation", "Procedure", "Surgery", "Lab", "Imaging"));
        AddGridItem(grid, 4, item => AddTextField(item, "Location", _editingRoom!.Location, value => _editingRoom!.Location = value));
        // Capacity cannot be set below 1 in the field, matching the Capacity of 1 that AddRoom
        // gives new rooms.
        AddGridItem(grid, 4, item => AddNumericField(item, "Capacity", 1, _editingRoom!.Capacity, value => _editingRoom!.Capacity = value));
        AddGridItem(grid, 4, item =>
        {
            item.OpenComponent<MudSwitch<bool>>(0);
            item.AddComponentParameter(1, "Label", L["Active"].Value);
            item.AddComponentParameter(2, "Color", Color.Primary);
            item.AddComponentParameter(3, "Value", _editingRoom!.IsActive);
            item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _editingRoom!.IsActive = value));
            item.CloseComponent();
        });
        // Passing null for sm leaves only xs 12, so Equipment takes a full row at every width
        // while the fields above take a third each on sm and wider.
        AddGridItem(grid, null, item => AddTextField(item, "Equipment", _editingRoom!.Equipment, value => _editingRoom!.Equipment = value));
    }

    /// <summary>
    /// Read-only table: no form, add button or row actions, only a date filter that reloads slots
    /// when changed.
    /// </summary>
    private void BuildSlotsTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<AvailableSlotDto>>(0);
        builder.AddComponentParameter(1, "Items", _availableSlots);
        builder.AddComponentParameter(2, "Loading", _isLoading);
        builder.AddComponentParameter(3, "ShowSearch", false);
        builder.AddComponentParameter(4, "CountLabel", L["AvailableSlots"].Value);
        builder.AddComponentParameter(5, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(6, "EmptyIcon", SlotsEmptyIcon);
        // The filter shows _slotDate and changing it goes through OnSlotDateChanged, which stores
        // the date and fetches slots for it.
        builder.AddAttribute(7, "Filters", (RenderFragment)(filters => AddDateFilter(filters, _slotDate, OnSlotDateChanged, "Date")));
        builder.AddAttribute(8, "HeaderContent", (RenderFragment)(header =>
            AddHeaderCells(header, "Date", "StartTime", "EndTime", "Doctor", "Room", "Available")));
        builder.AddAttribute(9, "RowTemplate", (RenderFragment<AvailableSlotDto>)(context => row =>
        {
            AddCell(row, "Date", Text(context.Date.ToString(DateFormat)));
            AddCell(row, "StartTime", Text(context.StartTime.ToString(TimeFormat)));
            AddCell(row, "EndTime", Text(context.EndTime.ToString(TimeFormat)));
            AddCell(row, "Doctor", Text(context.EmployeeName));
            AddCell(row, "Room", Text(context.RoomName));
            AddCell(row, "Available", cell =>
            {
                cell.OpenComponent<StatusPill>(0);
                cell.AddComponentParameter(1, "PillSize", StatusSize.Small);
                // Green when the slot is still available and red otherwise; the label shows
                // bookings against capacity, for example "3 / 5".
                cell.AddComponentParameter(2, "Tone", context.IsAvailable ? StatusTone.Success : StatusTone.Danger);
                cell.AddComponentParameter(3, "Label", $"{context.CurrentBookings} / {context.MaxBookings}");
                cell.CloseComponent();
            });
        }));
        builder.CloseComponent();
    }

    private void BuildShiftsTab(RenderTreeBuilder builder)
    {
        // Same layout as the rooms tab; the form shows only while _showShiftForm is true and
        // _shiftCreate is set.
        if (_showShiftForm && _shiftCreate != null)
        {
            builder.OpenComponent<RevealOnChange>(0);
            builder.AddComponentParameter(1, "WhenShown", true);
            builder.CloseComponent();
            AddFormPaper(builder, BuildShiftFields, () => _showShiftForm = false, SaveShift);
        }

        builder.OpenComponent<DataTable<StaffShiftDto>>(10);
        builder.AddComponentParameter(11, "Items", _shifts);
        builder.AddComponentParameter(12, "Loading", _isLoading);
        builder.AddComponentParameter(13, "ShowSearch", false);
        builder.AddComponentParameter(14, "CountLabel", L["StaffShifts"].Value);
        builder.AddComponentParameter(15, "EmptyTitle", L["NoDataAvailable"].Value);
        builder.AddComponentParameter(16, "EmptyIcon", ShiftsEmptyIcon);
        // Two pickers bound to the range ends; changing either one reloads shifts, and a cleared
        // end stops the reload.
        builder.AddAttribute(17, "Filters", (RenderFragment)(filters =>
        {
            AddDateFilter(filters, _shiftStartDate, OnShiftStartDateChanged, "StartDate");
            AddDateFilter(filters, _shiftEndDate, OnShiftEndDateChanged, "EndDate");
        }));
        builder.AddAttribute(18, "ToolbarActions", (RenderFragment)(toolbar => AddAddButton(toolbar, Variant.Outlined, AddShift)));
        builder.AddAttribute(19, "HeaderContent", (RenderFragment)(header =>
            AddHeaderCells(header, "Employee", "Date", "StartTime", "EndTime", "Type", "Status", "Actions")));
        builder.AddAttribute(20, "RowTemplate", (RenderFragment<StaffShiftDto>)(context => row =>
        {
            AddCell(row, "Employee", Text(context.EmployeeName));
            AddCell(row, "Date", Text(context.ShiftDate.ToString(DateFormat)));
            AddCell(row, "StartTime", Text(context.StartTime.ToString(TimeFormat)));
            AddCell(row, "EndTime", Text(context.EndTime.ToString(TimeFormat)));
            AddCell(row, "Type", cell => AddChip(cell, context.Type));
            AddCell(row, "Status", cell =>
            {
                cell.OpenComponent<StatusPill>(0);
                // Tone comes from GetShiftTone, and the label treats the raw status string as a
                // localization key.
                cell.AddComponentParameter(1, "Tone", GetShiftTone(context.Status));
                cell.AddComponentParameter(2, "Label", L[context.Status].Value);
                cell.CloseComponent();
            });
            // Shifts offer delete only; there is no edit path for an existing shift.
            AddCell(row, "Actions", cell =>
                AddIconButton(cell, "Delete", DeleteIcon, Color.Error, EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteShift(context))));
        }));
        builder.AddAttribute(21, "EmptyAction", (RenderFragment)(empty => AddAddButton(empty, Variant.Filled, AddShift)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Date and times bind to the separate nullable fields, not to _shiftCreate; only Type and
    /// BreakMinutes go straight onto the DTO.
    /// </summary>
    private void BuildShiftFields(RenderTreeBuilder grid)
    {
        AddGridItem(grid, 4, item =>
        {
            item.OpenComponent<MudDatePicker>(0);
            item.AddComponentParameter(1, "Variant", Variant.Outlined);
            item.AddComponentParameter(2, "Label", L["Date"].Value);
            item.AddComponentParameter(3, "DateFormat", DateFormat);
            item.AddComponentParameter(4, "Required", true);
            item.AddComponentParameter(5, "RequiredError", L["Required"].Value);
            item.AddComponentParameter(6, "Date", _shiftFormDate);
            item.AddComponentParameter(7, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _shiftFormDate = value));
            item.CloseComponent();
        });
        AddGridItem(grid, 4, item => AddTimePicker(item, "StartTime", _shiftFormStart, value => _shiftFormStart = value));
        AddGridItem(grid, 4, item => AddTimePicker(item, "EndTime", _shiftFormEnd, value => _shiftFormEnd = value));
        AddGridItem(grid, 4, item => AddSelect(item, _shiftCreate!.Type, value => _shiftCreate!.Type = value,
            "Morning", "Afternoon", "Night", "OnCall"));
        // Break minutes cannot go below 0 in the field.
        AddGridItem(grid, 4, item => AddNumericField(item, "BreakMinutes", 0, _shiftCreate!.BreakMinutes, value => _shiftCreate!.BreakMinutes = value));
    }

    /// <summary>
    /// Returns a fragment, so the localized lookup happens each time the fragment renders, not when
    /// it is created.
    /// </summary>
    private RenderFragment Localized(string key) => builder => builder.AddContent(0, L[key].Value);

    /// <summary>
    /// Wraps raw text as a fragment so plain values and custom cell content can both go through
    /// AddCell.
    /// </summary>
    private static RenderFragment Text(string? value) => builder => builder.AddContent(0, value);

    private void AddTabPanel(RenderTreeBuilder builder, string textKey, string icon, RenderFragment content)
    {
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", L[textKey].Value);
        builder.AddComponentParameter(2, "Icon", icon);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared form frame for both tabs: the field grid on top, then Cancel and Save aligned right;
    /// the Save delegate is wrapped as an EventCallback so Blazor awaits it and rerenders
    /// afterwards.
    /// </summary>
    private void AddFormPaper(RenderTreeBuilder builder, RenderFragment fields, Action cancel, Func<Task> save)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4 mb-4");
        builder.AddComponentParameter(2, "Elevation", 2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(0);
            paper.AddAttribute(1, "ChildContent", fields);
            paper.CloseComponent();
            paper.OpenElement(2, "div");
            paper.AddAttribute(3, "class", "d-flex justify-end mt-4");
            paper.OpenComponent<MudButton>(4);
            paper.AddComponentParameter(5, "Variant", Variant.Outlined);
            paper.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
            paper.AddComponentParameter(7, "Class", "me-2");
            paper.AddAttribute(8, "ChildContent", Localized("Cancel"));
            paper.CloseComponent();
            paper.OpenComponent<MudButton>(9);
            paper.AddComponentParameter(10, "Variant", Variant.Filled);
            paper.AddComponentParameter(11, "Color", Color.Primary);
            paper.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
            paper.AddAttribute(13, "ChildContent", Localized("Save"));
            paper.CloseComponent();
            paper.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// MudBlazor uses a 12-column grid: xs 12 makes each item full width on the smallest screens,
    /// and sm 4 puts three items per row from sm up, so six such items form two rows.
    /// </summary>
    private static void AddGridItem(RenderTreeBuilder builder, int? sm, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (sm.HasValue)
            builder.AddComponentParameter(2, "sm", sm.Value);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Thin wrapper: outlined text field with a localized label and one-way value plus change
    /// callback, so the caller's lambda decides where the text is stored.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, string labelKey, string? value, Action<string> onChanged)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// min sets the field's lowest allowed value; callers pass 1 for capacity and 0 for break
    /// minutes.
    /// </summary>
    private void AddNumericField(RenderTreeBuilder builder, string labelKey, int min, int value, Action<int> onChanged)
    {
        builder.OpenComponent<MudNumericField<int>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(3, "Min", min);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, onChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// The label is always the localized "Type" key, since both callers use this only for a type
    /// choice; each option string is both the stored value and the key for its display text.
    /// </summary>
    private void AddSelect(RenderTreeBuilder builder, string? value, Action<string> onChanged, params string[] options)
    {
        builder.OpenComponent<MudSelect<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L["Type"].Value);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, onChanged));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var option in options)
            {
                items.OpenComponent<MudSelectItem<string>>(0);
                items.AddComponentParameter(1, "Value", option);
                items.AddAttribute(2, "ChildContent", Localized(option));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Time pickers work in nullable TimeSpan, so the bound fields can become null when cleared.
    /// </summary>
    private void AddTimePicker(RenderTreeBuilder builder, string labelKey, TimeSpan? time, Action<TimeSpan?> onChanged)
    {
        builder.OpenComponent<MudTimePicker>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(3, "Time", time);
        builder.AddComponentParameter(4, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, onChanged));
        builder.CloseComponent();
    }

    /// <summary>
    /// onChanged returns a Task, so the EventCallback awaits the reload before Blazor rerenders the
    /// table with new data.
    /// </summary>
    private void AddDateFilter(RenderTreeBuilder builder, DateTime? date, Func<DateTime?, Task> onChanged, string labelKey)
    {
        builder.OpenComponent<MudDatePicker>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Date", date);
        builder.AddComponentParameter(3, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, onChanged));
        builder.AddComponentParameter(4, "Label", L[labelKey].Value);
        builder.AddComponentParameter(5, "DateFormat", DateFormat);
        builder.AddComponentParameter(6, "Margin", Margin.Dense);
        builder.CloseComponent();
    }

    /// <summary>
    /// variant lets the rooms toolbar use a filled button while the shifts toolbar uses an outlined
    /// one; the empty-state buttons of both tables are filled.
    /// </summary>
    private void AddAddButton(RenderTreeBuilder builder, Variant variant, Action onClick)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", variant);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(5, "ChildContent", Localized("Add"));
        builder.CloseComponent();
    }

    /// <summary>
    /// Header cells come out in the order the keys are given, which must match the order of AddCell
    /// calls in the matching RowTemplate.
    /// </summary>
    private void AddHeaderCells(RenderTreeBuilder builder, params string[] keys)
    {
        foreach (var key in keys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", Localized(key));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// DataLabel is the per-cell label MudBlazor shows when the table stacks into cards on narrow
    /// screens, so it uses the same key as the column header.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Used for room and shift types; the value is a localization key, so an unknown type shows
    /// through whatever the localizer returns for it.
    /// </summary>
    private void AddChip(RenderTreeBuilder builder, string key)
    {
        builder.OpenComponent<MudChip<string>>(0);
        builder.AddComponentParameter(1, "Size", Size.Small);
        builder.AddAttribute(2, "ChildContent", Localized(key));
        builder.CloseComponent();
    }

    /// <summary>
    /// The localized label goes to aria-label and title for screen readers and hover text; a null
    /// color leaves out the Color parameter so the component's default applies.
    /// </summary>
    private void AddIconButton(RenderTreeBuilder builder, string labelKey, string icon, Color? color, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "aria-label", L[labelKey].Value);
        builder.AddComponentParameter(2, "title", L[labelKey].Value);
        builder.AddComponentParameter(3, "Icon", icon);
        builder.AddComponentParameter(4, "Size", Size.Small);
        if (color.HasValue)
            builder.AddComponentParameter(5, "Color", color.Value);
        builder.AddComponentParameter(6, "OnClick", onClick);
        builder.CloseComponent();
    }

    /// <summary>
    /// Rooms are fetched here, along with slots and shifts for the default dates. A failed fetch
    /// leaves the list empty with no message.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Rooms load before the other two lists, and each step waits for the one before it.
        var rooms = await SchedulingService.GetAllRoomsAsync();
        if (rooms.Valid && rooms.Response != null)
            _rooms = rooms.Response.ToList();
        await LoadAvailableSlots();
        await LoadShifts();
        // Each loader also clears the flag in its finally block, so this line covers the case
        // where a loader returns early because its date is null.
        _isLoading = false;
    }

    private void AddRoom()
    {
        // A new room starts active with capacity 1; Id is not set here, and SaveRoom treats an Id
        // of Guid.Empty as a room to create.
        _editingRoom = new RoomDto { IsActive = true, Capacity = 1 };
        _showRoomForm = true;
    }

    private void EditRoom(RoomDto r)
    {
        // The form now edits this row object directly, not a copy made here.
        _editingRoom = r;
        _showRoomForm = true;
    }

    private async Task SaveRoom()
    {
        // A blank or whitespace-only name aborts silently with no message; the MudTextField
        // Required flag only marks the field.
        if (_editingRoom == null || string.IsNullOrWhiteSpace(_editingRoom.Name)) return;

        // A room whose Id is not Guid.Empty exists, so it is updated; one from AddRoom with no Id
        // set is created.
        var result = _editingRoom.Id != Guid.Empty
            ? await SchedulingService.UpdateRoomAsync(_editingRoom)
            : await SchedulingService.CreateRoomAsync(_editingRoom);

        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showRoomForm = false;
            // Refetches the full list so server-side changes such as a newly assigned Id show up;
            // a failed refetch keeps the old list without a message.
            var rooms = await SchedulingService.GetAllRoomsAsync();
            if (rooms.Valid && rooms.Response != null) _rooms = rooms.Response.ToList();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task DeleteRoom(RoomDto room)
    {
        // Stops unless the user confirms in the dialog, which receives the room's name to show.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, room.Name)) return;

        var result = await SchedulingService.DeleteRoomAsync(room.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            var rooms = await SchedulingService.GetAllRoomsAsync();
            if (rooms.Valid && rooms.Response != null) _rooms = rooms.Response.ToList();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    /// <summary>
    /// Stores the date before loading because LoadAvailableSlots reads _slotDate rather than taking
    /// a parameter.
    /// </summary>
    private async Task OnSlotDateChanged(DateTime? date)
    {
        _slotDate = date;
        await LoadAvailableSlots();
    }

    private async Task LoadAvailableSlots()
    {
        // A cleared date skips the fetch and the table keeps the previous date's slots.
        if (!_slotDate.HasValue) return;
        _isLoading = true;
        try
        {
            var result = await SchedulingService.GetAvailableSlotsAsync(_slotDate.Value);
            // A failed or empty response keeps the previous list without a message; the finally
            // block clears the loading flag even if the service call throws.
            if (result.Valid && result.Response != null)
                _availableSlots = result.Response.ToList();
        }
        finally
        {
            _isLoading = false;
        }
    }

    private void AddShift()
    {
        // A fresh DTO each time, so Type and BreakMinutes from an earlier form are discarded; the
        // date resets to today but the picked times do not.
        _shiftCreate = new StaffShiftCreateDto { Type = "Morning" };
        _shiftFormDate = DateTime.Today;
        _showShiftForm = true;
    }

    private async Task SaveShift()
    {
        // Without a date the save returns silently; the times have fallbacks below, so only the
        // date can block it.
        if (_shiftCreate == null || !_shiftFormDate.HasValue) return;
        _shiftCreate.ShiftDate = _shiftFormDate.Value;
        // Null times fall back to 08:00 and 16:00, the same values the form starts with.
        _shiftCreate.StartTime = _shiftFormStart ?? new TimeSpan(8, 0, 0);
        _shiftCreate.EndTime = _shiftFormEnd ?? new TimeSpan(16, 0, 0);
        var result = await SchedulingService.CreateShiftAsync(_shiftCreate);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            // The form closes only on success; on failure it stays open with the entered values so
            // the user can retry.
            _showShiftForm = false;
            await LoadShifts();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    /// <summary>
    /// Both range handlers store their end first, then reload with whatever range is now set.
    /// </summary>
    private async Task OnShiftStartDateChanged(DateTime? date)
    {
        _shiftStartDate = date;
        await LoadShifts();
    }

    private async Task OnShiftEndDateChanged(DateTime? date)
    {
        _shiftEndDate = date;
        await LoadShifts();
    }

    private async Task LoadShifts()
    {
        // Both ends must be set; clearing either one skips the fetch and leaves the previous
        // shifts shown, and the order of the two dates is not checked here.
        if (!_shiftStartDate.HasValue || !_shiftEndDate.HasValue) return;
        _isLoading = true;
        try
        {
            var result = await SchedulingService.GetShiftsAsync(_shiftStartDate.Value, _shiftEndDate.Value);
            if (result.Valid && result.Response != null)
                _shifts = result.Response.ToList();
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task DeleteShift(StaffShiftDto shift)
    {
        // The confirmation dialog names the employee, since the shift has no name of its own.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, shift.EmployeeName)) return;

        var result = await SchedulingService.DeleteShiftAsync(shift.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            // Reloads with the current filter range so the deleted shift drops out of the table.
            await LoadShifts();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    /// <summary>
    /// Maps a shift status string to a pill tone; any value other than these three falls to
    /// Neutral, and the match is exact and case-sensitive.
    /// </summary>
    private StatusTone GetShiftTone(string status) => status switch
    {
        "Completed" => StatusTone.Success,
        "InProgress" => StatusTone.Info,
        "Cancelled" => StatusTone.Danger,
        _ => StatusTone.Neutral
    };
}
