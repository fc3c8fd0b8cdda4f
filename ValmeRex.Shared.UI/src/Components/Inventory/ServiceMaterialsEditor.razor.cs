/*
 * Renders a card listing the materials a service consumes, with one row per material (an item
 * selector, a quantity field and a remove button), followed by buttons to add a row and to save.
 * Each time parameters are set, it loads the active inventory items if it has none yet, then loads
 * the material rows for the current ServiceId, discarding a response that arrives after ServiceId
 * has changed. Edits change the row objects and the _rows list in memory only. Nothing is sent
 * until Save, which submits the whole list and replaces it with the rows the service returns.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.Inventory;

/// <summary>
/// Editor for the materials a clinic service consumes when delivered.
/// </summary>
public class ServiceMaterialsEditor : ComponentBase
{
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IInventoryService InventoryService { get; set; } = null!;
    [Inject] private IServiceMaterialService MaterialService { get; set; } = null!;

    [Parameter, EditorRequired] public Guid ServiceId { get; set; }

    /// <summary>
    /// Active inventory items, sorted by name. They are fetched only while this list is empty, so
    /// they are kept across ServiceId changes and fetched again whenever the last load found none.
    /// </summary>
    private List<InventoryItemDto> _items = new();
    private List<ServiceMaterialDto> _rows = new();
    /// <summary>
    /// The ServiceId the current rows were requested for. It starts as Guid.Empty, so a ServiceId
    /// of Guid.Empty never triggers a load.
    /// </summary>
    private Guid _loadedFor;

    /// <summary>
    /// The render tree is built by hand with fixed sequence numbers. The row loop emits the same
    /// numbers for every row, and Blazor's diff matches those rows by their position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Class", "mt-3");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(3);
            card.AddAttribute(4, "ChildContent", (RenderFragment)BuildCardContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildCardContent(RenderTreeBuilder content)
    {
        content.OpenComponent<MudText>(5);
        content.AddComponentParameter(6, "Typo", Typo.h6);
        content.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, L["MaterialsUsed"].Value)));
        content.CloseComponent();
        content.AddMarkupContent(9, "\r\n        ");

        content.OpenComponent<MudText>(10);
        content.AddComponentParameter(11, "Typo", Typo.caption);
        content.AddComponentParameter(12, "Class", "d-block mb-2");
        content.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, L["MaterialsUsedHint"].Value)));
        content.CloseComponent();

        // Rows are rendered before the empty-items check, so loaded rows still appear when there
        // are no active items; only the add and save buttons are hidden.
        foreach (var row in _rows)
        {
            content.OpenComponent<MudStack>(15);
            content.AddComponentParameter(16, "Row", true);
            content.AddComponentParameter(17, "Spacing", 1);
            content.AddComponentParameter(18, "AlignItems", (AlignItems?)AlignItems.Center);
            content.AddComponentParameter(19, "Class", "mb-1");
            content.AddAttribute(20, "ChildContent", (RenderFragment)(stack => BuildMaterialRow(stack, row)));
            content.CloseComponent();
        }

        // Returning here hides both buttons. This means Save cannot run with no items, and the add
        // handler's _items[0] always has an element to read.
        if (_items.Count == 0)
        {
            content.OpenComponent<MudText>(51);
            content.AddComponentParameter(52, "Typo", Typo.body2);
            content.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddContent(54, L["NoInventoryItemsYet"].Value)));
            content.CloseComponent();
            return;
        }

        content.OpenComponent<MudStack>(55);
        content.AddComponentParameter(56, "Row", true);
        content.AddComponentParameter(57, "Spacing", 2);
        content.AddComponentParameter(58, "Class", "mt-2");
        content.AddAttribute(59, "ChildContent", (RenderFragment)BuildButtons);
        content.CloseComponent();
    }

    private void BuildMaterialRow(RenderTreeBuilder stack, ServiceMaterialDto row)
    {
        stack.OpenComponent<MudSelect<Guid>>(21);
        stack.AddComponentParameter(22, "Label", L["Item"].Value);
        stack.AddComponentParameter(23, "Variant", Variant.Outlined);
        stack.AddComponentParameter(24, "Margin", Margin.Dense);
        stack.AddComponentParameter(25, "Style", "flex: 1");
        // If a row's item is not among the active items, for example because it has been
        // deactivated, no option matches its value.
        stack.AddComponentParameter(26, "Value", row.InventoryItemId);
        stack.AddComponentParameter(27, "ValueChanged",
            EventCallback.Factory.Create<Guid>(this, value => { row.InventoryItemId = value; }));
        stack.AddAttribute(28, "ChildContent", (RenderFragment)(select =>
        {
            foreach (var item in _items)
            {
                select.OpenComponent<MudSelectItem<Guid>>(29);
                select.AddComponentParameter(30, "Value", item.Id);
                select.AddAttribute(31, "ChildContent", (RenderFragment)(option =>
                {
                    option.AddContent(32, item.Name);
                    option.AddContent(33, " ");
                    option.AddContent(34, string.IsNullOrEmpty(item.Unit) ? "" : "(" + item.Unit + ")");
                }));
                select.CloseComponent();
            }
        }));
        stack.CloseComponent();
        stack.AddMarkupContent(35, "\r\n                ");

        stack.OpenComponent<MudNumericField<decimal>>(36);
        stack.AddComponentParameter(37, "Label", L["Quantity"].Value);
        stack.AddComponentParameter(38, "Min", 0m);
        stack.AddComponentParameter(39, "HideSpinButtons", true);
        stack.AddComponentParameter(40, "Variant", Variant.Outlined);
        stack.AddComponentParameter(41, "Margin", Margin.Dense);
        stack.AddComponentParameter(42, "Style", "max-width: 100px");
        stack.AddComponentParameter(43, "Value", row.Quantity);
        stack.AddComponentParameter(44, "ValueChanged",
            EventCallback.Factory.Create<decimal>(this, value => { row.Quantity = value; }));
        stack.CloseComponent();
        stack.AddMarkupContent(45, "\r\n                ");

        stack.OpenComponent<MudIconButton>(46);
        stack.AddComponentParameter(47, "Size", Size.Small);
        stack.AddComponentParameter(48, "Icon", Icons.Material.Filled.Close);
        stack.AddComponentParameter(49, "aria-label", L["Delete"]);
        stack.AddComponentParameter(50, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => { _rows.Remove(row); }));
        stack.CloseComponent();
    }

    private void BuildButtons(RenderTreeBuilder buttons)
    {
        buttons.OpenComponent<MudButton>(60);
        buttons.AddComponentParameter(61, "Size", Size.Small);
        buttons.AddComponentParameter(62, "Variant", Variant.Text);
        buttons.AddComponentParameter(63, "StartIcon", Icons.Material.Filled.Add);
        buttons.AddComponentParameter(64, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // A new row starts with the alphabetically first active item and a quantity of 1.
                _rows.Add(new ServiceMaterialDto { InventoryItemId = _items[0].Id, Quantity = 1m });
            }));
        buttons.AddAttribute(65, "ChildContent", (RenderFragment)(text => text.AddContent(66, L["AddMaterial"].Value)));
        buttons.CloseComponent();
        buttons.AddMarkupContent(67, "\r\n                ");

        buttons.OpenComponent<MudButton>(68);
        buttons.AddComponentParameter(69, "Size", Size.Small);
        buttons.AddComponentParameter(70, "Variant", Variant.Filled);
        buttons.AddComponentParameter(71, "Color", Color.Primary);
        buttons.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        buttons.AddAttribute(73, "ChildContent", (RenderFragment)(text => text.AddContent(74, L["Save"].Value)));
        buttons.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Skips reloading when ServiceId is unchanged, so re-renders from the parent do not wipe
        // out unsaved edits.
        if (_loadedFor == ServiceId) { return; }
        var requested = ServiceId;
        _loadedFor = requested;
        if (_items.Count == 0)
        {
            var all = await InventoryService.GetAllItemsAsync();
            _items = all.Where(i => i.IsActive).OrderBy(i => i.Name).ToList();
        }
        var materials = await MaterialService.GetMaterialsAsync(requested);
        if (_loadedFor != requested) { return; }
        // A missing response body yields an empty list rather than null, so the row loop can
        // always iterate.
        _rows = materials.Response ?? new();
    }

    private async Task Save()
    {
        var result = await MaterialService.SaveMaterialsAsync(ServiceId, _rows);
        // On failure, the unsaved rows are kept so the user can correct them, and the service's
        // error message is shown.
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }
        // Replaces the edited rows with the list the service returns, or with an empty list if it
        // returns none.
        _rows = result.Response ?? new();
        Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
    }
}
