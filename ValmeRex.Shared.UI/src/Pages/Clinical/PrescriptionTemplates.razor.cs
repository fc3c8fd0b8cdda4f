/*
 * Renders a clinical page for listing, searching, creating, editing and deleting prescription
 * templates. The data flow is: OnInitializedAsync calls LoadAsync, which fills _templates. The
 * Filtered property narrows that list by the search term, and a DataTable renders the result.
 * StartNew or Edit fills two private fields, _editing and _rows, and that makes an editor panel
 * appear above the table. SaveAsync turns the edited rows into template items, sends them to the
 * template service, closes the panel and reloads. Whether the user is an administrator decides
 * whether the shared/personal switch is shown and which rows offer edit and delete buttons.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Examination;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages.Clinical;

[Authorize]
[Authorize]
[Route("/prescription-templates")]
public class PrescriptionTemplates : ComponentBase
{
    /// <summary>
    /// SVG markup strings passed to the table and buttons as icon values; the page only forwards
    /// them and never reads them.
    /// </summary>
    private const string EmptyTemplatesIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"2\" width=\"11\" x=\"3\" y=\"10\"/><rect height=\"2\" width=\"11\" x=\"3\" y=\"6\"/><rect height=\"2\" width=\"7\" x=\"3\" y=\"14\"/><polygon points=\"20.59,11.93 16.34,16.17 14.22,14.05 12.81,15.46 16.34,19 22,13.34\"/></g></g>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    /// <summary>
    /// Replaced as a whole on every load, never changed in place. It stays an empty list when the
    /// service returns no response, so rendering and filtering never see null.
    /// </summary>
    private List<PrescriptionTemplateDto> _templates = new();
    /// <summary>
    /// Editable rows for the open editor. The same list instance goes to PrescriptionRowsEditor and
    /// is read back in SaveAsync, so row edits made there are what gets saved.
    /// </summary>
    private List<PrescriptionCreateDto> _rows = new();
    /// <summary>
    /// Null means no editor is open. StartNew and Edit always assign a fresh instance, so typing in
    /// the form never changes an item shown in the table until a save and reload.
    /// </summary>
    private PrescriptionTemplateDto _editing;
    private string _search = "";
    private PrescriptionCreateDto _rowToFocus;
    /// <summary>
    /// Starts true so the table shows its loading state until the first LoadAsync finishes, whether
    /// or not that load succeeds.
    /// </summary>
    private bool _loading = true;

    [Inject] private AppSessionState Session { get; set; }
    [Inject] private IDialogService DialogService { get; set; }
    [Inject] private IStringLocalizer<AppStrings> L { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private IPrescriptionTemplateService TemplateService { get; set; }

    /// <summary>
    /// False when there is no current user, because the null-conditional gives null and null ==
    /// true is false. The flag also goes to the service on save and delete.
    /// </summary>
    private bool CanManageShared => Session.CurrentUser?.Roles.Contains("Administrator") == true;

    /// <summary>
    /// Recomputed on every access, which is every render, so changes to the search term or to
    /// _templates show up without any cache to refresh.
    /// </summary>
    private IEnumerable<PrescriptionTemplateDto> Filtered
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_search))
                return _templates;
            // The term is trimmed before matching and the match ignores case in the current
            // culture. For example, " amox " becomes "amox" and matches a template named
            // "Amoxicillin course" or one holding an item with that medication. Items with a null
            // MedicationName never match, because the comparison with true yields false.
            return _templates.Where(t => t.Name.Contains(_search.Trim(), StringComparison.CurrentCultureIgnoreCase)
                || t.Items.Any(i => i.MedicationName?.Contains(_search.Trim(), StringComparison.CurrentCultureIgnoreCase) == true));
        }
    }

    /// <summary>
    /// The render tree is built by hand, so every sequence number must stay unique and fixed for
    /// each position. The diffing step relies on those numbers to match old and new frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, (string)L["PrescriptionTemplates"]);
            title.AddContent(3, " - ValmeRex");
        }));
        builder.CloseComponent();

        builder.OpenComponent<PageHeader>(5);
        builder.AddComponentParameter(6, "Title", (string)L["PrescriptionTemplates"]);
        builder.AddComponentParameter(7, "Subtitle", (string)L["PrescriptionTemplatesSubtitle"]);
        builder.AddComponentParameter(8, "Eyebrow", (string)L["Clinical"]);
        builder.CloseComponent();

        // The editor panel exists only while _editing is set; Cancel, or a successful save,
        // removes it by clearing that field.
        if (_editing is not null)
        {
            builder.OpenComponent<RevealOnChange>(9);
            // The current editing object is the key, so each StartNew or Edit call, which creates
            // a new object, hands this component a different key value.
            builder.AddComponentParameter(10, "Key", (object)_editing);
            builder.AddComponentParameter(11, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(13);
            builder.AddComponentParameter(14, "Class", "pa-3 mb-3");
            builder.AddComponentParameter(15, "Outlined", true);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(17);
                paper.AddComponentParameter(18, "Spacing", 2);
                paper.AddComponentParameter(19, "Class", "mb-2");
                paper.AddAttribute(20, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(21);
                    grid.AddComponentParameter(22, "xs", 12);
                    grid.AddComponentParameter(23, "sm", 8);
                    grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(25);
                        item.AddComponentParameter(26, "Label", (string)L["TemplateName"]);
                        item.AddComponentParameter(27, "Variant", Variant.Outlined);
                        item.AddComponentParameter(28, "Margin", Margin.Dense);
                        item.AddComponentParameter(29, "Required", true);
                        item.AddComponentParameter(30, "Value", _editing.Name);
                        // Writes straight into the editing copy; nothing is saved until the Save
                        // button runs SaveAsync.
                        item.AddComponentParameter(31, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _editing.Name = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Only administrators see the switch. For everyone else IsPersonal keeps the
                    // value StartNew or Edit gave it: true for a new template, or the original
                    // template's value when editing.
                    if (CanManageShared)
                    {
                        grid.OpenComponent<MudItem>(32);
                        grid.AddComponentParameter(33, "xs", 12);
                        grid.AddComponentParameter(34, "sm", 4);
                        grid.AddComponentParameter(35, "Class", "d-flex align-center");
                        grid.AddAttribute(36, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudSwitch<bool>>(37);
                            item.AddComponentParameter(38, "Color", Color.Primary);
                            item.AddComponentParameter(39, "Label", (string)L["OnlyForMe"]);
                            item.AddComponentParameter(40, "Value", _editing.IsPersonal);
                            item.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _editing.IsPersonal = value));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                paper.CloseComponent();

                paper.OpenComponent<PrescriptionRowsEditor>(43);
                paper.AddComponentParameter(44, "Prescriptions", _rows);
                paper.AddComponentParameter(45, "RowToFocus", _rowToFocus);
                // Two-way binding: the row editor can report which row should take focus and the
                // page keeps it for the next render.
                paper.AddComponentParameter(46, "RowToFocusChanged", EventCallback.Factory.Create<PrescriptionCreateDto>(this, value => _rowToFocus = value));
                paper.CloseComponent();

                paper.OpenComponent<MudStack>(48);
                paper.AddComponentParameter(49, "Row", true);
                paper.AddComponentParameter(50, "Spacing", 2);
                paper.AddComponentParameter(51, "Class", "mt-2");
                paper.AddAttribute(52, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudButton>(53);
                    stack.AddComponentParameter(54, "Variant", Variant.Filled);
                    stack.AddComponentParameter(55, "Color", Color.Primary);
                    stack.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                    stack.AddAttribute(57, "ChildContent", (RenderFragment)(text => text.AddContent(58, (string)L["Save"])));
                    stack.CloseComponent();

                    stack.OpenComponent<MudButton>(60);
                    stack.AddComponentParameter(61, "Variant", Variant.Text);
                    // Cancel only drops the editing object. _rows is left as it is, and the next
                    // StartNew or Edit replaces it.
                    stack.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _editing = null; }));
                    stack.AddAttribute(63, "ChildContent", (RenderFragment)(text => text.AddContent(64, (string)L["Cancel"])));
                    stack.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<DataTable<PrescriptionTemplateDto>>(65);
        // The table is given the already filtered sequence while also receiving the search term.
        // The page itself narrows the items by the term through Filtered.
        builder.AddComponentParameter(66, "Items", Filtered);
        builder.AddComponentParameter(67, "Loading", _loading);
        builder.AddComponentParameter(68, "SearchTerm", _search);
        // Storing the new term is enough, because an EventCallback created with this component as
        // receiver triggers a re-render and so a fresh Filtered.
        builder.AddComponentParameter(69, "SearchTermChanged", EventCallback.Factory.Create<string>(this, term => _search = term));
        builder.AddComponentParameter(70, "SearchPlaceholder", (string)L["SearchPrescriptionTemplates"]);
        builder.AddComponentParameter(71, "CountLabel", (string)L["PrescriptionTemplates"]);
        builder.AddComponentParameter(72, "EmptyIcon", EmptyTemplatesIcon);
        builder.AddComponentParameter(73, "EmptyTitle", (string)L["NoPrescriptionTemplates"]);
        builder.AddComponentParameter(74, "EmptySubtitle", (string)L["NoPrescriptionTemplatesHint"]);
        builder.AddAttribute(75, "ToolbarActions", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudButton>(76);
            toolbar.AddComponentParameter(77, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(78, "Color", Color.Primary);
            toolbar.AddComponentParameter(79, "StartIcon", AddIcon);
            toolbar.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartNew));
            toolbar.AddAttribute(81, "ChildContent", (RenderFragment)(text => text.AddContent(82, (string)L["NewPrescriptionTemplate"])));
            toolbar.CloseComponent();
        }));
        builder.AddAttribute(83, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(84);
            header.AddAttribute(85, "ChildContent", (RenderFragment)(text => text.AddContent(86, (string)L["TemplateName"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(88);
            header.AddAttribute(89, "ChildContent", (RenderFragment)(text => text.AddContent(90, (string)L["Medications"])));
            header.CloseComponent();

            header.OpenComponent<MudTh>(92);
            header.CloseComponent();
        }));
        builder.AddAttribute(93, "RowTemplate", (RenderFragment<PrescriptionTemplateDto>)(context => row =>
        {
            row.OpenComponent<MudTd>(94);
            row.AddComponentParameter(95, "DataLabel", (string)L["TemplateName"]);
            row.AddAttribute(96, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenElement(97, "b");
                cell.AddContent(98, context.Name);
                cell.CloseElement();
                if (context.IsPersonal)
                {
                    cell.OpenComponent<StatusPill>(99);
                    cell.AddComponentParameter(100, "Tone", StatusTone.Info);
                    cell.AddComponentParameter(101, "Label", (string)L["OnlyForMe"]);
                    cell.CloseComponent();
                }
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(103);
            row.AddComponentParameter(104, "DataLabel", (string)L["Medications"]);
            row.AddAttribute(105, "ChildContent", (RenderFragment)(cell =>
            {
                // Only non-null medication names are shown, joined by the separator literal. Items
                // named "A", null and "B" appear as A and B with one separator between them.
                cell.AddContent(106, string.Join("، ", context.Items.Where(i => i.MedicationName != null).Select(i => i.MedicationName)));
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(108);
            row.AddComponentParameter(109, "Style", "white-space: nowrap; text-align: end");
            row.AddAttribute(110, "ChildContent", (RenderFragment)(cell =>
            {
                // Edit and delete buttons appear for personal templates, or for every template
                // when the user is an administrator. Shared templates show no actions to other
                // users.
                if (context.IsPersonal || CanManageShared)
                {
                    cell.OpenComponent<MudIconButton>(111);
                    cell.AddComponentParameter(112, "Size", Size.Small);
                    cell.AddComponentParameter(113, "Icon", EditIcon);
                    cell.AddComponentParameter(114, "aria-label", L["Edit"]);
                    // The lambda captures this row's template, so each button acts on its own row.
                    cell.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(context)));
                    cell.CloseComponent();

                    cell.OpenComponent<MudIconButton>(117);
                    cell.AddComponentParameter(118, "Size", Size.Small);
                    cell.AddComponentParameter(119, "Icon", DeleteIcon);
                    cell.AddComponentParameter(120, "Color", Color.Error);
                    cell.AddComponentParameter(121, "aria-label", L["Delete"]);
                    cell.AddComponentParameter(122, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(context)));
                    cell.CloseComponent();
                }
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The first data load runs during initialisation. Until it completes, _loading keeps the table
    /// in its loading state.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        var result = await TemplateService.GetTemplatesAsync(Session.CurrentUser?.Id);
        // A failed result still goes on to the assignments below. The list is replaced with
        // whatever Response holds, or an empty list, and loading ends, so the page does not stay
        // stuck on its spinner.
        if (!result.Valid)
            Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
        _templates = result.Response ?? new();
        _loading = false;
    }

    private void StartNew()
    {
        // New templates start as personal. This matters most for non-administrators, who get no
        // switch to change it.
        _editing = new PrescriptionTemplateDto { IsPersonal = true };
        _rows = new();
        // The freshly created empty list goes through the row editor's helper before it is
        // rendered.
        PrescriptionRowsEditor.GetOrAddBlank(_rows);
    }

    private void Edit(PrescriptionTemplateDto template)
    {
        // Edits a copy that carries Id, Name and IsPersonal, so Cancel leaves the listed template
        // untouched. The Id lets the service receive the existing identifier on save.
        _editing = new PrescriptionTemplateDto
        {
            Id = template.Id,
            Name = template.Name,
            IsPersonal = template.IsPersonal
        };
        // Items with a null medication name are left out, matching what the table shows in its
        // medications column. Each remaining item becomes an editable create row.
        _rows = template.Items
            .Where(i => i.MedicationName != null)
            .Select(i => new PrescriptionCreateDto
            {
                MedicationId = i.MedicationId,
                MedicationUsageId = i.MedicationUsageId,
                Duration = i.Duration,
                Notes = i.Notes
            })
            .ToList();
        PrescriptionRowsEditor.GetOrAddBlank(_rows);
    }

    private async Task SaveAsync()
    {
        // Guards against a save click arriving after the editor has already been closed.
        if (_editing is null)
            return;
        // Rows without a selected medication are dropped, and Value is read only after the
        // HasValue filter. For example, three rows where one is still blank give two template
        // items.
        _editing.Items = _rows.Where(r => r.MedicationId.HasValue).Select(r => new PrescriptionTemplateItemDto
        {
            MedicationId = r.MedicationId.Value,
            MedicationUsageId = r.MedicationUsageId,
            Duration = r.Duration,
            Notes = r.Notes
        }).ToList();
        // The administrator flag goes along with the user id, so the service receives both when
        // deciding how to store the template.
        var result = await TemplateService.SaveTemplateAsync(_editing, Session.CurrentUser?.Id, CanManageShared);
        // On failure the editor stays open with its content, so the user can correct it and save
        // again.
        if (!result.Valid)
        {
            Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
            return;
        }
        Snackbar.Add(L["TemplateSaved"], Severity.Success);
        // The editor is closed before reloading so the next render shows the refreshed list
        // without the panel.
        _editing = null;
        await LoadAsync();
    }

    private async Task DeleteAsync(PrescriptionTemplateDto template)
    {
        // Nothing is sent unless the user confirms the dialog naming this template.
        if (!await DialogConfirmations.ConfirmDeleteAsync(DialogService, L, template.Name))
            return;
        // Uses the Id of the listed row together with the user id and administrator flag. A failed
        // delete shows the server message and skips the reload, so the list stays as it was.
        var result = await TemplateService.DeleteTemplateAsync(template.Id!.Value, Session.CurrentUser?.Id, CanManageShared);
        if (!result.Valid)
        {
            Snackbar.Add(L.ServerMessage(result.GetErrorMessage()), Severity.Error);
            return;
        }
        await LoadAsync();
    }
}
