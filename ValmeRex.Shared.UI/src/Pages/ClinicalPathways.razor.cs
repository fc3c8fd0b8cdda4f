/*
 * Renders an authorized page for managing clinical pathways and enrolling patients in them, built
 * in code rather than markup. Everything is nested inside a ModuleGuard and split into two tabs,
 * one per data table, with a create/edit dialog and an enrollment dialog. The builder methods only
 * read the component's fields: the pathway list, the selected patient with their enrollments, the
 * loading flag, and the two dialog forms with their visibility flags. Event handlers update those
 * fields and call the pathway and patient services, and the re-render after each handler shows the
 * new state. Pathways load once on initialization, while enrollments load only after a patient is
 * chosen in the autocomplete.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

/// <summary>
/// The page requires an authenticated user and answers at /clinical-pathways. Because
/// BuildRenderTree is overridden directly, every sequence number below is a literal tied to its
/// source position, which lets the diffing match frames between renders.
/// </summary>
[Authorize]
[Route("/clinical-pathways")]
public class ClinicalPathways : ComponentBase
{
    /// <summary>
    /// These constants hold SVG markup that MudBlazor renders as icons. They are passed as Icon,
    /// StartIcon or EmptyIcon values.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";
    private const string PersonAddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V7H4v3H1v2h3v3h2v-3h3v-2H6zm9 4c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
    private const string TreeIcon = "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M22,11V3h-7v3H9V3H2v8h7V8h2v10h4v3h7v-8h-7v3h-2V8h2v3H22z M7,9H4V5h3V9z M17,15h3v4h-3V15z M17,5h3v4h-3V5z\"/>";

    /// <summary>
    /// Cast to string, each lookup yields the localized text for its key, which is how every label,
    /// header and snackbar message on the page is produced.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    [Inject] private ValmeRexalPathwayService PathwayService { get; set; } = null!;

    /// <summary>
    /// Holds the most recent successful result of GetAllAsync. It feeds the pathways table, and the
    /// enrollment dialog offers only its active entries.
    /// </summary>
    private List<ClinicalPathwayDto> _pathways = [];
    /// <summary>
    /// Holds the enrollments for _selectedPatient. It is emptied when the selection is cleared and
    /// refilled by LoadEnrollments.
    /// </summary>
    private List<PatientPathwayDto> _enrollments = [];
    /// <summary>
    /// When this is null, the Enroll button is disabled. OpenEnroll and LoadEnrollments both assume
    /// it is set.
    /// </summary>
    private PatientDto? _selectedPatient;
    /// <summary>
    /// True only while LoadPathways is awaiting the service, and passed to the pathways table as
    /// Loading.
    /// </summary>
    private bool _loading;

    // Pathway dialog
    private bool _pathwayDialogVisible;
    /// <summary>
    /// Serves as the edit buffer for the pathway dialog. Each time the dialog opens, this is
    /// replaced with a fresh object, so a cancelled edit never carries over.
    /// </summary>
    private ClinicalPathwayCreateUpdateDto _pathwayForm = new();

    // Enroll dialog
    private bool _enrollDialogVisible;
    /// <summary>
    /// Holds the enrollment dialog's buffer. OpenEnroll replaces it, setting PatientId from the
    /// current selection.
    /// </summary>
    private PatientPathwayCreateDto _enrollForm = new();

    /// <summary>
    /// The ModuleGuard receives the entire page, dialogs included, as its ChildContent. The title
    /// is built as the localized page name followed by a fixed suffix.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "ClinicalPathways");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageTitle>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(5, (string)L["ClinicalPathways"]);
                // The page title is the localized page name followed by " - ValmeRex".
                title.AddContent(6, " - ValmeRex");
            }));
            content.CloseComponent();

            content.OpenComponent<PageHeader>(8);
            content.AddComponentParameter(9, "Title", (string)L["ClinicalPathways"]);
            content.CloseComponent();

            // Each helper adds one MudTabPanel to the tab set. Panels appear in call order, so the
            // pathways tab comes first.
            content.OpenComponent<MudTabs>(11);
            content.AddComponentParameter(12, "Elevation", 2);
            content.AddComponentParameter(13, "Rounded", true);
            content.AddComponentParameter(14, "ApplyEffectsToContainer", true);
            content.AddComponentParameter(15, "TabPanelsClass", "pa-4");
            content.AddAttribute(16, "ChildContent", (RenderFragment)(tabs =>
            {
                BuildPathwaysTab(tabs);
                BuildEnrollmentTab(tabs);
            }));
            content.CloseComponent();

            // Both dialogs stay in the render tree at all times. Whether they show depends only on
            // _pathwayDialogVisible and _enrollDialogVisible.
            BuildPathwayDialog(content);
            BuildEnrollDialog(content);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the pathways table, whose rows carry edit and delete buttons. An Add button appears
    /// in the toolbar, and a second one sits in the empty state, both calling OpenNewPathway.
    /// </summary>
    private void BuildPathwaysTab(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(17);
        tabs.AddComponentParameter(18, "Text", (string)L["Pathways"]);
        tabs.AddAttribute(19, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<DataTable<ClinicalPathwayDto>>(20);
            panel.AddComponentParameter(21, "Items", (IEnumerable<ClinicalPathwayDto>)_pathways);
            panel.AddComponentParameter(22, "Loading", _loading);
            panel.AddComponentParameter(23, "ShowSearch", false);
            panel.AddComponentParameter(24, "CountLabel", (string)L["Pathways"]);
            panel.AddComponentParameter(25, "EmptyTitle", (string)L["NoDataAvailable"]);
            panel.AddComponentParameter(26, "EmptyIcon", TreeIcon);
            panel.AddAttribute(27, "ToolbarActions", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudButton>(28);
                toolbar.AddComponentParameter(29, "Variant", Variant.Filled);
                toolbar.AddComponentParameter(30, "Color", Color.Primary);
                toolbar.AddComponentParameter(31, "StartIcon", AddIcon);
                toolbar.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewPathway));
                toolbar.AddAttribute(33, "ChildContent", (RenderFragment)(b => b.AddContent(34, (string)L["Add"])));
                toolbar.CloseComponent();
            }));
            // AddHeaderCell consumes three sequence numbers per call (n, n+1, n+2), so calls are
            // spaced four apart. For example, the call at 52 uses 52 through 54, which leaves 55
            // free for RowTemplate.
            panel.AddAttribute(35, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 36, "Name");
                AddHeaderCell(header, 40, "Condition");
                AddHeaderCell(header, 44, "Duration");
                AddHeaderCell(header, 48, "Active");
                AddHeaderCell(header, 52, "Actions");
            }));
            // The table calls this template once per item, and context is the row's pathway. The
            // lambdas for its cells and buttons capture that instance.
            panel.AddAttribute(55, "RowTemplate", (RenderFragment<ClinicalPathwayDto>)(context => row =>
            {
                row.OpenComponent<MudTd>(56);
                row.AddComponentParameter(57, "DataLabel", (string)L["Name"]);
                row.AddAttribute(58, "ChildContent", (RenderFragment)(b => b.AddContent(59, context.Name)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(61);
                row.AddComponentParameter(62, "DataLabel", (string)L["Condition"]);
                row.AddAttribute(63, "ChildContent", (RenderFragment)(b => b.AddContent(64, context.Condition)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(66);
                row.AddComponentParameter(67, "DataLabel", (string)L["Duration"]);
                row.AddAttribute(68, "ChildContent", (RenderFragment)(b =>
                {
                    // A value of 30 is shown as "30", a space, then the localized word for days.
                    b.AddContent(69, context.EstimatedDurationDays);
                    b.AddContent(70, " ");
                    b.AddContent(71, (string)L["Days"]);
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(73);
                row.AddComponentParameter(74, "DataLabel", (string)L["Active"]);
                row.AddAttribute(75, "ChildContent", (RenderFragment)(b =>
                {
                    // This read-only checkbox only displays IsActive. Editing it happens solely
                    // through the dialog.
                    b.OpenComponent<MudCheckBox<bool>>(76);
                    b.AddComponentParameter(77, "Value", context.IsActive);
                    b.AddComponentParameter(78, "ReadOnly", true);
                    b.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTd>(80);
                row.AddComponentParameter(81, "DataLabel", (string)L["Actions"]);
                row.AddAttribute(82, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<MudIconButton>(83);
                    b.AddComponentParameter(84, "Icon", EditIcon);
                    b.AddComponentParameter(85, "Size", Size.Small);
                    // Since the closure captures this row's pathway, each button edits or deletes
                    // exactly the row it was rendered in.
                    b.AddComponentParameter(86, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditPathway(context)));
                    b.AddComponentParameter(87, "aria-label", L["Edit"]);
                    b.CloseComponent();

                    b.OpenComponent<MudIconButton>(89);
                    b.AddComponentParameter(90, "Icon", DeleteIcon);
                    b.AddComponentParameter(91, "Size", Size.Small);
                    b.AddComponentParameter(92, "Color", Color.Error);
                    b.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeletePathway(context)));
                    b.AddComponentParameter(94, "aria-label", L["Delete"]);
                    b.CloseComponent();
                }));
                row.CloseComponent();
            }));
            // When the table has no items, it renders this action, which duplicates the toolbar's
            // Add button.
            panel.AddAttribute(95, "EmptyAction", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudButton>(96);
                empty.AddComponentParameter(97, "Variant", Variant.Filled);
                empty.AddComponentParameter(98, "Color", Color.Primary);
                empty.AddComponentParameter(99, "StartIcon", AddIcon);
                empty.AddComponentParameter(100, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNewPathway));
                empty.AddAttribute(101, "ChildContent", (RenderFragment)(b => b.AddContent(102, (string)L["Add"])));
                empty.CloseComponent();
            }));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();
    }

    /// <summary>
    /// Builds the enrollment tab, where a patient autocomplete in the Filters slot decides which
    /// enrollments are listed and whether the Enroll button is enabled.
    /// </summary>
    private void BuildEnrollmentTab(RenderTreeBuilder tabs)
    {
        tabs.OpenComponent<MudTabPanel>(104);
        tabs.AddComponentParameter(105, "Text", (string)L["PatientEnrollment"]);
        tabs.AddAttribute(106, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<DataTable<PatientPathwayDto>>(107);
            panel.AddComponentParameter(108, "Items", (IEnumerable<PatientPathwayDto>)_enrollments);
            panel.AddComponentParameter(109, "ShowSearch", false);
            panel.AddComponentParameter(110, "CountLabel", (string)L["PatientEnrollment"]);
            panel.AddComponentParameter(111, "EmptyTitle", (string)L["NoDataAvailable"]);
            panel.AddComponentParameter(112, "EmptyIcon", TreeIcon);
            panel.AddAttribute(113, "Filters", (RenderFragment)(filters =>
            {
                filters.OpenComponent<MudAutocomplete<PatientDto>>(114);
                filters.AddComponentParameter(115, "Variant", Variant.Outlined);
                filters.AddComponentParameter(116, "Label", (string)L["SearchPatient"]);
                // With Value bound to _selectedPatient and ValueChanged routed to
                // OnPatientSelected, a choice in the autocomplete both stores the patient and
                // triggers loading of their enrollments.
                filters.AddComponentParameter(117, "Value", _selectedPatient);
                filters.AddComponentParameter(118, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                filters.AddComponentParameter(119, "ToStringFunc", new Func<PatientDto?, string>(p => p?.Name ?? string.Empty));
                filters.AddComponentParameter(120, "Dense", true);
                // Clearing the text resets the value, which passes null to OnPatientSelected and
                // empties the enrollment list.
                filters.AddComponentParameter(121, "ResetValueOnEmptyText", true);
                filters.AddComponentParameter(122, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                filters.AddComponentParameter(123, "Style", "min-width:220px;");
                filters.CloseComponent();
            }));
            panel.AddAttribute(124, "ToolbarActions", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MudButton>(125);
                toolbar.AddComponentParameter(126, "Variant", Variant.Filled);
                toolbar.AddComponentParameter(127, "Color", Color.Primary);
                toolbar.AddComponentParameter(128, "StartIcon", PersonAddIcon);
                toolbar.AddComponentParameter(129, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEnroll));
                // Disabling the button while no patient is selected guarantees the precondition in
                // OpenEnroll, which dereferences _selectedPatient without a null check.
                toolbar.AddComponentParameter(130, "Disabled", _selectedPatient is null);
                toolbar.AddAttribute(131, "ChildContent", (RenderFragment)(b => b.AddContent(132, (string)L["Enroll"])));
                toolbar.CloseComponent();
            }));
            panel.AddAttribute(133, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 134, "Pathway");
                AddHeaderCell(header, 138, "StartDate");
                AddHeaderCell(header, 142, "Status");
                AddHeaderCell(header, 146, "CurrentStep");
            }));
            panel.AddAttribute(149, "RowTemplate", (RenderFragment<PatientPathwayDto>)(context => row =>
            {
                row.OpenComponent<MudTd>(150);
                row.AddComponentParameter(151, "DataLabel", (string)L["Pathway"]);
                row.AddAttribute(152, "ChildContent", (RenderFragment)(b => b.AddContent(153, context.PathwayName)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(155);
                row.AddComponentParameter(156, "DataLabel", (string)L["StartDate"]);
                // The "d" format gives the short date pattern of the current culture.
                row.AddAttribute(157, "ChildContent", (RenderFragment)(b => b.AddContent(158, context.StartDate.ToString("d"))));
                row.CloseComponent();

                row.OpenComponent<MudTd>(160);
                row.AddComponentParameter(161, "DataLabel", (string)L["Status"]);
                row.AddAttribute(162, "ChildContent", (RenderFragment)(b => b.AddContent(163, context.StatusName)));
                row.CloseComponent();

                row.OpenComponent<MudTd>(165);
                row.AddComponentParameter(166, "DataLabel", (string)L["CurrentStep"]);
                row.AddAttribute(167, "ChildContent", (RenderFragment)(b => b.AddContent(168, context.CurrentStep)));
                row.CloseComponent();
            }));
            panel.CloseComponent();
        }));
        tabs.CloseComponent();
    }

    /// <summary>
    /// Renders the create/edit pathway dialog. The title, Name, Condition, Description, Steps,
    /// duration and Active inputs are each bound two-way to _pathwayForm, so what the user types
    /// lives only in that buffer until SavePathway sends it.
    /// </summary>
    private void BuildPathwayDialog(RenderTreeBuilder content)
    {
        content.OpenComponent<MudDialog>(170);
        content.AddComponentParameter(171, "Options", new DialogOptions { MaxWidth = MaxWidth.Medium, FullWidth = true });
        content.AddComponentParameter(172, "Visible", _pathwayDialogVisible);
        // When the dialog closes itself, VisibleChanged writes the new state back to the field.
        // Without this, the next render would pass Visible as true again.
        content.AddComponentParameter(173, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _pathwayDialogVisible = value));
        content.AddAttribute(174, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(175);
            title.AddComponentParameter(176, "Typo", Typo.h6);
            title.AddAttribute(177, "ChildContent", (RenderFragment)(b =>
            {
                // The title reads Edit once the form has an Id, which only OpenEditPathway sets,
                // and AddNew otherwise.
                b.AddContent(178, _pathwayForm.Id.HasValue ? (string)L["Edit"] : (string)L["AddNew"]);
                b.AddContent(179, " ");
                b.AddContent(180, (string)L["Pathway"]);
            }));
            title.CloseComponent();
        }));
        content.AddAttribute(181, "DialogContent", (RenderFragment)(body =>
        {
            body.OpenComponent<MudTextField<string>>(182);
            body.AddComponentParameter(183, "Variant", Variant.Outlined);
            body.AddComponentParameter(184, "Label", (string)L["Name"]);
            body.AddComponentParameter(185, "Margin", Margin.Dense);
            body.AddComponentParameter(186, "Value", _pathwayForm.Name);
            body.AddComponentParameter(187, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _pathwayForm.Name = value));
            body.CloseComponent();

            body.OpenComponent<MudTextField<string>>(189);
            body.AddComponentParameter(190, "Variant", Variant.Outlined);
            body.AddComponentParameter(191, "Label", (string)L["Condition"]);
            body.AddComponentParameter(192, "Margin", Margin.Dense);
            body.AddComponentParameter(193, "Value", _pathwayForm.Condition);
            body.AddComponentParameter(194, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _pathwayForm.Condition = value));
            body.CloseComponent();

            body.OpenComponent<MudTextField<string>>(196);
            body.AddComponentParameter(197, "Variant", Variant.Outlined);
            body.AddComponentParameter(198, "Label", (string)L["Description"]);
            body.AddComponentParameter(199, "Margin", Margin.Dense);
            body.AddComponentParameter(200, "Lines", 3);
            body.AddComponentParameter(201, "Value", _pathwayForm.Description);
            body.AddComponentParameter(202, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _pathwayForm.Description = value));
            body.CloseComponent();

            body.OpenComponent<MudTextField<string>>(204);
            body.AddComponentParameter(205, "Variant", Variant.Outlined);
            body.AddComponentParameter(206, "Label", (string)L["Steps"]);
            body.AddComponentParameter(207, "Margin", Margin.Dense);
            body.AddComponentParameter(208, "Lines", 4);
            body.AddComponentParameter(209, "HelperText", (string)L["OneStepPerLine"]);
            // The text entered here is stored in StepsJson exactly as typed. No conversion happens
            // on this page.
            body.AddComponentParameter(210, "Value", _pathwayForm.StepsJson);
            body.AddComponentParameter(211, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _pathwayForm.StepsJson = value));
            body.CloseComponent();

            body.OpenComponent<MudNumericField<int>>(213);
            body.AddComponentParameter(214, "Variant", Variant.Outlined);
            body.AddComponentParameter(215, "Label", (string)L["DurationDays"]);
            body.AddComponentParameter(216, "Margin", Margin.Dense);
            // Min 1 keeps the duration field from going below one day.
            body.AddComponentParameter(217, "Min", 1);
            body.AddComponentParameter(218, "Value", _pathwayForm.EstimatedDurationDays);
            body.AddComponentParameter(219, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _pathwayForm.EstimatedDurationDays = value));
            body.CloseComponent();

            body.OpenComponent<MudCheckBox<bool>>(221);
            body.AddComponentParameter(222, "Label", (string)L["Active"]);
            body.AddComponentParameter(223, "Value", _pathwayForm.IsActive);
            body.AddComponentParameter(224, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _pathwayForm.IsActive = value));
            body.CloseComponent();
        }));
        content.AddAttribute(225, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(226);
            actions.AddComponentParameter(227, "Variant", Variant.Text);
            // Cancel just hides the dialog and makes no service call. Whatever was typed stays in
            // the buffer until the next open replaces it.
            actions.AddComponentParameter(228, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _pathwayDialogVisible = false));
            actions.AddAttribute(229, "ChildContent", (RenderFragment)(b => b.AddContent(230, (string)L["Cancel"])));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(232);
            actions.AddComponentParameter(233, "Variant", Variant.Filled);
            actions.AddComponentParameter(234, "Color", Color.Primary);
            actions.AddComponentParameter(235, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SavePathway));
            actions.AddAttribute(236, "ChildContent", (RenderFragment)(b => b.AddContent(237, (string)L["Save"])));
            actions.CloseComponent();
        }));
        content.CloseComponent();
    }

    /// <summary>
    /// Renders the enrollment dialog, which has a single pathway select bound to
    /// _enrollForm.ClinicalPathwayId. Its buttons either hide the dialog or call SaveEnrollment.
    /// </summary>
    private void BuildEnrollDialog(RenderTreeBuilder content)
    {
        content.OpenComponent<MudDialog>(239);
        content.AddComponentParameter(240, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        content.AddComponentParameter(241, "Visible", _enrollDialogVisible);
        content.AddComponentParameter(242, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _enrollDialogVisible = value));
        content.AddAttribute(243, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(244);
            title.AddComponentParameter(245, "Typo", Typo.h6);
            title.AddAttribute(246, "ChildContent", (RenderFragment)(b => b.AddContent(247, (string)L["EnrollPatient"])));
            title.CloseComponent();
        }));
        content.AddAttribute(248, "DialogContent", (RenderFragment)(body =>
        {
            body.OpenComponent<MudSelect<Guid>>(249);
            body.AddComponentParameter(250, "Variant", Variant.Outlined);
            body.AddComponentParameter(251, "Label", (string)L["Pathway"]);
            body.AddComponentParameter(252, "Margin", Margin.Dense);
            body.AddComponentParameter(253, "Value", _enrollForm.ClinicalPathwayId);
            body.AddComponentParameter(254, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => _enrollForm.ClinicalPathwayId = value));
            body.AddAttribute(255, "ChildContent", (RenderFragment)(items =>
            {
                // Only active pathways are offered. Each iteration reuses sequence numbers 256
                // through 259, as is usual for frames emitted in a loop.
                foreach (var p in _pathways.Where(x => x.IsActive))
                {
                    items.OpenComponent<MudSelectItem<Guid>>(256);
                    items.AddComponentParameter(257, "Value", p.Id);
                    items.AddAttribute(258, "ChildContent", (RenderFragment)(b => b.AddContent(259, p.Name)));
                    items.CloseComponent();
                }
            }));
            body.CloseComponent();
        }));
        content.AddAttribute(260, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(261);
            actions.AddComponentParameter(262, "Variant", Variant.Text);
            actions.AddComponentParameter(263, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _enrollDialogVisible = false));
            actions.AddAttribute(264, "ChildContent", (RenderFragment)(b => b.AddContent(265, (string)L["Cancel"])));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(267);
            actions.AddComponentParameter(268, "Variant", Variant.Filled);
            actions.AddComponentParameter(269, "Color", Color.Primary);
            actions.AddComponentParameter(270, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEnrollment));
            actions.AddAttribute(271, "ChildContent", (RenderFragment)(b => b.AddContent(272, (string)L["Enroll"])));
            actions.CloseComponent();
        }));
        content.CloseComponent();
    }

    /// <summary>
    /// Emits one MudTh whose text is L[key]. The caller must leave sequence, sequence+1 and
    /// sequence+2 unused by any other frame at the same level.
    /// </summary>
    private void AddHeaderCell(RenderTreeBuilder header, int sequence, string key)
    {
        header.OpenComponent<MudTh>(sequence);
        header.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(b => b.AddContent(sequence + 2, (string)L[key])));
        header.CloseComponent();
    }

    /// <summary>
    /// The pathway list is fetched once on initialization. Enrollments are not loaded here, because
    /// no patient is selected yet.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadPathways();
    }

    /// <summary>
    /// Called by the autocomplete as the user types, with a null search value sent as an empty
    /// string. When the service result is not valid, the method returns an empty list instead of
    /// throwing.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        var result = await PatientService.SearchPatientsAsync(value ?? "", ct);
        return result.Valid ? result.Response! : [];
    }

    /// <summary>
    /// Stores the selection first, so that LoadEnrollments reads the new patient. If the selection
    /// is cleared, the list is emptied without calling the service.
    /// </summary>
    private async Task OnPatientSelected(PatientDto? patient)
    {
        _selectedPatient = patient;
        if (patient is not null)
            await LoadEnrollments();
        else
            _enrollments = [];
    }

    /// <summary>
    /// _loading frames the await, so the table can show its loading state during the render that
    /// occurs while the call is pending.
    /// </summary>
    private async Task LoadPathways()
    {
        _loading = true;
        var result = await PathwayService.GetAllAsync();
        // When the result is not valid, the previous list is kept and no message is shown.
        if (result.Valid) _pathways = result.Response!.ToList();
        _loading = false;
    }

    /// <summary>
    /// Requires a non-null _selectedPatient. The method captures that patient before awaiting and,
    /// after the call returns, stores the result only if the selection still refers to the same
    /// object. A reply for a patient the user has since replaced is therefore dropped, not shown
    /// under the new name.
    /// </summary>
    private async Task LoadEnrollments()
    {
        var patient = _selectedPatient!;
        var result = await PathwayService.GetPatientPathwaysAsync(patient.Id);
        if (result.Valid && ReferenceEquals(_selectedPatient, patient)) _enrollments = result.Response!.ToList();
    }

    // --- Pathway CRUD ---

    private void OpenNewPathway()
    {
        // A new pathway starts out active with a 30-day duration. Its Id is left unset, which
        // makes the title read AddNew and the save act as a create.
        _pathwayForm = new ClinicalPathwayCreateUpdateDto { IsActive = true, EstimatedDurationDays = 30 };
        _pathwayDialogVisible = true;
    }

    private void OpenEditPathway(ClinicalPathwayDto d)
    {
        // Because the row's values are copied into a new buffer, the dialog never changes the row
        // in _pathways. The table refreshes only through the reload that follows a successful
        // save.
        _pathwayForm = new ClinicalPathwayCreateUpdateDto
        {
            Id = d.Id,
            Name = d.Name,
            Condition = d.Condition,
            Description = d.Description,
            StepsJson = d.StepsJson,
            EstimatedDurationDays = d.EstimatedDurationDays,
            IsActive = d.IsActive,
        };
        _pathwayDialogVisible = true;
    }

    private async Task SavePathway()
    {
        // A single call handles both create and update, with the form's Id presumably telling them
        // apart. On success, the dialog closes and the list is fetched again. On failure, the
        // dialog stays open with its input intact, and the error message appears in a snackbar.
        var result = await PathwayService.CreateOrUpdateAsync(_pathwayForm);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _pathwayDialogVisible = false;
            await LoadPathways();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    private async Task DeletePathway(ClinicalPathwayDto d)
    {
        // If the user declines the confirmation, the method returns immediately and no delete call
        // is made.
        if (!await ValmeRex.Shared.UI.Services.DialogConfirmations.ConfirmDeleteAsync(DialogService, L, d.Name)) return;
        var result = await PathwayService.DeleteAsync(d.Id);
        if (result.Valid) { Snackbar.Add(L["DeletedSuccessfully"], Severity.Success); await LoadPathways(); }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }

    // --- Enrollment ---

    private void OpenEnroll()
    {
        // Every opening starts from a fresh form that carries only the selected patient's Id, so
        // the pathway chosen last time is discarded.
        _enrollForm = new PatientPathwayCreateDto { PatientId = _selectedPatient!.Id };
        _enrollDialogVisible = true;
    }

    private async Task SaveEnrollment()
    {
        // On success, the dialog closes and the enrollments for the current patient are reloaded.
        // On failure, the form stays open and the error appears in a snackbar.
        var result = await PathwayService.EnrollPatientAsync(_enrollForm);
        if (result.Valid)
        {
            Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
            _enrollDialogVisible = false;
            await LoadEnrollments();
        }
        else Snackbar.Add(result.GetErrorMessage(), Severity.Error);
    }
}
