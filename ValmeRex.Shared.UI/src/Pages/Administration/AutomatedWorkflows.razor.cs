/*
 * Renders an admin page that lists automated workflows in a DataTable, with an edit form for one
 * workflow at a time above the table, all built in code through RenderTreeBuilder. On init, Load
 * fetches the workflows into _items. Add or Edit fill _editing, _actions and _runs and set
 * _showForm, which BuildRenderTree checks before drawing the form. The form writes straight into
 * the _editing copy and the action objects in _actions. Save filters those actions, serializes
 * them into ActionsJson, creates or updates depending on the Id, then reloads, while Delete
 * confirms first and drops the row locally after the service succeeds.
 */
using ValmeRex.Data.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.Administration;

/// <summary>
/// Admin screen for automated workflows — DataTable-based list with inline edit form.
/// </summary>
[Authorize]
[Route("/automated-workflows")]
public class AutomatedWorkflows : ComponentBase
{
    /// <summary>
    /// SVG inner markup passed to the DataTable's EmptyIcon parameter, for display when _items has
    /// no rows.
    /// </summary>
    private const string EmptyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\" x=\"0\"/></g><g><g><polygon points=\"19,9 20.25,6.25 23,5 20.25,3.75 19,1 17.75,3.75 15,5 17.75,6.25\"/><polygon points=\"19,15 17.75,17.75 15,19 17.75,20.25 19,23 20.25,20.25 23,19 20.25,17.75\"/><path d=\"M11.5,9.5L9,4L6.5,9.5L1,12l5.5,2.5L9,20l2.5-5.5L17,12L11.5,9.5z M9.99,12.99L9,15.17l-0.99-2.18L5.83,12l2.18-0.99 L9,8.83l0.99,2.18L12.17,12L9.99,12.99z\"/></g></g>";

    /// <summary>
    /// The renderer fills these injected services before OnInitializedAsync runs; the null!
    /// initializers only silence nullable warnings.
    /// </summary>
    [Inject] private MudBlazor.IDialogService DialogService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IAutomatedWorkflowService WorkflowService { get; set; } = null!;

    /// <summary>
    /// Rows shown in the table; Load replaces the whole list, while Delete removes entries in
    /// place.
    /// </summary>
    private List<AutomatedWorkflowDto> _items = [];
    /// <summary>
    /// Detached copy of the workflow under edit, or null when none is open. Add and Edit set it and
    /// Cancel clears it, but a successful Save leaves it set and hides the form through _showForm
    /// instead.
    /// </summary>
    private AutomatedWorkflowDto? _editing;
    /// <summary>
    /// Working list of actions for the form, kept apart from _editing.ActionsJson until Save
    /// serializes the usable ones back into it.
    /// </summary>
    private List<WorkflowActionDto> _actions = [];
    /// <summary>
    /// Up to ten execution logs for the workflow being edited; Add empties it, which hides the
    /// recent-runs block for new workflows.
    /// </summary>
    private List<WorkflowExecutionLogDto> _runs = [];
    /// <summary>
    /// Bound to the DataTable's Loading parameter; Load sets it only around its awaited service
    /// call.
    /// </summary>
    private bool _isLoading;
    private bool _showForm;

    /// <summary>
    /// Sequence numbers are fixed literals because Blazor's diffing matches frames by them, so each
    /// call site must keep its own number. The form is emitted before the table so it appears above
    /// the list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["AutomatedWorkflows"]);
        builder.AddComponentParameter(2, "Subtitle", (string)L["WorkflowRunsHint"]);
        builder.CloseComponent();

