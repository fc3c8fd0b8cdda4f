/*
 * Lists patient-reported outcome instruments in a table and lets the user add, edit and delete
 * them through an inline form above it, building all of the UI in code with RenderTreeBuilder.
 * Data comes from IProService: Load fills _instruments when the page initializes and again after
 * each successful save or delete. The form and the table share state through _editingInstrument
 * and _showForm. Add and Edit set both, Cancel and a successful save clear the flag, and
 * RenderContent draws the form only while both are set. SaveInstrument chooses between create and
 * update from the instrument's Id, and every outcome is reported through the snackbar.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System.Text.Json;

namespace ValmeRex.Shared.UI.Pages.Patient;

[Authorize]

[Authorize]

[Route("/patient-reported-outcomes")]
public class PatientReportedOutcomes : ComponentBase
{
    private const string EmptyIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7 15h7v2H7zm0-4h10v2H7zm0-4h10v2H7zm12-4h-4.18C14.4 1.84 13.3 1 12 1c-1.3 0-2.4.84-2.82 2H5c-.14 0-.27.01-.4.04-.39.08-.74.28-1.01.55-.18.18-.33.4-.43.64-.1.23-.16.49-.16.77v14c0 .27.06.54.16.78s.25.45.43.64c.27.27.62.47 1.01.55.13.02.26.03.4.03h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-7-.25c.41 0 .75.34.75.75s-.34.75-.75.75-.75-.34-.75-.75.34-.75.75-.75zM19 19H5V5h14v14z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Inject] private IDialogService DialogService { get; set; } = null!;

    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    [Inject] private IProService Service { get; set; } = null!;

    /// <summary>
    /// Starts empty, so the table shows no rows until the first load finishes. Load replaces this
    /// list rather than changing it in place.
    /// </summary>
    private List<ProInstrumentDto> _instruments = new();
    /// <summary>
    /// The object the form fields write into: a fresh instance when adding, a serialized copy when
    /// editing, and null when no form is open.
    /// </summary>
    private ProInstrumentDto? _editingInstrument;
    private bool _isLoading = false;
    private bool _showForm = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["PatientReportedOutcomes"]);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(4);
            card.AddAttribute(5, "ChildContent", (RenderFragment)RenderContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // Both checks are needed: the form lambdas dereference _editingInstrument with the
        // null-forgiving operator, so drawing the form with only _showForm set would throw.
        if (_showForm && _editingInstrument is not null)
        {
            builder.OpenComponent<RevealOnChange>(0);
            // Add and Edit each create a new object, so this Key differs every time the form
            // opens, even when the same row is edited twice.
            builder.AddComponentParameter(1, "Key", _editingInstrument);
            builder.AddComponentParameter(2, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(3);
            builder.AddComponentParameter(4, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(5, "Elevation", 2);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();
        }

        // The table's sequence numbers continue from 7 after the form branch. They stay the same
        // whether or not the form is drawn, so the diff can match the table across form toggles.
        builder.OpenComponent<DataTable<ProInstrumentDto>>(7);
        builder.AddComponentParameter(8, "Items", (IEnumerable<ProInstrumentDto>)_instruments);
        builder.AddComponentParameter(9, "Loading", _isLoading);
        builder.AddComponentParameter(10, "ShowSearch", false);
        builder.AddComponentParameter(11, "CountLabel", (string)L["Instruments"]);
        builder.AddComponentParameter(12, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(13, "EmptyIcon", EmptyIcon);
        builder.AddComponentParameter(14, "PageSizeOptions", new[] { 10, 25, 50 });
        builder.AddAttribute(15, "ToolbarActions", (RenderFragment)RenderAddButton);
        builder.AddAttribute(16, "HeaderContent", (RenderFragment)RenderHeader);
        // RenderFragment<T> maps each row item to a fragment, and the lambda passes that item into
        // RenderRow.
        builder.AddAttribute(17, "RowTemplate", (RenderFragment<ProInstrumentDto>)(item => row => RenderRow(row, item)));
        // The same add button appears in the toolbar and in the empty state, so adding is possible
        // even with no rows.
        builder.AddAttribute(18, "EmptyAction", (RenderFragment)RenderAddButton);
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
        {
            // RenderForm is reached only through RenderContent's null check, which is why the
            // setters can assume _editingInstrument is set.
            RenderGridItem(grid, 10, 6, field => RenderTextField(field, L["Name"], _editingInstrument!.Name,
                value => _editingInstrument!.Name = value, autoFocus: true, required: true));
            RenderGridItem(grid, 20, 6, field => RenderTextField(field, L["Code"], _editingInstrument!.Code,
                value => _editingInstrument!.Code = value));
            RenderGridItem(grid, 30, 6, field => RenderTextField(field, L["Category"], _editingInstrument!.Category,
                value => _editingInstrument!.Category = value));
            RenderGridItem(grid, 40, 6, field => RenderTextField(field, L["ScoringInstructions"], _editingInstrument!.ScoringInstructions,
                value => _editingInstrument!.ScoringInstructions = value));
            // A null sm adds no sm breakpoint, so the description and the buttons keep xs 12 and
            // span the full row.
            RenderGridItem(grid, 50, null, field => RenderTextField(field, L["Description"], _editingInstrument!.Description,
                value => _editingInstrument!.Description = value, lines: 2));
            RenderGridItem(grid, 60, null, RenderFormButtons);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each call uses sequence through sequence+3, and callers step by 10, so the ranges never
    /// overlap. For 20: MudItem 20, xs 21, sm 22, ChildContent 23. When sm is null, 22 is skipped
    /// but ChildContent stays 23.
    /// </summary>
    private static void RenderGridItem(RenderTreeBuilder builder, int sequence, int? sm, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        if (sm.HasValue)
        {
            builder.AddComponentParameter(sequence + 2, "sm", sm.Value);
        }
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    private void RenderTextField(RenderTreeBuilder builder, string label, string? value, Action<string> setValue,
        bool autoFocus = false, bool required = false, int? lines = null)
    {
        // Optional parameters keep fixed sequence numbers whether or not they are emitted, so the
        // diff still lines up when a flag changes.
        builder.OpenComponent<MudTextField<string>>(0);
        if (autoFocus)
        {
            builder.AddComponentParameter(1, "AutoFocus", true);
        }
        builder.AddComponentParameter(2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(3, "Label", label);
        if (required)
        {
            builder.AddComponentParameter(4, "Required", true);
            builder.AddComponentParameter(5, "RequiredError", (string)L["Required"]);
        }
        if (lines.HasValue)
        {
            builder.AddComponentParameter(6, "Lines", lines.Value);
        }
        builder.AddComponentParameter(7, "Value", value);
        // Value plus ValueChanged form a hand-written two-way binding. The callback's receiver is
        // this component, so it re-renders after each edit.
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.CloseComponent();
    }

    private void RenderFormButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        // Save runs SaveInstrument against the current _editingInstrument.
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveInstrument));
        builder.AddComponentParameter(4, "Class", "me-2");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Save"])));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(6);
        builder.AddComponentParameter(7, "Variant", Variant.Text);
        builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Cancel"])));
        builder.CloseComponent();
    }

    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddInstrument));
        builder.AddComponentParameter(4, "StartIcon", AddIcon);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["AddInstrument"])));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        // The order of these keys must match the order of the cells in RenderRow. Each loop
        // iteration gets its own key variable, so each header lambda reads the right label.
        foreach (var key in new[] { "Name", "Code", "Category", "Active", "Actions" })
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L[key])));
            builder.CloseComponent();
        }
    }

    private void RenderRow(RenderTreeBuilder builder, ProInstrumentDto item)
    {
        // RenderCell uses sequence through sequence+2, so starting values spaced by 10 keep the
        // cells apart.
        RenderCell(builder, 0, "Name", cell => cell.AddContent(0, item.Name));
        RenderCell(builder, 10, "Code", cell => cell.AddContent(0, item.Code));
        RenderCell(builder, 20, "Category", cell => cell.AddContent(0, item.Category));
        RenderCell(builder, 30, "Active", cell =>
        {
            cell.OpenComponent<MudCheckBox<bool>>(0);
            // Read-only, so the checkbox only shows IsActive and cannot change it from the table.
            cell.AddComponentParameter(1, "Value", item.IsActive);
            cell.AddComponentParameter(2, "ReadOnly", true);
            cell.CloseComponent();
        });
        RenderCell(builder, 40, "Actions", cell =>
        {
            cell.OpenComponent<MudIconButton>(0);
            cell.AddComponentParameter(1, "aria-label", L["Edit"]);
            cell.AddComponentParameter(2, "title", L["Edit"]);
            cell.AddComponentParameter(3, "Icon", EditIcon);
            cell.AddComponentParameter(4, "Size", Size.Small);
            // Captures this row's item, and EditInstrument works on a copy of it.
            cell.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditInstrument(item)));
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(6);
            cell.AddComponentParameter(7, "aria-label", L["Delete"]);
            cell.AddComponentParameter(8, "title", L["Delete"]);
            cell.AddComponentParameter(9, "Icon", DeleteIcon);
            cell.AddComponentParameter(10, "Size", Size.Small);
            cell.AddComponentParameter(11, "Color", Color.Error);
            // Passes only the Id. DeleteInstrument looks up the display name from the current
            // list.
            cell.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteInstrument(item.Id)));
            cell.CloseComponent();
        });
    }

    private void RenderCell(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment content)
    {
        builder.OpenComponent<MudTd>(sequence);
        // Labels the cell with the same localized key as its column header.
        builder.AddComponentParameter(sequence + 1, "DataLabel", (string)L[labelKey]);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        // Feeds the table's Loading parameter while the request runs.
        _isLoading = true;
        var result = await Service.GetInstrumentsAsync();
        // If the call is not valid or returns no response, the previous list is kept and no
        // message is shown.
        if (result.Valid && result.Response is not null)
        {
            _instruments = result.Response.ToList();
        }
        _isLoading = false;
    }

    private void AddInstrument()
    {
        // Id keeps its default value, which steers SaveInstrument to create. IsActive starts true.
        _editingInstrument = new ProInstrumentDto { IsActive = true };
        _showForm = true;
    }

    private void EditInstrument(ProInstrumentDto item)
    {
        // The form binds to a copy of the object the table lists, so the row keeps the stored
        // values until a save reloads the list.
        _editingInstrument = JsonSerializer.Deserialize<ProInstrumentDto>(JsonSerializer.Serialize(item));
        _showForm = true;
    }

    private void Cancel()
    {
        _showForm = false;
        // Cancel only hides the form. Values typed into the copy are dropped with it.
        _editingInstrument = null;
    }

    private async Task SaveInstrument()
    {
        // Guards against a save with no open form, because the button's callback may still fire.
        if (_editingInstrument is null) return;

        // An Id of Guid.Empty means a new instrument and calls create. Any other Id, such as one
        // copied from a listed row, calls update with that Id.
        var result = _editingInstrument.Id == Guid.Empty
            ? await Service.CreateInstrumentAsync(_editingInstrument)
            : await Service.UpdateInstrumentAsync(_editingInstrument.Id, _editingInstrument);

        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
            // _editingInstrument is left set, but the form disappears because RenderContent also
            // requires _showForm.
            _showForm = false;
            await Load();
        }
        else
        {
            // On failure the form stays open with the entered values, so the user can correct them
            // and save again.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteInstrument(Guid id)
    {
        // The name is null if the id is no longer in the loaded list, and the confirmation still
        // opens with that null.
        var instrumentName = _instruments.FirstOrDefault(x => x.Id == id)?.Name;
        // If the user declines, the method returns before any service call and nothing is deleted.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, instrumentName))
            return;
        var result = await Service.DeleteInstrumentAsync(id);
        if (result.Valid)
        {
            Snackbar.Add(L["Deleted"], Severity.Success);
            // Reloads instead of removing the row locally, so the table matches what the service
            // now returns.
            await Load();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
