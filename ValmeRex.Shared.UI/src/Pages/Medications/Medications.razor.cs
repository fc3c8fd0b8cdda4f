/*
 * Shows a searchable medication table and an inline create/edit form, and triggers a catalog
 * update, all behind ModuleGuard. The component builds its UI by hand in BuildRenderTree rather
 * than from markup. On initialization it loads the medication types and then searches with the
 * current term, which starts empty. Every later change calls SearchMedications again with the
 * stored term, so the active filter survives reloads: saves and deletes (through
 * MedicationService) and catalog updates (through CatalogUpdateService). The private flags
 * _isLoading, _isUpdating and _showForm, together with _editingMedication, are shared state that
 * the render methods read on each render. The event handlers mutate that state.
 */
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Medications;

/// <summary>
/// Both routes resolve to this component; OnInitializedAsync checks the URI for "/new" to decide
/// whether the empty form opens at start-up.
/// </summary>
[Authorize]
[Route("/medications")]
[Route("/medications/new")]
public class Medications : ComponentBase
{
    /// <summary>
    /// Inline SVG markup, passed as the table's EmptyIcon.
    /// </summary>
    private const string MedicationIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M10.5,15H8v-3h2.5V9.5h3V12H16v3h-2.5v2.5h-3V15z M19,8v11c0,1.1-0.9,2-2,2H7c-1.1,0-2-0.9-2-2V8c0-1.1,0.9-2,2-2h10 C18.1,6,19,6.9,19,8z M17,8H7v11h10V8z M18,3H6v2h12V3z\"/></g></g>";

    /// <summary>
    /// Inline SVG markup, passed as the StartIcon of the catalog update button.
    /// </summary>
    private const string CatalogUpdateIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M21.5,14.98c-0.02,0-0.03,0-0.05,0.01C21.2,13.3,19.76,12,18,12c-1.4,0-2.6,0.83-3.16,2.02C13.26,14.1,12,15.4,12,17 c0,1.66,1.34,3,3,3l6.5-0.02c1.38,0,2.5-1.12,2.5-2.5S22.88,14.98,21.5,14.98z M10,4.26v2.09C7.67,7.18,6,9.39,6,12 c0,1.77,0.78,3.34,2,4.44V14h2v6H4v-2h2.73C5.06,16.54,4,14.4,4,12C4,8.27,6.55,5.15,10,4.26z M20,6h-2.73 c1.43,1.26,2.41,3.01,2.66,5l-2.02,0C17.68,9.64,16.98,8.45,16,7.56V10h-2V4h6V6z\"/></g></g>";

    /// <summary>
    /// Every visible label goes through this localizer; the (string) casts take the localized text
    /// out of the LocalizedString.
    /// </summary>
    [Inject]
    private IStringLocalizer<AppStrings> L { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private ILookupService LookupService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IMedicationCatalogUpdateService CatalogUpdateService { get; set; } = null!;

    [Inject]
    private IMedicationService MedicationService { get; set; } = null!;

    /// <summary>
    /// Holds the last successful search result; each successful search replaces it as a whole
    /// rather than merging.
    /// </summary>
    private List<MedicationDto> _medications = [];
    /// <summary>
    /// Feeds the options of the type select in the form; reloaded after a catalog update.
    /// </summary>
    private IEnumerable<MedicationTypeDto> _medicationTypes = [];

    // How many rows we preview before pointing the doctor at search.
    private const int PreviewSize = 500;

    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync finishes its
    /// awaits, shows the table as loading.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// True only while UpdateCatalog runs; it shows the info banner, marks the table loading and
    /// disables the add, edit, delete and update buttons.
    /// </summary>
    private bool _isUpdating;
    /// <summary>
    /// The form renders only when this is true and _editingMedication is non-null;
    /// AddNewMedication, EditMedication, CancelEdit and a successful save set both together.
    /// </summary>
    private bool _showForm;
    private MedicationCreateUpdateDto? _editingMedication;
    /// <summary>
    /// Never null (SearchMedications coalesces null to empty) and reused by every reload so the
    /// list keeps the user's filter.
    /// </summary>
    private string _searchTerm = string.Empty;

    /// <summary>
    /// Sequence numbers in the builder calls are fixed literals the renderer uses to diff trees;
    /// each call site must keep its own constant number, so renumbering or reusing one across
    /// positions degrades or confuses diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "Medications");
        // The page body is handed to ModuleGuard as its ChildContent, together with the
        // "Medications" module key.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderPageContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders top to bottom: title, catalog-update banner, optional form, table, then the preview
    /// hint.
    /// </summary>
    private void RenderPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(3);
        builder.AddComponentParameter(4, "Title", (string)L["MedicationList"]);
        builder.CloseComponent();

        // Alert and indeterminate progress bar appear only while a catalog update is in flight.
        if (_isUpdating)
        {
            builder.OpenComponent<MudAlert>(5);
            builder.AddComponentParameter(6, "Severity", Severity.Info);
            builder.AddComponentParameter(7, "Class", "mb-4");
            builder.AddComponentParameter(8, "Dense", true);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(alert => alert.AddContent(10, (string)L["UpdatingMedicationCatalog"])));
            builder.CloseComponent();

            builder.OpenComponent<MudProgressLinear>(12);
            builder.AddComponentParameter(13, "Color", Color.Primary);
            builder.AddComponentParameter(14, "Indeterminate", true);
            builder.AddComponentParameter(15, "Class", "mb-4");
            builder.CloseComponent();
        }

