/*
 * Renders an authorized page at /room-utilization that lists room utilization entries for one day
 * and lets the user add, edit and delete them in a dialog. All content sits inside a ModuleGuard
 * for the "RoomUtilization" module: a DataTable shows _items, and a date picker in its filter slot
 * changes _dateFilter and reloads. LoadData asks IRoomUtilizationService for the span from the
 * filter date to one day later and replaces _items only on a valid result. The dialog edits the
 * shared _form plus the separate _startTime and _endTime fields, which OpenNew or OpenEdit fill
 * before showing it. Save merges date and times back into _form before sending, and both Save and
 * Delete reload the list after a successful service call.
 */
#pragma warning disable 1591

namespace ValmeRex.Shared.UI.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using MudBlazor;
    using ValmeRex.Services.DTOs;
    using ValmeRex.Services.Interfaces;
    using ValmeRex.Shared.UI;
    using ValmeRex.Shared.UI.Components.Layout;
    using ValmeRex.Shared.UI.Components.Primitives;
    using ValmeRex.Shared.UI.Services;

    [Authorize]
    [Route("/room-utilization")]
    public class RoomUtilization : ComponentBase
    {
        /// <summary>
        /// True only while LoadData is waiting on the service; passed to the table's Loading
        /// parameter.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Bound both ways to the MudDialog; set by OpenNew and OpenEdit, and cleared by Cancel, by
        /// a successful Save, or by the dialog itself through VisibleChanged.
        /// </summary>
        private bool _dialogVisible;
        /// <summary>
        /// Time-of-day part of the start, kept apart from _form because the dialog's date picker
        /// edits only the date; Save adds it back onto that date.
        /// </summary>
        private TimeSpan? _startTime;
        /// <summary>
        /// Time-of-day part of the end; null means the entry has no end time, and Save then sends a
        /// null EndTime.
        /// </summary>
        private TimeSpan? _endTime;
        /// <summary>
        /// Starts empty so the table can render before the first load finishes; LoadData swaps in a
        /// new list on success and leaves this one unchanged on failure.
        /// </summary>
        private List<RoomUtilizationDto> _items = new List<RoomUtilizationDto>();
        /// <summary>
        /// Shared by every dialog field; OpenNew and OpenEdit replace the whole object, and a
        /// non-null Id switches the dialog title to edit mode.
        /// </summary>
        private RoomUtilizationCreateUpdateDto _form = new RoomUtilizationCreateUpdateDto();
        /// <summary>
        /// Defaults to today; wherever it is read, a null value is treated as today, so the list,
        /// the reload and a new entry all fall on a real day.
        /// </summary>
        private DateTime? _dateFilter = DateTime.Today;

        /// <summary>
        /// The integer passed with each builder call is a sequence number the renderer uses to diff
        /// frames, so each must stay unique and keep its value when the markup is changed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<ModuleGuard>(0);
            __builder.AddAttribute(1, "Module", "RoomUtilization");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<PageTitle>(3);
                __builder2.AddAttribute(4, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    // Browser title is the localized page name followed by a fixed product suffix.
                    __builder3.AddContent(5, L["RoomUtilization"]);
                    __builder3.AddContent(6, " - ValmeRex");
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(7, "\r\n\r\n");
                __builder2.OpenComponent<PageHeader>(8);
                __builder2.AddAttribute(9, "Title", (string)L["RoomUtilization"]);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(10, "\r\n\r\n");
                __builder2.OpenComponent<DataTable<RoomUtilizationDto>>(11);
                // The table gets the list reference itself; since LoadData assigns a new list
                // instead of mutating this one, the table sees a changed parameter after each
                // load.
                __builder2.AddAttribute(12, "Items", (IEnumerable<RoomUtilizationDto>)_items);
                __builder2.AddAttribute(13, "Loading", _loading);
                __builder2.AddAttribute(14, "ShowSearch", false);
                __builder2.AddAttribute(15, "CountLabel", (string)L["RoomUtilization"]);
                __builder2.AddAttribute(16, "EmptyTitle", (string)L["NoDataAvailable"]);
                __builder2.AddAttribute(17, "EmptyIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 19V4h-4V3H5v16H3v2h12V6h2v15h4v-2h-2zm-6 0H7V5h6v14zm-3-8h2v2h-2z\"/>");
                // The date filter uses a one-way Date plus a DateChanged handler instead of plain
                // binding, so that picking a day also triggers a reload.
                __builder2.AddAttribute(18, "Filters", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudDatePicker>(19);
                    __builder3.AddAttribute(20, "Variant", Variant.Outlined);
                    __builder3.AddAttribute(21, "Date", _dateFilter);
                    // OnDateFilterChanged stores the chosen day and then awaits LoadData before
                    // the render that follows.
                    __builder3.AddAttribute(22, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, OnDateFilterChanged));
                    __builder3.AddAttribute(23, "Label", (string)L["Date"]);
                    __builder3.AddAttribute(24, "Style", "max-width:200px;");
                    __builder3.CloseComponent();
                }));
                __builder2.AddAttribute(25, "ToolbarActions", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudButton>(26);
                    __builder3.AddAttribute(27, "Variant", Variant.Filled);
                    __builder3.AddAttribute(28, "Color", Color.Primary);
                    __builder3.AddAttribute(29, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                    // OpenNew resets the form and time fields before opening the dialog.
                    __builder3.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
                    __builder3.AddAttribute(31, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(32, L["Add"]);
                    }));
                    __builder3.CloseComponent();
                }));
                // Header cells must stay in the same order as the RowTemplate cells: room name,
                // start date and time, end, occupied flag, room type, actions.
                __builder2.AddAttribute(33, "HeaderContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudTh>(34);
                    __builder3.AddAttribute(35, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(36, L["RoomName"]);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(37, "\r\n        ");
                    __builder3.OpenComponent<MudTh>(38);
                    __builder3.AddAttribute(39, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(40, L["Date"]);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(41, "\r\n        ");
                    __builder3.OpenComponent<MudTh>(42);
                    __builder3.AddAttribute(43, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(44, L["End"]);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(45, "\r\n        ");
                    __builder3.OpenComponent<MudTh>(46);
                    __builder3.AddAttribute(47, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(48, L["IsOccupied"]);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(49, "\r\n        ");
                    __builder3.OpenComponent<MudTh>(50);
                    __builder3.AddAttribute(51, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(52, L["RoomType"]);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(53, "\r\n        ");
                    __builder3.OpenComponent<MudTh>(54);
                    __builder3.AddAttribute(55, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(56, L["Actions"]);
                    }));
                    __builder3.CloseComponent();
                }));
                // Called once per item in _items; context is that row's DTO.
                __builder2.AddAttribute(57, "RowTemplate", (RenderFragment<RoomUtilizationDto>)((context) => (__builder3) =>
                {
                    __builder3.OpenComponent<MudTd>(58);
                    __builder3.AddAttribute(59, "DataLabel", (string)L["RoomName"]);
                    __builder3.AddAttribute(60, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(61, context.RoomName);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(62, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(63);
                    __builder3.AddAttribute(64, "DataLabel", (string)L["Date"]);
                    __builder3.AddAttribute(65, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        // The "g" format is the current culture's short date plus short time, so
                        // this Date column shows both the day and the start time.
                        __builder4.AddContent(66, context.StartTime.ToString("g"));
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(67, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(68);
                    __builder3.AddAttribute(69, "DataLabel", (string)L["End"]);
                    __builder3.AddAttribute(70, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        // EndTime is nullable; the null-conditional call yields null and the cell
                        // renders empty for entries without an end.
                        __builder4.AddContent(71, context.EndTime?.ToString("g"));
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(72, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(73);
                    __builder3.AddAttribute(74, "DataLabel", (string)L["IsOccupied"]);
                    __builder3.AddAttribute(75, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        // The boolean is shown as a localized Yes or No rather than true or false.
                        __builder4.AddContent(76, context.IsOccupied ? L["Yes"] : L["No"]);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(77, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(78);
                    __builder3.AddAttribute(79, "DataLabel", (string)L["RoomType"]);
                    __builder3.AddAttribute(80, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(81, context.RoomType);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(82, "\r\n        ");
                    __builder3.OpenComponent<MudTd>(83);
                    __builder3.AddAttribute(84, "DataLabel", (string)L["Actions"]);
                    __builder3.AddAttribute(85, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<MudIconButton>(86);
                        __builder4.AddAttribute(87, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                        __builder4.AddAttribute(88, "Size", Size.Small);
                        // The lambda captures this row's context, so each edit button opens the
                        // dialog for its own item.
                        __builder4.AddAttribute(89, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(context)));
                        __builder4.AddAttribute(90, "aria-label", L["Edit"].Value);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(91, "\r\n            ");
                        __builder4.OpenComponent<MudIconButton>(92);
                        __builder4.AddAttribute(93, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                        __builder4.AddAttribute(94, "Size", Size.Small);
                        __builder4.AddAttribute(95, "Color", Color.Error);
                        // Delete asks for confirmation before any service call.
                        __builder4.AddAttribute(96, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context)));
                        __builder4.AddAttribute(97, "aria-label", L["Delete"].Value);
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(98, "\r\n\r\n");
                __builder2.OpenComponent<MudDialog>(99);
                __builder2.AddAttribute(100, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
                __builder2.AddAttribute(101, "Visible", _dialogVisible);
                // Keeps _dialogVisible in step when the dialog changes its own visibility, so a
                // later OpenNew or OpenEdit can show it again.
                __builder2.AddAttribute(102, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => _dialogVisible = __value));
                __builder2.AddAttribute(103, "TitleContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudText>(104);
                    __builder3.AddAttribute(105, "Typo", Typo.h6);
                    __builder3.AddAttribute(106, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        // A form with an Id came from OpenEdit, so the title reads Edit; a fresh
                        // form from OpenNew has no Id and reads AddNew.
                        __builder4.AddContent(107, _form.Id.HasValue ? L["Edit"] : L["AddNew"]);
                        __builder4.AddContent(108, " ");
                        __builder4.AddContent(109, L["RoomBooking"]);
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.AddAttribute(110, "DialogContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudTextField<string>>(111);
                    __builder3.AddAttribute(112, "Variant", Variant.Outlined);
                    __builder3.AddAttribute(113, "Label", (string)L["RoomName"]);
                    __builder3.AddAttribute(114, "Margin", Margin.Dense);
                    __builder3.AddAttribute(115, "Value", _form.RoomName);
                    __builder3.AddAttribute(116, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _form.RoomName = __value));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(117, "\r\n        ");
                    __builder3.OpenComponent<MudTextField<string>>(118);
                    __builder3.AddAttribute(119, "Variant", Variant.Outlined);
                    __builder3.AddAttribute(120, "Label", (string)L["RoomType"]);
                    __builder3.AddAttribute(121, "Margin", Margin.Dense);
                    __builder3.AddAttribute(122, "Value", _form.RoomType);
                    __builder3.AddAttribute(123, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _form.RoomType = __value));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(124, "\r\n        ");
                    __builder3.OpenComponent<MudDatePicker>(125);
                    __builder3.AddAttribute(126, "Variant", Variant.Outlined);
                    // StartTime is cast to a nullable date because the picker's Date parameter
                    // takes one; only the date portion edited here survives, as Save keeps
                    // StartTime.Date and adds _startTime.
                    __builder3.AddAttribute(127, "Date", (DateTime?)_form.StartTime);
                    // Clearing the picker falls back to today, so StartTime always holds a date
                    // for Save to use.
                    __builder3.AddAttribute(128, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, d => { _form.StartTime = d ?? DateTime.Today; }));
                    __builder3.AddAttribute(129, "Label", (string)L["Date"]);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(130, "\r\n        ");
                    __builder3.OpenComponent<MudTimePicker>(131);
                    __builder3.AddAttribute(132, "Variant", Variant.Outlined);
                    __builder3.AddAttribute(133, "Label", (string)L["Start"]);
                    // The start time lives in _startTime rather than in _form until Save combines
                    // them.
                    __builder3.AddAttribute(134, "Time", _startTime);
                    __builder3.AddAttribute(135, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, __value => _startTime = __value));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(136, "\r\n        ");
                    __builder3.OpenComponent<MudTimePicker>(137);
                    __builder3.AddAttribute(138, "Variant", Variant.Outlined);
                    __builder3.AddAttribute(139, "Label", (string)L["End"]);
                    // Leaving the end time empty keeps _endTime null, which Save passes on as a
                    // null EndTime.
                    __builder3.AddAttribute(140, "Time", _endTime);
                    __builder3.AddAttribute(141, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, __value => _endTime = __value));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(142, "\r\n        ");
                    __builder3.OpenComponent<MudTextField<string>>(143);
                    __builder3.AddAttribute(144, "Variant", Variant.Outlined);
                    __builder3.AddAttribute(145, "Label", (string)L["Notes"]);
                    __builder3.AddAttribute(146, "Margin", Margin.Dense);
                    __builder3.AddAttribute(147, "Lines", 2);
                    __builder3.AddAttribute(148, "Value", _form.Notes);
                    __builder3.AddAttribute(149, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => _form.Notes = __value));
                    __builder3.CloseComponent();
                }));
                __builder2.AddAttribute(150, "DialogActions", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudButton>(151);
                    __builder3.AddAttribute(152, "Variant", Variant.Text);
                    // Cancel only hides the dialog; _form keeps the edits, but the next OpenNew or
                    // OpenEdit replaces it.
                    __builder3.AddAttribute(153, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dialogVisible = false));
                    __builder3.AddAttribute(154, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(155, L["Cancel"]);
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(156, "\r\n        ");
                    __builder3.OpenComponent<MudButton>(157);
                    __builder3.AddAttribute(158, "Variant", Variant.Filled);
                    __builder3.AddAttribute(159, "Color", Color.Primary);
                    __builder3.AddAttribute(160, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                    __builder3.AddAttribute(161, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(162, L["Save"]);
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// The first load runs on initialization with _dateFilter at its default of today.
        /// </summary>
        protected override async Task OnInitializedAsync() => await LoadData();

        /// <summary>
        /// Requests the span from the filter date to the same time one day later; with a filter at
        /// midnight that covers exactly that calendar day. A failed result keeps the old rows and
        /// shows no message.
        /// </summary>
        private async Task LoadData()
        {
            _loading = true;
            var date = _dateFilter ?? DateTime.Today;
            var res = await RoomService.GetByDateRangeAsync(date, date.AddDays(1));
            if (res.Valid) _items = res.Response!.ToList();
            _loading = false;
        }

        private async Task OnDateFilterChanged(DateTime? date)
        {
            // A cleared filter becomes today, so the stored filter is never null after a change.
            _dateFilter = date ?? DateTime.Today;
            await LoadData();
        }

        private void OpenNew()
        {
            // New entries start on the day currently shown in the list, with default times of
            // 08:00 to 09:00 that Save joins onto that day.
            _form = new RoomUtilizationCreateUpdateDto { StartTime = _dateFilter ?? DateTime.Today };
            _startTime = new TimeSpan(8, 0, 0);
            _endTime = new TimeSpan(9, 0, 0);
            _dialogVisible = true;
        }

        private void OpenEdit(RoomUtilizationDto d)
        {
            // Values are copied into a new DTO, so typing in the dialog leaves the listed row
            // untouched until a save reloads the list.
            _form = new RoomUtilizationCreateUpdateDto
            {
                Id = d.Id,
                RoomName = d.RoomName,
                RoomType = d.RoomType,
                StartTime = d.StartTime,
                EndTime = d.EndTime,
                Notes = d.Notes
            };
            // Splits the stored date-times into the time-of-day values the time pickers edit; a
            // missing EndTime gives a null end time.
            _startTime = d.StartTime.TimeOfDay;
            _endTime = d.EndTime?.TimeOfDay;
            _dialogVisible = true;
        }

        private async Task Save()
        {
            // Rebuilds both times from the start date: for a start date of day X with _startTime
            // 08:30 and _endTime 10:00, StartTime becomes X 08:30 and EndTime X 10:00. No start
            // time gives midnight of X, and the end is always placed on the same day as the start.
            var date = _form.StartTime.Date;
            _form.StartTime = date + (_startTime ?? TimeSpan.Zero);
            _form.EndTime = _endTime is { } et ? date + et : null;
            // _form already holds the merged values here, so if the call fails the dialog stays
            // open with those values for another attempt.
            var res = await RoomService.CreateOrUpdateAsync(_form);
            // On success the dialog is closed before the list reloads; on failure only the
            // service's error message is shown.
            if (res.Valid) { Snackbar.Add(L["SavedSuccessfully"], Severity.Success); _dialogVisible = false; await LoadData(); }
            else Snackbar.Add(res.GetErrorMessage(), Severity.Error);
        }

        private async Task Delete(RoomUtilizationDto d)
        {
            // The confirmation names the room; declining returns before any service call, so
            // nothing is deleted or reloaded.
            if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, d.RoomName))
                return;
            // Deletes by the row's Id and reloads the list only when the result is valid.
            var res = await RoomService.DeleteAsync(d.Id);
            if (res.Valid) { Snackbar.Add(L["DeletedSuccessfully"], Severity.Success); await LoadData(); }
            else Snackbar.Add(res.GetErrorMessage(), Severity.Error);
        }

        /// <summary>
        /// Injected services; the null! initializers only silence nullable warnings until the
        /// framework sets the properties before first use.
        /// </summary>
        [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
        [Inject] private IDialogService DialogService { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;
        [Inject] private IRoomUtilizationService RoomService { get; set; } = null!;
    }
}
#pragma warning restore 1591
