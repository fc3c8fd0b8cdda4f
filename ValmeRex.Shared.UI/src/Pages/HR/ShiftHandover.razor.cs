/*
 * Renders the shift handover page. It shows a table of handovers, a panel with the items of the
 * handover chosen with View, and two dialogs: one to create or edit a handover and one to add an
 * item. All data goes through IShiftHandoverService. Each save or status change calls the service
 * and shows a snackbar with the result. On success it reloads the handovers or the items, so the
 * table follows the service's state. The private fields are the state shared between builders and
 * handlers: handlers change the DTOs and visibility flags, and the builders read them on the
 * rerender that Blazor runs after each callback created with this component as receiver.
 */
#nullable enable

using ValmeRex.Shared.UI;
using ValmeRex.Data.Models;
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

namespace ValmeRex.Shared.UI.Pages.HR;

[Authorize]
[Authorize]
[Route("/shift-handover")]
public class ShiftHandover : ComponentBase
{
    /// <summary>
    /// Raw SVG markup passed as-is to the Icon, StartIcon and EmptyIcon parameters of the buttons,
    /// tables and empty states below.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string HandoverIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6.99 11L3 15l3.99 4v-3H14v-2H6.99v-3zM21 9l-3.99-4v3H10v2h7.01v3L21 9z\"/>";
    private const string ViewIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 4.5C7 4.5 2.73 7.61 1 12c1.73 4.39 6 7.5 11 7.5s9.27-3.11 11-7.5c-1.73-4.39-6-7.5-11-7.5zM12 17c-2.76 0-5-2.24-5-5s2.24-5 5-5 5 2.24 5 5-2.24 5-5 5zm0-8c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string SubmitIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2.01 21L23 12 2.01 3 2 10l15 2-15 2z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string AcknowledgeIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>";
    private const string ChecklistIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M22,7h-9v2h9V7z M22,15h-9v2h9V15z M5.54,11L2,7.46l1.41-1.41l2.12,2.12l4.24-4.24l1.41,1.41L5.54,11z M5.54,19L2,15.46 l1.41-1.41l2.12,2.12l4.24-4.24l1.41,1.41L5.54,19z\"/>";

    /// <summary>
    /// L supplies every visible label, header, status and priority text. Keys come from fixed
    /// strings here or from status, priority and enum names that come back from the service.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IShiftHandoverService Service { get; set; } = null!;

    /// <summary>
    /// Replaced as a whole on each successful load. If a load fails, the previous list stays on
    /// screen.
    /// </summary>
    private List<ShiftHandoverDto> _handovers = new();
    /// <summary>
    /// Items of _selectedHandover only. ViewHandover refills this list, and after a successful
    /// SaveItem it is reloaded through ViewHandover.
    /// </summary>
    private List<HandoverItemDto> _items = new();
    /// <summary>
    /// Backing object for the handover dialog's text fields. NewHandover and EditHandover replace
    /// it, so values typed in an earlier dialog do not carry over.
    /// </summary>
    private ShiftHandoverCreateUpdateDto _dto = new();
    private HandoverItemCreateDto _itemDto = new();
    /// <summary>
    /// When this is null, the items panel is not rendered. ViewHandover sets it, and Delete clears
    /// it when the selected handover is the one deleted.
    /// </summary>
    private ShiftHandoverDto? _selectedHandover;
    /// <summary>
    /// Kept apart from _dto because MudDatePicker binds a nullable DateTime while the DTO takes a
    /// DateOnly; SaveHandover converts it just before the service call.
    /// </summary>
    private DateTime? _shiftDate = DateTime.Today;
    private bool _isLoading;
    private bool _showDialog;
    private bool _showItemDialog;

    /// <summary>
    /// The whole page sits inside ModuleGuard, with the module name "ShiftHandover" as a parameter.
    /// Sequence numbers are fixed per fragment, so the Blazor diff can match the same nodes across
    /// rerenders even when the items panel appears or disappears.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "ShiftHandover");
        // Both dialogs are built inside this fragment, next to the card rather than inside it.
        // They always stay in the tree, and only their Visible parameter changes.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageHeader>(3);
            content.AddComponentParameter(4, "Title", (string)L["ShiftHandover"]);
            content.CloseComponent();

