/*
 * Renders an authorized page, wrapped in ModuleGuard, with two tabs: one shows a table of a chosen
 * patient's prescription refills and the other shows a table of refill rules. Each tab has a
 * dialog for adding an entry. BuildRenderTree builds the whole tree by hand and calls the tab and
 * dialog builders, which use small helpers that each wrap their output in a region. Private fields
 * hold the state: the render code reads them and the event handlers write them. Choosing a patient
 * loads that patient's e-prescriptions and refills, and the request, approve and deny actions
 * reload them through OnPatientSelected. Rules load at initialization and again after each
 * successful save.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using ValmeRex.Shared.UI.Components.Layout;
using ValmeRex.Shared.UI.Components.Primitives;
using MudBlazor;

namespace ValmeRex.Shared.UI.Pages;

[Authorize]
[Route("/prescription-refills")]
public class PrescriptionRefills : ComponentBase
{
    /// <summary>
    /// SVG markup strings passed straight to the MudBlazor Icon, StartIcon and EmptyIcon
    /// parameters. Change them only as whole, valid markup fragments.
    /// </summary>
    private const string RefillIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 5V1L7 6l5 5V7c3.31 0 6 2.69 6 6s-2.69 6-6 6-6-2.69-6-6H4c0 4.42 3.58 8 8 8s8-3.58 8-8-3.58-8-8-8z\"/>";
    private const string RefillEmptyIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><rect fill=\"none\" height=\"24\" width=\"24\"/><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><path d=\"M12,5V1L7,6l5,5V7c3.31,0,6,2.69,6,6s-2.69,6-6,6s-6-2.69-6-6H4c0,4.42,3.58,8,8,8s8-3.58,8-8S16.42,5,12,5z\"/></g>";
    private const string RuleIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M16.54,11L13,7.46l1.41-1.41l2.12,2.12l4.24-4.24l1.41,1.41L16.54,11z M11,7H2v2h9V7z M21,13.41L19.59,12L17,14.59 L14.41,12L13,13.41L15.59,16L13,18.59L14.41,20L17,17.41L19.59,20L21,18.59L18.41,16L21,13.41z M11,15H2v2h9V15z\"/></g>";
    private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
    private const string ApproveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>";
    private const string DenyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>";

    /// <summary>
    /// The framework sets the injected services before OnInitializedAsync runs, so every handler
    /// below can use them without null checks.
    /// </summary>
    [Inject] private IPatientService PatientService { get; set; }
    [Inject] private IPrescriptionRefillService Service { get; set; }
    [Inject] private IEPrescribingService PrescribingService { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;

    /// <summary>
    /// Starts as an empty list, not null. It is replaced only when a load succeeds, so a failed
    /// reload keeps the rules that were already shown.
    /// </summary>
    private List<RefillRuleDto> _rules = new();
    private PatientDto? _selectedPatient;
    /// <summary>
    /// Null until a patient is chosen, and set back to null when the selection is cleared. A failed
    /// load sets it to an empty list instead, so null and empty mean different states.
    /// </summary>
    private List<PrescriptionRefillDto>? _refills;
    /// <summary>
    /// Fills the prescription dropdown in the refill dialog. OnPatientSelected replaces it, and
    /// clearing the selection does not.
    /// </summary>
    private List<EPrescriptionDto> _prescriptions = new();
    /// <summary>
    /// Holds the pending refill request across dialog openings. OnPatientSelected sets PatientId,
    /// and the dialog inputs set Notes and EPrescriptionId.
    /// </summary>
    private PrescriptionRefillCreateDto _createDto = new();
    private RefillRuleCreateUpdateDto _ruleDto = new();
    /// <summary>
    /// Visibility flags for the two dialogs. The toolbar buttons set them, and Cancel, the dialog's
    /// own VisibleChanged and a successful submit or save clear them.
    /// </summary>
    private bool _showDialog;
    private bool _showRuleDialog;

    /// <summary>
    /// Sequence numbers must stay constant for each call site, because Blazor's diffing matches
    /// frames by sequence. Each child builder therefore receives a fixed sequence and opens its own
    /// region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleGuard>(0);
        builder.AddComponentParameter(1, "Module", "PrescriptionRefills");
        // This fragment runs again on every render, so it always reads the current field values
        // rather than ones captured earlier.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<PageHeader>(0);
            content.AddComponentParameter(1, "Title", L["PrescriptionRefills"].Value);
            content.CloseComponent();

            content.OpenComponent<MudTabs>(2);
            content.AddComponentParameter(3, "Elevation", 2);
            content.AddComponentParameter(4, "Rounded", true);
            content.AddComponentParameter(5, "ApplyEffectsToContainer", true);
            content.AddComponentParameter(6, "TabPanelsClass", "pa-4");
            // Tab order follows the call order here: the refills panel comes first and the rules
            // panel second.
            content.AddAttribute(7, "ChildContent", (RenderFragment)(tabs =>
            {
                BuildRefillsTab(tabs, 0);
                BuildRulesTab(tabs, 1);
            }));
            content.CloseComponent();

            // The dialogs sit beside MudTabs inside the ModuleGuard content. They use sequences 8
            // and 9, which come after the tab parameters' 2 to 7.
            BuildRefillDialog(content, 8);
            BuildRuleDialog(content, 9);
        }));
        builder.CloseComponent();
    }

    private void BuildRefillsTab(RenderTreeBuilder builder, int sequence)
    {
        // Inside a region, numbering restarts at 0 without clashing with the caller's numbers. For
        // example, both tabs use 0 to 3 internally but are placed at outer sequences 0 and 1.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", L["PrescriptionRefills"].Value);
        builder.AddComponentParameter(2, "Icon", RefillIcon);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<DataTable<PrescriptionRefillDto>>(0);
            // The cast gives the parameter the nullable enumerable type. Before any patient is
            // chosen, the value passed is null.
            panel.AddComponentParameter(1, "Items", (IEnumerable<PrescriptionRefillDto>?)_refills);
            panel.AddComponentParameter(2, "ShowSearch", false);
            panel.AddComponentParameter(3, "CountLabel", L["PrescriptionRefills"].Value);
            panel.AddComponentParameter(4, "EmptyTitle", L["NoDataAvailable"].Value);
            panel.AddComponentParameter(5, "EmptyIcon", RefillEmptyIcon);
            panel.AddAttribute(6, "Filters", (RenderFragment)(filters =>
            {
                filters.OpenComponent<MudAutocomplete<PatientDto>>(0);
                filters.AddComponentParameter(1, "Variant", Variant.Outlined);
                filters.AddComponentParameter(2, "Label", L["SearchPatients"].Value);
                filters.AddComponentParameter(3, "Value", _selectedPatient);
                // The autocomplete calls SearchPatients with the typed text and a cancellation
                // token. ValueChanged routes the picked patient into OnPatientSelected.
                filters.AddComponentParameter(4, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<PatientDto>>>(SearchPatients));
                // A null patient shows as an empty string, so a cleared selection leaves the box
                // blank.
                filters.AddComponentParameter(5, "ToStringFunc", new Func<PatientDto, string>(p => p?.Name ?? ""));
                filters.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<PatientDto>(this, OnPatientSelected));
                filters.AddComponentParameter(7, "Margin", Margin.Dense);
                filters.AddComponentParameter(8, "Style", "min-width:220px;");
                filters.CloseComponent();
            }));
            panel.AddAttribute(7, "ToolbarActions", (RenderFragment)(toolbar =>
                AddToolbarButton(toolbar, 0, L["Add"].Value, () => _showDialog = true)));
            panel.AddAttribute(8, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 0, L["Medication"].Value);
                AddHeaderCell(header, 1, L["RefillNumber"].Value);
                AddHeaderCell(header, 2, L["RequestedDate"].Value);
                AddHeaderCell(header, 3, L["Status"].Value);
                AddHeaderCell(header, 4, L["AutoApproved"].Value);
                AddHeaderCell(header, 5, L["Actions"].Value);
            }));
            // RenderFragment<T> receives each refill as context, and every cell lambda reads from
            // that row's item.
            panel.AddAttribute(9, "RowTemplate", (RenderFragment<PrescriptionRefillDto>)(context => row =>
            {
                AddCell(row, 0, L["Medication"].Value, cell => cell.AddContent(0, context.MedicationName));
                AddCell(row, 1, L["RefillNumber"].Value, cell => cell.AddContent(0, context.RefillNumber));
                // The "g" format prints the general short date and time in the current culture.
                AddCell(row, 2, L["RequestedDate"].Value, cell => cell.AddContent(0, context.RequestedDate.ToString("g")));
                AddCell(row, 3, L["Status"].Value, cell =>
                {
                    cell.OpenComponent<StatusPill>(0);
                    cell.AddComponentParameter(1, "Tone", GetRefillStatusTone(context.Status));
                    cell.AddComponentParameter(2, "Label", context.StatusName);
                    cell.CloseComponent();
                });
                // Shows a check mark for auto-approved refills and leaves the cell empty
                // otherwise.
                AddCell(row, 4, L["AutoApproved"].Value, cell => cell.AddContent(0, context.IsAutoApproved ? "✓" : ""));
                AddCell(row, 5, L["Actions"].Value, cell =>
                {
                    // Approve and Deny buttons appear only on rows still in Requested status. Any
                    // other status leaves the Actions cell empty.
                    if (context.Status == Data.Models.RefillStatus.Requested)
                    {
                        AddIconButton(cell, 0, ApproveIcon, Color.Success, L["Approve"].Value, () => ApproveRefill(context.Id));
                        AddIconButton(cell, 1, DenyIcon, Color.Error, L["Deny"].Value, () => DenyRefill(context.Id));
                    }
                });
            }));
            panel.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildRulesTab(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", L["RefillRules"].Value);
        builder.AddComponentParameter(2, "Icon", RuleIcon);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(panel =>
        {
            panel.OpenComponent<DataTable<RefillRuleDto>>(0);
            // The cast is not nullable here, because _rules is never null.
            panel.AddComponentParameter(1, "Items", (IEnumerable<RefillRuleDto>)_rules);
            panel.AddComponentParameter(2, "ShowSearch", false);
            panel.AddComponentParameter(3, "CountLabel", L["RefillRules"].Value);
            panel.AddComponentParameter(4, "EmptyTitle", L["NoDataAvailable"].Value);
            // The rule icon also serves as the empty-state icon for this table.
            panel.AddComponentParameter(5, "EmptyIcon", RuleIcon);
            panel.AddAttribute(6, "ToolbarActions", (RenderFragment)(toolbar =>
                AddToolbarButton(toolbar, 0, L["AddRule"].Value, () => _showRuleDialog = true)));
            panel.AddAttribute(7, "HeaderContent", (RenderFragment)(header =>
            {
                AddHeaderCell(header, 0, L["Medication"].Value);
                AddHeaderCell(header, 1, L["MaxRefills"].Value);
                AddHeaderCell(header, 2, L["MinDaysBetween"].Value);
                AddHeaderCell(header, 3, L["AutoApproval"].Value);
                AddHeaderCell(header, 4, L["Active"].Value);
            }));
            panel.AddAttribute(8, "RowTemplate", (RenderFragment<RefillRuleDto>)(context => row =>
            {
                AddCell(row, 0, L["Medication"].Value, cell => cell.AddContent(0, context.MedicationName));
                AddCell(row, 1, L["MaxRefills"].Value, cell => cell.AddContent(0, context.MaxRefills));
                AddCell(row, 2, L["MinDaysBetween"].Value, cell => cell.AddContent(0, context.MinDaysBetweenRefills));
                AddCell(row, 3, L["AutoApproval"].Value, cell => cell.AddContent(0, context.AllowAutoApproval ? "✓" : ""));
                AddCell(row, 4, L["Active"].Value, cell => cell.AddContent(0, context.IsActive ? "✓" : ""));
            }));
            panel.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildRefillDialog(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(2, "Visible", _showDialog);
        // Keeps _showDialog in step when the dialog closes itself, so the next render does not
        // reopen it.
        builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDialog = value));
        builder.AddAttribute(4, "TitleContent", (RenderFragment)(title => AddDialogTitle(title, 0, L["RequestRefill"].Value)));
        builder.AddAttribute(5, "DialogContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<MudTextField<string>>(0);
            dialog.AddComponentParameter(1, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(2, "Label", L["Notes"].Value);
            dialog.AddComponentParameter(3, "Lines", 3);
            dialog.AddComponentParameter(4, "Margin", Margin.Dense);
            // The Value and ValueChanged pair forms a two-way binding: each edit writes straight
            // into _createDto.
            dialog.AddComponentParameter(5, "Value", _createDto.Notes);
            dialog.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _createDto.Notes = value));
            dialog.CloseComponent();

            // The refill is requested for one of the selected patient's e-prescriptions.
            dialog.OpenComponent<MudSelect<Guid>>(7);
            dialog.AddComponentParameter(8, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(9, "Label", L["Prescription"].Value);
            dialog.AddComponentParameter(10, "Margin", Margin.Dense);
            // The dropdown lists e-prescription ids. The id picked here is the one sent with the
            // refill request.
            dialog.AddComponentParameter(11, "Value", _createDto.EPrescriptionId);
            dialog.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<Guid>(this, value => _createDto.EPrescriptionId = value));
            // Reuses PrescriptionText so the selected value reads the same as the list entries.
            dialog.AddComponentParameter(13, "ToStringFunc", new Func<Guid, string>(PrescriptionText));
            dialog.AddAttribute(14, "ChildContent", (RenderFragment)(items =>
            {
                // One option per loaded prescription. If the patient's prescriptions failed to
                // load, or the patient has none, the list is empty.
                foreach (var rx in _prescriptions)
                {
                    items.OpenComponent<MudSelectItem<Guid>>(0);
                    items.AddComponentParameter(1, "Value", rx.Id);
                    items.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, PrescriptionText(rx.Id))));
                    items.CloseComponent();
                }
            }));
            dialog.CloseComponent();
        }));
        builder.AddAttribute(6, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "Variant", Variant.Text);
            actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showDialog = false));
            actions.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Cancel"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(4);
            actions.AddComponentParameter(5, "Variant", Variant.Filled);
            actions.AddComponentParameter(6, "Color", Color.Primary);
            // The request is sent only from Submit. Cancel just hides the dialog and keeps
            // whatever was typed.
            actions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestRefill));
            actions.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Submit"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildRuleDialog(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(2, "Visible", _showRuleDialog);
        builder.AddComponentParameter(3, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showRuleDialog = value));
        builder.AddAttribute(4, "TitleContent", (RenderFragment)(title => AddDialogTitle(title, 0, L["RefillRule"].Value)));
        builder.AddAttribute(5, "DialogContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<MudTextField<string>>(0);
            dialog.AddComponentParameter(1, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(2, "Label", L["MedicationName"].Value);
            dialog.AddComponentParameter(3, "Margin", Margin.Dense);
            dialog.AddComponentParameter(4, "Value", _ruleDto.MedicationName);
            dialog.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _ruleDto.MedicationName = value));
            dialog.CloseComponent();

            // Integer inputs for the rule's refill limit and minimum spacing in days. No range
            // limits are set here.
            dialog.OpenComponent<MudNumericField<int>>(6);
            dialog.AddComponentParameter(7, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(8, "Label", L["MaxRefills"].Value);
            dialog.AddComponentParameter(9, "Margin", Margin.Dense);
            dialog.AddComponentParameter(10, "Value", _ruleDto.MaxRefills);
            dialog.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _ruleDto.MaxRefills = value));
            dialog.CloseComponent();

            dialog.OpenComponent<MudNumericField<int>>(12);
            dialog.AddComponentParameter(13, "Variant", Variant.Outlined);
            dialog.AddComponentParameter(14, "Label", L["MinDaysBetween"].Value);
            dialog.AddComponentParameter(15, "Margin", Margin.Dense);
            dialog.AddComponentParameter(16, "Value", _ruleDto.MinDaysBetweenRefills);
            dialog.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _ruleDto.MinDaysBetweenRefills = value));
            dialog.CloseComponent();

            // Each switch gets its own sequence, 18 to 20, and the helper's region keeps their
            // inner frames apart.
            AddSwitch(dialog, 18, L["AutoApproval"].Value, _ruleDto.AllowAutoApproval, value => _ruleDto.AllowAutoApproval = value);
            AddSwitch(dialog, 19, L["RequiresReview"].Value, _ruleDto.RequiresReview, value => _ruleDto.RequiresReview = value);
            AddSwitch(dialog, 20, L["Active"].Value, _ruleDto.IsActive, value => _ruleDto.IsActive = value);
        }));
        builder.AddAttribute(6, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(0);
            actions.AddComponentParameter(1, "Variant", Variant.Text);
            actions.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showRuleDialog = false));
            actions.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Cancel"].Value)));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(4);
            actions.AddComponentParameter(5, "Variant", Variant.Filled);
            actions.AddComponentParameter(6, "Color", Color.Primary);
            // SaveRule both creates and updates, depending on what _ruleDto holds when it is sent.
            actions.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRule));
            actions.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(0, L["Save"].Value)));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The Action is wrapped in an EventCallback with this component as receiver, so the page
    /// re-renders after the click. That is how setting a dialog flag makes the dialog appear.
    /// </summary>
    private void AddToolbarButton(RenderTreeBuilder builder, int sequence, string label, Action onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "StartIcon", AddIcon);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Because the Func&lt;Task&gt; is awaited by the EventCallback, the re-render happens after
    /// the approve or deny call and the reload finish. The label goes out only as an aria-label,
    /// since the button shows just the icon.
    /// </summary>
    private void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, Color color, string label, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "Color", color);
        builder.AddComponentParameter(3, "Size", Size.Small);
        builder.AddAttribute(4, "aria-label", label);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Binds a boolean switch to any DTO field through the supplied setter. Each change re-renders
    /// this page.
    /// </summary>
    private void AddSwitch(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> valueChanged)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSwitch<bool>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, valueChanged));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The static helpers below use no component state. Each takes its text as an argument and
    /// wraps its frames in a region at the given sequence.
    /// </summary>
    private static void AddDialogTitle(RenderTreeBuilder builder, int sequence, string title)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, title)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTh>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// DataLabel repeats the header text for each cell, so a cell keeps its caption when the table
    /// shows rows stacked.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTd>(0);
        builder.AddComponentParameter(1, "DataLabel", label);
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Only the rules load at start. Refills wait until a patient is chosen. If this call fails,
    /// the rules table stays empty.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var result = await Service.GetRefillRulesAsync();

        if (result.Valid)
        {
            _rules = result.Response.ToList();
        }
    }

    /// <summary>
    /// Blank or whitespace input returns an empty list without calling the service. The token is
    /// passed through so the autocomplete can cancel a search that is no longer current.
    /// </summary>
    private async Task<IEnumerable<PatientDto>> SearchPatients(string value, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(value)) return [];
        var result = await PatientService.SearchPatientsAsync(value, ct);
        return result.Valid ? result.Response : [];
    }

    /// <summary>
    /// Also serves as the reload path after request, approve and deny. The two loads run one after
    /// the other, and each failure becomes an empty list. For example, if the prescriptions call
    /// fails but the refills call succeeds, the dropdown is empty while the table still lists
    /// refills.
    /// </summary>
    private async Task OnPatientSelected(PatientDto? patient)
    {
        _selectedPatient = patient;
        // Clearing the selection empties the table only. _prescriptions and _createDto.PatientId
        // keep the previous patient's values.
        if (patient is null) { _refills = null; return; }

        // PatientId is set before the loads, so the dialog targets the newly picked patient even
        // while the data is still loading.
        _createDto.PatientId = patient.Id;
        var prescriptions = await PrescribingService.GetPatientPrescriptionsAsync(patient.Id);
        _prescriptions = prescriptions.Valid ? prescriptions.Response.ToList() : [];
        var result = await Service.GetByPatientAsync(patient.Id);
        _refills = result.Valid ? result.Response.ToList() : [];
    }

    /// <summary>
    /// Needs a selected patient; without one nothing is sent. On failure the dialog stays open with
    /// its inputs intact.
    /// </summary>
    private async Task RequestRefill()
    {
        if (_selectedPatient is null) return;
        var result = await Service.RequestRefillAsync(_createDto);

        if (result.Valid)
        {
            _showDialog = false;
            // A fresh DTO clears the notes and the chosen prescription but keeps the current
            // patient, so the next request can start at once.
            _createDto = new() { PatientId = _selectedPatient!.Id };
            await OnPatientSelected(_selectedPatient);
        }
    }

    /// <summary>
    /// An e-prescription shows as its number, medicines and date; an id not in the list shows blank.
    /// </summary>
    private string PrescriptionText(Guid id) => _prescriptions.FirstOrDefault(p => p.Id == id) is { } rx
        ? $"{rx.PrescriptionNumber} {(rx.Items.Count > 0 ? string.Join(", ", rx.Items.Select(i => i.MedicationName)) : rx.MedicationName)} ({rx.PrescribedDate:d})"
        : "";

    /// <summary>
    /// The outcome of the approve call is not checked. The table reloads either way and shows
    /// whatever status the service now reports.
    /// </summary>
    private async Task ApproveRefill(Guid id)
    {
        await Service.ApproveRefillAsync(id);
        await OnPatientSelected(_selectedPatient);
    }

    private async Task DenyRefill(Guid id)
    {
        // Denials always carry this fixed reason text; the page offers no way for the user to
        // enter one.
        await Service.DenyRefillAsync(id, "Denied by provider");
        await OnPatientSelected(_selectedPatient);
    }

    /// <summary>
    /// On success the dialog closes, the form resets to a new DTO and the rules reload. If that
    /// reload fails, the old list stays. If the save fails, the dialog stays open with the entered
    /// values.
    /// </summary>
    private async Task SaveRule()
    {
        var result = await Service.CreateOrUpdateRefillRuleAsync(_ruleDto);

        if (result.Valid)
        {
            _showRuleDialog = false;
            _ruleDto = new();
            var rulesResult = await Service.GetRefillRulesAsync();

            if (rulesResult.Valid)
            {
                _rules = rulesResult.Response.ToList();
            }
        }
    }

    /// <summary>
    /// Maps each refill status to a pill tone; for example, Pending shows as Warning. Any status
    /// not listed here falls back to Neutral.
    /// </summary>
    private static StatusTone GetRefillStatusTone(Data.Models.RefillStatus status) => status switch
    {
        Data.Models.RefillStatus.Approved => StatusTone.Success,
        Data.Models.RefillStatus.Denied => StatusTone.Danger,
        Data.Models.RefillStatus.Requested => StatusTone.Info,
        Data.Models.RefillStatus.Pending => StatusTone.Warning,
        Data.Models.RefillStatus.Expired => StatusTone.Muted,
        _ => StatusTone.Neutral
    };
}
