/*
 * Renders one editable prescription row with these fields: a medication picker that also offers
 * prescription templates, a dosage picker, a day count, notes and a remove button. Values are
 * written straight into the `Prescription` parameter. Picking a medication sets a flag, and once
 * that dropdown closes focus moves to dosage; picking a dosage then moves focus to days, and Enter
 * in days or notes raises `OnCompleted`. A chosen template is held until its dropdown closes, then
 * the field is cleared and the template is handed to the parent through `OnTemplatePicked`. Every
 * medication-service or lookup call waits on the `DataGate` semaphore, so a parent can pass one
 * gate to many rows and run their loads one at a time.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Shared.UI.Components.Examination;

public class PrescriptionItem : ComponentBase
{
    /// <summary>
    /// Inline SVG markup used as the icon next to template entries in the medication dropdown.
    /// </summary>
    private const string TemplateIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><rect height=\"2\" width=\"11\" x=\"3\" y=\"10\"/><rect height=\"2\" width=\"11\" x=\"3\" y=\"6\"/><rect height=\"2\" width=\"7\" x=\"3\" y=\"14\"/><polygon points=\"20.59,11.93 16.34,16.17 14.22,14.05 12.81,15.46 16.34,19 22,13.34\"/></g></g>";

    /// <summary>
    /// Inline SVG markup used as the icon of the remove button.
    /// </summary>
    private const string RemoveIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ILookupService LookupService { get; set; } = null!;
    [Inject] private IMedicationService MedicationService { get; set; } = null!;

    /// <summary>
    /// Edited in place: MedicationId, MedicationUsageId, Duration and Notes are assigned directly,
    /// so the parent's object reflects every change without a value callback.
    /// </summary>
    [Parameter] public PrescriptionCreateDto Prescription { get; set; } = new();
    [Parameter] public EventCallback OnRemove { get; set; }
    [Parameter] public EventCallback OnCompleted { get; set; }
    /// <summary>
    /// Offered in the medication dropdown ahead of medications; `WithTemplates` filters it by the
    /// search text.
    /// </summary>
    [Parameter] public IReadOnlyList<PrescriptionTemplateDto> Templates { get; set; } = [];
    [Parameter] public EventCallback<PrescriptionTemplateDto> OnTemplatePicked { get; set; }
    /// <summary>
    /// While true, `OnAfterRenderAsync` focuses the medication field once and raises `FocusTaken`;
    /// it only focuses again after a render with this false.
    /// </summary>
    [Parameter] public bool RequestFocus { get; set; }
    [Parameter] public EventCallback FocusTaken { get; set; }
    /// <summary>
    /// Waited on around every data-service call here. It must be set, and it needs a free slot or a
    /// release by another holder, or initialization and medication searches wait indefinitely.
    /// </summary>
    [Parameter, EditorRequired] public SemaphoreSlim DataGate { get; set; } = null!;

    /// <summary>
    /// Set from `Prescription.MedicationId` at initialization or by a pick; `SelectedPick` wraps it
    /// for the autocomplete.
    /// </summary>
    private MedicationDto? _selectedMedication;
    private MudAutocomplete<PrescriptionPick>? _medicationField;
    /// <summary>
    /// A template chosen in the dropdown but not yet acted on; `OnMedicationMenuChanged` consumes
    /// it when the menu closes.
    /// </summary>
    private PrescriptionTemplateDto? _pickedTemplate;
    /// <summary>
    /// Loaded once in `OnInitializedAsync`; `SearchUsages` filters it in memory and `SelectedUsage`
    /// looks up the current id in it.
    /// </summary>
    private IEnumerable<MedicationUsageDto> _medicationUsages = [];
    private MudAutocomplete<MedicationUsageDto>? _dosageField;
    private MudNumericField<int>? _daysField;
    /// <summary>
    /// Keeps focus from being re-requested on every render while `RequestFocus` stays true.
    /// </summary>
    private bool _focusTaken;
    /// <summary>
    /// Set by a medication or dosage selection and consumed when that dropdown closes, to move
    /// focus to the next field.
    /// </summary>
    private bool _moveToDosage;
    private bool _moveToDays;

    /// <summary>
    /// A new wrapper is built on each read, with no template, so the autocomplete shows the
    /// medication chosen or loaded.
    /// </summary>
    private PrescriptionPick? SelectedPick => _selectedMedication is null
        ? null
        : new PrescriptionPick(_selectedMedication, null);

    /// <summary>
    /// Null before usages load, when no usage id is set, or when the id is not in the loaded list.
    /// </summary>
    private MedicationUsageDto? SelectedUsage =>
        _medicationUsages.FirstOrDefault(u => u.Id == Prescription.MedicationUsageId);

    /// <summary>
    /// Hand-written render tree with fixed sequence numbers, which Blazor's diffing uses to match
    /// frames between renders. On sm and wider the first row's widths are 5+3+2+2=12, with notes on
    /// a full-width row; on xs medication and dosage take full rows and days and remove share one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-3 mb-2");
        builder.AddComponentParameter(2, "Elevation", 1);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(4);
            paper.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(6);
                grid.AddComponentParameter(7, "xs", 12);
                grid.AddComponentParameter(8, "sm", 5);
                grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudAutocomplete<PrescriptionPick>>(10);
                    item.AddComponentParameter(11, "Variant", Variant.Outlined);
                    item.AddComponentParameter(12, "Label", L["Medication"].Value);
                    item.AddComponentParameter(13, "Value", SelectedPick);
                    item.AddComponentParameter(14, "ValueChanged",
                        EventCallback.Factory.Create<PrescriptionPick>(this, OnMedicationPicked));
                    item.AddComponentParameter(15, "OpenChanged",
                        EventCallback.Factory.Create<bool>(this, OnMedicationMenuChanged));
                    item.AddComponentParameter(16, "SearchFunc",
                        new Func<string, CancellationToken, Task<IEnumerable<PrescriptionPick>>>(SearchMedications));
                    item.AddComponentParameter(17, "ToStringFunc",
                        new Func<PrescriptionPick?, string>(p => p?.Text ?? ""));
                    // Emptying the text resets the value to null, which reaches
                    // `OnMedicationPicked(null)` and clears MedicationId. Typed text is not
                    // coerced back, and focus alone, including the programmatic focus, does not
                    // open the menu.
                    item.AddComponentParameter(18, "ResetValueOnEmptyText", true);
                    item.AddComponentParameter(19, "CoerceText", false);
                    item.AddComponentParameter(20, "OpenOnFocus", false);
                    item.AddComponentParameter(21, "DebounceInterval", 50);
                    item.AddComponentParameter(22, "MaxItems", (int?)20);
                    item.AddComponentParameter(23, "Margin", Margin.Dense);
                    // Template options show the icon, the bold template name and a caption with
                    // its item count. Medication options show the bold name plus the strength in
                    // parentheses when it is present.
                    item.AddAttribute(24, "ItemTemplate", (RenderFragment<PrescriptionPick>)(pick => option =>
                    {
                        if (pick.Template is { } template)
                        {
                            option.OpenElement(25, "div");
                            option.AddAttribute(26, "class", "d-flex align-center gap-2");
                            option.OpenComponent<MudIcon>(27);
                            option.AddComponentParameter(28, "Icon", TemplateIcon);
                            option.AddComponentParameter(29, "Size", Size.Small);
                            option.AddComponentParameter(30, "Color", Color.Primary);
                            option.CloseComponent();
                            option.OpenComponent<MudText>(32);
                            option.AddComponentParameter(33, "Typo", Typo.body2);
                            option.AddAttribute(34, "ChildContent", (RenderFragment)(text =>
                            {
                                text.OpenElement(35, "b");
                                text.AddContent(36, template.Name);
                                text.CloseElement();
                            }));
                            option.CloseComponent();
                            option.OpenComponent<MudText>(38);
                            option.AddComponentParameter(39, "Typo", Typo.caption);
                            option.AddAttribute(40, "ChildContent", (RenderFragment)(text =>
                            {
                                // The localized text is used as a format string with the
                                // template's item count as argument, so a template with 3 items
                                // fills 3 into its placeholder.
                                text.AddContent(41,
                                    string.Format(L["TemplateMedicationCount"].Value, template.Items.Count));
                            }));
                            option.CloseComponent();
                            option.CloseElement();
                            // Ends here so a template option does not also render the medication
                            // layout below.
                            return;
                        }

                        option.OpenComponent<MudText>(42);
                        option.AddComponentParameter(43, "Typo", Typo.body2);
                        option.AddAttribute(44, "ChildContent", (RenderFragment)(text =>
                        {
                            text.OpenElement(45, "b");
                            text.AddContent(46, pick.Medication?.Name);
                            text.CloseElement();
                            if (!string.IsNullOrEmpty(pick.Medication?.Strength))
                            {
                                text.OpenElement(47, "span");
                                text.AddAttribute(48, "class", "ms-1");
                                text.AddContent(49, "(");
                                text.AddContent(50, pick.Medication.Strength);
                                text.AddContent(51, ")");
                                text.CloseElement();
                            }
                        }));
                        option.CloseComponent();
                    }));
                    // The captured reference is what later focusing and clearing act on.
                    item.AddComponentReferenceCapture(52,
                        value => _medicationField = (MudAutocomplete<PrescriptionPick>)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(54);
                grid.AddComponentParameter(55, "xs", 12);
                grid.AddComponentParameter(56, "sm", 3);
                grid.AddAttribute(57, "ChildContent", (RenderFragment)(item =>
                {
                    // Usages come from memory, so there is no debounce. Clearing sends null to
                    // `OnDosageSelected`, which clears MedicationUsageId.
                    item.OpenComponent<MudAutocomplete<MedicationUsageDto>>(58);
                    item.AddComponentParameter(59, "Variant", Variant.Outlined);
                    item.AddComponentParameter(60, "Label", L["Dosage"].Value);
                    item.AddComponentParameter(61, "Value", SelectedUsage);
                    item.AddComponentParameter(62, "ValueChanged",
                        EventCallback.Factory.Create<MedicationUsageDto>(this, OnDosageSelected));
                    item.AddComponentParameter(63, "OpenChanged",
                        EventCallback.Factory.Create<bool>(this, OnDosageMenuChanged));
                    item.AddComponentParameter(64, "SearchFunc",
                        new Func<string, CancellationToken, Task<IEnumerable<MedicationUsageDto>>>(SearchUsages));
                    item.AddComponentParameter(65, "ToStringFunc",
                        new Func<MedicationUsageDto?, string>(u => u?.Name ?? ""));
                    item.AddComponentParameter(66, "ResetValueOnEmptyText", true);
                    item.AddComponentParameter(67, "CoerceText", false);
                    item.AddComponentParameter(68, "Strict", false);
                    item.AddComponentParameter(69, "MaxItems", (int?)50);
                    item.AddComponentParameter(70, "DebounceInterval", 0);
                    item.AddComponentParameter(71, "Margin", Margin.Dense);
                    item.AddComponentParameter(72, "Clearable", true);
                    item.AddComponentReferenceCapture(73,
                        value => _dosageField = (MudAutocomplete<MedicationUsageDto>)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(75);
                grid.AddComponentParameter(76, "xs", 6);
                grid.AddComponentParameter(77, "sm", 2);
                grid.AddAttribute(78, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudNumericField<int>>(79);
                    item.AddComponentParameter(80, "Variant", Variant.Outlined);
                    item.AddComponentParameter(81, "Label", L["Days"].Value);
                    // Bounds the day count to 1 through 365.
                    item.AddComponentParameter(82, "Min", 1);
                    item.AddComponentParameter(83, "Max", 365);
                    // Enter here finishes the row through `CompleteOnEnter`.
                    item.AddComponentParameter(84, "OnKeyDown",
                        EventCallback.Factory.Create<KeyboardEventArgs>(this, CompleteOnEnter));
                    item.AddComponentParameter(85, "Margin", Margin.Dense);
                    item.AddComponentParameter(86, "Value", Prescription.Duration);
                    item.AddComponentParameter(87, "ValueChanged",
                        EventCallback.Factory.Create<int>(this, value => Prescription.Duration = value));
                    item.AddComponentReferenceCapture(88,
                        value => _daysField = (MudNumericField<int>)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(90);
                grid.AddComponentParameter(91, "xs", 6);
                grid.AddComponentParameter(92, "sm", 2);
                grid.AddComponentParameter(93, "Class", "d-flex align-center justify-end");
                grid.AddAttribute(94, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudIconButton>(95);
                    item.AddComponentParameter(96, "Icon", RemoveIcon);
                    item.AddComponentParameter(97, "Color", Color.Error);
                    item.AddComponentParameter(98, "Size", Size.Small);
                    item.AddComponentParameter(99, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, Remove));
                    // Keeps the remove button out of the tab order, so tabbing from days skips it.
                    item.AddComponentParameter(100, "tabindex", "-1");
                    item.AddComponentParameter(101, "title", L["Remove"]);
                    item.AddComponentParameter(102, "aria-label", L["Remove"]);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(104);
                grid.AddComponentParameter(105, "xs", 12);
                grid.AddAttribute(106, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(107);
                    item.AddComponentParameter(108, "Variant", Variant.Outlined);
                    item.AddComponentParameter(109, "Label", L["Notes"].Value);
                    item.AddComponentParameter(110, "Lines", 1);
                    item.AddComponentParameter(111, "OnKeyDown",
                        EventCallback.Factory.Create<KeyboardEventArgs>(this, CompleteOnEnter));
                    item.AddComponentParameter(112, "Margin", Margin.Dense);
                    item.AddComponentParameter(113, "Value", Prescription.Notes);
                    item.AddComponentParameter(114, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => Prescription.Notes = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Resetting the flag when focus is no longer requested lets a later request focus the
        // field again.
        if (!RequestFocus)
        {
            _focusTaken = false;
        }
        else if (!_focusTaken && _medicationField is not null)
        {
            _focusTaken = true;
            await _medicationField.FocusAsync();
            await FocusTaken.InvokeAsync();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The wait is outside the try so that `finally` releases only a slot that was actually
        // taken, even if a service call throws.
        await DataGate.WaitAsync();
        try
        {
            _medicationUsages = await LookupService.GetMedicationUsagesAsync();
            if (Prescription.MedicationId.HasValue)
            {
                var result =
                    await MedicationService.GetMedicationByIdAsync(Prescription.MedicationId.Value);
                // A failed or empty lookup leaves nothing shown in the picker, though
                // `Prescription.MedicationId` keeps its value.
                if (result.Valid && result.Response is not null)
                {
                    _selectedMedication = result.Response;
                }
            }
        }
        finally
        {
            DataGate.Release();
        }
    }

    private async Task<IEnumerable<PrescriptionPick>> SearchMedications(string searchTerm, CancellationToken token)
    {
        // Passing the token lets a superseded search stop waiting; the resulting cancellation is
        // thrown before the try, so nothing is released.
        await DataGate.WaitAsync(token);
        try
        {
            // A blank term lists the first 20 of all medications; otherwise the search result is
            // used. A null Response becomes an empty list in `WithTemplates`.
            var medications = string.IsNullOrWhiteSpace(searchTerm)
                ? (await MedicationService.GetAllMedicationsAsync(token)).Response?.Take(20)
                : (await MedicationService.SearchMedicationsAsync(searchTerm, token)).Response;
            return WithTemplates(searchTerm, medications);
        }
        finally
        {
            DataGate.Release();
        }
    }

    private Task<IEnumerable<MedicationUsageDto>> SearchUsages(string searchTerm, CancellationToken token)
    {
        // A blank term returns every usage, capped at 50 by the field's MaxItems. Otherwise it is
        // a trimmed, culture-aware, case-insensitive substring match, and usages with a null name
        // never match.
        var matches = string.IsNullOrWhiteSpace(searchTerm)
            ? _medicationUsages
            : _medicationUsages.Where(u => u.Name?.Contains(searchTerm.Trim(),
                StringComparison.CurrentCultureIgnoreCase) == true);
        return Task.FromResult(matches);
    }

    private IEnumerable<PrescriptionPick> WithTemplates(string? searchTerm,
        IEnumerable<MedicationDto>? medications)
    {
        // The term and each template name both pass through `ArabicSearch.Fold` so they are
        // compared in the same folded form. An empty folded term shows the first 5 templates.
        var term = ArabicSearch.Fold(searchTerm?.Trim() ?? string.Empty);
        var templates = term.Length == 0
            ? Templates.Take(5)
            : Templates.Where(t => ArabicSearch.Fold(t.Name)
                .Contains(term, StringComparison.CurrentCultureIgnoreCase));
        // Templates come first, then medications. `ToList` evaluates the query once, while the
        // gate is still held by the caller.
        return templates.Select(t => new PrescriptionPick(null, t))
            .Concat((medications ?? []).Select(m => new PrescriptionPick(m, null)))
            .ToList();
    }

    /// <summary>
    /// A template pick only records the template and leaves the prescription unchanged; the work
    /// happens when the menu closes. A medication or null pick updates the selection and id, and
    /// asks for a move to dosage only when a medication was chosen.
    /// </summary>
    private void OnMedicationPicked(PrescriptionPick? pick)
    {
        if (pick?.Template is { } template)
        {
            _pickedTemplate = template;
            return;
        }

        _selectedMedication = pick?.Medication;
        Prescription.MedicationId = pick?.Medication?.Id;
        _moveToDosage = pick?.Medication is not null;
    }

    /// <summary>
    /// A null usage from clearing removes the id and does not move focus.
    /// </summary>
    private void OnDosageSelected(MedicationUsageDto? usage)
    {
        Prescription.MedicationUsageId = usage?.Id;
        _moveToDays = usage is not null;
    }

    /// <summary>
    /// While the menu is open nothing happens. On close, a pending template wins over the dosage
    /// move. Each flag is cleared before the awaited calls, so a close event fired during them does
    /// not repeat the action.
    /// </summary>
    private async Task OnMedicationMenuChanged(bool open)
    {
        if (open)
        {
            return;
        }

        if (_pickedTemplate is { } template && _medicationField is not null)
        {
            _pickedTemplate = null;
            // The field is cleared before the parent is told, so the template's name does not stay
            // in the medication box.
            await _medicationField.ClearAsync();
            await OnTemplatePicked.InvokeAsync(template);
        }
        else if (_moveToDosage && _dosageField is not null)
        {
            _moveToDosage = false;
            await _dosageField.FocusAsync();
        }
    }

    /// <summary>
    /// Moves focus to days only after a dosage selection's menu closes.
    /// </summary>
    private async Task OnDosageMenuChanged(bool open)
    {
        if (!open && _moveToDays && _daysField is not null)
        {
            _moveToDays = false;
            await _daysField.FocusAsync();
            // Selects the current day count so typing replaces it instead of appending.
            await _daysField.SelectAsync();
        }
    }

    /// <summary>
    /// Keys other than Enter are ignored; Enter raises `OnCompleted` from both the days and notes
    /// fields.
    /// </summary>
    private async Task CompleteOnEnter(KeyboardEventArgs args)
    {
        if (args.Key == "Enter")
        {
            await OnCompleted.InvokeAsync();
        }
    }

    /// <summary>
    /// Only forwards to the parent; this component does not remove itself.
    /// </summary>
    private async Task Remove()
    {
        await OnRemove.InvokeAsync();
    }
}
