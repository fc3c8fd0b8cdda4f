/*
 * Builds the purchase requisition page's markup in code instead of Razor: a page header, then a
 * card holding an optional edit form above a data table. The render helpers read state kept by the
 * other half of this partial class (_items, _isLoading, _showForm, _editing) and wire buttons to
 * its Add, Edit, Save, Cancel and Delete handlers. Each helper wraps its output in a region or
 * component so its frames can be numbered from zero, and every label goes through the localizer L
 * by key.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Inventory;

[Authorize]
public partial class PurchaseApprovals
{
    /// <summary>
    /// SVG path markup passed as strings to MudBlazor icon parameters: EmptyIcon for the table's
    /// empty state, AddIcon for the add button, and the last two for each row's action buttons.
    /// </summary>
    private const string EmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.55 13c.75 0 1.41-.41 1.75-1.03l3.58-6.49c.37-.66-.11-1.48-.87-1.48H5.21l-.94-2H1v2h2l3.6 7.59-1.35 2.44C4.52 15.37 5.48 17 7 17h12v-2H7l1.1-2h7.45zM6.16 6h12.15l-2.76 5H8.53L6.16 6zM7 18c-1.1 0-1.99.9-1.99 2S5.9 22 7 22s2-.9 2-2-.9-2-2-2zm10 0c-1.1 0-1.99.9-1.99 2s.89 2 1.99 2 2-.9 2-2-.9-2-2-2z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Localization keys for the column headings, in the same order RenderRow emits its cells.
    /// Adding a column means adding a key here and a cell there at the same position; otherwise
    /// headings and cells drift apart.
    /// </summary>
    private static readonly string[] HeaderKeys =
    {
        "RequisitionNumber", "Department", "RequestedBy", "EstimatedTotal", "Status", "Actions"
    };

    /// <summary>
    /// Fixed sequence numbers let Blazor's diffing match the header and card across renders, while
    /// RenderContent supplies the card's inner content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", L["PurchaseApprovals"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)RenderContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // The form renders only while both flags hold. After a successful save _showForm is false,
        // so the form hides even if _editing still holds the saved instance.
        if (_showForm && _editing is not null)
        {
            // Regions 0 and 1 give the form and the table separate sequence spaces. The table
            // keeps sequence 1 whether or not the form is present, so it is diffed as the same
            // subtree.
            builder.OpenRegion(0);
            RenderForm(builder, _editing);
            builder.CloseRegion();
        }

        builder.OpenRegion(1);
        RenderTable(builder);
        builder.CloseRegion();
    }

    private void RenderForm(RenderTreeBuilder builder, PurchaseRequisitionDto editing)
    {
        // Receives the edited instance as its Key. Add and Edit each assign a new instance, so the
        // key changes whenever the form opens for another record.
        builder.OpenComponent<RevealOnChange>(0);
        builder.AddComponentParameter(1, "Key", editing);
        builder.AddComponentParameter(2, "WhenShown", true);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(3);
        builder.AddComponentParameter(4, "Class", "pa-4 mb-4");
        builder.AddComponentParameter(5, "Elevation", 2);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(0);
            paper.AddAttribute(1, "ChildContent", (RenderFragment)(grid => RenderFields(grid, editing)));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderFields(RenderTreeBuilder grid, PurchaseRequisitionDto editing)
    {
        // Every field writes straight into editing through its ValueChanged callback. The
        // callbacks use this as receiver, so the page re-renders after each change and the bound
        // Value shows the new input.
        RenderItem(grid, 0, 6, field =>
        {
            field.OpenComponent<MudTextField<string>>(0);
            field.AddComponentParameter(1, "AutoFocus", true);
            field.AddComponentParameter(2, "Variant", Variant.Outlined);
            field.AddComponentParameter(3, "Label", L["RequisitionNumber"].Value);
            field.AddComponentParameter(4, "Required", true);
            field.AddComponentParameter(5, "RequiredError", L["Required"].Value);
            field.AddComponentParameter(6, "Value", editing.RequisitionNumber);
            field.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.RequisitionNumber = value));
            field.CloseComponent();
        });

        RenderItem(grid, 1, 6, field =>
            RenderTextField(field, L["Department"].Value, editing.Department, value => editing.Department = value, null));

        RenderItem(grid, 2, 6, field =>
        {
            field.OpenComponent<MudNumericField<decimal>>(0);
            field.AddComponentParameter(1, "Variant", Variant.Outlined);
            field.AddComponentParameter(2, "Label", L["EstimatedTotal"].Value);
            field.AddComponentParameter(3, "Format", "N2");
            field.AddComponentParameter(4, "Value", editing.EstimatedTotal);
            field.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => editing.EstimatedTotal = value));
            field.CloseComponent();
        });

        // A null sm keeps this item full width at every breakpoint. The last argument sets the
        // text area to 2 lines; Notes below gets 3.
        RenderItem(grid, 3, null, field =>
            RenderTextField(field, L["Justification"].Value, editing.Justification, value => editing.Justification = value, 2));

        RenderItem(grid, 4, null, field =>
            RenderTextField(field, L["Notes"].Value, editing.Notes, value => editing.Notes = value, 3));

        RenderItem(grid, 5, null, actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "Variant", Variant.Filled);
            actions.AddComponentParameter(2, "Color", Color.Primary);
            actions.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            actions.AddComponentParameter(4, "Class", "me-2");
            actions.AddAttribute(5, "ChildContent", Text(L["Save"]));
            actions.CloseComponent();

            actions.AddContent(6, " ");

            actions.OpenComponent<MudButton>(7);
            actions.AddComponentParameter(8, "Variant", Variant.Text);
            actions.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(10, "ChildContent", Text(L["Cancel"]));
            actions.CloseComponent();
        });
    }

    private void RenderTextField(RenderTreeBuilder builder, string label, string? value, Action<string> setValue, int? lines)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        if (lines is not null)
        {
            builder.AddComponentParameter(3, "Lines", lines.Value);
        }
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    }

    /// <summary>
    /// Puts the content in a MudItem inside its own region, so callers pass sequence 0 to 5 while
    /// the fragment still numbers from 0. xs 12 is full width on the narrowest screens. With sm 6,
    /// RequisitionNumber and Department share a row from the sm breakpoint up, and EstimatedTotal
    /// takes half of the next row.
    /// </summary>
    private static void RenderItem(RenderTreeBuilder builder, int sequence, int? sm, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (sm is not null)
        {
            builder.AddComponentParameter(2, "sm", sm.Value);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        // The table receives the current list and loading flag on each render, so a finished Load
        // appears once the page re-renders. Search is off, and the same add button serves as both
        // the toolbar action and the empty-state action.
        builder.OpenComponent<DataTable<PurchaseRequisitionDto>>(0);
        builder.AddComponentParameter(1, "Items", _items);
        builder.AddComponentParameter(2, "Loading", _isLoading);
        builder.AddComponentParameter(3, "ShowSearch", false);
        builder.AddComponentParameter(4, "CountLabel", L["PurchaseApprovals"].Value);
        builder.AddComponentParameter(5, "EmptyTitle", L["NoPurchaseRequisitionsFound"].Value);
        builder.AddComponentParameter(6, "EmptyIcon", EmptyIcon);
        builder.AddAttribute(7, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(8, "HeaderContent", (RenderFragment)RenderHeader);
        // The outer lambda receives a requisition from the table; the inner one writes that item's
        // cells into the row's builder.
        builder.AddAttribute(9, "RowTemplate", (RenderFragment<PurchaseRequisitionDto>)(item => row => RenderRow(row, item)));
        builder.AddAttribute(10, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddComponentParameter(4, "StartIcon", AddIcon);
        builder.AddAttribute(5, "ChildContent", Text(L["Add"]));
        builder.CloseComponent();
    }

    /// <summary>
    /// Reuses sequence numbers 0 and 1 on every loop pass, which Blazor accepts for frames emitted
    /// in a loop. The result is one localized MudTh per key.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        foreach (var key in HeaderKeys)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", Text(L[key]));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Each cell's label key repeats the matching HeaderKeys entry, so MudTd's DataLabel carries
    /// the same localized text as the column heading.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, PurchaseRequisitionDto item)
    {
        RenderCell(builder, 0, "RequisitionNumber", Text(item.RequisitionNumber));
        RenderCell(builder, 1, "Department", Text(item.Department));
        RenderCell(builder, 2, "RequestedBy", Text(item.RequestedByName));
        // Formatted with the current culture; for example, 1234.5 becomes 1,234.50 under en-US.
        RenderCell(builder, 3, "EstimatedTotal", Text(item.EstimatedTotal.ToString("N2")));
        RenderCell(builder, 4, "Status", cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            cell.AddComponentParameter(1, "Tone", ToneFor(item.Status));
            // The enum name is the localization key, so Approved looks up L["Approved"].
            cell.AddComponentParameter(2, "Label", L[item.Status.ToString()].Value);
            cell.CloseComponent();
        });
        RenderCell(builder, 5, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "aria-label", L["Edit"]);
            cell.AddComponentParameter(2, "title", L["Edit"]);
            cell.AddComponentParameter(3, "Icon", EditIcon);
            cell.AddComponentParameter(4, "Size", Size.Small);
            // The lambda captures this row's item, so Edit copies the clicked record. Delete below
            // receives only the Id and looks the record up again.
            cell.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(item)));
            cell.CloseComponent();

            cell.AddContent(6, " ");

            cell.OpenComponent<MudIconButton>(7);
            cell.AddComponentParameter(8, "aria-label", L["Delete"]);
            cell.AddComponentParameter(9, "title", L["Delete"]);
            cell.AddComponentParameter(10, "Icon", DeleteIcon);
            cell.AddComponentParameter(11, "Size", Size.Small);
            cell.AddComponentParameter(12, "Color", Color.Error);
            cell.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(item.Id)));
            cell.CloseComponent();
        });
    }

    private void RenderCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", L[labelKey].Value);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Approved maps to Success and Rejected to Danger; any other value falls through to Warning.
    /// </summary>
    private static StatusTone ToneFor(PurchaseRequisitionStatus status) => status switch
    {
        PurchaseRequisitionStatus.Approved => StatusTone.Success,
        PurchaseRequisitionStatus.Rejected => StatusTone.Danger,
        _ => StatusTone.Warning
    };

    /// <summary>
    /// Wraps a string as a fragment with a single text frame, used for captions, headings and plain
    /// cells.
    /// </summary>
    private static RenderFragment Text(string? value) => builder => builder.AddContent(0, value);
}