            content.OpenComponent<MudCard>(5);
            content.AddAttribute(6, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(7);
                card.AddAttribute(8, "ChildContent", (RenderFragment)(body =>
                {
                    BuildHandoverTable(body);
                    // The items panel uses sequences 30 to 33 and the table uses 10 to 20, so
                    // showing or hiding the panel does not shift the table's numbering.
                    if (_selectedHandover is not null)
                    {
                        BuildItemsPanel(body);
                    }
                }));
                card.CloseComponent();
            }));
            content.CloseComponent();

            BuildHandoverDialog(content);
            BuildItemDialog(content);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Hands the handover list to the shared DataTable. The toolbar, headers, rows and empty action
    /// are passed as fragments, and each row's cells and buttons are built from the row's DTO.
    /// </summary>
    private void BuildHandoverTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<ShiftHandoverDto>>(10);
        builder.AddComponentParameter(11, "Items", (IEnumerable<ShiftHandoverDto>)_handovers);
        builder.AddComponentParameter(12, "Loading", _isLoading);
        builder.AddComponentParameter(13, "ShowSearch", false);
        builder.AddComponentParameter(14, "CountLabel", (string)L["ShiftHandover"]);
        builder.AddComponentParameter(15, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(16, "EmptyIcon", HandoverIcon);
        // The toolbar button and the EmptyAction button both call NewHandover, so a new handover
        // can be started whether or not the list is empty.
        builder.AddAttribute(17, "ToolbarActions", (RenderFragment)(toolbar =>
            AddButton(toolbar, 0, Variant.Filled, Color.Primary, AddIcon, "NewHandover",
                EventCallback.Factory.Create<MouseEventArgs>(this, NewHandover))));
        builder.AddAttribute(18, "HeaderContent", (RenderFragment)(header =>
        {
            AddHeader(header, 0, "OutgoingStaff");
            AddHeader(header, 10, "IncomingStaff");
            AddHeader(header, 20, "ShiftDate");
            AddHeader(header, 30, "Status");
            AddHeader(header, 40, "ItemCount");
            AddHeader(header, 50, "Actions");
        }));
        // Header and cell sequences step by 10 because AddHeader and AddCell use up to sequence+2
        // for their own attributes.
        builder.AddAttribute(19, "RowTemplate", (RenderFragment<ShiftHandoverDto>)(context => row =>
        {
            AddCell(row, 0, "OutgoingStaff", cell => cell.AddContent(0, context.OutgoingStaffName));
            AddCell(row, 10, "IncomingStaff", cell => cell.AddContent(0, context.IncomingStaffName));
            // Shows only the date part of HandoverTime, in the short date pattern of the current
            // culture.
            AddCell(row, 20, "ShiftDate", cell => cell.AddContent(0, context.HandoverTime.ToString("d")));
            AddCell(row, 30, "Status", cell =>
            {
                cell.OpenComponent<StatusPill>(0);
                // The raw status name picks the pill colour, and its localized form is the label.
                // For example, "Submitted" gives StatusTone.Warning and the localized text for the
                // key "Submitted".
                cell.AddComponentParameter(1, "Tone", GetHandoverTone(context.StatusName));
                cell.AddComponentParameter(2, "Label", (string)L[context.StatusName]);
                cell.CloseComponent();
            });
            // Counts the Items already carried on the handover DTO from the list load, not the
            // separately loaded _items.
            AddCell(row, 40, "ItemCount", cell => cell.AddContent(0, context.Items.Count));
            AddCell(row, 50, "Actions", cell =>
            {
                AddIconButton(cell, 0, ViewIcon, Color.Default, "View",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewHandover(context)));
                // The buttons available follow the status string. Pending rows get edit, submit
                // and delete, Submitted rows get acknowledge, and every row gets View. Their
                // sequences 10 to 40 never collide because each button occupies sequence to
                // sequence+5.
                if (context.StatusName == "Pending")
                {
                    AddIconButton(cell, 10, EditIcon, Color.Default, "Edit",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => EditHandover(context)));
                    AddIconButton(cell, 20, SubmitIcon, Color.Primary, "Submit",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitHandover(context.Id)));
                    AddIconButton(cell, 30, DeleteIcon, Color.Error, "Delete",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
                }
                if (context.StatusName == "Submitted")
                {
                    AddIconButton(cell, 40, AcknowledgeIcon, Color.Success, "Acknowledge",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => AcknowledgeHandover(context.Id)));
                }
            });
        }));
        builder.AddAttribute(20, "EmptyAction", (RenderFragment)(empty =>
            AddButton(empty, 0, Variant.Filled, Color.Primary, AddIcon, "NewHandover",
                EventCallback.Factory.Create<MouseEventArgs>(this, NewHandover))));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the title row, the general notes and a dense table of the selected handover's items.
    /// It is built only when _selectedHandover is set, which is why the null-forgiving accesses
    /// here hold.
    /// </summary>
    private void BuildItemsPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(30);
        builder.AddComponentParameter(31, "Class", "pa-4 mt-4");
        builder.AddComponentParameter(32, "Elevation", 1);
        builder.AddAttribute(33, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(0);
            paper.AddComponentParameter(1, "Row", true);
            paper.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
            paper.AddComponentParameter(3, "Class", "mb-2");
            paper.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                AddText(stack, 0, Typo.h6, null, L["HandoverItems"]);
                stack.OpenComponent<MudSpacer>(10);
                stack.CloseComponent();
                // Items can be added only while the selected handover is Pending. This check reads
                // the DTO captured when View was clicked.
                if (_selectedHandover!.StatusName == "Pending")
                {
                    AddButton(stack, 20, Variant.Outlined, Color.Primary, AddIcon, "AddItem",
                        EventCallback.Factory.Create<MouseEventArgs>(this, ShowAddItem));
                }
            }));
            paper.CloseComponent();

            // The notes come from the selected handover DTO, not from _dto, so unsaved edits in
            // the handover dialog do not show here.
            AddText(paper, 10, Typo.body2, "mb-2", _selectedHandover!.GeneralNotes);

            paper.OpenComponent<MudTable<HandoverItemDto>>(20);
            paper.AddComponentParameter(21, "Items", (IEnumerable<HandoverItemDto>)_items);
            paper.AddComponentParameter(22, "Dense", true);
            paper.AddComponentParameter(23, "Hover", true);
            paper.AddComponentParameter(24, "Striped", true);
            paper.AddAttribute(25, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeader(header, 0, "Priority");
                AddHeader(header, 10, "Description");
                AddHeader(header, 20, "Patient");
                AddHeader(header, 30, "ActionRequired");
                AddHeader(header, 40, "Completed");
            }));
            paper.AddAttribute(26, "RowTemplate", (RenderFragment<HandoverItemDto>)(context => row =>
            {
                AddCell(row, 0, "Priority", cell =>
                {
                    // Maps the priority name to a pill tone: "Critical" gives Danger, "High" gives
                    // Warning, and any other name, such as "Low", gives Neutral.
                    var tone = context.PriorityName == "Critical" ? StatusTone.Danger
                        : context.PriorityName == "High" ? StatusTone.Warning
                        : StatusTone.Neutral;
                    cell.OpenComponent<StatusPill>(0);
                    cell.AddComponentParameter(1, "PillSize", StatusSize.Small);
                    cell.AddComponentParameter(2, "Tone", tone);
                    cell.AddComponentParameter(3, "Label", (string)L[context.PriorityName]);
                    cell.CloseComponent();
                });
                AddCell(row, 10, "Description", cell => cell.AddContent(0, context.Description));
                AddCell(row, 20, "Patient", cell => cell.AddContent(0, context.PatientName));
                AddCell(row, 30, "ActionRequired", cell => cell.AddContent(0, context.ActionRequired));
                // A check mark for completed items. Incomplete ones get an empty string, so the
                // cell stays blank.
                AddCell(row, 40, "Completed", cell => cell.AddContent(0, context.IsCompleted ? "✓" : ""));
            }));
            // When _items is empty, including after a failed item load, the table shows an
            // EmptyState with the checklist icon.
            paper.AddAttribute(27, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<EmptyState>(0);
                empty.AddComponentParameter(1, "Icon", ChecklistIcon);
                empty.AddComponentParameter(2, "Title", (string)L["NothingHereYet"]);
                empty.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The same dialog serves both create and edit. Whether a save is an update depends only on the
    /// Id that EditHandover puts in _dto; NewHandover leaves it at its default.
    /// </summary>
    private void BuildHandoverDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(40);
        builder.AddComponentParameter(41, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(42, "Visible", _showDialog);
        // Keeps _showDialog in step when MudDialog closes itself. Without it, the next render
        // would pass Visible=true again and reopen the dialog.
        builder.AddComponentParameter(43, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDialog = value));
        builder.AddAttribute(44, "TitleContent", (RenderFragment)(title => AddText(title, 0, Typo.h6, null, L["ShiftHandover"])));
        builder.AddAttribute(45, "DialogContent", (RenderFragment)(form =>
        {
            AddTextField(form, 0, "OutgoingStaff", null, _dto.OutgoingStaffName, value => _dto.OutgoingStaffName = value);
            AddTextField(form, 10, "IncomingStaff", null, _dto.IncomingStaffName, value => _dto.IncomingStaffName = value);

            form.OpenComponent<MudDatePicker>(20);
            form.AddComponentParameter(21, "Variant", Variant.Outlined);
            form.AddComponentParameter(22, "Label", (string)L["ShiftDate"]);
            form.AddComponentParameter(23, "Margin", Margin.Dense);
            // Binds to _shiftDate rather than the DTO. Clearing the picker sets it to null, which
            // SaveHandover turns into today's date.
            form.AddComponentParameter(24, "Date", _shiftDate);
            form.AddComponentParameter(25, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => _shiftDate = value));
            form.CloseComponent();

            AddTextField(form, 30, "GeneralNotes", 4, _dto.GeneralNotes, value => _dto.GeneralNotes = value);
        }));
        builder.AddAttribute(46, "DialogActions", (RenderFragment)(actions =>
        {
            AddButton(actions, 0, Variant.Text, null, null, "Cancel",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _showDialog = false));
            AddButton(actions, 10, Variant.Filled, Color.Primary, null, "Save",
                EventCallback.Factory.Create<MouseEventArgs>(this, SaveHandover));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Edits _itemDto. ShowAddItem fills in ShiftHandoverId before opening, so every saved item
    /// belongs to the handover selected at that moment.
    /// </summary>
    private void BuildItemDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(50);
        builder.AddComponentParameter(51, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(52, "Visible", _showItemDialog);
        builder.AddComponentParameter(53, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showItemDialog = value));
        builder.AddAttribute(54, "TitleContent", (RenderFragment)(title => AddText(title, 0, Typo.h6, null, L["HandoverItem"])));
        builder.AddAttribute(55, "DialogContent", (RenderFragment)(form =>
        {
            AddTextField(form, 0, "Description", 2, _itemDto.Description, value => _itemDto.Description = value);
            AddTextField(form, 10, "ActionRequired", 2, _itemDto.ActionRequired, value => _itemDto.ActionRequired = value);

            // Priority is a HandoverPriority enum bound directly to _itemDto.Priority, so no text
            // parsing is needed.
            form.OpenComponent<MudSelect<HandoverPriority>>(20);
            form.AddComponentParameter(21, "Variant", Variant.Outlined);
            form.AddComponentParameter(22, "Label", (string)L["Priority"]);
            form.AddComponentParameter(23, "Margin", Margin.Dense);
            form.AddComponentParameter(24, "Value", _itemDto.Priority);
            form.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<HandoverPriority>(this, value => _itemDto.Priority = value));
            form.AddAttribute(26, "ChildContent", (RenderFragment)(options =>
            {
                // Lists one option per enum value, in declaration order, labelled through L with
                // the enum member's name as key. Repeating sequences 0 to 2 inside the loop is the
                // usual Blazor pattern for emitting siblings in a loop.
                foreach (var p in Enum.GetValues<HandoverPriority>())
                {
                    options.OpenComponent<MudSelectItem<HandoverPriority>>(0);
                    options.AddComponentParameter(1, "Value", p);
                    options.AddAttribute(2, "ChildContent", (RenderFragment)(item => item.AddContent(0, L[p.ToString()])));
                    options.CloseComponent();
                }
            }));
            form.CloseComponent();

            AddTextField(form, 30, "PatientName", null, _itemDto.PatientName, value => _itemDto.PatientName = value);
        }));
        builder.AddAttribute(56, "DialogActions", (RenderFragment)(actions =>
        {
            AddButton(actions, 0, Variant.Text, null, null, "Cancel",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _showItemDialog = false));
            AddButton(actions, 10, Variant.Filled, Color.Primary, null, "Save",
                EventCallback.Factory.Create<MouseEventArgs>(this, SaveItem));
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence and sequence+1. Callers step by 10, leaving room before the next header.
    /// </summary>
    private void AddHeader(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(header => header.AddContent(0, L[key])));
        builder.CloseComponent();
    }

    /// <summary>
    /// DataLabel gives each cell its localized column name, which MudTable shows beside the value
    /// when rows are stacked on narrow screens. Uses sequence to sequence+2.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", (string)L[labelKey]);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Reserves sequence to sequence+3 whether or not a class is given. Leaving out the Class slot
    /// just skips sequence+2, and the numbers stay increasing.
    /// </summary>
    private void AddText(RenderTreeBuilder builder, int sequence, Typo typo, string? cssClass, string text)
    {
        builder.OpenComponent<MudText>(sequence);
        builder.AddComponentParameter(sequence + 1, "Typo", typo);
        if (cssClass is not null)
        {
            builder.AddComponentParameter(sequence + 2, "Class", cssClass);
        }
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Color and StartIcon are optional and left out when null, so MudButton keeps its own
    /// defaults. The five slots after sequence are always reserved, so callers space buttons 10
    /// apart.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, Variant variant, Color? color, string? startIcon, string textKey, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenComponent<MudButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", variant);
        if (color.HasValue)
        {
            builder.AddComponentParameter(sequence + 2, "Color", color.Value);
        }
        builder.AddComponentParameter(sequence + 3, "OnClick", onClick);
        if (startIcon is not null)
        {
            builder.AddComponentParameter(sequence + 4, "StartIcon", startIcon);
        }
        builder.AddAttribute(sequence + 5, "ChildContent", (RenderFragment)(content => content.AddContent(0, L[textKey])));
        builder.CloseComponent();
    }

    /// <summary>
    /// The button shows only an icon, so the localized aria-label is its only accessible text.
    /// </summary>
    private void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, Color color, string labelKey, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenComponent<MudIconButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Icon", icon);
        builder.AddComponentParameter(sequence + 2, "Color", color);
        builder.AddComponentParameter(sequence + 3, "Size", Size.Small);
        builder.AddComponentParameter(sequence + 4, "aria-label", (string)L[labelKey]);
        builder.AddComponentParameter(sequence + 5, "OnClick", onClick);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lines is set only when given (2 or 4 in the dialogs here), and fields without it stay
    /// single-line. The setter writes straight into the DTO field, so each keystroke commit updates
    /// the object the Save handler sends.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string labelKey, int? lines, string value, Action<string> setValue)
    {
        builder.OpenComponent<MudTextField<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 2, "Label", (string)L[labelKey]);
        if (lines.HasValue)
        {
            builder.AddComponentParameter(sequence + 3, "Lines", lines.Value);
        }
        builder.AddComponentParameter(sequence + 4, "Margin", Margin.Dense);
        builder.AddComponentParameter(sequence + 5, "Value", value);
        builder.AddComponentParameter(sequence + 6, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loads the handover list before first use. Items are not loaded until a row's View button is
    /// clicked.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadHandovers();
    }

    /// <summary>
    /// _isLoading is true during the service call, and the DataTable receives it on the next
    /// render.
    /// </summary>
    private async Task LoadHandovers()
    {
        _isLoading = true;
        var result = await Service.GetHandoversAsync();
        // The list is replaced only when the call is valid and returns a response. Otherwise the
        // old list stays and no message is shown.
        if (result.Valid && result.Response is not null)
        {
            _handovers = result.Response.ToList();
        }
        _isLoading = false;
    }

    private void NewHandover()
    {
        // A fresh DTO has no Id, so the save creates a new handover. The date resets to today, and
        // the dialog opens empty.
        _dto = new ShiftHandoverCreateUpdateDto();
        _shiftDate = DateTime.Today;
        _showDialog = true;
    }

    /// <summary>
    /// Copies the row's editable fields into a new DTO. Typing in the dialog then changes only the
    /// copy, and the table row stays as it was until a save and reload.
    /// </summary>
    private void EditHandover(ShiftHandoverDto h)
    {
        _dto = new ShiftHandoverCreateUpdateDto 
        { 
            Id = h.Id, 
            OutgoingStaffName = h.OutgoingStaffName, 
            IncomingStaffName = h.IncomingStaffName,
            GeneralNotes = h.GeneralNotes
        };
        // The full HandoverTime is put into the picker, and SaveHandover later keeps only its date
        // part.
        _shiftDate = h.HandoverTime;
        _showDialog = true;
    }

    private async Task SaveHandover()
    {
        // Example: a picker value of 14:30 on some day gives a DateOnly for that same day, and a
        // cleared picker gives today's date.
        _dto.ShiftDate = _shiftDate.HasValue ? DateOnly.FromDateTime(_shiftDate.Value) : DateOnly.FromDateTime(DateTime.Today);
        var result = await Service.CreateOrUpdateHandoverAsync(_dto);
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showDialog = false;
            // The dialog closes before the reload, so it is already hidden on the rerender that
            // follows the save.
            await LoadHandovers();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Sets the selection first, so the panel appears at once. The items then come from a separate
    /// service call and appear on the rerender after the callback.
    /// </summary>
    private async Task ViewHandover(ShiftHandoverDto h)
    {
        _selectedHandover = h;
        var itemsResult = await Service.GetItemsAsync(h.Id);
        // When the call is not valid, the panel shows an empty item table instead of the previous
        // handover's items.
        _items = itemsResult.Valid ? itemsResult.Response!.ToList() : new();
    }

    private void ShowAddItem()
    {
        // Only reachable from the panel's Add Item button, which exists only while a handover is
        // selected. This ties the new item to that handover's Id.
        _itemDto = new HandoverItemCreateDto { ShiftHandoverId = _selectedHandover!.Id };
        _showItemDialog = true;
    }

    private async Task SaveItem()
    {
        var result = await Service.AddItemAsync(_itemDto);
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showItemDialog = false;
            // Runs the View logic again on the same selection, refreshing _items so the new item
            // appears in the panel.
            await ViewHandover(_selectedHandover!);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// On success the list is reloaded, so the row gets its new status and the buttons that go with
    /// it.
    /// </summary>
    private async Task SubmitHandover(Guid id)
    {
        var result = await Service.SubmitHandoverAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            // Only the handover list is reloaded; _selectedHandover still holds the DTO from when
            // View was clicked.
            await LoadHandovers();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Same flow as SubmitHandover, calling AcknowledgeHandoverAsync instead.
    /// </summary>
    private async Task AcknowledgeHandover(Guid id)
    {
        var result = await Service.AcknowledgeHandoverAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            await LoadHandovers();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task Delete(Guid id)
    {
        // If the user declines the shared delete confirmation, the method returns before any
        // service call.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L)) return;

        var result = await Service.DeleteHandoverAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            // Clears the selection only if the deleted handover is the one in the panel, which
            // hides the panel; any other selection is kept.
            if (_selectedHandover?.Id == id) _selectedHandover = null;
            await LoadHandovers();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Maps a handover status name to a pill tone. "Acknowledged" and "Completed" give Success,
    /// "Submitted" gives Warning, and any other name, including "Pending", gives Neutral.
    /// </summary>
    private static StatusTone GetHandoverTone(string statusName) => statusName switch
    {
        "Acknowledged" => StatusTone.Success,
        "Completed" => StatusTone.Success,
        "Submitted" => StatusTone.Warning,
        _ => StatusTone.Neutral,
    };
}