        // Both flags are needed: after a successful Save, _editing still holds an object but
        // _showForm is false, so the form stays hidden.
        if (_showForm && _editing is not null)
        {
            // Receives the object under edit as its Key, so Add and Edit, which both assign a new
            // object, each give it a different key.
            builder.OpenComponent<RevealOnChange>(3);
            builder.AddComponentParameter(4, "Key", _editing);
            builder.AddComponentParameter(5, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(6);
            builder.AddComponentParameter(7, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(8, "Elevation", 2);
            // The fragment captures the current _editing object, and each render rebuilds it, so
            // the fields always bind to whichever copy is open.
            builder.AddComponentParameter(9, "ChildContent", RenderForm(_editing));
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<AutomatedWorkflowDto>>(10);
        builder.AddComponentParameter(11, "Items", (IEnumerable<AutomatedWorkflowDto>)_items);
        builder.AddComponentParameter(12, "Loading", _isLoading);
        builder.AddComponentParameter(13, "ShowSearch", false);
        builder.AddComponentParameter(14, "CountLabel", (string)L["AutomatedWorkflows"]);
        builder.AddComponentParameter(15, "EmptyTitle", (string)L["NoRecordsFound"]);
        builder.AddComponentParameter(16, "EmptyIcon", EmptyIcon);
        builder.AddComponentParameter(17, "PageSizeOptions", new[] { 10, 25, 50 });
        // RenderAddButton is called twice, giving the toolbar and the empty state two independent
        // fragments that both invoke Add.
        builder.AddComponentParameter(18, "ToolbarActions", RenderAddButton());
        // RenderHeader matches the RenderFragment delegate signature directly, while RenderRow
        // returns a fragment per item and so fits RenderFragment<AutomatedWorkflowDto>.
        builder.AddComponentParameter(19, "HeaderContent", (RenderFragment)RenderHeader);
        builder.AddComponentParameter(20, "RowTemplate", (RenderFragment<AutomatedWorkflowDto>)RenderRow);
        builder.AddComponentParameter(21, "EmptyAction", RenderAddButton());
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps plain text as a fragment for ChildContent parameters; LocalizedString arguments
    /// convert to string implicitly.
    /// </summary>
    private static RenderFragment TextOf(string text) => builder => builder.AddContent(0, text);

    private RenderFragment RenderForm(AutomatedWorkflowDto editing) => builder =>
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "ChildContent", RenderFormItems(editing));
        builder.CloseComponent();
    };

    /// <summary>
    /// Each field reads from and writes back to the editing copy through its own ValueChanged
    /// lambda, so edits change only that copy and reach the service only on Save. Each grid item
    /// uses its own block of ten sequence numbers.
    /// </summary>
    private RenderFragment RenderFormItems(AutomatedWorkflowDto editing) => builder =>
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "sm", 6);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(0);
            item.AddComponentParameter(1, "AutoFocus", true);
            item.AddComponentParameter(2, "Variant", Variant.Outlined);
            item.AddComponentParameter(3, "Label", (string)L["Name"]);
            item.AddComponentParameter(4, "Required", true);
            item.AddComponentParameter(5, "RequiredError", (string)L["Required"]);
            item.AddComponentParameter(6, "Value", editing.Name);
            // The lambda assigns into the captured editing object rather than _editing, so it
            // updates the same instance the form was built from.
            item.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.Name = value));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(10);
        builder.AddComponentParameter(11, "xs", 12);
        builder.AddComponentParameter(12, "sm", 6);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<string>>(0);
            item.AddComponentParameter(1, "Variant", Variant.Outlined);
            item.AddComponentParameter(2, "Label", (string)L["TriggerEvent"]);
            item.AddComponentParameter(3, "Value", editing.TriggerEvent);
            item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.TriggerEvent = value));
            item.AddComponentParameter(5, "ChildContent", (RenderFragment)(options =>
            {
                // The options come from WorkflowTriggers.All; their captions go through
                // TriggerLabel, the same lookup the table rows use.
                foreach (var trigger in WorkflowTriggers.All)
                {
                    options.OpenComponent<MudSelectItem<string>>(0);
                    options.AddComponentParameter(1, "Value", trigger);
                    options.AddComponentParameter(2, "ChildContent", TextOf(TriggerLabel(trigger)));
                    options.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(20);
        builder.AddComponentParameter(21, "xs", 12);
        builder.AddComponentParameter(22, "sm", 6);
        builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudNumericField<int?>>(0);
            item.AddComponentParameter(1, "Variant", Variant.Outlined);
            item.AddComponentParameter(2, "Label", (string)L["DelayMinutes"]);
            // Min is cast to int? to match the field's generic type; the value itself may stay
            // null because DelayMinutes is nullable here.
            item.AddComponentParameter(3, "Min", (int?)0);
            item.AddComponentParameter(4, "Value", editing.DelayMinutes);
            item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => editing.DelayMinutes = value));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(30);
        builder.AddComponentParameter(31, "xs", 12);
        builder.AddComponentParameter(32, "sm", 6);
        builder.AddComponentParameter(33, "Class", "d-flex align-center");
        builder.AddComponentParameter(34, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSwitch<bool>>(0);
            item.AddComponentParameter(1, "Color", Color.Primary);
            item.AddComponentParameter(2, "Label", (string)L["Active"]);
            item.AddComponentParameter(3, "Value", editing.IsActive);
            item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => editing.IsActive = value));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(40);
        builder.AddComponentParameter(41, "xs", 12);
        builder.AddComponentParameter(42, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(0);
            item.AddComponentParameter(1, "Variant", Variant.Outlined);
            item.AddComponentParameter(2, "Label", (string)L["Description"]);
            item.AddComponentParameter(3, "Lines", 2);
            item.AddComponentParameter(4, "Value", editing.Description);
            item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.Description = value));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        // One outlined panel per working action. Reusing sequence 50 on every pass is the usual
        // Blazor pattern for loops, and each lambda captures that iteration's action object.
        foreach (var action in _actions)
        {
            builder.OpenComponent<MudItem>(50);
            builder.AddComponentParameter(51, "xs", 12);
            builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudPaper>(0);
                item.AddComponentParameter(1, "Outlined", true);
                item.AddComponentParameter(2, "Class", "pa-3");
                item.AddComponentParameter(3, "ChildContent", RenderAction(action));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudItem>(60);
        builder.AddComponentParameter(61, "xs", 12);
        builder.AddComponentParameter(62, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(0);
            item.AddComponentParameter(1, "Variant", Variant.Outlined);
            item.AddComponentParameter(2, "StartIcon", Icons.Material.Filled.Add);
            // Adds a blank action to the working list only; it shows message or task fields
            // according to whatever Type it starts with.
            item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _actions.Add(new WorkflowActionDto())));
            item.AddComponentParameter(4, "ChildContent", TextOf(L["AddAction"]));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        // The recent-runs block appears only when Edit has loaded at least one log.
        if (_runs.Count > 0)
        {
            builder.OpenComponent<MudItem>(70);
            builder.AddComponentParameter(71, "xs", 12);
            builder.AddComponentParameter(72, "ChildContent", (RenderFragment)RenderRuns);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudItem>(80);
        builder.AddComponentParameter(81, "xs", 12);
        builder.AddComponentParameter(82, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(0);
            item.AddComponentParameter(1, "Variant", Variant.Filled);
            item.AddComponentParameter(2, "Color", Color.Primary);
            // Wrapping Save in an EventCallback makes the component re-render after the awaited
            // task completes, so snackbar results and a reloaded table show up without extra
            // calls.
            item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            item.AddComponentParameter(4, "Class", "me-2");
            item.AddComponentParameter(5, "ChildContent", TextOf(L["Save"]));
            item.CloseComponent();

            item.OpenComponent<MudButton>(10);
            item.AddComponentParameter(11, "Variant", Variant.Text);
            item.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            item.AddComponentParameter(13, "ChildContent", TextOf(L["Cancel"]));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Draws a row holding the type select, a spacer and a remove button, then the inputs for that
    /// type. Only the exact, case-sensitive value "SendMessage" shows the message box. Any other
    /// Type, null included, shows task title and due days. Switching type keeps the hidden fields'
    /// values on the object, but Save checks only the field that matches the current type.
    /// </summary>
    private RenderFragment RenderAction(WorkflowActionDto action) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex align-center gap-2 mb-2");

        builder.OpenComponent<MudSelect<string>>(2);
        builder.AddComponentParameter(3, "Variant", Variant.Outlined);
        builder.AddComponentParameter(4, "Dense", true);
        builder.AddComponentParameter(5, "Label", (string)L["Type"]);
        builder.AddComponentParameter(6, "Style", "max-width: 240px");
        builder.AddComponentParameter(7, "Value", action.Type);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => action.Type = value));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(options =>
        {
            options.OpenComponent<MudSelectItem<string>>(0);
            options.AddComponentParameter(1, "Value", "SendMessage");
            options.AddComponentParameter(2, "ChildContent", TextOf(L["SendMessage"]));
            options.CloseComponent();

            options.OpenComponent<MudSelectItem<string>>(3);
            options.AddComponentParameter(4, "Value", "CreateTask");
            options.AddComponentParameter(5, "ChildContent", TextOf(L["CreateTask"]));
            options.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(10);
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(11);
        builder.AddComponentParameter(12, "Icon", Icons.Material.Filled.Close);
        builder.AddComponentParameter(13, "Size", Size.Small);
        // Removes by reference the action object this fragment was built for, so the right panel
        // goes even if others were removed first.
        builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _actions.Remove(action)));
        builder.AddComponentParameter(15, "aria-label", L["Remove"]);
        builder.AddComponentParameter(16, "title", L["Remove"]);
        builder.CloseComponent();

        builder.CloseElement();

        if (action.Type == "SendMessage")
        {
            builder.OpenComponent<MudTextField<string>>(20);
            builder.AddComponentParameter(21, "Variant", Variant.Outlined);
            builder.AddComponentParameter(22, "Label", (string)L["Message"]);
            builder.AddComponentParameter(23, "Lines", 3);
            builder.AddComponentParameter(24, "HelperText", (string)L["WorkflowMessageHint"]);
            builder.AddComponentParameter(25, "Value", action.Message);
            builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => action.Message = value));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudGrid>(30);
            builder.AddComponentParameter(31, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddComponentParameter(1, "xs", 12);
                grid.AddComponentParameter(2, "sm", 8);
                grid.AddComponentParameter(3, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Outlined);
                    item.AddComponentParameter(2, "Label", (string)L["TaskTitle"]);
                    item.AddComponentParameter(3, "Value", action.TaskTitle);
                    item.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => action.TaskTitle = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(10);
                grid.AddComponentParameter(11, "xs", 12);
                grid.AddComponentParameter(12, "sm", 4);
                grid.AddComponentParameter(13, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudNumericField<int>>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Outlined);
                    item.AddComponentParameter(2, "Label", (string)L["DueInDays"]);
                    // Unlike the delay field, the due-days field uses non-nullable int, so it
                    // always holds a number starting from whatever TaskDueDays the action carries.
                    item.AddComponentParameter(3, "Min", 0);
                    item.AddComponentParameter(4, "Value", action.TaskDueDays);
                    item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, value => action.TaskDueDays = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// Draws a caption and a compact table with a header row, then one body row per entry in _runs,
    /// in the order the service returned them.
    /// </summary>
    private void RenderRuns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(2, "Class", "mb-1");
        builder.AddComponentParameter(3, "ChildContent", TextOf(L["RecentRuns"]));
        builder.CloseComponent();

        builder.OpenComponent<MudSimpleTable>(4);
        builder.AddComponentParameter(5, "Dense", true);
        builder.AddComponentParameter(6, "Outlined", true);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(0, "thead");
            table.OpenElement(1, "tr");
            table.OpenElement(2, "th");
            table.AddContent(3, (string)L["Date"]);
            table.CloseElement();
            table.OpenElement(4, "th");
            table.AddContent(5, (string)L["Result"]);
            table.CloseElement();
            table.CloseElement();
            table.CloseElement();

            table.OpenElement(6, "tbody");
            foreach (var run in _runs)
            {
                table.OpenElement(7, "tr");
                table.OpenElement(8, "td");
                // Converts the timestamp to the server process's local time and formats it with
                // "g", the current culture's short date plus short time.
                table.AddContent(9, run.ExecutedAt.ToLocalTime().ToString("g"));
                table.CloseElement();
                table.OpenElement(10, "td");
                table.OpenComponent<StatusPill>(11);
                // A successful run gets the Success tone and any other the Danger tone; a null
                // ResultMessage becomes an empty label.
                table.AddComponentParameter(12, "Tone", run.Success ? StatusTone.Success : StatusTone.Danger);
                table.AddComponentParameter(13, "Label", run.ResultMessage ?? string.Empty);
                table.CloseComponent();
                table.CloseElement();
                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Filled primary button whose click opens a fresh form through Add.
    /// </summary>
    private RenderFragment RenderAddButton() => builder =>
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.Add);
        builder.AddComponentParameter(5, "ChildContent", TextOf(L["Add"]));
        builder.CloseComponent();
    };

    /// <summary>
    /// Four header cells whose order must match the four cells RenderRow emits per workflow.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddComponentParameter(1, "ChildContent", TextOf(L["Name"]));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(2);
        builder.AddComponentParameter(3, "ChildContent", TextOf(L["TriggerEvent"]));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(4);
        builder.AddComponentParameter(5, "ChildContent", TextOf(L["IsActive"]));
        builder.CloseComponent();

        builder.OpenComponent<MudTh>(6);
        builder.AddComponentParameter(7, "ChildContent", TextOf(L["Actions"]));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one table row per workflow; DataLabel gives each cell its column caption alongside
    /// the header cell.
    /// </summary>
    private RenderFragment RenderRow(AutomatedWorkflowDto context) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", (string)L["Name"]);
        builder.AddComponentParameter(2, "ChildContent", TextOf(context.Name));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(3);
        builder.AddComponentParameter(4, "DataLabel", (string)L["TriggerEvent"]);
        builder.AddComponentParameter(5, "ChildContent", TextOf(TriggerLabel(context.TriggerEvent)));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(6);
        builder.AddComponentParameter(7, "DataLabel", (string)L["IsActive"]);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(cell =>
        {
            // A read-only checkbox shows IsActive without letting the list toggle it; changes go
            // only through the edit form.
            cell.OpenComponent<MudCheckBox<bool>>(0);
            cell.AddComponentParameter(1, "Value", context.IsActive);
            cell.AddComponentParameter(2, "ReadOnly", true);
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTd>(9);
        builder.AddComponentParameter(10, "DataLabel", (string)L["Actions"]);
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
            cell.AddComponentParameter(2, "Size", Size.Small);
            // Passes the row object itself; Edit copies it, so form changes never touch this row
            // until Save reloads the list.
            cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
            cell.AddComponentParameter(4, "aria-label", L["Edit"]);
            cell.AddComponentParameter(5, "title", L["Edit"]);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(6);
            cell.AddComponentParameter(7, "Icon", Icons.Material.Filled.Delete);
            cell.AddComponentParameter(8, "Size", Size.Small);
            cell.AddComponentParameter(9, "Color", Color.Error);
            // Only the Id is passed; Delete looks the name up again in _items for the confirmation
            // text.
            cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(context.Id)));
            cell.AddComponentParameter(11, "aria-label", L["Delete"]);
            cell.AddComponentParameter(12, "title", L["Delete"]);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    };

    protected override async Task OnInitializedAsync() =>
        await Load();

    /// <summary>
    /// If the result is not Valid, _items keeps its previous contents and no message is shown; a
    /// valid result with a null Response yields an empty list.
    /// </summary>
    private async Task Load()
    {
        _isLoading = true;
        var result = await WorkflowService.GetWorkflowsAsync();
        if (result.Valid)
            _items = result.Response?.ToList() ?? [];

        _isLoading = false;
    }

    /// <summary>
    /// Human-readable label for a trigger event.
    /// </summary>
    private string TriggerLabel(string trigger) =>
        WorkflowTriggers.All.Contains(trigger) ? L[$"WorkflowTrigger.{trigger}"] : trigger ?? string.Empty;

    /// <summary>
    /// Starts a new workflow with trigger "VisitCompleted" and active on, plus one blank action so
    /// the form opens with an action panel. It also clears runs left over from an earlier edit.
    /// </summary>
    private void Add()
    {
        _editing = new AutomatedWorkflowDto { TriggerEvent = "VisitCompleted", IsActive = true };
        _actions = [new WorkflowActionDto()];
        _runs = [];
        _showForm = true;
    }

    /// <summary>
    /// Copies every field, including ConditionsJson, which the form never shows, so an update sends
    /// it back unchanged. The form is shown before the logs are awaited, so it appears at once and
    /// the runs fill in when the call returns.
    /// </summary>
    private async Task Edit(AutomatedWorkflowDto item)
    {
        _editing = new AutomatedWorkflowDto
        {
            Id = item.Id,
            Name = item.Name,
            TriggerEvent = item.TriggerEvent,
            IsActive = item.IsActive,
            ConditionsJson = item.ConditionsJson,
            ActionsJson = item.ActionsJson,
            DelayMinutes = item.DelayMinutes,
            Description = item.Description
        };
        // Parses the stored ActionsJson into fresh working objects, so editing them leaves
        // item.ActionsJson untouched.
        _actions = WorkflowActionDto.Parse(item.ActionsJson);
        _showForm = true;

        var logs = await WorkflowService.GetExecutionLogsAsync(item.Id);
        // Keeps the first ten logs in the order returned; an invalid result or a null Response
        // leaves the runs list empty.
        _runs = logs.Valid ? logs.Response?.Take(10).ToList() ?? [] : [];
    }

    /// <summary>
    /// Discards the copy and hides the form; nothing else needs undoing because all edits went to
    /// the copy.
    /// </summary>
    private void Cancel()
    {
        _editing = null;
        _showForm = false;
    }

    /// <summary>
    /// Returns at once when no form is open, since the button can only fire with _editing set.
    /// </summary>
    private async Task Save()
    {
        if (_editing is null)
            return;

        // Keeps a message action only if Message has non-blank text, and any other action only if
        // TaskTitle does. For example, a "SendMessage" action with message "  " and a task titled
        // "Call" leave one action to save. Dropped actions stay in _actions, so the form still
        // shows them.
        var actions = _actions
            .Where(a => a.Type == "SendMessage"
                ? !string.IsNullOrWhiteSpace(a.Message)
                : !string.IsNullOrWhiteSpace(a.TaskTitle))
            .ToList();
        // With no usable action, nothing is sent; a warning appears and the form stays open.
        if (actions.Count == 0)
        {
            Snackbar.Add(L["WorkflowNeedsAction"], Severity.Warning);
            return;
        }

        // Only the filtered actions are serialized, replacing whatever ActionsJson the copy
        // carried from Edit.
        _editing.ActionsJson = WorkflowActionDto.Serialize(actions);

        // An empty Guid marks a workflow that has not been stored yet, such as one from Add, which
        // sets no Id, so it goes to create and any other Id goes to update.
        var result = _editing.Id == Guid.Empty
            ? await WorkflowService.CreateWorkflowAsync(_editing)
            : await WorkflowService.UpdateWorkflowAsync(_editing.Id, _editing);

        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            // Reloads the full list instead of patching _items, so the table shows what the
            // service now holds, including any Id it assigned on create.
            await Load();
        }
        else
        {
            // On failure the form stays open with the user's edits, and the service's error text
            // is shown.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Asks for confirmation, then calls the service and updates the list only when the delete
    /// reports success.
    /// </summary>
    private async Task Delete(Guid id)
    {
        // The name shown in the dialog is looked up in _items and is null when no row has that Id;
        // declining returns before any service call.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.Name))
            return;

        var result = await WorkflowService.DeleteWorkflowAsync(id);
        if (result.Valid)
        {
            // Removes the row locally instead of calling Load, so the table updates without
            // another fetch.
            _items.RemoveAll(x => x.Id == id);
            Snackbar.Add(L["Deleted"], Severity.Success);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
