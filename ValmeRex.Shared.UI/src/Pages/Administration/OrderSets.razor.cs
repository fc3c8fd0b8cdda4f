/*
 * An administration page that lists order sets in a data table and lets the user add, edit and
 * delete them through an inline form shown above the table. The render tree is built by hand:
 * BuildRenderTree places a PageHeader, the form panel when one is open, and a DataTable whose
 * toolbar, header, row and empty-state fragments come from BuildAddButton, BuildHeader and
 * BuildRow. The fields _items, _editing and _showForm hold the page state. Load fills _items on
 * initialization and again after each successful save or delete. Add or Edit fills _editing and
 * opens the form; Save and Cancel close it.
 */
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

[Authorize]
[Route("/order-sets")]
public class OrderSets : ComponentBase
{
    /// <summary>
    /// SVG path markup passed to the table as its EmptyIcon for the no-records state.
    /// </summary>
    private const string EmptyIconSvg = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7 15h7v2H7zm0-4h10v2H7zm0-4h10v2H7zm12-4h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-.14 0-.27.01-.4.04-.39.08-.74.28-1.01.55-.18.18-.33.4-.43.64-.1.23-.16.49-.16.77v14c0 .27.06.54.16.78s.25.45.43.64c.27.27.62.47 1.01.55.13.02.26.03.4.03h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7-.25c.41 0 .75.34.75.75s-.34.75-.75.75-.75-.34-.75-.75.34-.75.75-.75zM19 19H5V5h14v14z\"/>";

    [Inject] private IOrderSetService Service { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Replaced as a whole by Load, and only when the service answers valid with a non-null list,
    /// so a failed load leaves the previous rows in place.
    /// </summary>
    private List<OrderSetDto> _items = [];
    /// <summary>
    /// Null while no form is open. Otherwise it holds a new object with an empty Id for a create,
    /// or a copy of a row for an update; Save chooses between them by that Id.
    /// </summary>
    private OrderSetDto? _editing;
    private bool _isLoading = false;
    /// <summary>
    /// The form renders only when this is true and _editing is non-null.
    /// </summary>
    private bool _showForm = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["OrderSets"].Value);
        builder.CloseComponent();

