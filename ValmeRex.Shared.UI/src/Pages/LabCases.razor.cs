/*
 * Shows the dental lab cases page. It lists cases with filter chips and a patient-name search,
 * edits one case at a time in an inline form, moves cases forward through their statuses, and adds
 * new labs. OnInitializedAsync loads doctors, then labs, then cases. The render tree is then
 * rebuilt by hand from the private fields on each render, and every event callback only changes
 * those fields. Writes go through LabService and then call LoadAsync to refresh the list, instead
 * of patching it locally. _filter drives two things: the server query (open only versus all) and
 * the client-side narrowing in Visible. _saving disables the save and status buttons while a
 * request runs.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services;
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
/// Only authenticated users can reach this page at /lab-cases. The content is also wrapped in
/// ModuleGuard further down.
/// </summary>
[Authorize]
[Route("/lab-cases")]
public class LabCases : ComponentBase
{
    /// <summary>
    /// These icon constants hold SVG inner markup. They are passed unchanged to the StartIcon, Icon
    /// and AdornmentIcon parameters of the components below.
    /// </summary>
    private const string LabsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7V3H2v18h20V7H12zM6 19H4v-2h2v2zm0-4H4v-2h2v2zm0-4H4V9h2v2zm0-4H4V5h2v2zm4 12H8v-2h2v2zm0-4H8v-2h2v2zm0-4H8V9h2v2zm0-4H8V5h2v2zm10 12h-8v-2h2v-2h-2v-2h2v-2h-2V9h8v10zm-2-8h-2v2h2v-2zm0 4h-2v2h2v-2z\"/>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
    private const string EmptyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M13,11.33L18,18H6l5-6.67V6h2 M15.96,4H8.04C7.62,4,7.39,4.48,7.65,4.81L9,6.5v4.17L3.2,18.4C2.71,19.06,3.18,20,4,20h16 c0.82,0,1.29-0.94,0.8-1.6L15,10.67V6.5l1.35-1.69C16.61,4.48,16.38,4,15.96,4L15.96,4z\"/></g>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";

    /// <summary>
    /// Money is used only to format a case's lab cost in RenderCase.
    /// </summary>
    [Inject] private CurrencyFormatter Money { get; set; } = null!;
    /// <summary>
    /// Every visible label comes from L. Some keys are built from enum names, such as
    /// LabCaseType_{type}, LabCaseStatus_{status} and LabCaseAction_{status}. Renaming an enum
    /// member therefore needs a matching resource key.
    /// </summary>
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IEmployeeService EmployeeService { get; set; } = null!;
    [Inject] private IPatientService PatientService { get; set; } = null!;
    /// <summary>
    /// LabService serves both cases and labs: loading, saving, and status changes.
    /// </summary>
    [Inject] private ILabCaseService LabService { get; set; } = null!;

    /// <summary>
    /// Holds the cases from the latest LoadAsync call. Visible, the counts and the list are all
    /// derived from it, and it is replaced as a whole on every reload.
    /// </summary>
    private List<LabCaseDto> _cases = [];
    /// <summary>
    /// Holds all labs, active or not. The labs panel lists them all, while the editor's lab select
    /// and NewCase's default use only the active ones.
    /// </summary>
    private List<DentalLabDto> _labs = [];
    private List<EmployeeDto> _doctors = [];
    /// <summary>
    /// Takes the values "open", "due", "overdue" or "all", matching the chip values in
    /// RenderToolbar. Only "all" changes the server query; the other three filter client-side in
    /// Visible.
    /// </summary>
    private string _filter = "open";
    /// <summary>
    /// Bound to the search box. It is matched against patient names in Visible and never sent to
    /// the server.
    /// </summary>
    private string _search = string.Empty;
    /// <summary>
    /// When not null, this is the form's working object, and the editor is rendered. It is either a
    /// fresh object from NewCase or a field-by-field copy from Edit, so edits never touch the
    /// entries in _cases until a save reloads them.
    /// </summary>
    private LabCaseDto? _editing;
    /// <summary>
    /// Holds only the autocomplete's selected patient for a new case. Its Id is mirrored into
    /// _editing.PatientId.
    /// </summary>
    private PatientDto? _patient;
    /// <summary>
    /// Backs the add-lab form in the labs panel. It is replaced with a fresh object after a
    /// successful save so the inputs clear.
    /// </summary>
    private DentalLabDto _newLab = new();
    private bool _labsOpen;
    /// <summary>
    /// Starts true so the skeleton shows until the first LoadAsync finishes, rather than a brief
    /// empty state.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Shared by SaveCase and SetStatus. While true, the editor's Save button and every case's
    /// status buttons are disabled.
    /// </summary>
    private bool _saving;

    /// <summary>
    /// Counts over all loaded cases, ignoring the search text, so the chip labels do not change
    /// while typing.
    /// </summary>
    private int OverdueCount => _cases.Count(c => c.IsOverdue);
    /// <summary>
    /// Only an upper bound applies: a case is counted if it is still open at the lab and its due
    /// date, with the time dropped, is at most seven days from today. A case due in seven days
    /// counts, one due in eight does not, and one already past due also counts. This predicate is
    /// repeated in the "due" branch of Visible, so the two must stay identical or the chip count
    /// will not match the list.
    /// </summary>
    private int DueSoonCount => _cases.Count(c => IsOpenAtLab(c) && c.DueDate is { } due && due.Date <= DateTime.Today.AddDays(7));

    /// <summary>
    /// Sent, InLab and Remake are the states where the work is still with the lab. Draft, Received,
    /// Fitted and Cancelled are excluded.
    /// </summary>
    private static bool IsOpenAtLab(LabCaseDto c)
        => c.Status is LabCaseStatus.Sent or LabCaseStatus.InLab or LabCaseStatus.Remake;

    /// <summary>
    /// This is computed again each time it is read, including twice per render (once for Any and
    /// once for the loop). Keep it free of side effects.
    /// </summary>
    private IEnumerable<LabCaseDto> Visible
    {
        get
        {
            // "open" and any unrecognised value fall to the default and return every loaded case.
            // This works because, outside "all", LoadAsync asked the server for open cases only.
            // "overdue" relies on the DTO's own IsOverdue.
            IEnumerable<LabCaseDto> list = _filter switch
            {
                "overdue" => _cases.Where(c => c.IsOverdue),
                "due" => _cases.Where(c => IsOpenAtLab(c) && c.DueDate is { } due && due.Date <= DateTime.Today.AddDays(7)),
                _ => _cases
            };
            // Whitespace-only search text is treated as no search.
            if (!string.IsNullOrWhiteSpace(_search))
            {
                // The text is trimmed and compared case-insensitively as a substring, so " ab "
                // matches a name containing "AB". Cases with a null PatientName never match while
                // a search is active.
                list = list.Where(c => c.PatientName?.Contains(_search.Trim(), StringComparison.OrdinalIgnoreCase) ?? false);
            }
            return list;
        }
    }

    /// <summary>
    /// Sequence numbers in this method and the Render helpers are fixed literals that Blazor's diff
    /// uses to match frames between renders. Each call site must keep its own constant number, and
    /// loop bodies reuse one number per iteration. The order of the page is: title, header,
    /// optional labs panel, toolbar, optional editor, then exactly one of skeleton, empty state or
    /// case list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // ModuleGuard receives the module name "DentalLab", and the whole page is passed as its
        // ChildContent.
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "DentalLab");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageTitle>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                // The browser title is the localized page name followed by the fixed " - ValmeRex"
                // suffix.
                title.AddContent(5, L["LabCases"].Value);
                title.AddContent(6, " - ValmeRex");
            }));
            content.CloseComponent();

            content.OpenComponent<PageHeader>(8);
            content.AddComponentParameter(9, "Title", L["LabCases"].Value);
            content.AddComponentParameter(10, "Subtitle", L["LabCasesSubtitle"].Value);
            content.AddComponentParameter(11, "Eyebrow", L["DentalChart"].Value);
            content.AddComponentParameter(12, "Actions", (RenderFragment)RenderHeaderActions);
            content.CloseComponent();

            // The labs panel is opened and closed only by the Labs header button.
            if (_labsOpen)
            {
                RenderLabsPanel(content);
            }

            RenderToolbar(content);

            // The editor appears above the list whenever _editing is set, for both new and
            // existing cases.
            if (_editing is not null)
            {
                RenderEditor(content, _editing);
            }

            // Loading takes priority, so a reload shows the skeleton instead of stale or empty
            // results.
            if (_isLoading)
            {
                content.OpenComponent<SkeletonLoader>(310);
                content.AddComponentParameter(311, "Rows", 5);
                content.CloseComponent();
            }
            else if (!Visible.Any())
            {
                content.OpenComponent<EmptyState>(312);
                content.AddComponentParameter(313, "Icon", EmptyIcon);
                content.AddComponentParameter(314, "Title", L["NoLabCases"].Value);
                content.AddComponentParameter(315, "Subtitle", L["NoLabCasesHint"].Value);
                content.CloseComponent();
            }
            else
            {
                foreach (LabCaseDto labCase in Visible)
                {
                    RenderCase(content, labCase);
                }
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Supplies the header's Actions fragment, with two buttons: one toggles the labs panel and one
    /// opens a blank case editor.
    /// </summary>
    private void RenderHeaderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(13);
        builder.AddComponentParameter(14, "Variant", Variant.Outlined);
        builder.AddComponentParameter(15, "StartIcon", LabsIcon);
        // Only flips _labsOpen. Labs are not reloaded here, because _labs is already filled at
        // startup and after SaveLab.
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _labsOpen = !_labsOpen));
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(b => b.AddContent(18, L["Labs"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(20);
        builder.AddComponentParameter(21, "Variant", Variant.Filled);
        builder.AddComponentParameter(22, "Color", Color.Primary);
        builder.AddComponentParameter(23, "StartIcon", AddIcon);
        // NewCase replaces any case currently being edited, discarding unsaved changes without
        // asking.
        builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewCase));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(b => b.AddContent(26, L["NewLabCase"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders an inline form for adding a lab and below it a plain list of all labs.
    /// </summary>
    private void RenderLabsPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "mb-3");
        builder.OpenComponent<Section>(29);
        builder.AddComponentParameter(30, "Title", L["Labs"].Value);
        builder.AddComponentParameter(31, "Bordered", true);
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(section =>
        {
            section.OpenComponent<MudStack>(33);
            section.AddComponentParameter(34, "Row", true);
            section.AddComponentParameter(35, "Spacing", 2);
            section.AddComponentParameter(36, "AlignItems", AlignItems.Center);
            section.AddComponentParameter(37, "Wrap", Wrap.Wrap);
            section.AddComponentParameter(38, "Class", "mb-2");
            section.AddAttribute(39, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudTextField<string>>(40);
                row.AddComponentParameter(41, "Label", L["Name"].Value);
                row.AddComponentParameter(42, "Variant", Variant.Outlined);
                row.AddComponentParameter(43, "Margin", Margin.Dense);
                row.AddComponentParameter(44, "Style", "min-width: 200px");
                row.AddComponentParameter(45, "Value", _newLab.Name);
                // Each field writes straight into _newLab through ValueChanged. The Add button's
                // Disabled state is recomputed on the re-render that follows.
                row.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _newLab.Name = v));
                row.CloseComponent();

                row.OpenComponent<MudTextField<string>>(48);
                row.AddComponentParameter(49, "Label", L["ContactPerson"].Value);
                row.AddComponentParameter(50, "Variant", Variant.Outlined);
                row.AddComponentParameter(51, "Margin", Margin.Dense);
                row.AddComponentParameter(52, "Value", _newLab.ContactName);
                row.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _newLab.ContactName = v));
                row.CloseComponent();

                row.OpenComponent<MudTextField<string>>(55);
                row.AddComponentParameter(56, "Label", L["Phone"].Value);
                row.AddComponentParameter(57, "Variant", Variant.Outlined);
                row.AddComponentParameter(58, "Margin", Margin.Dense);
                row.AddComponentParameter(59, "InputType", InputType.Telephone);
                row.AddComponentParameter(60, "Value", _newLab.Phone);
                row.AddComponentParameter(61, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _newLab.Phone = v));
                row.CloseComponent();

                row.OpenComponent<MudButton>(63);
                row.AddComponentParameter(64, "Variant", Variant.Filled);
                row.AddComponentParameter(65, "Color", Color.Primary);
                // Add stays disabled until a non-whitespace name is typed. Contact and phone may
                // be left empty.
                row.AddComponentParameter(66, "Disabled", string.IsNullOrWhiteSpace(_newLab.Name));
                // SaveLab sends _newLab as it stands.
                row.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveLab));
                row.AddAttribute(68, "ChildContent", (RenderFragment)(b => b.AddContent(69, L["Add"].Value)));
                row.CloseComponent();
            }));
            section.CloseComponent();

            // Inactive labs are listed here too, unlike the editor's lab select.
            foreach (DentalLabDto lab in _labs)
            {
                section.OpenComponent<MudText>(70);
                section.AddComponentParameter(71, "Typo", Typo.body2);
                section.AddAttribute(72, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenElement(73, "b");
                    // Name, contact and phone are written as separate text nodes with single
                    // spaces between them. A missing contact or phone leaves only extra spaces.
                    text.AddContent(74, lab.Name);
                    text.CloseElement();
                    text.AddContent(75, " ");
                    text.AddContent(76, lab.ContactName);
                    text.AddContent(77, " ");
                    text.AddContent(78, lab.Phone);
                }));
                section.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the filter chips and the search box side by side.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(79);
        builder.AddComponentParameter(80, "Class", "pa-3 mb-3");
        builder.AddComponentParameter(81, "Outlined", true);
        builder.AddAttribute(82, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(83);
            paper.AddComponentParameter(84, "Row", true);
            paper.AddComponentParameter(85, "Spacing", 3);
            paper.AddComponentParameter(86, "AlignItems", AlignItems.Center);
            paper.AddComponentParameter(87, "Wrap", Wrap.Wrap);
            paper.AddAttribute(88, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudChipSet<string>>(89);
                // The chip set is bound to _filter. A change goes through OnFilterChanged, which
                // decides whether a server reload is needed.
                row.AddComponentParameter(90, "SelectedValue", _filter);
                row.AddComponentParameter(91, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, OnFilterChanged));
                row.AddComponentParameter(92, "SelectionMode", SelectionMode.SingleSelection);
                row.AddComponentParameter(93, "CheckMark", false);
                row.AddAttribute(94, "ChildContent", (RenderFragment)(chips =>
                {
                    chips.OpenComponent<MudChip<string>>(95);
                    chips.AddComponentParameter(96, "Value", "open");
                    chips.AddComponentParameter(97, "Text", L["Open"].Value);
                    chips.CloseComponent();

                    chips.OpenComponent<MudChip<string>>(99);
                    chips.AddComponentParameter(100, "Value", "due");
                    // The localized text is a format string with one placeholder for the count,
                    // for example a template with {0} that shows 3.
                    chips.AddComponentParameter(101, "Text", string.Format(L["DueThisWeek"].Value, DueSoonCount));
                    chips.CloseComponent();

                    chips.OpenComponent<MudChip<string>>(103);
                    chips.AddComponentParameter(104, "Value", "overdue");
                    chips.AddComponentParameter(105, "Text", string.Format(L["OverdueCount"].Value, OverdueCount));
                    // The overdue chip turns to the error colour whenever at least one loaded case
                    // is overdue, whatever filter is selected.
                    chips.AddComponentParameter(106, "Color", OverdueCount > 0 ? Color.Error : Color.Default);
                    chips.CloseComponent();

                    chips.OpenComponent<MudChip<string>>(108);
                    chips.AddComponentParameter(109, "Value", "all");
                    chips.AddComponentParameter(110, "Text", L["All"].Value);
                    chips.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<MudTextField<string>>(112);
                row.AddComponentParameter(113, "Placeholder", L["SearchPatients"].Value);
                row.AddComponentParameter(114, "Adornment", Adornment.Start);
                // Immediate makes the field push its value on each keystroke, so the list narrows
                // while typing instead of on blur.
                row.AddComponentParameter(115, "Immediate", true);
                row.AddComponentParameter(116, "AdornmentIcon", SearchIcon);
                row.AddComponentParameter(117, "Variant", Variant.Outlined);
                row.AddComponentParameter(118, "Margin", Margin.Dense);
                row.AddComponentParameter(119, "Style", "max-width: 280px");
                row.AddComponentParameter(120, "Value", _search);
                // Only _search is updated. The change shows up through Visible on the next render,
                // with no server call.
                row.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _search = v));
                row.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the edit form for the given object. Every input writes back into that same object,
    /// which is the one held in _editing.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder, LabCaseDto editing)
    {
        builder.OpenComponent<RevealOnChange>(122);
        // The editing object itself is the key. Because NewCase and Edit always create a new
        // object, each time the editor is opened the key differs from the previous one.
        builder.AddComponentParameter(123, "Key", editing);
        builder.AddComponentParameter(124, "WhenShown", true);
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(126);
        builder.AddComponentParameter(127, "Class", "pa-4 mb-3");
        builder.AddComponentParameter(128, "Outlined", true);
        builder.AddAttribute(129, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(130);
            paper.AddComponentParameter(131, "Typo", Typo.h6);
            paper.AddComponentParameter(132, "Class", "mb-3");
            paper.AddAttribute(133, "ChildContent", (RenderFragment)(b =>
                b.AddContent(134, editing.Id is null ? L["NewLabCase"].Value : L["EditLabCase"].Value)));
            paper.CloseComponent();

            paper.OpenComponent<MudGrid>(136);
            paper.AddComponentParameter(137, "Spacing", 2);
            paper.AddAttribute(138, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(139);
                grid.AddComponentParameter(140, "xs", 12);
                grid.AddComponentParameter(141, "md", 6);
                grid.AddAttribute(142, "ChildContent", (RenderFragment)(item =>
                {
                    // The patient can be chosen only for a new case. An existing case shows its
                    // stored name read-only, so its patient cannot be changed here.
                    if (editing.Id is null)
                    {
                        item.OpenComponent<MudAutocomplete<PatientDto>>(143);
                        item.AddComponentParameter(144, "Label", L["SelectPatient"].Value);
                        item.AddComponentParameter(145, "Value", _patient);
                        item.AddComponentParameter(146, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, (PatientDto p) =>
                        {
                            _patient = p;
                            // Clearing the selection gives null, which sets PatientId back to
                            // Guid.Empty and disables Save through the check further down.
                            editing.PatientId = p?.Id ?? Guid.Empty;
                        }));
                        // SearchPatients returns nothing for blank text, so the server is queried
                        // only after something is typed.
                        item.AddComponentParameter(147, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                        // Options display as "code - name". A null patient shows as an empty
                        // string so the cleared field stays blank.
                        item.AddComponentParameter(148, "ToStringFunc", new Func<PatientDto, string>(p => p is null ? "" : p.Code + " - " + p.Name));
                        item.AddComponentParameter(149, "Variant", Variant.Outlined);
                        item.AddComponentParameter(150, "Margin", Margin.Dense);
                        item.AddComponentParameter(151, "ResetValueOnEmptyText", true);
                        item.CloseComponent();
                    }
                    else
                    {
                        item.OpenComponent<MudTextField<string>>(152);
                        item.AddComponentParameter(153, "Value", editing.PatientName);
                        item.AddComponentParameter(154, "Label", L["Patient"].Value);
                        item.AddComponentParameter(155, "ReadOnly", true);
                        item.AddComponentParameter(156, "Variant", Variant.Outlined);
                        item.AddComponentParameter(157, "Margin", Margin.Dense);
                        item.CloseComponent();
                    }
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(159);
                grid.AddComponentParameter(160, "xs", 6);
                grid.AddComponentParameter(161, "md", 3);
                grid.AddAttribute(162, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudSelect<LabCaseType>>(163);
                    item.AddComponentParameter(164, "Label", L["Type"].Value);
                    item.AddComponentParameter(165, "Variant", Variant.Outlined);
                    item.AddComponentParameter(166, "Margin", Margin.Dense);
                    item.AddComponentParameter(167, "Value", editing.CaseType);
                    item.AddComponentParameter(168, "ValueChanged", EventCallback.Factory.Create<LabCaseType>(this, v => editing.CaseType = v));
                    item.AddAttribute(169, "ChildContent", (RenderFragment)(options =>
                    {
                        // Offers every LabCaseType value, each labelled through its
                        // LabCaseType_{type} resource key.
                        foreach (LabCaseType type in Enum.GetValues<LabCaseType>())
                        {
                            options.OpenComponent<MudSelectItem<LabCaseType>>(170);
                            options.AddComponentParameter(171, "Value", type);
                            options.AddComponentParameter(172, "ChildContent", (RenderFragment)(b => b.AddContent(173, L[$"LabCaseType_{type}"].Value)));
                            options.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(175);
                grid.AddComponentParameter(176, "xs", 6);
                grid.AddComponentParameter(177, "md", 3);
                grid.AddAttribute(178, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(179);
                    item.AddComponentParameter(180, "Label", L["Teeth"].Value);
                    item.AddComponentParameter(181, "Placeholder", "35,36,37");
                    item.AddComponentParameter(182, "Variant", Variant.Outlined);
                    item.AddComponentParameter(183, "Margin", Margin.Dense);
                    item.AddComponentParameter(184, "Value", editing.Teeth);
                    item.AddComponentParameter(185, "ValueChanged", EventCallback.Factory.Create<string>(this, v => editing.Teeth = v));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(187);
                grid.AddComponentParameter(188, "xs", 6);
                grid.AddComponentParameter(189, "md", 3);
                grid.AddAttribute(190, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudSelect<Guid?>>(191);
                    item.AddComponentParameter(192, "Label", L["Lab"].Value);
                    item.AddComponentParameter(193, "Clearable", true);
                    item.AddComponentParameter(194, "Variant", Variant.Outlined);
                    item.AddComponentParameter(195, "Margin", Margin.Dense);
                    item.AddComponentParameter(196, "Value", editing.DentalLabId);
                    // Clearable allows a null value, which leaves the case without a lab.
                    item.AddComponentParameter(197, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => editing.DentalLabId = v));
                    item.AddAttribute(198, "ChildContent", (RenderFragment)(options =>
                    {
                        // Only active labs are offered. NewCase picks its default lab from the
                        // same active subset.
                        foreach (DentalLabDto lab in _labs.Where(l => l.IsActive))
                        {
                            options.OpenComponent<MudSelectItem<Guid?>>(199);
                            options.AddComponentParameter(200, "Value", lab.Id);
                            options.AddAttribute(201, "ChildContent", (RenderFragment)(b => b.AddContent(202, lab.Name)));
                            options.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(204);
                grid.AddComponentParameter(205, "xs", 6);
                grid.AddComponentParameter(206, "md", 3);
                grid.AddAttribute(207, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudSelect<Guid?>>(208);
                    item.AddComponentParameter(209, "Label", L["Doctor"].Value);
                    item.AddComponentParameter(210, "Clearable", true);
                    item.AddComponentParameter(211, "Variant", Variant.Outlined);
                    item.AddComponentParameter(212, "Margin", Margin.Dense);
                    item.AddComponentParameter(213, "Value", editing.DoctorEmployeeId);
                    item.AddComponentParameter(214, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, v => editing.DoctorEmployeeId = v));
                    item.AddAttribute(215, "ChildContent", (RenderFragment)(options =>
                    {
                        foreach (EmployeeDto doctor in _doctors)
                        {
                            options.OpenComponent<MudSelectItem<Guid?>>(216);
                            // The cast gives the option value the same Guid? type as the select,
                            // so a doctor's Id compares equal to DoctorEmployeeId.
                            options.AddComponentParameter(217, "Value", (Guid?)doctor.Id);
                            options.AddAttribute(218, "ChildContent", (RenderFragment)(b => b.AddContent(219, doctor.Name)));
                            options.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(221);
                grid.AddComponentParameter(222, "xs", 6);
                grid.AddComponentParameter(223, "md", 3);
                grid.AddAttribute(224, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(225);
                    item.AddComponentParameter(226, "Label", L["Material"].Value);
                    item.AddComponentParameter(227, "Placeholder", "Zirconia");
                    item.AddComponentParameter(228, "Variant", Variant.Outlined);
                    item.AddComponentParameter(229, "Margin", Margin.Dense);
                    item.AddComponentParameter(230, "Value", editing.Material);
                    item.AddComponentParameter(231, "ValueChanged", EventCallback.Factory.Create<string>(this, v => editing.Material = v));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(233);
                grid.AddComponentParameter(234, "xs", 6);
                grid.AddComponentParameter(235, "md", 3);
                grid.AddAttribute(236, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(237);
                    item.AddComponentParameter(238, "Label", L["Shade"].Value);
                    item.AddComponentParameter(239, "Placeholder", "A2");
                    item.AddComponentParameter(240, "Variant", Variant.Outlined);
                    item.AddComponentParameter(241, "Margin", Margin.Dense);
                    item.AddComponentParameter(242, "Value", editing.Shade);
                    item.AddComponentParameter(243, "ValueChanged", EventCallback.Factory.Create<string>(this, v => editing.Shade = v));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(245);
                grid.AddComponentParameter(246, "xs", 6);
                grid.AddComponentParameter(247, "md", 3);
                grid.AddAttribute(248, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudDatePicker>(249);
                    item.AddComponentParameter(250, "Label", L["SentDate"].Value);
                    item.AddComponentParameter(251, "Variant", Variant.Outlined);
                    item.AddComponentParameter(252, "Margin", Margin.Dense);
                    item.AddComponentParameter(253, "Date", editing.SentDate);
                    // DateChanged delivers a nullable DateTime. Clearing the picker stores null,
                    // which hides the sent line in RenderCase.
                    item.AddComponentParameter(254, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, v => editing.SentDate = v));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(256);
                grid.AddComponentParameter(257, "xs", 6);
                grid.AddComponentParameter(258, "md", 3);
                grid.AddAttribute(259, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudDatePicker>(260);
                    item.AddComponentParameter(261, "Label", L["DueDate"].Value);
                    item.AddComponentParameter(262, "Variant", Variant.Outlined);
                    item.AddComponentParameter(263, "Margin", Margin.Dense);
                    item.AddComponentParameter(264, "Date", editing.DueDate);
                    // The due date feeds the due-soon count, the "due" filter and, through the
                    // DTO, the overdue highlight.
                    item.AddComponentParameter(265, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, v => editing.DueDate = v));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(267);
                grid.AddComponentParameter(268, "xs", 6);
                grid.AddComponentParameter(269, "md", 3);
                grid.AddAttribute(270, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudNumericField<decimal>>(271);
                    item.AddComponentParameter(272, "Label", L["LabCost"].Value);
                    // Min keeps the cost from going negative in the field. A cost of 0 is hidden
                    // in the list.
                    item.AddComponentParameter(273, "Min", 0m);
                    item.AddComponentParameter(274, "HideSpinButtons", true);
                    item.AddComponentParameter(275, "Variant", Variant.Outlined);
                    item.AddComponentParameter(276, "Margin", Margin.Dense);
                    item.AddComponentParameter(277, "Value", editing.LabCost);
                    item.AddComponentParameter(278, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v => editing.LabCost = v));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(280);
                grid.AddComponentParameter(281, "xs", 12);
                grid.AddAttribute(282, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(283);
                    item.AddComponentParameter(284, "Label", L["Notes"].Value);
                    item.AddComponentParameter(285, "Lines", 2);
                    item.AddComponentParameter(286, "Variant", Variant.Outlined);
                    item.AddComponentParameter(287, "Margin", Margin.Dense);
                    // Notes are capped at 2000 characters in the input.
                    item.AddComponentParameter(288, "MaxLength", 2000);
                    item.AddComponentParameter(289, "Value", editing.Notes);
                    item.AddComponentParameter(290, "ValueChanged", EventCallback.Factory.Create<string>(this, v => editing.Notes = v));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();

            paper.OpenComponent<MudStack>(292);
            paper.AddComponentParameter(293, "Row", true);
            paper.AddComponentParameter(294, "Spacing", 2);
            paper.AddComponentParameter(295, "Class", "mt-3");
            paper.AddAttribute(296, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudButton>(297);
                row.AddComponentParameter(298, "Variant", Variant.Filled);
                row.AddComponentParameter(299, "Color", Color.Primary);
                // Save is blocked while any request is running and until a patient is set. For an
                // existing case, PatientId comes from the copied DTO.
                row.AddComponentParameter(300, "Disabled", _saving || editing.PatientId == Guid.Empty);
                // SaveCase reads _editing, which is the same object as editing here.
                row.AddComponentParameter(301, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveCase));
                row.AddAttribute(302, "ChildContent", (RenderFragment)(b => b.AddContent(303, L["Save"].Value)));
                row.CloseComponent();

                row.OpenComponent<MudButton>(305);
                row.AddComponentParameter(306, "Variant", Variant.Text);
                // Cancel just drops the working copy. Since Edit copied the case, the listed case
                // is unchanged.
                row.AddComponentParameter(307, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _editing = null));
                row.AddAttribute(308, "ChildContent", (RenderFragment)(b => b.AddContent(309, L["Cancel"].Value)));
                row.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one case card: patient link, type and teeth; lab, doctor, material and shade; dates
    /// and cost; then the status pill and action buttons.
    /// </summary>
    private void RenderCase(RenderTreeBuilder builder, LabCaseDto labCase)
    {
        builder.OpenComponent<MudPaper>(316);
        builder.AddComponentParameter(317, "Class", "pa-3 mb-2 lab-case");
        builder.AddComponentParameter(318, "Outlined", true);
        builder.AddAttribute(319, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudStack>(320);
            paper.AddComponentParameter(321, "Row", true);
            paper.AddComponentParameter(322, "Justify", Justify.SpaceBetween);
            paper.AddComponentParameter(323, "AlignItems", AlignItems.Start);
            paper.AddComponentParameter(324, "Wrap", Wrap.Wrap);
            paper.AddComponentParameter(325, "Spacing", 2);
            paper.AddAttribute(326, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenElement(327, "div");

                row.OpenComponent<MudText>(328);
                row.AddComponentParameter(329, "Typo", Typo.subtitle1);
                row.AddAttribute(330, "ChildContent", (RenderFragment)(text =>
                {
                    text.OpenComponent<MudLink>(331);
                    // The link goes to the patient's history page, with the path built from the
                    // case's PatientId.
                    text.AddComponentParameter(332, "Href", $"patients/{labCase.PatientId}/history");
                    text.AddAttribute(333, "ChildContent", (RenderFragment)(link =>
                    {
                        link.OpenElement(334, "b");
                        link.AddContent(335, labCase.PatientName);
                        link.CloseElement();
                    }));
                    text.CloseComponent();
                    text.AddContent(336, " · ");
                    text.AddContent(337, L[$"LabCaseType_{labCase.CaseType}"].Value);
                    // Teeth are shown only when present, in a monospace span after a "#", for
                    // example " #35,36,37".
                    if (!string.IsNullOrEmpty(labCase.Teeth))
                    {
                        text.OpenElement(338, "span");
                        text.AddAttribute(339, "class", "ds-mono");
                        text.AddContent(340, " #");
                        text.AddContent(341, labCase.Teeth);
                        text.CloseElement();
                    }
                }));
                row.CloseComponent();

                row.OpenComponent<MudText>(343);
                row.AddComponentParameter(344, "Typo", Typo.button);
                row.AddComponentParameter(345, "Class", "d-block");
                row.AddAttribute(346, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(347, labCase.LabName);
                    text.AddContent(348, " ");
                    // The doctor part is prefixed with "· " only when a doctor name exists;
                    // otherwise an empty string is added.
                    text.AddContent(349, labCase.DoctorName is { } doctorName ? "· " + doctorName : "");
                    text.AddContent(350, " ");
                    // Empty parts are skipped before joining. Material "Zirconia" with shade "A2"
                    // gives "Zirconia · A2", shade alone gives "A2", and neither gives an empty
                    // string.
                    text.AddContent(351, string.Join(" · ", new[] { labCase.Material, labCase.Shade }.Where(s => !string.IsNullOrEmpty(s))));
                }));
                row.CloseComponent();

                row.OpenComponent<MudText>(353);
                row.AddComponentParameter(354, "Typo", Typo.button);
                row.AddComponentParameter(355, "Class", "d-block");
                row.AddAttribute(356, "ChildContent", (RenderFragment)(text =>
                {
                    if (labCase.SentDate is { } sent)
                    {
                        text.OpenElement(357, "span");
                        text.AddContent(358, L["SentDate"].Value);
                        text.AddContent(359, ": ");
                        // The "d" format is the current culture's short date pattern.
                        text.AddContent(360, sent.ToString("d"));
                        text.CloseElement();
                    }
                    if (labCase.DueDate is { } due)
                    {
                        text.OpenElement(361, "span");
                        // A null class value makes Blazor leave the attribute out, so only overdue
                        // cases get the error colour.
                        text.AddAttribute(362, "class", labCase.IsOverdue ? "mud-error-text" : null);
                        text.AddContent(363, "· ");
                        text.AddContent(364, L["DueDate"].Value);
                        text.AddContent(365, ": ");
                        text.AddContent(366, due.ToString("d"));
                        text.CloseElement();
                    }
                    // A cost of zero hides the cost segment entirely.
                    if (labCase.LabCost > 0m)
                    {
                        text.OpenElement(367, "span");
                        text.AddContent(368, " · ");
                        text.AddContent(369, Money.Format(labCase.LabCost));
                        text.CloseElement();
                    }
                }));
                row.CloseComponent();

                row.CloseElement();

                row.OpenComponent<MudStack>(371);
                row.AddComponentParameter(372, "Row", true);
                row.AddComponentParameter(373, "Spacing", 1);
                row.AddComponentParameter(374, "AlignItems", AlignItems.Center);
                row.AddComponentParameter(375, "Wrap", Wrap.Wrap);
                row.AddAttribute(376, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<StatusPill>(377);
                    actions.AddComponentParameter(378, "Tone", Tone(labCase));
                    // Overdue takes priority over the status label, matching Tone, so an overdue
                    // Sent case reads "Overdue" and not its status name.
                    actions.AddComponentParameter(379, "Label", labCase.IsOverdue ? L["Overdue"].Value : L[$"LabCaseStatus_{labCase.Status}"].Value);
                    actions.CloseComponent();

                    // Fitted and Cancelled cases have no next step, so no forward button appears
                    // for them.
                    if (NextStep(labCase.Status) is { } next)
                    {
                        actions.OpenComponent<MudButton>(380);
                        actions.AddComponentParameter(381, "Size", Size.Small);
                        actions.AddComponentParameter(382, "Variant", Variant.Filled);
                        actions.AddComponentParameter(383, "Color", Color.Primary);
                        actions.AddComponentParameter(384, "Disabled", _saving);
                        // Each handler captures its own labCase and next value, so the button acts
                        // on the card it belongs to.
                        actions.AddComponentParameter(385, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetStatus(labCase, next)));
                        actions.AddAttribute(386, "ChildContent", (RenderFragment)(b => b.AddContent(387, L[$"LabCaseAction_{next}"].Value)));
                        actions.CloseComponent();
                    }

                    // Remake is offered only once the work has come back. NextStep maps Remake to
                    // Received, so the same case can later be marked received again.
                    if (labCase.Status == LabCaseStatus.Received)
                    {
                        actions.OpenComponent<MudButton>(388);
                        actions.AddComponentParameter(389, "Size", Size.Small);
                        actions.AddComponentParameter(390, "Variant", Variant.Text);
                        actions.AddComponentParameter(391, "Color", Color.Warning);
                        actions.AddComponentParameter(392, "Disabled", _saving);
                        actions.AddComponentParameter(393, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetStatus(labCase, LabCaseStatus.Remake)));
                        actions.AddAttribute(394, "ChildContent", (RenderFragment)(b => b.AddContent(395, L["LabCaseAction_Remake"].Value)));
                        actions.CloseComponent();
                    }

                    actions.OpenComponent<MudIconButton>(396);
                    actions.AddComponentParameter(397, "Size", Size.Small);
                    actions.AddComponentParameter(398, "Icon", EditIcon);
                    actions.AddComponentParameter(399, "aria-label", L["Edit"].Value);
                    // Edit copies the clicked case into _editing, replacing any form already open.
                    actions.AddComponentParameter(400, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(labCase)));
                    actions.CloseComponent();
                }));
                row.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The loads run one after another. Doctors and labs must be in place before LoadAsync, because
    /// the list and the editor render from them. A failed doctor or lab load falls back to an empty
    /// list without showing a message.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        OperationResult<IEnumerable<EmployeeDto>> doctorsResult = await EmployeeService.GetActiveEmployeesAsync();
        _doctors = doctorsResult.Response?.ToList() ?? new List<EmployeeDto>();

        OperationResult<List<DentalLabDto>> labsResult = await LabService.GetLabsAsync();
        _labs = labsResult.Response ?? new List<DentalLabDto>();

        await LoadAsync();
    }

    /// <summary>
    /// Sets _isLoading so the skeleton shows during the request. On failure it shows the error in a
    /// snackbar but still replaces _cases, with an empty list, so the page then shows the empty
    /// state.
    /// </summary>
    private async Task LoadAsync()
    {
        _isLoading = true;
        // Only "all" asks for closed cases as well. Every other filter loads open cases and
        // narrows them further in Visible.
        OperationResult<List<LabCaseDto>> result = await LabService.GetCasesAsync(openOnly: _filter != "all");
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
        _cases = result.Response ?? new List<LabCaseDto>();
        _isLoading = false;
    }

    /// <summary>
    /// Reloads only when the choice crosses the "all" boundary, because that is the only change
    /// that alters the server query. Moving "open" to "overdue" re-renders from memory, while
    /// "open" to "all" fetches again.
    /// </summary>
    private async Task OnFilterChanged(string filter)
    {
        bool wasAll = _filter == "all", nowAll = filter == "all";
        // A null selection falls back to "open". nowAll was computed from the raw value, and null
        // is not "all", so the reload decision agrees with this fallback.
        _filter = filter ?? "open";
        if (wasAll != nowAll) { await LoadAsync(); }
    }

    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Array.Empty<PatientDto>();
        }
        OperationResult<IEnumerable<PatientDto>> result = await PatientService.SearchPatientsAsync(value, ct);
        // Both an invalid result and a null Response give an empty array, so the autocomplete
        // always gets a non-null sequence.
        return result.Valid ? result.Response ?? Array.Empty<PatientDto>() : Array.Empty<PatientDto>();
    }

    /// <summary>
    /// Clearing _patient first keeps the autocomplete from showing the patient picked for a
    /// previous new case.
    /// </summary>
    private void NewCase()
    {
        _patient = null;
        // Defaults: sent today and due seven days later, so it falls inside the due-soon window.
        // The lab defaults to the first active lab in _labs order, or null when there is none. Id
        // stays null, which marks the case as new.
        _editing = new LabCaseDto
        {
            SentDate = DateTime.Today,
            DueDate = DateTime.Today.AddDays(7),
            DentalLabId = _labs.FirstOrDefault(l => l.IsActive)?.Id
        };
    }

    /// <summary>
    /// Copies every editable field so form changes stay out of _cases until a save. PatientName is
    /// copied for the read-only patient field. Any field added to the editor must also be copied
    /// here.
    /// </summary>
    private void Edit(LabCaseDto labCase)
    {
        _editing = new LabCaseDto
        {
            Id = labCase.Id,
            PatientId = labCase.PatientId,
            PatientName = labCase.PatientName,
            DoctorEmployeeId = labCase.DoctorEmployeeId,
            DentalLabId = labCase.DentalLabId,
            Teeth = labCase.Teeth,
            CaseType = labCase.CaseType,
            Material = labCase.Material,
            Shade = labCase.Shade,
            SentDate = labCase.SentDate,
            DueDate = labCase.DueDate,
            ReceivedDate = labCase.ReceivedDate,
            FittedDate = labCase.FittedDate,
            Status = labCase.Status,
            LabCost = labCase.LabCost,
            Notes = labCase.Notes
        };
    }

    /// <summary>
    /// The early return covers a click arriving after the editor was closed.
    /// </summary>
    private async Task SaveCase()
    {
        if (_editing is null) { return; }
        // Set before the await, so the next render disables Save and the status buttons while the
        // request runs.
        _saving = true;
        try
        {
            OperationResult<LabCaseDto> result = await LabService.SaveCaseAsync(_editing);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                // On failure the editor stays open with the user's input so the user can correct
                // it and retry.
                return;
            }
            // The editor is closed before reloading so it disappears while the skeleton shows.
            _editing = null;
            await LoadAsync();
        }
        finally
        {
            // The finally block also resets the flag after the early return on failure or after an
            // exception.
            _saving = false;
        }
    }

    /// <summary>
    /// Sends only the case Id and the target status; other fields of the card are not sent. On
    /// success the whole list is reloaded, so the status, overdue state, pill and buttons all come
    /// from the server's data.
    /// </summary>
    private async Task SetStatus(LabCaseDto labCase, LabCaseStatus status)
    {
        _saving = true;
        try
        {
            OperationResult<LabCaseDto> result = await LabService.SetStatusAsync(labCase.Id!.Value, status);
            if (!result.Valid)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }
            await LoadAsync();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// On success it resets the add-lab form and reloads _labs, so a new active lab immediately
    /// appears both in the panel and in the editor's lab select.
    /// </summary>
    private async Task SaveLab()
    {
        OperationResult<DentalLabDto> result = await LabService.SaveLabAsync(_newLab);
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }
        _newLab = new DentalLabDto();
        OperationResult<List<DentalLabDto>> reload = await LabService.GetLabsAsync();
        _labs = reload.Response ?? new List<DentalLabDto>();
    }

    /// <summary>"Mark sent", "Mark received", "Mark fitted" — the next forward step from a status.</summary>
    private static LabCaseStatus? NextStep(LabCaseStatus status) => status switch
    {
        LabCaseStatus.Draft => LabCaseStatus.Sent,
        LabCaseStatus.Sent or LabCaseStatus.InLab or LabCaseStatus.Remake => LabCaseStatus.Received,
        LabCaseStatus.Received => LabCaseStatus.Fitted,
        _ => null
    };

    /// <summary>
    /// Overdue overrides every status and gives Danger. Otherwise Received is Success, Fitted and
    /// Cancelled are Muted, Remake is Warning and Draft is Neutral, and everything else, such as
    /// Sent and InLab, falls to Info. For example, a Received case that is not overdue gets
    /// Success.
    /// </summary>
    private static StatusTone Tone(LabCaseDto labCase)
    {
        if (labCase.IsOverdue) { return StatusTone.Danger; }
        return labCase.Status switch
        {
            LabCaseStatus.Received => StatusTone.Success,
            LabCaseStatus.Fitted => StatusTone.Muted,
            LabCaseStatus.Remake => StatusTone.Warning,
            LabCaseStatus.Cancelled => StatusTone.Muted,
            LabCaseStatus.Draft => StatusTone.Neutral,
            _ => StatusTone.Info
        };
    }
}