        if (_showForm && _editingMedication != null)
        {
            RenderForm(builder, _editingMedication);
        }

        RenderTable(builder);

        // The hint appears only for an unfiltered list at or above PreviewSize rows; for example
        // 500 rows with an empty search show it, while 499 rows, or any row count with a search
        // term, do not.
        if (string.IsNullOrWhiteSpace(_searchTerm) && _medications.Count >= PreviewSize)
        {
            builder.OpenComponent<MudText>(240);
            builder.AddComponentParameter(241, "Typo", Typo.caption);
            builder.AddComponentParameter(242, "Color", Color.Secondary);
            builder.AddComponentParameter(243, "Class", "mt-2 d-block");
            builder.AddAttribute(244, "ChildContent", (RenderFragment)(hint =>
                hint.AddContent(245, string.Format(L["MedicationsPreviewHint"].Value, PreviewSize))));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Draws the edit panel for the given DTO, which is always _editingMedication at the call site,
    /// with title, field grid and Cancel/Save buttons.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder, MedicationCreateUpdateDto editing)
    {
        builder.OpenComponent<RevealOnChange>(16);
        // Receives the DTO instance itself as Key; AddNewMedication and EditMedication each create
        // a fresh instance, so each opening of the form passes a different key.
        builder.AddComponentParameter(17, "Key", editing);
        builder.AddComponentParameter(18, "WhenShown", true);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(20);
        builder.AddComponentParameter(21, "Class", "pa-4 mb-4");
        builder.AddComponentParameter(22, "Elevation", 2);
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(24);
            paper.AddComponentParameter(25, "Typo", Typo.h6);
            paper.AddComponentParameter(26, "Class", "mb-4");
            paper.AddAttribute(27, "ChildContent", (RenderFragment)RenderFormTitle);
            paper.CloseComponent();

            paper.OpenComponent<MudGrid>(30);
            // Fields are rendered against the captured editing instance, so typed values land on
            // that object directly.
            paper.AddAttribute(31, "ChildContent", (RenderFragment)(grid => RenderFormFields(grid, editing)));
            paper.CloseComponent();

            paper.OpenElement(101, "div");
            paper.AddAttribute(102, "class", "d-flex justify-end mt-4");

            paper.OpenComponent<MudButton>(103);
            paper.AddComponentParameter(104, "Variant", Variant.Outlined);
            // Cancel discards the working copy without calling any service.
            paper.AddComponentParameter(105, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
            paper.AddComponentParameter(106, "Class", "me-2");
            paper.AddAttribute(107, "ChildContent", (RenderFragment)(text => text.AddContent(108, (string)L["Cancel"])));
            paper.CloseComponent();

            paper.OpenComponent<MudButton>(110);
            paper.AddComponentParameter(111, "Variant", Variant.Filled);
            paper.AddComponentParameter(112, "Color", Color.Primary);
            // Save validates and then creates or updates depending on whether the DTO has an Id.
            paper.AddComponentParameter(113, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveMedication));
            paper.AddAttribute(114, "ChildContent", (RenderFragment)(text => text.AddContent(115, (string)L["Save"])));
            paper.CloseComponent();

            paper.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderFormTitle(RenderTreeBuilder builder)
    {
        // An Id means an existing medication is being edited; a fresh DTO from AddNewMedication
        // has none, so it gets the "new" title.
        var isEditing = _editingMedication?.Id.HasValue ?? false;
        builder.AddContent(28, isEditing ? (string)L["EditMedication"] : (string)L["NewMedicationTitle"]);
    }

    /// <summary>
    /// Each ValueChanged callback assigns the new value straight onto the DTO; creating the
    /// callback with this as receiver makes the page re-render after each change.
    /// </summary>
    private void RenderFormFields(RenderTreeBuilder grid, MedicationCreateUpdateDto editing)
    {
        grid.OpenComponent<MudItem>(32);
        grid.AddComponentParameter(33, "xs", 12);
        grid.AddComponentParameter(34, "sm", 6);
        grid.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(36);
            // Name is the only field marked Required here, and SaveMedication separately rejects a
            // blank name.
            item.AddComponentParameter(37, "AutoFocus", true);
            item.AddComponentParameter(38, "Variant", Variant.Outlined);
            item.AddComponentParameter(39, "Label", (string)L["MedicationName"]);
            item.AddComponentParameter(40, "Required", true);
            item.AddComponentParameter(41, "RequiredError", (string)L["Required"]);
            item.AddComponentParameter(42, "Value", editing.Name);
            item.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.Name = value));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(45);
        grid.AddComponentParameter(46, "xs", 12);
        grid.AddComponentParameter(47, "sm", 6);
        grid.AddAttribute(48, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(49);
            item.AddComponentParameter(50, "Variant", Variant.Outlined);
            item.AddComponentParameter(51, "Label", (string)L["GenericName"]);
            item.AddComponentParameter(52, "Value", editing.GenericName);
            item.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.GenericName = value));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(55);
        grid.AddComponentParameter(56, "xs", 12);
        grid.AddComponentParameter(57, "sm", 4);
        grid.AddAttribute(58, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudSelect<Guid?>>(59);
            item.AddComponentParameter(60, "Variant", Variant.Outlined);
            item.AddComponentParameter(61, "Label", (string)L["Type"]);
            // Clearable lets the user set the type back to null, which the Guid? field accepts.
            item.AddComponentParameter(62, "Clearable", true);
            item.AddComponentParameter(63, "Value", editing.MedicationTypeId);
            item.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => editing.MedicationTypeId = value));
            item.AddAttribute(65, "ChildContent", (RenderFragment)(options =>
            {
                // Options come from _medicationTypes, so an empty lookup leaves the select with no
                // choices.
                foreach (var type in _medicationTypes)
                {
                    options.OpenComponent<MudSelectItem<Guid?>>(66);
                    // Cast to Guid? so the item value has the same type as the MudSelect<Guid?>
                    // and matches editing.MedicationTypeId.
                    options.AddComponentParameter(67, "Value", (Guid?)type.Id);
                    options.AddAttribute(68, "ChildContent", (RenderFragment)(text => text.AddContent(69, type.Name)));
                    options.CloseComponent();
                }
            }));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(71);
        grid.AddComponentParameter(72, "xs", 12);
        grid.AddComponentParameter(73, "sm", 4);
        grid.AddAttribute(74, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(75);
            item.AddComponentParameter(76, "Variant", Variant.Outlined);
            item.AddComponentParameter(77, "Label", (string)L["DosageForm"]);
            item.AddComponentParameter(78, "Value", editing.DosageForm);
            item.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.DosageForm = value));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(81);
        grid.AddComponentParameter(82, "xs", 12);
        grid.AddComponentParameter(83, "sm", 4);
        grid.AddAttribute(84, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(85);
            item.AddComponentParameter(86, "Variant", Variant.Outlined);
            item.AddComponentParameter(87, "Label", (string)L["Strength"]);
            item.AddComponentParameter(88, "Value", editing.Strength);
            item.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.Strength = value));
            item.CloseComponent();
        }));
        grid.CloseComponent();

        grid.OpenComponent<MudItem>(91);
        grid.AddComponentParameter(92, "xs", 12);
        grid.AddAttribute(93, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudTextField<string>>(94);
            item.AddComponentParameter(95, "Variant", Variant.Outlined);
            item.AddComponentParameter(96, "Label", (string)L["Notes"]);
            item.AddComponentParameter(97, "Lines", 2);
            item.AddComponentParameter(98, "Value", editing.Notes);
            item.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<string>(this, value => editing.Notes = value));
            item.CloseComponent();
        }));
        grid.CloseComponent();
    }

    /// <summary>
    /// Configures the shared DataTable with the current list, search binding, toolbar, header,
    /// per-row template and an add button for the empty state.
    /// </summary>
    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataTable<MedicationDto>>(116);
        builder.AddComponentParameter(117, "Items", (IEnumerable<MedicationDto>)_medications);
        // The table shows loading both during a search and during a catalog update.
        builder.AddComponentParameter(118, "Loading", _isLoading || _isUpdating);
        builder.AddComponentParameter(119, "SearchTerm", _searchTerm);
        // Typing in the table's search box runs a new server search rather than filtering the
        // loaded list locally.
        builder.AddComponentParameter(120, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnMedicationSearchChanged));
        builder.AddComponentParameter(121, "SearchPlaceholder", (string)L["SearchMedications"]);
        builder.AddComponentParameter(122, "CountLabel", (string)L["Medications"]);
        builder.AddComponentParameter(123, "EmptyTitle", (string)L["NoMedicationsFound"]);
        builder.AddComponentParameter(124, "EmptyIcon", MedicationIcon);
        builder.AddAttribute(125, "ToolbarActions", (RenderFragment)RenderToolbarActions);
        builder.AddAttribute(143, "HeaderContent", (RenderFragment)RenderHeader);
        // The row template returns a fragment per medication, and RenderRow's lambdas capture that
        // medication so each row's buttons act on their own item.
        builder.AddAttribute(172, "RowTemplate", (RenderFragment<MedicationDto>)(medication => row => RenderRow(row, medication)));
        builder.AddAttribute(231, "EmptyAction", (RenderFragment)(action =>
        {
            action.OpenComponent<MudButton>(232);
            action.AddComponentParameter(233, "Variant", Variant.Filled);
            action.AddComponentParameter(234, "Color", Color.Primary);
            action.AddComponentParameter(235, "StartIcon", Icons.Material.Filled.Add);
            // Adding is blocked only during a catalog update, not during a plain search.
            action.AddComponentParameter(236, "Disabled", _isUpdating);
            action.AddComponentParameter(237, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewMedication));
            action.AddAttribute(238, "ChildContent", (RenderFragment)(text => text.AddContent(239, (string)L["AddMedication"])));
            action.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderToolbarActions(RenderTreeBuilder toolbar)
    {
        toolbar.OpenComponent<MudButton>(126);
        toolbar.AddComponentParameter(127, "Variant", Variant.Outlined);
        toolbar.AddComponentParameter(128, "Color", Color.Primary);
        toolbar.AddComponentParameter(129, "StartIcon", CatalogUpdateIcon);
        // The update button is also disabled while a search is loading, so an update cannot start
        // before the list has settled.
        toolbar.AddComponentParameter(130, "Disabled", _isUpdating || _isLoading);
        toolbar.AddComponentParameter(131, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateCatalog));
        toolbar.AddAttribute(132, "ChildContent", (RenderFragment)(text => text.AddContent(133, (string)L["UpdateMedicationCatalog"])));
        toolbar.CloseComponent();

        toolbar.OpenComponent<MudButton>(135);
        toolbar.AddComponentParameter(136, "Variant", Variant.Filled);
        toolbar.AddComponentParameter(137, "Color", Color.Primary);
        toolbar.AddComponentParameter(138, "StartIcon", Icons.Material.Filled.Add);
        toolbar.AddComponentParameter(139, "Disabled", _isUpdating);
        toolbar.AddComponentParameter(140, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNewMedication));
        toolbar.AddAttribute(141, "ChildContent", (RenderFragment)(text => text.AddContent(142, (string)L["AddMedication"])));
        toolbar.CloseComponent();
    }

    /// <summary>
    /// Seven header cells, in the same order as the cells RenderRow emits; adding or moving a
    /// column needs both methods changed together.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder header)
    {
        header.OpenComponent<MudTh>(144);
        header.AddComponentParameter(145, "Class", "medications-table__name");
        header.AddAttribute(146, "ChildContent", (RenderFragment)(text => text.AddContent(147, (string)L["Name"])));
        header.CloseComponent();

        header.OpenComponent<MudTh>(149);
        header.AddAttribute(150, "ChildContent", (RenderFragment)(text => text.AddContent(151, (string)L["GenericName"])));
        header.CloseComponent();

        header.OpenComponent<MudTh>(153);
        header.AddAttribute(154, "ChildContent", (RenderFragment)(text => text.AddContent(155, (string)L["Type"])));
        header.CloseComponent();

        header.OpenComponent<MudTh>(157);
        header.AddAttribute(158, "ChildContent", (RenderFragment)(text => text.AddContent(159, (string)L["DosageForm"])));
        header.CloseComponent();

        header.OpenComponent<MudTh>(161);
        header.AddAttribute(162, "ChildContent", (RenderFragment)(text => text.AddContent(163, (string)L["Strength"])));
        header.CloseComponent();

        header.OpenComponent<MudTh>(165);
        header.AddAttribute(166, "ChildContent", (RenderFragment)(text => text.AddContent(167, (string)L["Status"])));
        header.CloseComponent();

        header.OpenComponent<MudTh>(169);
        header.AddAttribute(170, "ChildContent", (RenderFragment)(text => text.AddContent(171, (string)L["Actions"])));
        header.CloseComponent();
    }

    /// <summary>
    /// Each cell carries a DataLabel with the same localized column name as the header.
    /// </summary>
    private void RenderRow(RenderTreeBuilder row, MedicationDto medication)
    {
        row.OpenComponent<MudTd>(173);
        row.AddComponentParameter(174, "DataLabel", (string)L["Name"]);
        row.AddAttribute(175, "ChildContent", (RenderFragment)(cell => cell.AddContent(176, medication.Name)));
        row.CloseComponent();

        row.OpenComponent<MudTd>(178);
        row.AddComponentParameter(179, "DataLabel", (string)L["GenericName"]);
        row.AddComponentParameter(180, "Class", "medications-table__generic");
        row.AddAttribute(181, "ChildContent", (RenderFragment)(cell => cell.AddContent(182, medication.GenericName)));
        row.CloseComponent();

        row.OpenComponent<MudTd>(184);
        row.AddComponentParameter(185, "DataLabel", (string)L["Type"]);
        row.AddAttribute(186, "ChildContent", (RenderFragment)(cell => cell.AddContent(187, medication.MedicationTypeName)));
        row.CloseComponent();

        row.OpenComponent<MudTd>(189);
        row.AddComponentParameter(190, "DataLabel", (string)L["DosageForm"]);
        row.AddAttribute(191, "ChildContent", (RenderFragment)(cell => cell.AddContent(192, medication.DosageForm)));
        row.CloseComponent();

        row.OpenComponent<MudTd>(194);
        row.AddComponentParameter(195, "DataLabel", (string)L["Strength"]);
        row.AddAttribute(196, "ChildContent", (RenderFragment)(cell => cell.AddContent(197, medication.Strength)));
        row.CloseComponent();

        row.OpenComponent<MudTd>(199);
        row.AddComponentParameter(200, "DataLabel", (string)L["Status"]);
        row.AddAttribute(201, "ChildContent", (RenderFragment)(cell =>
        {
            // IsActive chooses between a success-toned "Active" pill and a muted "Inactive" pill.
            if (medication.IsActive)
            {
                cell.OpenComponent<StatusPill>(202);
                cell.AddComponentParameter(203, "Tone", StatusTone.Success);
                cell.AddComponentParameter(204, "Label", (string)L["Active"]);
                cell.CloseComponent();
            }
            else
            {
                cell.OpenComponent<StatusPill>(205);
                cell.AddComponentParameter(206, "Tone", StatusTone.Muted);
                cell.AddComponentParameter(207, "Label", (string)L["Inactive"]);
                cell.CloseComponent();
            }
        }));
        row.CloseComponent();

        row.OpenComponent<MudTd>(209);
        row.AddComponentParameter(210, "DataLabel", (string)L["Actions"]);
        row.AddAttribute(211, "ChildContent", (RenderFragment)(cell =>
        {
            // Shared catalogue entries get a label instead of buttons; the early return means they
            // can be neither edited nor deleted from this page.
            if (medication.IsShared)
            {
                cell.OpenComponent<StatusPill>(212);
                cell.AddComponentParameter(213, "Tone", StatusTone.Muted);
                cell.AddComponentParameter(214, "Label", (string)L["SharedCatalogue"]);
                cell.CloseComponent();
                return;
            }

            cell.OpenComponent<MudIconButton>(215);
            cell.AddComponentParameter(216, "aria-label", L["Edit"]);
            cell.AddComponentParameter(217, "title", L["Edit"]);
            cell.AddComponentParameter(218, "Icon", Icons.Material.Filled.Edit);
            cell.AddComponentParameter(219, "Size", Size.Small);
            cell.AddComponentParameter(220, "Disabled", _isUpdating);
            // The lambda passes this row's medication, so EditMedication copies exactly that item
            // into the form.
            cell.AddComponentParameter(221, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditMedication(medication)));
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(223);
            cell.AddComponentParameter(224, "aria-label", L["Delete"]);
            cell.AddComponentParameter(225, "title", L["Delete"]);
            cell.AddComponentParameter(226, "Icon", Icons.Material.Filled.Delete);
            cell.AddComponentParameter(227, "Size", Size.Small);
            cell.AddComponentParameter(228, "Color", Color.Error);
            cell.AddComponentParameter(229, "Disabled", _isUpdating);
            // Delete goes through a confirmation dialog inside DeleteMedication before any service
            // call.
            cell.AddComponentParameter(230, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteMedication(medication)));
            cell.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Types load before the medication list, and the "/new" check runs last, so a form opened from
    /// that route sits above an already loaded table.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _medicationTypes = await LookupService.GetMedicationTypesAsync();
        await LoadMedications();

        // A case-insensitive substring test: for example "/medications/new" or "/Medications/NEW"
        // opens an empty form, while "/medications" does not.
        if (NavigationManager.Uri.Contains("/new", StringComparison.OrdinalIgnoreCase))
        {
            AddNewMedication();
        }
    }

    /// <summary>
    /// Reloads using the stored term, which is empty on first load and so fetches the unfiltered
    /// list.
    /// </summary>
    private async Task LoadMedications()
    {
        await SearchMedications(_searchTerm);
    }

    private Task OnMedicationSearchChanged(string term) => SearchMedications(term);

    /// <summary>
    /// Shared by initial load, search box changes, saves, deletes and catalog updates, so all of
    /// them honor the same stored term.
    /// </summary>
    private async Task SearchMedications(string searchTerm)
    {
        _searchTerm = searchTerm ?? string.Empty;
        _isLoading = true;

        try
        {
            var result = await MedicationService.SearchMedicationsAsync(_searchTerm);
            // An invalid or empty response leaves the previous list in place; no error message is
            // shown from here.
            if (result.Valid && result.Response != null)
            {
                _medications = result.Response.ToList();
            }
        }
        finally
        {
            // Runs even if the service throws, so the table never stays stuck in the loading
            // state.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Asks for confirmation, runs the catalog update, reports the outcome and then reloads both
    /// the types and the medication list.
    /// </summary>
    private async Task UpdateCatalog()
    {
        var confirmed = await DialogService.ShowMessageBoxAsync(
            L["UpdateMedicationCatalog"],
            L["UpdateMedicationCatalogConfirm"],
            yesText: L["Yes"], noText: L["No"]);

        // The message box result is a nullable bool, so closing it without choosing counts the
        // same as answering no.
        if (confirmed != true)
        {
            return;
        }

        // The UI already re-rendered after the dialog await, so StateHasChanged is needed to show
        // the banner and disabled buttons before the long update call.
        _isUpdating = true;
        StateHasChanged();

        try
        {
            var result = await CatalogUpdateService.UpdateCatalogAsync();

            // A failed result shows the service's error text, or the generic localized failure
            // text when the service supplies none; the return still passes through finally, which
            // clears _isUpdating.
            if (!result.Valid || result.Response == null)
            {
                Snackbar.Add(
                    result.GetErrorMessage() ?? L["MedicationCatalogUpdateFailed"],
                    Severity.Error);
                return;
            }

            // The localized template receives Added, Updated, TotalSource and SourceMode as
            // arguments 0 to 3, in that order.
            var message = string.Format(
                L["MedicationCatalogUpdated"].Value,
                result.Response.Added,
                result.Response.Updated,
                result.Response.TotalSource,
                result.Response.SourceMode);

            Snackbar.Add(message, Severity.Success);

            // Types are reloaded as well as medications so the form's type options match the
            // refreshed catalog.
            _medicationTypes = await LookupService.GetMedicationTypesAsync();
            await SearchMedications(_searchTerm);
        }
        catch (Exception ex)
        {
            Snackbar.Add(
                $"{L["MedicationCatalogUpdateFailed"]}: {ex.Message}",
                Severity.Error);
        }
        finally
        {
            _isUpdating = false;
        }
    }

    /// <summary>
    /// Copies the row into a new create/update DTO, so form edits do not touch the displayed row
    /// until a save reloads the list.
    /// </summary>
    private void EditMedication(MedicationDto medication)
    {
        _editingMedication = new MedicationCreateUpdateDto
        {
            Id = medication.Id,
            Name = medication.Name,
            GenericName = medication.GenericName,
            MedicationTypeId = medication.MedicationTypeId,
            DosageForm = medication.DosageForm,
            Strength = medication.Strength,
            Notes = medication.Notes,
            IsActive = medication.IsActive
        };
        _showForm = true;
    }

    /// <summary>
    /// A blank DTO has no Id, which makes the form title and SaveMedication treat it as a new
    /// medication.
    /// </summary>
    private void AddNewMedication()
    {
        _editingMedication = new MedicationCreateUpdateDto();
        _showForm = true;
    }

    private void CancelEdit()
    {
        _editingMedication = null;
        _showForm = false;
    }

    /// <summary>
    /// Validates the name, chooses update or create by Id, and on success closes the form and
    /// reloads with the current filter.
    /// </summary>
    private async Task SaveMedication()
    {
        // A whitespace-only name is rejected here before any service call, and the form stays
        // open.
        if (_editingMedication == null || string.IsNullOrWhiteSpace(_editingMedication.Name))
        {
            Snackbar.Add(L["MedicationNameRequired"], Severity.Warning);
            return;
        }

        var result = _editingMedication.Id.HasValue
            ? await MedicationService.UpdateMedicationAsync(_editingMedication)
            : await MedicationService.CreateMedicationAsync(_editingMedication);

        // On failure the form remains open with the entered values, so the user can correct them
        // and save again.
        if (result.Valid)
        {
            Snackbar.Add(L["MedicationSavedSuccessfully"], Severity.Success);
            _showForm = false;
            _editingMedication = null;
            await SearchMedications(_searchTerm);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Asks for confirmation by name, deletes by Id, and reloads the list only when the delete
    /// succeeds.
    /// </summary>
    private async Task DeleteMedication(MedicationDto medication)
    {
        var confirmed = await DialogConfirmations.ConfirmDeleteAsync(
            DialogService, L, medication.Name);

        // Declining leaves both the list and the server untouched.
        if (!confirmed)
            return;

        var result = await MedicationService.DeleteMedicationAsync(medication.Id);
        if (result.Valid)
        {
            Snackbar.Add(L["MedicationDeletedSuccessfully"], Severity.Success);
            await SearchMedications(_searchTerm);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