        if (_showForm && _editing is not null)
        {
            // Each Add or Edit assigns a fresh object to _editing, so this Key differs every time
            // a form is opened.
            builder.OpenComponent<RevealOnChange>(2);
            builder.AddComponentParameter(3, "Key", _editing);
            builder.AddComponentParameter(4, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(5);
            builder.AddComponentParameter(6, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(7, "Elevation", 2);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildForm);
            builder.CloseComponent();
        }

        // Sequence numbers stay fixed whether or not the form branch ran, so when the form is
        // hidden, numbers 2–8 are skipped rather than reused. Blazor's diff matches frames by
        // these constant numbers.
        builder.OpenComponent<DataTable<OrderSetDto>>(9);
        builder.AddComponentParameter(10, "Items", _items);
        builder.AddComponentParameter(11, "Loading", _isLoading);
        builder.AddComponentParameter(12, "ShowSearch", false);
        builder.AddComponentParameter(13, "CountLabel", L["OrderSets"].Value);
        builder.AddComponentParameter(14, "EmptyTitle", L["NoRecordsFound"].Value);
        builder.AddComponentParameter(15, "EmptyIcon", EmptyIconSvg);
        builder.AddComponentParameter(16, "PageSizeOptions", new[] { 10, 25, 50 });
        // The same add button is used as a toolbar action and as the empty-state action.
        builder.AddAttribute(17, "ToolbarActions", (RenderFragment)BuildAddButton);
        builder.AddAttribute(18, "HeaderContent", (RenderFragment)BuildHeader);
        builder.AddAttribute(19, "RowTemplate", (RenderFragment<OrderSetDto>)BuildRow);
        builder.AddAttribute(20, "EmptyAction", (RenderFragment)BuildAddButton);
        builder.CloseComponent();
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            // Each setter writes straight into _editing. The null-forgiving operators rely on
            // BuildForm rendering only while BuildRenderTree has found _editing non-null. A width
            // of 6 puts two fields side by side from the small breakpoint up; null gives a
            // full-width row.
            BuildItem(grid, 0, 6, TextField("Name", _editing!.Name, v => _editing!.Name = v, autoFocus: true, required: true));
            BuildItem(grid, 1, 6, TextField("Specialty", _editing!.Specialty, v => _editing!.Specialty = v));
            BuildItem(grid, 2, 6, TextField("ConditionCode", _editing!.ConditionCode, v => _editing!.ConditionCode = v));
            BuildItem(grid, 3, 6, TextField("ConditionName", _editing!.ConditionName, v => _editing!.ConditionName = v));
            BuildItem(grid, 4, null, TextField("Description", _editing!.Description, v => _editing!.Description = v, lines: 2));
            BuildItem(grid, 5, null, check =>
            {
                check.OpenComponent<MudCheckBox<bool>>(0);
                check.AddComponentParameter(1, "Label", L["Active"].Value);
                check.AddComponentParameter(2, "Value", _editing!.IsActive);
                check.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => _editing!.IsActive = v));
                check.CloseComponent();
            });
            BuildItem(grid, 6, null, buttons =>
            {
                buttons.OpenComponent<MudButton>(0);
                buttons.AddComponentParameter(1, "Variant", Variant.Filled);
                buttons.AddComponentParameter(2, "Color", Color.Primary);
                buttons.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                buttons.AddComponentParameter(4, "Class", "me-2");
                buttons.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Save"].Value)));
                buttons.CloseComponent();

                buttons.OpenComponent<MudButton>(6);
                buttons.AddComponentParameter(7, "Variant", Variant.Text);
                buttons.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                buttons.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Cancel"].Value)));
                buttons.CloseComponent();
            });
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// OpenRegion gives each grid item its own sequence space, so the inner numbers 0–3 repeat
    /// across items without clashing. With sm 6, the item spans 12 of 12 columns on extra-small
    /// screens and 6 from small upward; without sm it spans all 12 at every width.
    /// </summary>
    private static void BuildItem(RenderTreeBuilder builder, int sequence, int? sm, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (sm.HasValue) builder.AddComponentParameter(2, "sm", sm.Value);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Returns a fragment instead of rendering directly, so BuildItem can place it. Optional
    /// parameters are added only when requested, which leaves gaps at sequence numbers 1 and 4–6.
    /// That is allowed because each number stays tied to one parameter. Creating the callback with
    /// this as receiver makes the page re-render after each value change.
    /// </summary>
    private RenderFragment TextField(string labelKey, string? value, Action<string> setValue, bool autoFocus = false, bool required = false, int? lines = null) => field =>
    {
        field.OpenComponent<MudTextField<string>>(0);
        if (autoFocus) field.AddComponentParameter(1, "AutoFocus", true);
        field.AddComponentParameter(2, "Variant", Variant.Outlined);
        field.AddComponentParameter(3, "Label", L[labelKey].Value);
        if (required)
        {
            field.AddComponentParameter(4, "Required", true);
            field.AddComponentParameter(5, "RequiredError", L["Required"].Value);
        }
        if (lines.HasValue) field.AddComponentParameter(6, "Lines", lines.Value);
        field.AddComponentParameter(7, "Value", value);
        field.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        field.CloseComponent();
    };

    private void BuildAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.Add);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Add"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// The column order here must match the cell order in BuildRow: Name, Specialty, ConditionName,
    /// Active, Items, Actions.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        BuildHeaderCell(builder, 0, "Name");
        BuildHeaderCell(builder, 1, "Specialty");
        BuildHeaderCell(builder, 2, "ConditionName");
        BuildHeaderCell(builder, 3, "Active");
        BuildHeaderCell(builder, 4, "Items");
        BuildHeaderCell(builder, 5, "Actions");
    }

    private void BuildHeaderCell(RenderTreeBuilder builder, int sequence, string labelKey)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, L[labelKey].Value)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each row's fragment captures its own OrderSetDto. The edit button hands Edit that object,
    /// and the delete button hands Delete only its Id.
    /// </summary>
    private RenderFragment BuildRow(OrderSetDto context) => builder =>
    {
        BuildCell(builder, 0, "Name", cell => cell.AddContent(0, context.Name));
        BuildCell(builder, 1, "Specialty", cell => cell.AddContent(0, context.Specialty));
        BuildCell(builder, 2, "ConditionName", cell => cell.AddContent(0, context.ConditionName));
        BuildCell(builder, 3, "Active", cell =>
        {
            cell.OpenComponent<MudCheckBox<bool>>(0);
            cell.AddComponentParameter(1, "Value", context.IsActive);
            cell.AddComponentParameter(2, "ReadOnly", true);
            cell.CloseComponent();
        });
        // The cast to object selects the AddContent overload that takes an object, so the integer
        // count is displayed as text.
        BuildCell(builder, 4, "Items", cell => cell.AddContent(0, (object)context.ItemCount));
        BuildCell(builder, 5, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
            cell.AddComponentParameter(2, "Size", Size.Small);
            cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
            cell.AddComponentParameter(4, "aria-label", L["Edit"]);
            cell.AddComponentParameter(5, "title", L["Edit"]);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(6);
            cell.AddComponentParameter(7, "Icon", Icons.Material.Filled.Delete);
            cell.AddComponentParameter(8, "Size", Size.Small);
            cell.AddComponentParameter(9, "Color", Color.Error);
            // Wrapping the call in Func<Task> makes the callback await the asynchronous Delete.
            cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => Delete(context.Id))));
            cell.AddComponentParameter(11, "aria-label", L["Delete"]);
            cell.AddComponentParameter(12, "title", L["Delete"]);
            cell.CloseComponent();
        });
    };

    /// <summary>
    /// DataLabel reuses the header's localization key, so each cell carries the same label as its
    /// column.
    /// </summary>
    private void BuildCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync() => await Load();

    /// <summary>
    /// The flag is set before the await so that any render during the service call shows the table
    /// as loading.
    /// </summary>
    private async Task Load()
    {
        _isLoading = true;
        var res = await Service.GetOrderSetsAsync();
        if (res.Valid && res.Response != null) _items = res.Response.ToList();
        _isLoading = false;
    }
    /// <summary>
    /// A new object keeps Id at Guid.Empty, which sends Save down the create path. New sets start
    /// active.
    /// </summary>
    private void Add() { _editing = new OrderSetDto { IsActive = true }; _showForm = true; }
    /// <summary>
    /// The form edits a copy, so the table row keeps its stored values until a save reloads the list.
    /// </summary>
    private void Edit(OrderSetDto item) { _editing = new OrderSetDto { Id = item.Id, Name = item.Name, Specialty = item.Specialty, ConditionCode = item.ConditionCode, ConditionName = item.ConditionName, Description = item.Description, IsActive = item.IsActive, ItemCount = item.ItemCount, Items = item.Items }; _showForm = true; }
    /// <summary>
    /// Edits lived only in _editing's object, so dropping it discards them without touching _items.
    /// </summary>
    private void Cancel() { _showForm = false; _editing = null; }

    /// <summary>
    /// Returns at once when no form is open. An empty Id creates a set; any other Id updates the
    /// set with that Id. On success the form is hidden and the list reloaded. On failure the form
    /// stays open with the entered values and shows the service's error message.
    /// </summary>
    private async Task Save()
    {
        if (_editing is null) return;
        var res = _editing.Id == Guid.Empty
            ? await Service.CreateOrderSetAsync(_editing)
            : await Service.UpdateOrderSetAsync(_editing.Id, _editing);
        if (res.Valid) { Snackbar.Add(L["Saved"], Severity.Success); _showForm = false; await Load(); }
        else Snackbar.Add(res.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // The confirmation is shown with the row's name from _items, or null if no loaded row has
        // that Id. Declining the confirmation returns without calling the service; a successful
        // delete reloads the list.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.Name)) return;
        var res = await Service.DeleteOrderSetAsync(id);
        if (res.Valid) { Snackbar.Add(L["Deleted"], Severity.Success); await Load(); }
        else Snackbar.Add(res.GetErrorMessage(), Severity.Error);
    }
}
