/*
 * Blazor page, built by hand in BuildRenderTree, that lists assessment scale definitions and shows
 * one patient's assessments on a second tab. The definitions tab reloads its rows from
 * IAssessmentScaleService each time the table's search text changes, using that text as a category
 * filter. The patient tab picks a patient through an autocomplete box, or from the route id, and
 * renders PatientAssessmentScalesPanel for that patient. A single dialog is used both to create
 * and to edit a definition. Edits are written straight into the table's row object, and a snapshot
 * taken when editing starts is copied back on cancel. After a successful save or delete, the list
 * is fetched again and the captured panel is asked to reload.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.PatientRecord;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// Requires an authenticated user. The two routes let the page open either with no patient or with
/// a patient already chosen; the guid constraint keeps non-guid segments from matching.
/// </summary>
[Authorize]
[Route("/assessment-scales")]
[Route("/assessment-scales/{PatientIdParam:guid}")]
public class AssessmentScales : ComponentBase
{
    /// <summary>
    /// Set by dependency injection before any lifecycle method runs; the null! initialisers only
    /// quiet nullable warnings.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private IAssessmentScaleService AssessmentService { get; set; } = null!;

    /// <summary>
    /// Bound from the second route; it stays null on the plain route.
    /// </summary>
    [Parameter]
    public Guid? PatientIdParam { get; set; }

    /// <summary>
    /// Chosen patient, set either from the route id in OnParametersSetAsync or from the
    /// autocomplete; the patient panel renders only while this is non-null.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// Reference captured when the patient panel renders; it stays null until then, which
    /// ReloadPanel tolerates.
    /// </summary>
    private PatientAssessmentScalesPanel? _panel;
    /// <summary>
    /// Replaced as a whole by LoadScaleDefinitions and never null; its elements are the same
    /// objects the edit dialog changes.
    /// </summary>
    private List<AssessmentScaleDefinitionDto> _scales = new();
    /// <summary>
    /// Search text from the table, sent to the service as a category filter; blank or
    /// whitespace-only text means no filter.
    /// </summary>
    private string? _categoryFilter;
    private bool _showScaleDialog;
    /// <summary>
    /// For a new scale this is a fresh object; for an edit it is the row object held in _scales, so
    /// the table shows typed changes at once.
    /// </summary>
    private AssessmentScaleDefinitionDto? _editScale;
    /// <summary>
    /// Null for a new scale and after a save; during an edit it holds copies of the row's fields as
    /// they were before editing.
    /// </summary>
    private AssessmentScaleDefinitionDto? _scaleSnapshot;

    /// <summary>
    /// The whole page is passed as ChildContent to ModuleGuard with the module key
    /// "AssessmentScales"; what is shown depends on that component. Sequence numbers are fixed
    /// literals so the diff can match frames from one render to the next, and they must not be
    /// computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "AssessmentScales");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageTitle>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                // Browser title is the localized page name followed by a fixed suffix.
                title.AddContent(5, L["AssessmentScales"].Value);
                title.AddContent(6, " - ValmeRex");
            }));
            content.CloseComponent();

            content.OpenComponent<PageHeader>(8);
            content.AddComponentParameter(9, "Title", L["AssessmentScales"].Value);
            content.CloseComponent();

            // Two tab panels. Each one's content comes from a separate method, which runs again on
            // every render.
            content.OpenComponent<MudTabs>(11);
            content.AddComponentParameter(12, "Elevation", 2);
            content.AddComponentParameter(13, "Rounded", true);
            content.AddComponentParameter(14, "ApplyEffectsToContainer", true);
            content.AddComponentParameter(15, "TabPanelsClass", "pa-4");
            content.AddAttribute(16, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<MudTabPanel>(17);
                tabs.AddComponentParameter(18, "Text", L["ScaleDefinitions"].Value);
                tabs.AddComponentParameter(19, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 5v14H5V5h14m1.1-2H3.9c-.5 0-.9.4-.9.9v16.2c0 .4.4.9.9.9h16.2c.4 0 .9-.5.9-.9V3.9c0-.5-.5-.9-.9-.9zM11 7h6v2h-6V7zm0 4h6v2h-6v-2zm0 4h6v2h-6zM7 7h2v2H7zm0 4h2v2H7zm0 4h2v2H7z\"/>");
                // The method group is cast to RenderFragment, so the tab body is built by
                // BuildScaleDefinitionsTab with the tab's own builder.
                tabs.AddAttribute(20, "ChildContent", (RenderFragment)BuildScaleDefinitionsTab);
                tabs.CloseComponent();

                tabs.OpenComponent<MudTabPanel>(116);
                tabs.AddComponentParameter(117, "Text", L["PatientAssessments"].Value);
                tabs.AddComponentParameter(118, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><circle cx=\"10\" cy=\"8\" r=\"4\"/><path d=\"M10.35,14.01C7.62,13.91,2,15.27,2,18v2h9.54C9.07,17.24,10.31,14.11,10.35,14.01z\"/><path d=\"M19.43,18.02C19.79,17.43,20,16.74,20,16c0-2.21-1.79-4-4-4s-4,1.79-4,4c0,2.21,1.79,4,4,4c0.74,0,1.43-0.22,2.02-0.57 L20.59,22L22,20.59L19.43,18.02z M16,18c-1.1,0-2-0.9-2-2c0-1.1,0.9-2,2-2s2,0.9,2,2C18,17.1,17.1,18,16,18z\"/></g></g>");
                tabs.AddAttribute(119, "ChildContent", (RenderFragment)BuildPatientAssessmentsTab);
                tabs.CloseComponent();
            }));
            content.CloseComponent();

            // The dialog stays in the tree on every render; only its Visible parameter, driven by
            // _showScaleDialog, decides whether it shows.
            BuildScaleDialog(content);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The table receives the current _scales and the filter text. When the user types,
    /// SearchTermChanged calls OnScaleSearchChanged, which stores the text and fetches a new list,
    /// so filtering happens in the service call and not in the table.
    /// </summary>
    private void BuildScaleDefinitionsTab(RenderTreeBuilder tab)
    {
        tab.OpenComponent<DataTable<AssessmentScaleDefinitionDto>>(21);
        // Cast so the value passed has the IEnumerable type the table's Items parameter uses.
        tab.AddComponentParameter(22, "Items", (IEnumerable<AssessmentScaleDefinitionDto>)_scales);
        tab.AddComponentParameter(23, "SearchTerm", _categoryFilter);
        tab.AddComponentParameter(24, "SearchTermChanged", EventCallback.Factory.Create<string>(this, OnScaleSearchChanged));
        tab.AddComponentParameter(25, "SearchPlaceholder", L["FilterCategory"].Value);
        tab.AddComponentParameter(26, "CountLabel", L["ScaleDefinitions"].Value);
        tab.AddComponentParameter(27, "EmptyTitle", L["NoDataAvailable"].Value);
        tab.AddComponentParameter(28, "EmptyIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 7h6v2h-6zm0 4h6v2h-6zm0 4h6v2h-6zM7 7h2v2H7zm0 4h2v2H7zm0 4h2v2H7zM20.1 3H3.9c-.5 0-.9.4-.9.9v16.2c0 .4.4.9.9.9h16.2c.4 0 .9-.5.9-.9V3.9c0-.5-.5-.9-.9-.9zM19 19H5V5h14v14z\"/>");
        // Both this toolbar button and the empty-state button open the dialog for a new scale
        // through ShowNewScaleDefinition.
        tab.AddAttribute(29, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(30);
            toolbar.AddComponentParameter(31, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(32, "Color", Color.Primary);
            toolbar.AddComponentParameter(33, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
            toolbar.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNewScaleDefinition));
            toolbar.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, L["NewScale"].Value)));
            toolbar.CloseComponent();
        }));
        // Five header cells, whose order has to match the five cells built by BuildScaleRow.
        tab.AddAttribute(37, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(38);
            header.AddAttribute(39, "ChildContent", (RenderFragment)(th => th.AddContent(40, L["Name"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(42);
            header.AddAttribute(43, "ChildContent", (RenderFragment)(th => th.AddContent(44, L["Category"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(46);
            header.AddAttribute(47, "ChildContent", (RenderFragment)(th => th.AddContent(48, L["MaxScore"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(50);
            header.AddAttribute(51, "ChildContent", (RenderFragment)(th => th.AddContent(52, L["Active"].Value)));
            header.CloseComponent();
            header.OpenComponent<MudTh>(54);
            header.AddAttribute(55, "ChildContent", (RenderFragment)(th => th.AddContent(56, L["Actions"].Value)));
            header.CloseComponent();
        }));
        // RowTemplate is a RenderFragment of the row type: for each definition it returns a
        // fragment that builds that row's cells.
        tab.AddAttribute(57, "RowTemplate", (RenderFragment<AssessmentScaleDefinitionDto>)(context => row => BuildScaleRow(row, context)));
        tab.AddAttribute(107, "EmptyAction", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudButton>(108);
            empty.AddComponentParameter(109, "Variant", Variant.Filled);
            empty.AddComponentParameter(110, "Color", Color.Primary);
            empty.AddComponentParameter(111, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
            empty.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowNewScaleDefinition));
            empty.AddAttribute(113, "ChildContent", (RenderFragment)(text => text.AddContent(114, L["NewScale"].Value)));
            empty.CloseComponent();
        }));
        tab.CloseComponent();
    }

    /// <summary>
    /// Builds the five cells of one table row. Each lambda captures this row's object, so the edit
    /// and delete buttons act on this row only. DataLabel gives each cell its heading when
    /// MudBlazor shows the table in its stacked layout on small screens.
    /// </summary>
    private void BuildScaleRow(RenderTreeBuilder row, AssessmentScaleDefinitionDto context)
    {
        row.OpenComponent<MudTd>(58);
        row.AddComponentParameter(59, "DataLabel", L["Name"].Value);
        row.AddAttribute(60, "ChildContent", (RenderFragment)(cell =>
        {
            // Name and Description are added as text content, so they are encoded; only the fixed
            // line break is added as raw markup.
            cell.OpenElement(61, "strong");
            cell.AddContent(62, context.Name);
            cell.CloseElement();
            cell.AddMarkupContent(63, "<br>");
            cell.OpenComponent<MudText>(64);
            cell.AddComponentParameter(65, "Typo", Typo.caption);
            cell.AddAttribute(66, "ChildContent", (RenderFragment)(text => text.AddContent(67, context.Description)));
            cell.CloseComponent();
        }));
        row.CloseComponent();

        row.OpenComponent<MudTd>(69);
        row.AddComponentParameter(70, "DataLabel", L["Category"].Value);
        row.AddAttribute(71, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudChip<string>>(72);
            cell.AddComponentParameter(73, "Size", (Size?)Size.Small);
            cell.AddComponentParameter(74, "Color", (Color?)Color.Info);
            cell.AddAttribute(75, "ChildContent", (RenderFragment)(text => text.AddContent(76, context.Category)));
            cell.CloseComponent();
        }));
        row.CloseComponent();

        row.OpenComponent<MudTd>(78);
        row.AddComponentParameter(79, "DataLabel", L["MaxScore"].Value);
        // MaxScore is boxed to object so the overload of AddContent that formats any value is the
        // one chosen.
        row.AddAttribute(80, "ChildContent", (RenderFragment)(cell => cell.AddContent(81, (object)context.MaxScore)));
        row.CloseComponent();

        row.OpenComponent<MudTd>(83);
        row.AddComponentParameter(84, "DataLabel", L["Active"].Value);
        row.AddAttribute(85, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIcon>(86);
            // Icon and colour both depend on IsActive: success colour for active rows, error
            // colour for inactive ones.
            cell.AddComponentParameter(87, "Icon", context.IsActive
                ? "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>"
                : "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z\"/>");
            cell.AddComponentParameter(88, "Color", context.IsActive ? Color.Success : Color.Error);
            cell.CloseComponent();
        }));
        row.CloseComponent();

        row.OpenComponent<MudTd>(90);
        row.AddComponentParameter(91, "DataLabel", L["Actions"].Value);
        row.AddAttribute(92, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudIconButton>(93);
            cell.AddComponentParameter(94, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
            cell.AddComponentParameter(95, "Size", Size.Small);
            // Passes the row object itself, not a copy, so changes made in the dialog land in the
            // list entry.
            cell.AddComponentParameter(96, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditScaleDefinition(context)));
            cell.AddComponentParameter(97, "aria-label", L["Edit"].Value);
            cell.AddComponentParameter(98, "title", L["Edit"].Value);
            cell.CloseComponent();

            cell.OpenComponent<MudIconButton>(100);
            cell.AddComponentParameter(101, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
            cell.AddComponentParameter(102, "Size", Size.Small);
            cell.AddComponentParameter(103, "Color", Color.Error);
            // Only the id is passed; the confirmation prompt and the reload happen inside
            // DeleteScaleDefinition.
            cell.AddComponentParameter(104, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteScaleDefinition(context.Id)));
            cell.AddComponentParameter(105, "aria-label", L["Delete"].Value);
            cell.AddComponentParameter(106, "title", L["Delete"].Value);
            cell.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Builds the patient picker, and then the assessment panel only when a patient is selected.
    /// With ResetValueOnEmptyText, clearing the text resets the value, which reaches
    /// OnPatientSelected as null and removes the panel on the next render.
    /// </summary>
    private void BuildPatientAssessmentsTab(RenderTreeBuilder tab)
    {
        tab.OpenComponent<MudPaper>(120);
        tab.AddComponentParameter(121, "Class", "pa-3 mb-3");
        tab.AddComponentParameter(122, "Outlined", true);
        tab.AddAttribute(123, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudAutocomplete<PatientDto>>(124);
            paper.AddComponentParameter(125, "Label", L["SelectPatient"].Value);
            paper.AddComponentParameter(126, "Value", _selectedPatient);
            paper.AddComponentParameter(127, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
            // The null check keeps the display text empty rather than throwing when there is no
            // value.
            paper.AddComponentParameter(128, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? string.Empty));
            paper.AddComponentParameter(129, "Dense", true);
            paper.AddComponentParameter(130, "Variant", Variant.Outlined);
            paper.AddComponentParameter(131, "Style", "max-width: 400px;");
            paper.AddComponentParameter(132, "ResetValueOnEmptyText", true);
            paper.AddComponentParameter(133, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
            paper.CloseComponent();
        }));
        tab.CloseComponent();

        if (_selectedPatient != null)
        {
            // The panel gets the selected patient's id. Its reference is captured into _panel so
            // save and delete can make it reload.
            tab.OpenComponent<PatientAssessmentScalesPanel>(134);
            tab.AddComponentParameter(135, "PatientId", _selectedPatient.Id);
            tab.AddComponentReferenceCapture(136, value => _panel = (PatientAssessmentScalesPanel)value);
            tab.CloseComponent();
        }
    }

    /// <summary>
    /// Dialog shared by new and edited scales. Its body renders fields only once _editScale is set,
    /// and every field writes into that object as the user types.
    /// </summary>
    private void BuildScaleDialog(RenderTreeBuilder content)
    {
        content.OpenComponent<MudDialog>(138);
        content.AddComponentParameter(139, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        content.AddComponentParameter(140, "Visible", _showScaleDialog);
        // Handles closing that does not go through Cancel or Save. When the dialog reports it is
        // closing, the snapshot is restored first and the flag cleared second, so a dismissed edit
        // leaves the table row unchanged.
        content.AddComponentParameter(141, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { if (!value) RestoreEditedScale(); _showScaleDialog = value; }));
        content.AddAttribute(142, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(143);
            title.AddComponentParameter(144, "Typo", Typo.h6);
            title.AddAttribute(145, "ChildContent", (RenderFragment)(text =>
                text.AddContent(146, _editScale?.Id != Guid.Empty ? L["EditScale"].Value : L["NewScale"].Value)));
            title.CloseComponent();
        }));
        content.AddAttribute(147, "DialogContent", (RenderFragment)(dialog =>
        {
            // Nothing to bind to until ShowNewScaleDefinition or EditScaleDefinition has set
            // _editScale.
            if (_editScale == null) return;

            dialog.OpenComponent<MudTextField<string>>(148);
            dialog.AddComponentParameter(149, "AutoFocus", true);
            dialog.AddComponentParameter(150, "Label", L["Name"].Value);
            dialog.AddComponentParameter(151, "Required", true);
            dialog.AddComponentParameter(152, "RequiredError", L["Required"].Value);
            dialog.AddComponentParameter(153, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(154, "Class", "mb-2");
            dialog.AddComponentParameter(155, "Value", _editScale.Name);
            // Every field writes straight into _editScale as the user types. A snapshot of an
            // edited row's values is kept so they can be put back when the dialog is dismissed.
            dialog.AddComponentParameter(156, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editScale.Name = value; }));
            dialog.CloseComponent();

            dialog.OpenComponent<MudTextField<string>>(158);
            dialog.AddComponentParameter(159, "Label", L["Description"].Value);
            dialog.AddComponentParameter(160, "Lines", 2);
            dialog.AddComponentParameter(161, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(162, "Class", "mb-2");
            dialog.AddComponentParameter(163, "Value", _editScale.Description);
            dialog.AddComponentParameter(164, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editScale.Description = value; }));
            dialog.CloseComponent();

            dialog.OpenComponent<MudTextField<string>>(166);
            dialog.AddComponentParameter(167, "Label", L["Category"].Value);
            dialog.AddComponentParameter(168, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(169, "Class", "mb-2");
            dialog.AddComponentParameter(170, "HelperText", L["ScaleCategoryHint"].Value);
            dialog.AddComponentParameter(171, "Value", _editScale.Category);
            dialog.AddComponentParameter(172, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editScale.Category = value; }));
            dialog.CloseComponent();

            dialog.OpenComponent<MudNumericField<int>>(174);
            dialog.AddComponentParameter(175, "Label", L["MaxScore"].Value);
            dialog.AddComponentParameter(176, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(177, "Class", "mb-2");
            // The field enforces a minimum of 1 for MaxScore.
            dialog.AddComponentParameter(178, "Min", 1);
            dialog.AddComponentParameter(179, "Value", _editScale.MaxScore);
            dialog.AddComponentParameter(180, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _editScale.MaxScore = value; }));
            dialog.CloseComponent();

            // Questions and scoring are edited as raw JSON text and stored exactly as typed;
            // nothing here parses or checks them before saving.
            dialog.OpenComponent<MudTextField<string>>(182);
            dialog.AddComponentParameter(183, "Label", L["QuestionsJSON"].Value);
            dialog.AddComponentParameter(184, "Lines", 6);
            dialog.AddComponentParameter(185, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(186, "Class", "mb-2");
            dialog.AddComponentParameter(187, "HelperText", L["ScaleQuestionsHint"].Value);
            dialog.AddComponentParameter(188, "Value", _editScale.QuestionsJson);
            dialog.AddComponentParameter(189, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editScale.QuestionsJson = value; }));
            dialog.CloseComponent();

            dialog.OpenComponent<MudTextField<string>>(191);
            dialog.AddComponentParameter(192, "Label", L["ScoringJSON"].Value);
            dialog.AddComponentParameter(193, "Lines", 4);
            dialog.AddComponentParameter(194, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(195, "Class", "mb-2");
            dialog.AddComponentParameter(196, "HelperText", L["ScaleScoringHint"].Value);
            dialog.AddComponentParameter(197, "Value", _editScale.ScoringJson);
            dialog.AddComponentParameter(198, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _editScale.ScoringJson = value; }));
            dialog.CloseComponent();

            dialog.OpenComponent<MudSwitch<bool>>(200);
            dialog.AddComponentParameter(201, "Label", L["Active"].Value);
            dialog.AddComponentParameter(202, "Color", Color.Primary);
            dialog.AddComponentParameter(203, "Value", _editScale.IsActive);
            dialog.AddComponentParameter(204, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _editScale.IsActive = value; }));
            dialog.CloseComponent();
        }));
        content.AddAttribute(205, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(206);
            actions.AddComponentParameter(207, "Variant", Variant.Text);
            // Cancel hides the dialog and puts back the edited row's stored values.
            actions.AddComponentParameter(208, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { RestoreEditedScale(); _showScaleDialog = false; }));
            actions.AddAttribute(209, "ChildContent", (RenderFragment)(text => text.AddContent(210, L["Cancel"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(212);
            actions.AddComponentParameter(213, "Color", Color.Primary);
            actions.AddComponentParameter(214, "Variant", Variant.Filled);
            // Saving goes through SaveScaleDefinition, which hides the dialog only when the
            // service reports success.
            actions.AddComponentParameter(215, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveScaleDefinition));
            actions.AddAttribute(216, "ChildContent", (RenderFragment)(text => text.AddContent(217, L["Save"].Value)));
            actions.CloseComponent();
        }));
        content.CloseComponent();
    }

    /// <summary>
    /// Runs once. _categoryFilter is still null here, so the first fetch is made with no category
    /// filter.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadScaleDefinitions();
    }

    /// <summary>
    /// Fetches the patient only when the route has an id that differs from the current selection,
    /// so re-renders with the same id do not query again. If the lookup fails or returns no
    /// patient, the selection is left unchanged.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (PatientIdParam.HasValue && _selectedPatient?.Id != PatientIdParam.Value)
        {
            var result = await PatientService.GetPatientByIdAsync(PatientIdParam.Value);
            if (result.Valid && result.Response != null)
            {
                _selectedPatient = result.Response;
            }
        }
    }

    /// <summary>
    /// Blank or whitespace-only filter text is sent as null. A null response gives an empty list,
    /// so _scales never becomes null; for example, a filter of "  " fetches with null and an empty
    /// result shows the table's empty state.
    /// </summary>
    private async Task LoadScaleDefinitions()
    {
        var result = await AssessmentService.GetScaleDefinitionsAsync(
            string.IsNullOrWhiteSpace(_categoryFilter) ? null : _categoryFilter);
        
        _scales = result.Response?.ToList() ?? new List<AssessmentScaleDefinitionDto>();
    }

    /// <summary>
    /// Called through an EventCallback created with this component as receiver, so the component
    /// re-renders after the reload finishes and the table sees the new list.
    /// </summary>
    private async Task OnScaleSearchChanged(string term)
    {
        _categoryFilter = term;
        await LoadScaleDefinitions();
    }

    /// <summary>
    /// Blank input returns no matches without calling the service. An invalid result or a null
    /// response also gives an empty sequence, and the cancellation token from the autocomplete is
    /// passed on to the search.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(value))
            return Enumerable.Empty<PatientDto>();

        var result = await PatientService.SearchPatientsAsync(value, ct);
        return result.Valid ? (result.Response ?? Enumerable.Empty<PatientDto>()) : Enumerable.Empty<PatientDto>();
    }

    /// <summary>
    /// May receive null when the autocomplete resets its value, which hides the patient panel.
    /// </summary>
    private void OnPatientSelected(PatientDto patient)
    {
        _selectedPatient = patient;
    }

    /// <summary>
    /// Starts a new scale as active, with MaxScore 27 and an empty JSON array for questions. The
    /// snapshot is cleared because there is no stored row to restore; a cancelled new scale is
    /// simply never saved.
    /// </summary>
    private void ShowNewScaleDefinition()
    {
        _editScale = new AssessmentScaleDefinitionDto
        {
            IsActive = true,
            MaxScore = 27,
            QuestionsJson = "[]"
        };
        _scaleSnapshot = null;
        _showScaleDialog = true;
    }

    /// <summary>
    /// Copies the row's fields into a separate snapshot before any typing, so that cancel or
    /// dismissal can undo changes made directly on the shared row object.
    /// </summary>
    private void EditScaleDefinition(AssessmentScaleDefinitionDto scale)
    {
        _editScale = scale;
        _scaleSnapshot = new AssessmentScaleDefinitionDto();
        CopyScaleFields(scale, _scaleSnapshot);
        _showScaleDialog = true;
    }

    /// <summary>
    /// Restores only while both an edited row and its snapshot exist. Clearing the snapshot
    /// afterwards makes a second call do nothing, for example when Cancel is followed by a
    /// VisibleChanged with false.
    /// </summary>
    private void RestoreEditedScale()
    {
        if (_scaleSnapshot != null && _editScale != null)
            CopyScaleFields(_scaleSnapshot, _editScale);
        _scaleSnapshot = null;
    }

    /// <summary>
    /// Copies the seven fields the dialog can change; Id is not copied, so the edited row keeps its
    /// own Id. Any field later added to the dialog must also be added here, or cancel will not
    /// restore it.
    /// </summary>
    private static void CopyScaleFields(AssessmentScaleDefinitionDto from, AssessmentScaleDefinitionDto to)
    {
        to.Name = from.Name;
        to.Description = from.Description;
        to.Category = from.Category;
        to.MaxScore = from.MaxScore;
        to.QuestionsJson = from.QuestionsJson;
        to.ScoringJson = from.ScoringJson;
        to.IsActive = from.IsActive;
    }

    /// <summary>
    /// Updates when the Id is non-empty and creates otherwise. On success the snapshot is dropped
    /// so a later dismissal cannot revert the saved values, then the dialog closes and both the
    /// list and the panel reload. On failure the error is shown and the dialog stays open with the
    /// edits still in the row object.
    /// </summary>
    private async Task SaveScaleDefinition()
    {
        if (_editScale == null) return;

        var result = _editScale.Id != Guid.Empty
            ? await AssessmentService.UpdateScaleDefinitionAsync(_editScale)
            : await AssessmentService.CreateScaleDefinitionAsync(_editScale);

        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _scaleSnapshot = null;
            _showScaleDialog = false;
            await LoadScaleDefinitions();
            await ReloadPanel();
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }

    private async Task DeleteScaleDefinition(Guid id)
    {
        // The message box result is a nullable bool; only an explicit true goes on, so No or
        // dismissing the box deletes nothing.
        var confirm = await DialogService.ShowMessageBoxAsync(
            L["Confirm"],
            L["DeleteConfirmation"],
            yesText: L["Yes"],
            noText: L["No"]);

        if (confirm == true)
        {
            // On success both the definitions list and the patient panel reload; on failure only
            // the error message is shown.
            var result = await AssessmentService.DeleteScaleDefinitionAsync(id);
            if (result.Valid)
            {
                Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
                await LoadScaleDefinitions();
                await ReloadPanel();
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
    }

    /// <summary>
    /// When no panel has been captured, the null-conditional call gives null, which becomes a
    /// completed task, so callers can always await the result.
    /// </summary>
    private Task ReloadPanel() => _panel?.ReloadAsync() ?? Task.CompletedTask;
}
