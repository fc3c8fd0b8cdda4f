/*
 * Renders a page for signed-in users that lists one patient's consent directives and edits them in
 * an inline form. The whole UI is built in code from MudBlazor components. The patient filter text
 * drives the data: Load parses it as a Guid, asks IConsentDirectiveService for that patient's
 * consents and replaces the table rows, and Save and Revoke call Load again after a successful
 * service call. Add and Edit put a new instance in _editing and set _showForm, and the form fields
 * write straight into that instance until Save sends it or Cancel drops it. Failed saves and
 * revokes are reported as error snackbars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Shared.UI.Components.Primitives;

namespace ValmeRex.Shared.UI.Pages.Documents;

[Authorize]
[Route("/consent-directives")]
public class ConsentDirectives : ComponentBase
{
    /// <summary>
    /// Markup for the icon the table shows when it has no rows; it is passed unchanged as the
    /// EmptyIcon parameter.
    /// </summary>
    private const string PolicyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><path d=\"M12,1L3,5v6c0,5.55,3.84,10.74,9,12c5.16-1.26,9-6.45,9-12V5L12,1z M19,11c0,1.85-0.51,3.65-1.38,5.21l-1.45-1.45 c1.29-1.94,1.07-4.58-0.64-6.29c-1.95-1.95-5.12-1.95-7.07,0c-1.95,1.950-1.95,5.12,0,7.07c1.71,1.71,4.35,1.92,6.29,0.64 l1.72,1.72c-1.19,1.42-2.73,2.51-4.47,3.04C7.98,19.69,5,15.52,5,11V6.3l7-3.11l7,3.11V11z M12,15c-1.66,0-3-1.34-3-3s1.34-3,3-3 s3,1.34,3,3S13.66,15,12,15z\"/></g></g>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IConsentDirectiveService Service { get; set; } = default!;

    /// <summary>
    /// Table rows, replaced as a whole by Load; empty until the first successful Load, since
    /// OnInitializedAsync fetches nothing.
    /// </summary>
    private List<ConsentDirectiveDto> _items = new();
    /// <summary>
    /// The instance the form edits, or null when no form is open; Save treats an Id of Guid.Empty
    /// as a new record.
    /// </summary>
    private ConsentDirectiveDto? _editing;
    /// <summary>
    /// Raw text of the patient filter box; it may hold any string and is parsed only in Load and
    /// Add.
    /// </summary>
    private string? _filterPatientId;
    private bool _isLoading;
    /// <summary>
    /// BuildRenderTree draws the form only when this is true and _editing is not null, so opening
    /// the form needs both set.
    /// </summary>
    private bool _showForm;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["ConsentDirectives"]);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(4);
            card.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                if (_showForm && _editing is not null)
                    RenderForm(content);
                // The table renders whether or not the form is open, so the list stays visible
                // below the form.
                RenderTable(content);
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RevealOnChange>(10);
        // Key is the _editing reference; Add and Edit each assign a new instance, so the key
        // differs every time the form is opened.
        builder.AddComponentParameter(11, "Key", (object?)_editing);
        builder.AddComponentParameter(12, "WhenShown", true);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(13);
        builder.AddComponentParameter(14, "Class", "pa-4 mb-4");
        builder.AddComponentParameter(15, "Elevation", 2);
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(17);
            paper.AddAttribute(18, "ChildContent", (RenderFragment)(grid =>
            {
                // AddGridItem uses sequence numbers from its argument up to three above it, so
                // items are spaced ten apart; the content lambda gets its own builder, so its
                // numbers restart at 0.
                AddGridItem(grid, 20, 6, item =>
                {
                    item.OpenComponent<MudSelect<ConsentDirectiveType>>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Outlined);
                    item.AddComponentParameter(2, "Label", (string)L["Type"]);
                    item.AddComponentParameter(3, "Value", _editing!.ConsentType);
                    item.AddComponentParameter(4, "ValueChanged",
                        EventCallback.Factory.Create<ConsentDirectiveType>(this, value => _editing!.ConsentType = value));
                    item.AddAttribute(5, "ChildContent", (RenderFragment)(options =>
                    {
                        // One option per enum value; the member's name is used as the localization
                        // key for its label.
                        foreach (var type in Enum.GetValues<ConsentDirectiveType>())
                        {
                            options.OpenComponent<MudSelectItem<ConsentDirectiveType>>(6);
                            options.AddComponentParameter(7, "Value", type);
                            options.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L[type.ToString()])));
                            options.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                });
                AddGridItem(grid, 30, 6, item =>
                    AddTextField(item, "Purpose", _editing!.Purpose, value => _editing!.Purpose = value));
                AddGridItem(grid, 40, 6, item =>
                    AddTextField(item, "Scope", _editing!.Scope, value => _editing!.Scope = value));
                AddGridItem(grid, 50, 6, item =>
                    AddTextField(item, "PolicyUri", _editing!.PolicyUri, value => _editing!.PolicyUri = value));
                // A null sm leaves Notes and the button row at full width on every screen size;
                // Notes also gets three lines.
                AddGridItem(grid, 60, null, item =>
                    AddTextField(item, "Notes", _editing!.Notes, value => _editing!.Notes = value, 3));
                AddGridItem(grid, 70, null, item =>
                {
                    item.OpenComponent<MudButton>(0);
                    item.AddComponentParameter(1, "Variant", Variant.Filled);
                    item.AddComponentParameter(2, "Color", Color.Primary);
                    item.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                    item.AddComponentParameter(4, "Class", "me-2");
                    item.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Save"])));
                    item.CloseComponent();

                    item.OpenComponent<MudButton>(6);
                    item.AddComponentParameter(7, "Variant", Variant.Text);
                    item.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    item.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Cancel"])));
                    item.CloseComponent();
                });
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps content in a MudItem that is full width (xs 12) and, when sm is given, spans that many
    /// of the grid's twelve columns from the sm breakpoint up; sequence+2 goes unused when sm is
    /// null.
    /// </summary>
    private static void AddGridItem(RenderTreeBuilder builder, int sequence, int? sm, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        if (sm.HasValue)
            builder.AddComponentParameter(sequence + 2, "sm", sm.Value);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// The label is both the localization key and the field's caption, and setter runs on each
    /// ValueChanged. The fixed sequence numbers 0 to 5 do not collide because each call runs in its
    /// own grid-item fragment.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, string label, string? value, Action<string> setter, int? lines = null)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", (string)L[label]);
        if (lines.HasValue)
            builder.AddComponentParameter(3, "Lines", lines.Value);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
        builder.CloseComponent();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        // The table's built-in search is off, and rows are filtered through the patient-id field
        // in Filters instead; RenderAddButton fills both the toolbar and the empty-state action.
        builder.OpenComponent<DataTable<ConsentDirectiveDto>>(100);
        builder.AddComponentParameter(101, "Items", (IEnumerable<ConsentDirectiveDto>)_items);
        builder.AddComponentParameter(102, "Loading", _isLoading);
        builder.AddComponentParameter(103, "ShowSearch", false);
        builder.AddComponentParameter(104, "CountLabel", (string)L["ConsentDirectives"]);
        builder.AddComponentParameter(105, "EmptyTitle", (string)L["NoRecordsFound"]);
        builder.AddComponentParameter(106, "EmptyIcon", PolicyIcon);
        builder.AddAttribute(107, "Filters", (RenderFragment)RenderFilters);
        builder.AddAttribute(108, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(109, "HeaderContent", (RenderFragment)RenderHeader);
        // Turns each item into a fragment that calls RenderRow with that item and the row's
        // builder.
        builder.AddAttribute(110, "RowTemplate", (RenderFragment<ConsentDirectiveDto>)(item => row => RenderRow(row, item)));
        builder.AddAttribute(111, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", (string)L["PatientId"]);
        builder.AddComponentParameter(3, "Adornment", Adornment.End);
        builder.AddComponentParameter(4, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(5, "AdornmentAriaLabel", (string)L["Search"]);
        // Only a click on the search adornment runs Load; typing just updates _filterPatientId.
        builder.AddComponentParameter(6, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
        builder.AddComponentParameter(7, "Margin", Margin.Dense);
        builder.AddComponentParameter(8, "Style", "min-width:220px;");
        builder.AddComponentParameter(9, "Value", _filterPatientId);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _filterPatientId = value));
        builder.CloseComponent();
    }

    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddComponentParameter(4, "StartIcon", Icons.Material.Filled.Add);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Add"])));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // Each column name is also its localization key, and the order must match the cells
        // RenderRow adds: Patient, Type, Status, Purpose, StartDate, Actions.
        foreach (var column in new[] { "Patient", "Type", "Status", "Purpose", "StartDate", "Actions" })
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L[column])));
            builder.CloseComponent();
        }
    }

    private void RenderRow(RenderTreeBuilder builder, ConsentDirectiveDto item)
    {
        AddCell(builder, 0, "Patient", cell => cell.AddContent(0, item.PatientName));
        AddCell(builder, 10, "Type", cell => cell.AddContent(0, (string)L[item.ConsentType.ToString()]));
        AddCell(builder, 20, "Status", cell =>
        {
            cell.OpenComponent<StatusPill>(0);
            // Only Active gets the Success tone; every other status shows as Neutral.
            cell.AddComponentParameter(1, "Tone", item.Status == ConsentDirectiveStatus.Active ? StatusTone.Success : StatusTone.Neutral);
            cell.AddComponentParameter(2, "Label", (string)L[item.Status.ToString()]);
            cell.CloseComponent();
        });
        AddCell(builder, 30, "Purpose", cell => cell.AddContent(0, item.Purpose));
        AddCell(builder, 40, "StartDate", cell => cell.AddContent(0, item.ProvisionStart.ToShortDateString()));
        AddCell(builder, 50, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
            cell.AddComponentParameter(2, "Size", Size.Small);
            // The lambda captures this row's item, so Edit copies the directive of the row that
            // was clicked.
            cell.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(item)));
            cell.AddComponentParameter(4, "aria-label", L["Edit"]);
            cell.AddComponentParameter(5, "title", L["Edit"]);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(6);
            cell.AddComponentParameter(7, "Icon", Icons.Material.Filled.Cancel);
            cell.AddComponentParameter(8, "Size", Size.Small);
            cell.AddComponentParameter(9, "Color", Color.Warning);
            // Revokes by id as soon as it is clicked, with no confirmation step; the row's new
            // status appears after Load runs.
            cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Revoke(item.Id)));
            cell.AddComponentParameter(11, "aria-label", L["Revoke"]);
            cell.AddComponentParameter(12, "title", L["Revoke"]);
            cell.CloseComponent();
        });
    }

    /// <summary>
    /// Sets DataLabel to the localized column name and uses sequence up to sequence+2, which is why
    /// RenderRow spaces cells ten apart.
    /// </summary>
    private void AddCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", (string)L[label]);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Fetches nothing, so the table stays empty until the user runs a patient search.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Task.CompletedTask;
    }

    private async Task Load()
    {
        // Null, empty or non-Guid text such as "abc" fails here; a warning is shown and the
        // current rows stay as they are.
        if (!Guid.TryParse(_filterPatientId, out var pid))
        {
            Snackbar.Add(L["InvalidPatientId"], Severity.Warning);
            return;
        }
        _isLoading = true;
        var result = await Service.GetPatientConsentsAsync(pid);
        // When the result is invalid or Response is null, the previous rows are kept and no
        // message is shown.
        if (result.Valid && result.Response != null)
            _items = result.Response.ToList();
        _isLoading = false;
    }

    private void Add()
    {
        // ProvisionStart defaults to the current UTC time. The table shows it with
        // ToShortDateString, which formats it but does not convert it to local time. The patient is
        // the one typed into the filter box (Guid.Empty while it holds no id).
        Guid.TryParse(_filterPatientId, out var patientId);
        // Save sends this new instance to CreateConsentAsync as long as its Id stays Guid.Empty.
        _editing = new ConsentDirectiveDto { PatientId = patientId, ProvisionStart = DateTime.UtcNow };
        _showForm = true;
    }

    private void Edit(ConsentDirectiveDto item)
    {
        // The form binds to a copy of the instance held in _items, so the table row keeps the
        // stored values until a successful save reloads the list.
        _editing = JsonSerializer.Deserialize<ConsentDirectiveDto>(JsonSerializer.Serialize(item)) ?? item;
        _showForm = true;
    }

    private void Cancel()
    {
        _showForm = false;
        _editing = null;
    }

    private async Task Save()
    {
        if (_editing is null) return;
        OperationResult<ConsentDirectiveDto> result;
        // Guid.Empty marks a directive that has not been stored yet; any other Id is updated in
        // place under that id.
        if (_editing.Id == Guid.Empty)
            result = await Service.CreateConsentAsync(_editing);
        else
            result = await Service.UpdateConsentAsync(_editing.Id, _editing);

        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            // The form is hidden but _editing is kept. Load then parses the filter again, so
            // saving a directive opened with an empty filter shows Saved, then the
            // InvalidPatientId warning, and keeps the old rows.
            _showForm = false;
            await Load();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task Revoke(Guid id)
    {
        // On success Load re-reads the filter, so if the box was changed to non-Guid text after
        // the last search, Revoked is followed by the InvalidPatientId warning and the rows are
        // left as they were.
        var result = await Service.RevokeConsentAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Revoked"], Severity.Success);
            await Load();
        }
        else
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
