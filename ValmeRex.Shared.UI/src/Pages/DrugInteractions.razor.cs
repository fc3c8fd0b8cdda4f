/*
 * Renders a drug-interaction page with two tabs inside a module guard. One tab picks a patient and
 * shows that patient's interactions in a panel. The other searches, adds and deletes entries in a
 * shared interaction list. BuildRenderTree builds the whole markup tree by hand, and its event
 * callbacks write a few private fields that the next render reads back. A patient comes either
 * from the route id in OnParametersSetAsync or from the autocomplete through SearchPatients and
 * OnPatientSelected. On the database tab, a typed term passes through OnSearchDrugChanged into
 * SearchInteractions, and SaveInteraction and DeleteInteraction call the service before refreshing
 * or trimming the list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.DTOs;
using ValmeRex.Data.Models;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Both routes require an authorized user. The second route binds its GUID segment to
/// PatientIdParam, and the guid constraint stops a non-GUID segment from matching this page at all.
/// </summary>
[Authorize]
[Route("/drug-interactions")]
[Route("/drug-interactions/{PatientIdParam:guid}")]
public class DrugInteractions : ComponentBase
{
    /// <summary>
    /// The icons are raw SVG path markup passed straight to MudBlazor icon parameters.
    /// </summary>
    private const string WarningIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z\"/>";
    /// <summary>
    /// Marks the database tab header, while the next constant is handed to the table as its
    /// empty-state icon.
    /// </summary>
    private const string DatabaseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M2 20h20v-4H2v4zm2-3h2v2H4v-2zM2 4v4h20V4H2zm4 3H4V5h2v2zm-4 7h20v-4H2v4zm2-3h2v2H4v-2z\"/>";
    private const string EmptyDatabaseIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M2 20h20v-4H2v4zm2-3h2v2H4v-2zM2 4v4h20V4H2zm4 3H4V5h2v2zm-4 7h20v-4H2v4zm2-3h2v2H4v-2z\"/>";
    /// <summary>
    /// Used by the toolbar button that opens the new-interaction dialog, while DeleteIcon below
    /// goes on each table row's delete button.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IPatientService PatientService { get; set; } = default!;
    /// <summary>
    /// These are set by the framework when the component is created, before parameters are applied,
    /// and the default! initializers only silence nullable warnings.
    /// </summary>
    [Inject] private IDrugInteractionService DrugService { get; set; } = default!;

    /// <summary>
    /// The selected patient, or null while none is chosen. Both the route lookup and the
    /// autocomplete write it, and it decides whether the patient panel renders.
    /// </summary>
    private PatientDto? _patient;
    /// <summary>
    /// Starts empty, so the database table stays empty until a term is typed.
    /// </summary>
    private string _searchDrug = "";
    /// <summary>
    /// True only while the awaited interaction lookup is running, and it feeds the table's Loading
    /// parameter.
    /// </summary>
    private bool _isSearching;
    
    /// <summary>
    /// The table holds this exact instance, so Clear and RemoveAll act on what it shows. A
    /// successful search swaps in a new list, which the next render passes down.
    /// </summary>
    private List<DrugInteractionDto> _knownInteractions = new();
    /// <summary>
    /// Opened only by ShowNewInteraction, and closed by Cancel, by a successful save, or by the
    /// dialog itself through VisibleChanged.
    /// </summary>
    private bool _showInteractionDialog = false;
    /// <summary>
    /// The single DTO that every dialog field writes into. It is replaced each time the dialog
    /// opens and is sent unchanged to AddInteractionAsync on save.
    /// </summary>
    private DrugInteractionDto _newInteraction = new();

    /// <summary>
    /// Null on the plain route. On the second route it holds the parsed GUID segment, which
    /// OnParametersSetAsync compares with the patient already shown.
    /// </summary>
    [Parameter] public Guid? PatientIdParam { get; set; }

    /// <summary>
    /// The tree is built by hand. Sequence numbers are fixed literals per source position and
    /// Blazor uses them to diff renders, so they must not be computed or reordered. The loop below
    /// reuses one number on every pass, which the framework expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The module guard wraps the whole page, including the dialog, so nothing renders unless
        // the module check passes.
        builder.OpenComponent<ModuleGuard>(0);
        // The module key is a literal string and is not taken from the type, so renaming the class
        // leaves the guard's check unchanged.
        builder.AddComponentParameter(1, "Module", "DrugInteractions");
        // Everything inside this lambda is the guard's child content and is written to the builder
        // passed into it: the header, the tabs and the dialog.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<PageHeader>(3);
            page.AddComponentParameter(4, "Title", L["DrugInteractions"].Value);
            page.CloseComponent();

            page.OpenComponent<MudTabs>(6);
            page.AddComponentParameter(7, "Elevation", 2);
            page.AddComponentParameter(8, "Rounded", true);
            page.AddComponentParameter(9, "ApplyEffectsToContainer", true);
            page.AddComponentParameter(10, "TabPanelsClass", "pa-4");
            // Each nested RenderFragment lambda receives its own builder, which is why the tab
            // panels below write to tabs and not to page.
            page.AddAttribute(11, "ChildContent", (RenderFragment)(tabs =>
            {
                // Interaction checker tab
                tabs.OpenComponent<MudTabPanel>(12);
                tabs.AddComponentParameter(13, "Text", L["InteractionChecker"].Value);
                tabs.AddComponentParameter(14, "Icon", WarningIcon);
                tabs.AddAttribute(15, "ChildContent", (RenderFragment)(checker =>
                {
                    checker.OpenComponent<MudPaper>(16);
                    checker.AddComponentParameter(17, "Class", "pa-4 mb-4");
                    checker.AddComponentParameter(18, "Elevation", 2);
                    checker.AddAttribute(19, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<MudAutocomplete<PatientDto>>(20);
                        paper.AddComponentParameter(21, "Label", L["SelectPatient"].Value);
                        // Binding Value to _patient makes a patient loaded from the route show as
                        // already selected in the autocomplete.
                        paper.AddComponentParameter(22, "Value", _patient);
                        // The autocomplete calls SearchPatients with the typed text and its own
                        // cancellation token, which is passed on to the service.
                        paper.AddComponentParameter(23, "SearchFunc",
                            new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                        // Sets the text shown for a selected patient, and a null patient shows as
                        // an empty box without throwing.
                        paper.AddComponentParameter(24, "ToStringFunc",
                            new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
                        paper.AddComponentParameter(25, "Variant", Variant.Outlined);
                        // Clearing the text sets Value to null, which reaches OnPatientSelected as
                        // null and hides the patient panel.
                        paper.AddComponentParameter(26, "ResetValueOnEmptyText", true);
                        // The callback is created against this component, so the page re-renders
                        // after OnPatientSelected runs. The panel then appears or disappears
                        // without a manual StateHasChanged.
                        paper.AddComponentParameter(27, "ValueChanged",
                            EventCallback.Factory.Create<PatientDto>(this, new Action<PatientDto>(OnPatientSelected)));
                        paper.CloseComponent();
                    }));
                    checker.CloseComponent();

                    // The panel is rendered only while a patient is selected, and it receives that
                    // patient's id.
                    if (_patient is not null)
                    {
                        // Without a key, switching from one patient to another keeps this same
                        // panel instance in place and only changes its PatientId parameter.
                        checker.OpenComponent<PatientDrugInteractionsPanel>(28);
                        checker.AddComponentParameter(29, "PatientId", _patient.Id);
                        checker.CloseComponent();
                    }
                }));
                tabs.CloseComponent();

                // Interaction database tab
                tabs.OpenComponent<MudTabPanel>(31);
                tabs.AddComponentParameter(32, "Text", L["InteractionDatabase"].Value);
                tabs.AddComponentParameter(33, "Icon", DatabaseIcon);
                tabs.AddAttribute(34, "ChildContent", (RenderFragment)(database =>
                {
                    // A generic table over the interaction DTOs, whose items, search box, toolbar,
                    // header and rows are all supplied below.
                    database.OpenComponent<DataTable<DrugInteractionDto>>(35);
                    // The table gets the same list instance that searches replace and deletes edit
                    // in place.
                    database.AddComponentParameter(36, "Items", (IEnumerable<DrugInteractionDto>)_knownInteractions);
                    // Drives the table's loading indicator only while a service search is running.
                    database.AddComponentParameter(37, "Loading", _isSearching);
                    // SearchTerm and SearchTermChanged form a two-way binding. The table shows
                    // _searchDrug and reports each change to OnSearchDrugChanged, which stores the
                    // term and runs the lookup.
                    database.AddComponentParameter(38, "SearchTerm", _searchDrug);
                    database.AddComponentParameter(39, "SearchTermChanged",
                        EventCallback.Factory.Create<string>(this, new Func<string, Task>(OnSearchDrugChanged)));
                    database.AddComponentParameter(40, "SearchPlaceholder", L["SearchDrug"].Value);
                    // CountLabel reuses the tab title, and EmptyTitle shows while the list is
                    // empty, which is the state before any term is typed.
                    database.AddComponentParameter(41, "CountLabel", L["InteractionDatabase"].Value);
                    database.AddComponentParameter(42, "EmptyTitle", L["NoDataAvailable"].Value);
                    database.AddComponentParameter(43, "EmptyIcon", EmptyDatabaseIcon);
                    database.AddAttribute(44, "ToolbarActions", (RenderFragment)(toolbar =>
                    {
                        toolbar.OpenComponent<MudButton>(45);
                        toolbar.AddComponentParameter(46, "Variant", Variant.Filled);
                        toolbar.AddComponentParameter(47, "Color", Color.Primary);
                        toolbar.AddComponentParameter(48, "StartIcon", AddIcon);
                        // The Action is wrapped to fit a MouseEventArgs callback, so the click
                        // arguments are dropped and ShowNewInteraction runs with none.
                        toolbar.AddComponentParameter(49, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, new Action(ShowNewInteraction)));
                        toolbar.AddAttribute(50, "ChildContent", (RenderFragment)(text =>
                            text.AddContent(51, L["AddInteraction"].Value)));
                        toolbar.CloseComponent();
                    }));
                    database.AddAttribute(52, "HeaderContent", (RenderFragment)(header =>
                    {
                        // Header cells line up by position with the six cells built in
                        // RowTemplate, so adding or moving a column means changing both places.
                        header.OpenComponent<MudTh>(53);
                        header.AddAttribute(54, "ChildContent", (RenderFragment)(cell => cell.AddContent(55, L["Drug1"].Value)));
                        header.CloseComponent();

                        header.OpenComponent<MudTh>(57);
                        header.AddAttribute(58, "ChildContent", (RenderFragment)(cell => cell.AddContent(59, L["Drug2"].Value)));
                        header.CloseComponent();

                        header.OpenComponent<MudTh>(61);
                        header.AddAttribute(62, "ChildContent", (RenderFragment)(cell => cell.AddContent(63, L["Severity"].Value)));
                        header.CloseComponent();

                        header.OpenComponent<MudTh>(65);
                        header.AddAttribute(66, "ChildContent", (RenderFragment)(cell => cell.AddContent(67, L["Description"].Value)));
                        header.CloseComponent();

                        header.OpenComponent<MudTh>(69);
                        header.AddAttribute(70, "ChildContent", (RenderFragment)(cell => cell.AddContent(71, L["ClinicalEffect"].Value)));
                        header.CloseComponent();

                        header.OpenComponent<MudTh>(73);
                        header.AddAttribute(74, "ChildContent", (RenderFragment)(cell => cell.AddContent(75, L["Actions"].Value)));
                        header.CloseComponent();
                    }));
                    // The template is called once per item with that item, and every nested lambda
                    // captures it, so each cell and each delete button reads its own row's data.
                    database.AddAttribute(76, "RowTemplate", (RenderFragment<DrugInteractionDto>)(item => row =>
                    {
                        row.OpenComponent<MudTd>(77);
                        // DataLabel gives each cell its column caption for MudBlazor's stacked
                        // layout on narrow screens.
                        row.AddComponentParameter(78, "DataLabel", L["Drug1"].Value);
                        row.AddAttribute(79, "ChildContent", (RenderFragment)(cell => cell.AddContent(80, item.Drug1Name)));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(82);
                        row.AddComponentParameter(83, "DataLabel", L["Drug2"].Value);
                        row.AddAttribute(84, "ChildContent", (RenderFragment)(cell => cell.AddContent(85, item.Drug2Name)));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(87);
                        row.AddComponentParameter(88, "DataLabel", L["Severity"].Value);
                        row.AddAttribute(89, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<StatusPill>(90);
                            // The tone comes from the shared mapping in GetSeverityTone. The label
                            // is looked up by the item's SeverityName, so that key needs a
                            // localized entry.
                            cell.AddComponentParameter(91, "Tone", GetSeverityTone(item.Severity));
                            cell.AddComponentParameter(92, "Label", L[item.SeverityName].Value);
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(94);
                        row.AddComponentParameter(95, "DataLabel", L["Description"].Value);
                        // Long descriptions are cut off with an ellipsis at 250px to keep rows to
                        // a steady height.
                        row.AddComponentParameter(96, "Style", "max-width: 250px; overflow: hidden; text-overflow: ellipsis;");
                        row.AddAttribute(97, "ChildContent", (RenderFragment)(cell => cell.AddContent(98, item.Description)));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(100);
                        row.AddComponentParameter(101, "DataLabel", L["ClinicalEffect"].Value);
                        // A missing clinical effect shows a dash instead of an empty cell.
                        row.AddAttribute(102, "ChildContent", (RenderFragment)(cell => cell.AddContent(103, item.ClinicalEffect ?? "—")));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(105);
                        row.AddComponentParameter(106, "DataLabel", L["Actions"].Value);
                        row.AddAttribute(107, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<MudIconButton>(108);
                            cell.AddComponentParameter(109, "Icon", DeleteIcon);
                            cell.AddComponentParameter(110, "Size", Size.Small);
                            cell.AddComponentParameter(111, "Color", Color.Error);
                            // The lambda captures this row's item, so the button passes that row's
                            // Id to DeleteInteraction, which asks for confirmation first.
                            cell.AddComponentParameter(112, "OnClick",
                                EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => DeleteInteraction(item.Id.Value))));
                            // The icon button has no visible text, so the same localized word
                            // serves as both the accessible label and the hover tooltip.
                            cell.AddComponentParameter(113, "aria-label", L["Delete"].Value);
                            cell.AddComponentParameter(114, "title", L["Delete"].Value);
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    database.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            page.CloseComponent();

            // New interaction dialog
            page.OpenComponent<MudDialog>(116);
            // With FullWidth set, the dialog stretches to the medium width cap whatever its
            // contents.
            page.AddComponentParameter(117, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
            // Visible and VisibleChanged bind the dialog to _showInteractionDialog. A close
            // started by the dialog itself also clears the field, so a later render does not
            // reopen it.
            page.AddComponentParameter(118, "Visible", _showInteractionDialog);
            page.AddComponentParameter(119, "VisibleChanged",
                EventCallback.Factory.Create<bool>(this, new Action<bool>(value => _showInteractionDialog = value)));
            page.AddAttribute(120, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(121);
                title.AddComponentParameter(122, "Typo", Typo.h6);
                title.AddAttribute(123, "ChildContent", (RenderFragment)(text => text.AddContent(124, L["AddInteraction"].Value)));
                title.CloseComponent();
            }));
            page.AddAttribute(125, "DialogContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<MudGrid>(126);
                dialog.AddAttribute(127, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(128);
                    // With xs 12 and sm 6, the two drug fields and the severity select sit side by
                    // side from the small breakpoint up and stack on narrower screens.
                    grid.AddComponentParameter(129, "xs", 12);
                    grid.AddComponentParameter(130, "sm", 6);
                    grid.AddAttribute(131, "ChildContent", (RenderFragment)(field =>
                    {
                        field.OpenComponent<MudTextField<string>>(132);
                        // Each keystroke updates the DTO, so the value is current when Save is
                        // clicked.
                        field.AddComponentParameter(133, "Immediate", true);
                        field.AddComponentParameter(134, "Label", L["Drug1"].Value);
                        // Required and RequiredError drive the field's own error display, which
                        // shows the localized message when the field is left empty.
                        field.AddComponentParameter(135, "Required", true);
                        field.AddComponentParameter(136, "RequiredError", L["Required"].Value);
                        field.AddComponentParameter(137, "Variant", Variant.Outlined);
                        // Value is read from the DTO on each render, so once ShowNewInteraction
                        // swaps in a new instance, the field shows that instance's empty value.
                        field.AddComponentParameter(138, "Value", _newInteraction.Drug1Name);
                        field.AddComponentParameter(139, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, new Action<string>(value => _newInteraction.Drug1Name = value)));
                        field.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(141);
                    grid.AddComponentParameter(142, "xs", 12);
                    grid.AddComponentParameter(143, "sm", 6);
                    grid.AddAttribute(144, "ChildContent", (RenderFragment)(field =>
                    {
                        field.OpenComponent<MudTextField<string>>(145);
                        // Like the first drug field, this one writes each keystroke into the DTO.
                        field.AddComponentParameter(146, "Immediate", true);
                        field.AddComponentParameter(147, "Label", L["Drug2"].Value);
                        field.AddComponentParameter(148, "Required", true);
                        field.AddComponentParameter(149, "RequiredError", L["Required"].Value);
                        field.AddComponentParameter(150, "Variant", Variant.Outlined);
                        field.AddComponentParameter(151, "Value", _newInteraction.Drug2Name);
                        field.AddComponentParameter(152, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, new Action<string>(value => _newInteraction.Drug2Name = value)));
                        field.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(154);
                    grid.AddComponentParameter(155, "xs", 12);
                    grid.AddComponentParameter(156, "sm", 6);
                    grid.AddAttribute(157, "ChildContent", (RenderFragment)(field =>
                    {
                        // The select is typed to the enum, so Value and ValueChanged carry
                        // InteractionSeverity directly without any string parsing.
                        field.OpenComponent<MudSelect<InteractionSeverity>>(158);
                        field.AddComponentParameter(159, "Label", L["Severity"].Value);
                        field.AddComponentParameter(160, "Variant", Variant.Outlined);
                        // A fresh DTO starts with the enum's default value, so that severity stays
                        // preselected until the user changes it.
                        field.AddComponentParameter(161, "Value", _newInteraction.Severity);
                        field.AddComponentParameter(162, "ValueChanged",
                            EventCallback.Factory.Create<InteractionSeverity>(this,
                                new Action<InteractionSeverity>(value => _newInteraction.Severity = value)));
                        field.AddAttribute(163, "ChildContent", (RenderFragment)(options =>
                        {
                            // Options come from every enum member. A new member appears here on
                            // its own but needs a localized string keyed by its name.
                            foreach (var severity in Enum.GetValues<InteractionSeverity>())
                            {
                                // Each option's text is looked up by the enum member's name, so a
                                // member without an entry shows its key as the text.
                                options.OpenComponent<MudSelectItem<InteractionSeverity>>(164);
                                options.AddComponentParameter(165, "Value", severity);
                                options.AddAttribute(166, "ChildContent", (RenderFragment)(text =>
                                    text.AddContent(167, L[severity.ToString()].Value)));
                                options.CloseComponent();
                            }
                        }));
                        field.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(169);
                    grid.AddComponentParameter(170, "xs", 12);
                    grid.AddAttribute(171, "ChildContent", (RenderFragment)(field =>
                    {
                        field.OpenComponent<MudTextField<string>>(172);
                        field.AddComponentParameter(173, "Immediate", true);
                        field.AddComponentParameter(174, "Label", L["Description"].Value);
                        // Lines set to 3 gives a multi-line input, while Immediate and Required
                        // work as they do for the drug fields.
                        field.AddComponentParameter(175, "Lines", 3);
                        field.AddComponentParameter(176, "Variant", Variant.Outlined);
                        field.AddComponentParameter(177, "Required", true);
                        field.AddComponentParameter(178, "RequiredError", L["Required"].Value);
                        field.AddComponentParameter(179, "Value", _newInteraction.Description);
                        field.AddComponentParameter(180, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, new Action<string>(value => _newInteraction.Description = value)));
                        field.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(182);
                    grid.AddComponentParameter(183, "xs", 12);
                    grid.AddAttribute(184, "ChildContent", (RenderFragment)(field =>
                    {
                        // Unlike the fields above, this field and the next are optional and not
                        // immediate. Their text reaches the DTO when the input's change event
                        // fires, not on each keystroke.
                        field.OpenComponent<MudTextField<string>>(185);
                        field.AddComponentParameter(186, "Label", L["ClinicalEffect"].Value);
                        field.AddComponentParameter(187, "Lines", 2);
                        field.AddComponentParameter(188, "Variant", Variant.Outlined);
                        field.AddComponentParameter(189, "Value", _newInteraction.ClinicalEffect);
                        field.AddComponentParameter(190, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, new Action<string>(value => _newInteraction.ClinicalEffect = value)));
                        field.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(192);
                    grid.AddComponentParameter(193, "xs", 12);
                    grid.AddAttribute(194, "ChildContent", (RenderFragment)(field =>
                    {
                        // The management action is entered here, but no table column on this page
                        // shows it.
                        field.OpenComponent<MudTextField<string>>(195);
                        field.AddComponentParameter(196, "Label", L["ManagementAction"].Value);
                        field.AddComponentParameter(197, "Lines", 2);
                        field.AddComponentParameter(198, "Variant", Variant.Outlined);
                        field.AddComponentParameter(199, "Value", _newInteraction.ManagementAction);
                        field.AddComponentParameter(200, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, new Action<string>(value => _newInteraction.ManagementAction = value)));
                        field.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            page.AddAttribute(201, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(202);
                actions.AddComponentParameter(203, "Variant", Variant.Text);
                // Cancel only hides the dialog and sends nothing. The DTO keeps its values until
                // the next ShowNewInteraction replaces it.
                actions.AddComponentParameter(204, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Action(() => _showInteractionDialog = false)));
                actions.AddAttribute(205, "ChildContent", (RenderFragment)(text => text.AddContent(206, L["Cancel"].Value)));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(208);
                actions.AddComponentParameter(209, "Variant", Variant.Filled);
                actions.AddComponentParameter(210, "Color", Color.Primary);
                // Passing a Func<Task> makes the callback await SaveInteraction, so the page
                // re-renders only after the save result and any refresh are in.
                actions.AddComponentParameter(211, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(SaveInteraction)));
                actions.AddAttribute(212, "ChildContent", (RenderFragment)(text => text.AddContent(213, L["Save"].Value)));
                actions.CloseComponent();
            }));
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Loads only when the route id differs from the patient already shown, so later parameter
        // updates don't refetch the same record. If the lookup fails or returns no patient, the
        // previous selection stays in place. Without a route id, a patient picked in the
        // autocomplete is kept.
        if (PatientIdParam is Guid patientId && _patient?.Id != patientId)
        {
            // While this call is pending, ComponentBase has already rendered once with the
            // previous or null patient, and it renders again when the method completes. For
            // example, with route id A and _patient already A, nothing is fetched. If the
            // autocomplete has since set _patient to B and parameters are set again, the ids
            // differ, so A is fetched and replaces B.
            var result = await PatientService.GetPatientByIdAsync(patientId);
            // Both checks are needed, because a valid result with a null response would otherwise
            // clear the patient being shown.
            if (result.Valid && result.Response is not null)
            {
                _patient = result.Response;
            }
        }
    }

    /// <summary>
    /// Feeds the autocomplete, which lists whatever the service returns for the text in the order
    /// it returns it.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        // Blank input returns no matches without calling the service.
        if (string.IsNullOrWhiteSpace(value)) return Enumerable.Empty<PatientDto>();
        var result = await PatientService.SearchPatientsAsync(value, ct);
        // A failed search shows as no matches rather than an error.
        return result.Valid ? result.Response! : Enumerable.Empty<PatientDto>();
    }

    /// <summary>
    /// Only stores the selection, and the panel and autocomplete pick it up on the re-render that
    /// the event callback triggers.
    /// </summary>
    private void OnPatientSelected(PatientDto? patient)
    {
        _patient = patient;
    }

    // --- Interaction Database methods ---
    private async Task OnSearchDrugChanged(string term)
    {
        // The term must be stored first because SearchInteractions reads the field, not the
        // argument.
        _searchDrug = term;
        await SearchInteractions();
    }

    /// <summary>
    /// Reads the term from _searchDrug and takes no argument, so both the search box path and
    /// SaveInteraction can call it.
    /// </summary>
    private async Task SearchInteractions()
    {
        // A blank term empties the table instead of loading the whole shared list, so the database
        // tab shows its empty state until something is typed.
        if (string.IsNullOrWhiteSpace(_searchDrug))
        {
            _knownInteractions.Clear();
            return;
        }

        // Set before the await, so the render Blazor does while an async handler is still pending
        // shows the loading state.
        _isSearching = true;
        var result = await DrugService.GetKnownInteractionsAsync(_searchDrug);
        // On an invalid result the earlier rows stay on screen. The Response! assumes that a valid
        // result always carries a response.
        if (result.Valid)
        {
            // The list is copied into a new List because DeleteInteraction removes rows from this
            // instance in place and the table is bound to it.
            _knownInteractions = result.Response!.ToList();
        }
        // Cleared once the call returns, whether or not the result was valid.
        _isSearching = false;
    }

    /// <summary>
    /// Only resets state, and the dialog appears on the re-render that the click callback triggers.
    /// </summary>
    private void ShowNewInteraction()
    {
        // A fresh DTO means the dialog never reopens with the previous entry, because every field
        // below is bound to this instance.
        _newInteraction = new DrugInteractionDto();
        _showInteractionDialog = true;
    }

    private async Task SaveInteraction()
    {
        // Sends the same instance the dialog fields edited, holding whatever they contain at the
        // moment of the click.
        var result = await DrugService.AddInteractionAsync(_newInteraction);
        // On failure the dialog stays open with the entered values, so the user can correct them
        // and save again.
        if (result.Valid)
        {
            // The localized entry goes to Snackbar.Add as a string through LocalizedString's
            // implicit conversion.
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _showInteractionDialog = false;
            // The list is refreshed only when a term is set. With a blank term it is empty by
            // design, and after the refresh the new pair shows only if it matches the current
            // search.
            if (!string.IsNullOrWhiteSpace(_searchDrug))
                await SearchInteractions();
        }
        else
        {
            // The error text comes from the result and not from the localizer.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Receives the id that the delete button in RowTemplate took from its own row's item.
    /// </summary>
    private async Task DeleteInteraction(Guid id)
    {
        // The confirmation comes before any service call. If it is declined, nothing is deleted
        // and the list is unchanged.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L))
            return;

        // Runs only after the user confirms, and it deletes by id alone.
        var result = await DrugService.DeleteInteractionAsync(id);
        if (result.Valid)
        {
            // Uses the same success snackbar pattern as saving, with the deleted message.
            Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
            // The row is dropped locally instead of re-querying, which saves a round trip while
            // the table stays in step with the stored data.
            _knownInteractions.RemoveAll(i => i.Id == id);
        }
        else
        {
            // A failed delete leaves the row in the list and shows the result's own message.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    /// <summary>
    /// Delegates to the patient panel so both tabs map a severity to the same tone.
    /// </summary>
    private static ValmeRex.Shared.UI.Components.Primitives.StatusTone GetSeverityTone(InteractionSeverity severity)
        => PatientDrugInteractionsPanel.GetSeverityTone(severity);
}
