/*
 * Renders a service-order page in C# with no markup file: a header, an optional edit form and a
 * paged table of orders. The list loads on initialization and again after every successful save or
 * delete. Add and Edit set _editing and _showForm, and together these make BuildRenderTree show
 * the form. The form's inputs write straight into _editing, and Save sends it to create or update
 * depending on whether its Id is Guid.Empty. Outcomes appear in the snackbar, and deletion waits
 * for a confirmation dialog.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Patient;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Microsoft.AspNetCore.Authorization;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Administration;

/// <summary>
/// Only authenticated users reach this page under ASP.NET Core authorization, and it is routed at
/// /service-orders.
/// </summary>
[Authorize]
[Route("/service-orders")]
public class ServiceOrders : ComponentBase
{
    /// <summary>
    /// SVG path markup passed to MudBlazor icon parameters. EmptyIcon goes to the table's empty
    /// state, and the others go to the add, edit and delete buttons.
    /// </summary>
    private const string EmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7 15h7v2H7zm0-4h10v2H7zm0-4h10v2H7zm12-4h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-.14 0-.27.01-.4.04-.39.08-.74.28-1.01.55-.18.18-.33.4-.43.64-.1.23-.16.49-.16.77v14c0 .27.06.54.16.78s.25.45.43.64c.27.27.62.47 1.01.55.13.02.26.03.4.03h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7-.25c.41 0 .75.34.75.75s-.34.75-.75.75-.75-.34-.75-.75.34-.75.75-.75zM19 19H5V5h14v14z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Localized in RenderHeader. Their order must match the order of the AddCell calls in
    /// RenderRow, or each header will sit over the wrong column.
    /// </summary>
    private static readonly string[] HeaderKeys = { "OrderNumber", "Patient", "Category", "Priority", "Status", "Date", "Actions" };

    [Inject] private IServiceOrderService Service { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    /// <summary>
    /// Replaced as a whole by Load rather than changed in place. It starts empty so the table can
    /// render before the first fetch completes.
    /// </summary>
    private List<ServiceOrderDto> _items = new();
    /// <summary>
    /// The order the form writes into. Add and Edit each assign a new object, and Cancel clears it.
    /// </summary>
    private ServiceOrderDto? _editing;
    private bool _isLoading;
    /// <summary>
    /// The form renders only while this is true and _editing is not null.
    /// </summary>
    private bool _showForm;

    /// <summary>
    /// Each sequence number is a fixed literal per call site, so Blazor's diffing can match frames
    /// between renders. The form, when shown, sits between the header and the table.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["ServiceOrders"]);
        builder.CloseComponent();

        if (_showForm && _editing is not null)
        {
            // Receives the edited object as Key. Because Add and Edit each assign a fresh object,
            // the key changes whenever the form opens for another order.
            builder.OpenComponent<RevealOnChange>(2);
            builder.AddComponentParameter(3, "Key", _editing);
            builder.AddComponentParameter(4, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(5);
            builder.AddComponentParameter(6, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(7, "Elevation", 2);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<ServiceOrderDto>>(9);
        builder.AddComponentParameter(10, "Items", (IEnumerable<ServiceOrderDto>)_items);
        builder.AddComponentParameter(11, "Loading", _isLoading);
        builder.AddComponentParameter(12, "ShowSearch", false);
        builder.AddComponentParameter(13, "CountLabel", (string)L["ServiceOrders"]);
        builder.AddComponentParameter(14, "EmptyTitle", (string)L["NoRecordsFound"]);
        builder.AddComponentParameter(15, "EmptyIcon", EmptyIcon);
        builder.AddComponentParameter(16, "PageSizeOptions", new[] { 10, 25, 50 });
        // RenderAddButton is used both here and as EmptyAction, so Add stays reachable when the
        // list is empty.
        builder.AddAttribute(17, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(18, "HeaderContent", (RenderFragment)RenderHeader);
        // DataTable needs a RenderFragment<ServiceOrderDto>. For each order it returns a fragment
        // that calls RenderRow with that row's builder.
        builder.AddAttribute(19, "RowTemplate", (RenderFragment<ServiceOrderDto>)(order => row => RenderRow(row, order)));
        builder.AddAttribute(20, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays the fields out in a MudGrid, with one AddGridItem call per field. The patient picker is
    /// added only for a new order.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            // _editing is read when a setter runs, not when it is captured. Each field therefore
            // writes into whichever order is being edited at that moment.
            // A new order takes its patient from the picker; an update keeps the stored one.
            if (_editing!.Id == Guid.Empty)
                AddGridItem(grid, 6, field =>
                {
                    // Only the change callback is passed, so the picker gets no current value from
                    // this form.
                    field.OpenComponent<PatientPicker>(0);
                    field.AddComponentParameter(1, "PatientIdChanged", EventCallback.Factory.Create<Guid>(this, id => { _editing!.PatientId = id; }));
                    field.CloseComponent();
                });
            AddGridItem(grid, 6, field => AddTextField(field, L["OrderNumber"], _editing!.OrderNumber, v => _editing!.OrderNumber = v));
            AddGridItem(grid, 6, field => AddEnumSelect(field, L["Category"], _editing!.Category, v => _editing!.Category = v));
            AddGridItem(grid, 6, field => AddEnumSelect(field, L["Priority"], _editing!.Priority, v => _editing!.Priority = v));
            AddGridItem(grid, 6, field => AddTextField(field, L["OrderCode"], _editing!.OrderCode, v => _editing!.OrderCode = v));
            AddGridItem(grid, null, field => AddTextField(field, L["Description"], _editing!.OrderDescription, v => _editing!.OrderDescription = v));
            // The trailing 2 gives the notes field two lines.
            AddGridItem(grid, null, field => AddTextField(field, L["ClinicalNotes"], _editing!.ClinicalNotes, v => _editing!.ClinicalNotes = v, 2));
            AddGridItem(grid, null, RenderFormButtons);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Creating the callbacks with this as receiver makes the component re-render after Save or
    /// Cancel completes.
    /// </summary>
    private void RenderFormButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(4, "Class", "me-2");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, (string)L["Save"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(7);
        builder.AddComponentParameter(8, "Variant", Variant.Text);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, (string)L["Cancel"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Every item spans all 12 grid columns on extra-small screens. When sm is given, it sets the
    /// span from small screens up. For example, sm 6 puts two fields side by side, while null keeps
    /// the item full width at every size.
    /// </summary>
    private void AddGridItem(RenderTreeBuilder builder, int? sm, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (sm.HasValue)
            builder.AddComponentParameter(2, "sm", sm.Value);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Value is read from _editing on each render, so the field shows whatever the setter last
    /// stored. Lines is set only when given; otherwise the component default applies.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, string label, string? value, Action<string> setter, int? lines = null)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        if (lines.HasValue)
            builder.AddComponentParameter(3, "Lines", lines.Value);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lists one option per value of TEnum, in the order Enum.GetValues returns them. Each label is
    /// localized by the member's name, so a member named Stat is looked up under the key "Stat".
    /// Reusing sequence numbers 6 to 9 inside the loop is allowed because each iteration emits the
    /// same frame shape.
    /// </summary>
    private void AddEnumSelect<TEnum>(RenderTreeBuilder builder, string label, TEnum value, Action<TEnum> setter) where TEnum : struct, Enum
    {
        builder.OpenComponent<MudSelect<TEnum>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<TEnum>(this, setter));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var option in Enum.GetValues<TEnum>())
            {
                items.OpenComponent<MudSelectItem<TEnum>>(6);
                items.AddComponentParameter(7, "Value", option);
                items.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, (string)L[option.ToString()])));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens a blank form through Add and shows the AddIcon markup before the localized label.
    /// </summary>
    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddComponentParameter(4, "StartIcon", AddIcon);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, (string)L["Add"])));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one localized MudTh per entry of HeaderKeys, in array order.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        foreach (var key in HeaderKeys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(2, (string)L[key])));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Emits the cells in the same order as HeaderKeys. Each AddCell also passes that key as the
    /// cell's data label.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, ServiceOrderDto order)
    {
        AddCell(builder, "OrderNumber", cell => cell.AddContent(0, order.OrderNumber));
        AddCell(builder, "Patient", cell => cell.AddContent(0, order.PatientName));
        AddCell(builder, "Category", cell => cell.AddContent(0, (string)L[order.Category.ToString()]));
        AddCell(builder, "Priority", cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            // A Stat priority shows in the danger tone; every other priority shows as neutral.
            cell.AddComponentParameter(1, "Tone", order.Priority == ServiceOrderPriority.Stat ? StatusTone.Danger : StatusTone.Neutral);
            cell.AddComponentParameter(2, "Label", (string)L[order.Priority.ToString()]);
            cell.CloseComponent();
        });
        AddCell(builder, "Status", cell => cell.AddContent(0, (string)L[order.Status.ToString()]));
        // ToShortDateString formats with the current culture, so the same date can read
        // differently per user.
        AddCell(builder, "Date", cell => cell.AddContent(0, order.OrderDate.ToShortDateString()));
        AddCell(builder, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "Icon", EditIcon);
            cell.AddComponentParameter(2, "Size", Size.Small);
            // Each lambda captures its own row's order, so the button edits or deletes that row
            // and not the last one rendered.
            cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(order)));
            cell.AddComponentParameter(4, "aria-label", (string)L["Edit"]);
            cell.AddComponentParameter(5, "title", (string)L["Edit"]);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(6);
            cell.AddComponentParameter(7, "Icon", DeleteIcon);
            cell.AddComponentParameter(8, "Size", Size.Small);
            cell.AddComponentParameter(9, "Color", Color.Error);
            cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(order.Id)));
            cell.AddComponentParameter(11, "aria-label", (string)L["Delete"]);
            cell.AddComponentParameter(12, "title", (string)L["Delete"]);
            cell.CloseComponent();
        });
    }

    /// <summary>
    /// Wraps content in a MudTd whose DataLabel is the localized column name, matching the header
    /// key.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", (string)L[labelKey]);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once the awaited load yields, so the table can show its loading state during
    /// the first fetch.
    /// </summary>
    protected override async Task OnInitializedAsync() => await Load();

    /// <summary>
    /// Sets _isLoading around the service call. If the result is invalid or has no response, _items
    /// keeps its previous contents and no error is shown.
    /// </summary>
    private async Task Load()
    {
        _isLoading = true;
        // Passes Guid.Empty instead of a specific patient id.
        var result = await Service.GetPatientOrdersAsync(Guid.Empty);
        if (result.Valid && result.Response != null)
            _items = result.Response.ToList();
        _isLoading = false;
    }

    private void Add()
    {
        // The new order's Id is left unset. Save relies on an Empty Id to choose create rather
        // than update.
        // The signed-in user's employee requests the order.
        _editing = new ServiceOrderDto { OrderDate = DateTime.UtcNow, RequestedByEmployeeId = Session.CurrentUser?.EmployeeId ?? Guid.Empty };
        _showForm = true;
    }

    private void Edit(ServiceOrderDto item)
    {
        // The form binds to a copy of the listed order, so the row keeps its stored values while
        // typing. Cancel only hides the form, and the list is replaced only by a later Load.
        _editing = JsonSerializer.Deserialize<ServiceOrderDto>(JsonSerializer.Serialize(item)) ?? item;
        _showForm = true;
    }

    /// <summary>
    /// Drops the edited object. An edited copy is discarded with its changes, and a new unsaved
    /// order is simply lost.
    /// </summary>
    private void Cancel()
    {
        _showForm = false;
        _editing = null;
    }

    private async Task Save()
    {
        // Guards against Save firing with no form open.
        if (_editing is null) return;
        OperationResult<ServiceOrderDto> result;
        if (_editing.Id == Guid.Empty)
            result = await Service.CreateOrderAsync(_editing);
        else
            result = await Service.UpdateOrderAsync(_editing.Id, _editing);

        // On failure, the form stays open with the entered values so the user can correct them and
        // save again.
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            _showForm = false;
            // Reloads so the table shows the stored state of the order after the create or update.
            await Load();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Delete(Guid id)
    {
        // Looks up the order number from the current list to name the record in the dialog. If the
        // id is not listed, null is passed. Declining the dialog returns without calling the
        // service.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, _items.FirstOrDefault(x => x.Id == id)?.OrderNumber))
            return;
        var result = await Service.DeleteOrderAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            // Reloads after a successful delete so the removed row leaves the table; a failed
            // delete leaves the list as it was.
            await Load();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
