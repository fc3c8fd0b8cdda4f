/*
 * A Blazor page, built by hand through RenderTreeBuilder, that manages intake form templates and
 * shows the intake forms of one chosen patient in two tabs, all wrapped in a ModuleGuard set to
 * the "IntakeForms" module. Templates load in OnInitializedAsync, and the same method is called
 * again to reload them after each successful save and after each delete. Patient forms load only
 * when a patient is picked in the autocomplete. One dialog, rendered next to the tabs and shown or
 * hidden through _showDialog, edits the copy held in _tplDto: NewTemplate or EditTemplate fills
 * that copy and opens the dialog, and SaveTemplate sends it to the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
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

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Only authenticated users reach this route; the page content is additionally placed inside
/// ModuleGuard below.
/// </summary>
[Authorize]
[Route("/intake-forms")]
public class IntakeForms : ComponentBase
{
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    /// <summary>
    /// Service supplies both the templates and the patient forms, while PatientService is used only
    /// by the autocomplete search.
    /// </summary>
    [Inject] private IIntakeFormService Service { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Starts as an empty list so the template table has items before loading finishes. It is
    /// replaced only when a load result is Valid, so a failed reload keeps the previous rows.
    /// </summary>
    private List<IntakeFormTemplateDto> _templates = new();
    /// <summary>
    /// Null until a patient is chosen and set back to null when the choice is cleared. A failed
    /// fetch for a chosen patient gives an empty list instead.
    /// </summary>
    private List<PatientIntakeFormDto>? _forms;

    /// <summary>
    /// Sequence numbers are fixed literals that only need to be unique and stable within each
    /// builder lambda, which is why every nested fragment starts again at 0. Blazor's diffing
    /// matches frames by these numbers, so reusing one inside the same lambda can make it pair the
    /// wrong elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "IntakeForms");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(guard =>
        {
            guard.OpenComponent<PageHeader>(0);
            guard.AddComponentParameter(1, "Title", (string)L["IntakeForms"]);
            guard.CloseComponent();

            guard.OpenComponent<MudTabs>(2);
            guard.AddComponentParameter(3, "Elevation", 2);
            guard.AddComponentParameter(4, "Rounded", true);
            guard.AddComponentParameter(5, "ApplyEffectsToContainer", true);
            guard.AddComponentParameter(6, "TabPanelsClass", "pa-4");
            guard.AddAttribute(7, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(0);
                tabs.AddComponentParameter(1, "Text", (string)L["Templates"]);
                tabs.AddComponentParameter(2, "Icon", Icons.Material.Filled.Description);
                // The method group becomes a RenderFragment, so the tab body is rebuilt from the
                // current field values each time this component renders.
                tabs.AddAttribute(3, "ChildContent", (RenderFragment)BuildTemplatesTab);
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(4);
                tabs.AddComponentParameter(5, "Text", (string)L["PatientForms"]);
                tabs.AddComponentParameter(6, "Icon", Icons.Material.Filled.Assignment);
                tabs.AddAttribute(7, "ChildContent", (RenderFragment)BuildPatientFormsTab);
                tabs.CloseComponent();
            }));
            guard.CloseComponent();

            // The dialog is added after the tabs as a sibling inside the guard's content, and its
            // visibility is driven by the Visible parameter rather than by adding or removing it.
            guard.AddContent(8, (RenderFragment)BuildTemplateDialog);
        }));
        builder.CloseComponent();
    }

    private void BuildTemplatesTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<IntakeFormTemplateDto>>(0);
        // The table receives the field's current list instance; each reload assigns a new list,
        // which the next render passes down.
        builder.AddComponentParameter(1, "Items", (IEnumerable<IntakeFormTemplateDto>)_templates);
        builder.AddComponentParameter(2, "ShowSearch", false);
        builder.AddComponentParameter(3, "CountLabel", (string)L["Templates"]);
        builder.AddComponentParameter(4, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(5, "EmptyIcon", Icons.Material.Outlined.Description);
        builder.AddAttribute(6, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(0);
            toolbar.AddComponentParameter(1, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(2, "Color", Color.Primary);
            toolbar.AddComponentParameter(3, "StartIcon", Icons.Material.Filled.Add);
            // Opens the dialog with a fresh, blank template copy.
            toolbar.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewTemplate));
            toolbar.AddAttribute(5, "ChildContent", Text(L["Add"]));
            toolbar.CloseComponent();
        }));
        builder.AddAttribute(7, "HeaderContent", (RenderFragment)(header =>
        {
            header.AddContent(0, HeaderCell(L["Name"]));
            header.AddContent(1, HeaderCell(L["Description"]));
            header.AddContent(2, HeaderCell(L["Active"]));
            header.AddContent(3, HeaderCell(L["Default"]));
            header.AddContent(4, HeaderCell(L["Actions"]));
        }));
        // DataTable invokes this once per item. Each row's buttons capture that row's context, so
        // Edit and Delete act on the template shown in that row.
        builder.AddAttribute(8, "RowTemplate", (RenderFragment<IntakeFormTemplateDto>)(context => row =>
        {
            row.AddContent(0, DataCell(L["Name"], context.Name));
            row.AddContent(1, DataCell(L["Description"], context.Description));
            // Boolean flags render as a check mark when true and as an empty string when false.
            row.AddContent(2, DataCell(L["Active"], context.IsActive ? "✓" : ""));
            row.AddContent(3, DataCell(L["Default"], context.IsDefault ? "✓" : ""));

            row.OpenComponent<MudTd>(4);
            row.AddComponentParameter(5, "DataLabel", (string)L["Actions"]);
            row.AddAttribute(6, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudIconButton>(0);
                cell.AddComponentParameter(1, "Icon", Icons.Material.Filled.Edit);
                cell.AddComponentParameter(2, "Size", Size.Small);
                cell.AddComponentParameter(3, "aria-label", L["Edit"].Value);
                cell.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditTemplate(context)));
                cell.CloseComponent();

                cell.OpenComponent<MudIconButton>(5);
                cell.AddComponentParameter(6, "Icon", Icons.Material.Filled.Delete);
                cell.AddComponentParameter(7, "Color", Color.Error);
                cell.AddComponentParameter(8, "Size", Size.Small);
                cell.AddComponentParameter(9, "aria-label", L["Delete"].Value);
                cell.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTemplate(context)));
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildPatientFormsTab(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<PatientIntakeFormDto>>(0);
        builder.AddComponentParameter(1, "Items", (IEnumerable<PatientIntakeFormDto>?)_forms);
        builder.AddComponentParameter(2, "ShowSearch", false);
        builder.AddComponentParameter(3, "CountLabel", (string)L["PatientForms"]);
        builder.AddComponentParameter(4, "EmptyTitle", (string)L["NoDataAvailable"]);
        builder.AddComponentParameter(5, "EmptyIcon", Icons.Material.Outlined.Assignment);
        builder.AddAttribute(6, "Filters", (RenderFragment)(filters =>
        {
            filters.OpenComponent<MudAutocomplete<PatientDto>>(0);
            filters.AddComponentParameter(1, "Variant", Variant.Outlined);
            filters.AddComponentParameter(2, "Label", (string)L["SearchPatients"]);
            // Passing _selectedPatient back as Value keeps the autocomplete showing the current
            // choice after this component rerenders.
            filters.AddComponentParameter(3, "Value", _selectedPatient);
            // SearchPatients receives the typed text and the autocomplete's cancellation token.
            filters.AddComponentParameter(4, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
            // Returns empty text for a null patient, as when the selection is cleared.
            filters.AddComponentParameter(5, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
            // An EventCallback created with this as receiver rerenders this component after
            // OnPatientSelected completes, which is how the loaded forms appear without an
            // explicit StateHasChanged.
            filters.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
            filters.AddComponentParameter(7, "Margin", Margin.Dense);
            filters.AddComponentParameter(8, "Style", "min-width:220px;");
            filters.CloseComponent();
        }));
        builder.AddAttribute(7, "HeaderContent", (RenderFragment)(header =>
        {
            header.AddContent(0, HeaderCell(L["Template"]));
            header.AddContent(1, HeaderCell(L["Status"]));
            header.AddContent(2, HeaderCell(L["SentDate"]));
            header.AddContent(3, HeaderCell(L["CompletedDate"]));
        }));
        builder.AddAttribute(8, "RowTemplate", (RenderFragment<PatientIntakeFormDto>)(context => row =>
        {
            row.AddContent(0, DataCell(L["Template"], context.TemplateName));
            row.AddContent(1, DataCell(L["Status"], context.StatusName));
            // "g" is the current culture's general short date and time pattern. A missing date
            // gives null text, so the cell stays empty.
            row.AddContent(2, DataCell(L["SentDate"], context.SentDate?.ToString("g")));
            row.AddContent(3, DataCell(L["CompletedDate"], context.CompletedDate?.ToString("g")));
        }));
        builder.CloseComponent();
    }

    private void BuildTemplateDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.Large, FullWidth = true });
        // Visible and VisibleChanged together form a two-way binding with _showDialog, so closing
        // the dialog from its own chrome also clears the flag.
        builder.AddComponentParameter(2, "Visible", _showDialog);
        builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _showDialog = value; }));
        builder.AddAttribute(4, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(0);
            title.AddComponentParameter(1, "Typo", Typo.h6);
            title.AddAttribute(2, "ChildContent", Text(L["IntakeFormTemplate"]));
            title.CloseComponent();
        }));
        builder.AddAttribute(5, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTextField<string>>(0);
            content.AddComponentParameter(1, "Variant", Variant.Outlined);
            content.AddComponentParameter(2, "Label", (string)L["Name"]);
            content.AddComponentParameter(3, "Margin", Margin.Dense);
            // Each field writes straight into _tplDto. Because that object is a copy, a listed
            // template is changed only after saving and reloading.
            content.AddComponentParameter(4, "Value", _tplDto.Name);
            content.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _tplDto.Name = value; }));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(6);
            content.AddComponentParameter(7, "Variant", Variant.Outlined);
            content.AddComponentParameter(8, "Label", (string)L["Description"]);
            content.AddComponentParameter(9, "Lines", 2);
            content.AddComponentParameter(10, "Margin", Margin.Dense);
            content.AddComponentParameter(11, "Value", _tplDto.Description);
            content.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _tplDto.Description = value; }));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(13);
            content.AddComponentParameter(14, "Variant", Variant.Outlined);
            // FieldsJson is edited as raw text, and nothing on this page parses or checks it
            // before saving.
            content.AddComponentParameter(15, "Label", (string)L["FieldsJson"]);
            content.AddComponentParameter(16, "Lines", 5);
            content.AddComponentParameter(17, "Margin", Margin.Dense);
            content.AddComponentParameter(18, "Value", _tplDto.FieldsJson);
            content.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _tplDto.FieldsJson = value; }));
            content.CloseComponent();

            content.OpenComponent<MudSwitch<bool>>(20);
            content.AddComponentParameter(21, "Label", (string)L["Active"]);
            content.AddComponentParameter(22, "Value", _tplDto.IsActive);
            content.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _tplDto.IsActive = value; }));
            content.CloseComponent();

            content.OpenComponent<MudSwitch<bool>>(24);
            content.AddComponentParameter(25, "Label", (string)L["Default"]);
            content.AddComponentParameter(26, "Value", _tplDto.IsDefault);
            content.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _tplDto.IsDefault = value; }));
            content.CloseComponent();
        }));
        builder.AddAttribute(6, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "Variant", Variant.Text);
            // Cancel only hides the dialog. _tplDto keeps the entered values until NewTemplate or
            // EditTemplate replaces it.
            actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _showDialog = false; }));
            actions.AddAttribute(3, "ChildContent", Text(L["Cancel"]));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(4);
            actions.AddComponentParameter(5, "Variant", Variant.Filled);
            actions.AddComponentParameter(6, "Color", Color.Primary);
            actions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveTemplate));
            actions.AddAttribute(8, "ChildContent", Text(L["Save"]));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps plain text as a fragment so it can be passed as ChildContent to MudBlazor components.
    /// </summary>
    private static RenderFragment Text(string text) => builder => builder.AddContent(0, text);

    private static RenderFragment HeaderCell(string text) => builder =>
    {
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", Text(text));
        builder.CloseComponent();
    };

    /// <summary>
    /// The label goes to MudTd's DataLabel, which repeats the column name when MudBlazor stacks
    /// table cells on small screens.
    /// </summary>
    private static RenderFragment DataCell(string label, string? text) => builder =>
    {
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", label);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
        builder.CloseComponent();
    };

    /// <summary>
    /// Runs once when the page initialises and again as the reload after each save and delete.
    /// Response is assumed non-null whenever Valid is true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var res = await Service.GetTemplatesAsync();
        if (res.Valid) _templates = res.Response!.ToList();
    }

    /// <summary>
    /// Empty or whitespace input returns no results without calling the service. A result that is
    /// not Valid also yields an empty sequence, so the autocomplete just shows no matches.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(value)) return [];
        var res = await PatientService.SearchPatientsAsync(value, ct);
        return res.Valid ? res.Response! : [];
    }

    private PatientDto? _selectedPatient;
    /// <summary>
    /// The selection is stored before awaiting. After the await, a ReferenceEquals check drops
    /// results meant for a patient who is no longer selected. For example, pick A and then B before
    /// A's forms arrive: A's response finds _selectedPatient set to B and is discarded. Clearing
    /// the selection while A is pending discards it the same way.
    /// </summary>
    private async Task OnPatientSelected(PatientDto? p)
    {
        _selectedPatient = p;
        if (p is null) { _forms = null; return; }
        var formsRes = await Service.GetPatientFormsAsync(p.Id);
        if (!ReferenceEquals(_selectedPatient, p)) return;
        _forms = formsRes.Valid ? formsRes.Response!.ToList() : new();
    }

    // --- Editable Dialog State ---
    private bool _showDialog = false;
    /// <summary>
    /// Holds the dialog's only edit state. Each open replaces it with a new object rather than
    /// changing the previous one.
    /// </summary>
    private IntakeFormTemplateCreateUpdateDto _tplDto = new();

    private void NewTemplate()
    {
        // A new template starts active, with Id and every other field left at their defaults.
        _tplDto = new IntakeFormTemplateCreateUpdateDto { IsActive = true };
        _showDialog = true;
    }

    private void EditTemplate(IntakeFormTemplateDto t)
    {
        // Copies field by field so dialog edits never touch the DTO held in _templates. Id is
        // copied along, so CreateOrUpdateTemplateAsync receives the existing template's Id.
        _tplDto = new IntakeFormTemplateCreateUpdateDto
        {
            Id = t.Id,
            Name = t.Name,
            Description = t.Description,
            FieldsJson = t.FieldsJson,
            IsActive = t.IsActive,
            IsDefault = t.IsDefault
        };
        _showDialog = true;
    }

    private async Task SaveTemplate()
    {
        // If the result is not Valid, the dialog stays open with the entered values and no message
        // is shown here.
        var result = await Service.CreateOrUpdateTemplateAsync(_tplDto);
        if (result.Valid)
        {
            _showDialog = false;
            // Reloads templates only. The patient forms tab keeps its current list until another
            // patient is selected.
            await OnInitializedAsync();
        }
    }

    private async Task DeleteTemplate(IntakeFormTemplateDto t)
    {
        // If the confirmation is declined, nothing is deleted and nothing reloads.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, t.Name)) return;

        // The list is reloaded whatever DeleteTemplateAsync returns, so the table shows the
        // service's state afterwards.
        await Service.DeleteTemplateAsync(t.Id);
        await OnInitializedAsync();
    }
}
