/*
 * A Blazor component that shows one patient's allergies in a card and lets the user add, edit and
 * delete them through a dialog form. OnParametersSetAsync loads the list through Gate and
 * AllergyService each time PatientId changes, and the render methods read the shared fields
 * _allergies, _loading and _error to choose among a spinner, an alert, an empty message or the
 * rows. OpenNew and OpenEdit fill _form and show the dialog. SaveAsync and DeleteAsync call the
 * service, report the outcome in a snackbar, reload the list and then raise Changed.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
namespace ValmeRex.Shared.UI.Components.Patient;
public class PatientAllergiesCard : ComponentBase
{
    /// <summary>
    /// Changing this value is what triggers a reload, because OnParametersSetAsync compares it with
    /// _loadedFor.
    /// </summary>
    [Parameter, EditorRequired]
    public Guid PatientId { get; set; }

    [Parameter]
    public string? Class { get; set; }

    /// <summary>
    /// Raised only after a successful save or delete, and only after the list has been reloaded.
    /// </summary>
    [Parameter]
    public EventCallback Changed { get; set; }

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private IDialogService DialogService { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private CircuitDataGate Gate { get; set; } = default!;
    [Inject] private IAllergyService AllergyService { get; set; } = default!;

    /// <summary>
    /// Always replaced with a new list, never changed in place. Render methods read it directly.
    /// </summary>
    private List<PatientAllergyDto> _allergies = new();
    /// <summary>
    /// Patient id of the last load. It starts at the default Guid, so a PatientId equal to that
    /// default never triggers a load.
    /// </summary>
    private Guid _loadedFor;
    private bool _loading;

    /// <summary>
    /// Editing buffer for the dialog. OpenNew or OpenEdit replace it each time, so a cancelled edit
    /// never reaches the displayed rows.
    /// </summary>
    private PatientAllergyCreateUpdateDto _form = new();
    private bool _dialogVisible;
    /// <summary>
    /// Set by a failed load and cleared only by a successful one. While it is set, the content
    /// shows an alert and the Add button is disabled.
    /// </summary>
    private string? _error;

    /// <summary>
    /// The card and the dialog are sibling root components, and the dialog is always in the tree,
    /// shown or hidden by _dialogVisible. Sequence numbers are constants tied to each call site so
    /// the renderer's diff can match frames. Each RenderFragment builds its own frame list.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCard>(0);
        builder.AddComponentParameter(1, "Class", Class);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardHeader>(3);
            card.AddAttribute(4, "CardHeaderContent", (RenderFragment)RenderHeaderTitle);
            card.AddAttribute(15, "CardHeaderActions", (RenderFragment)RenderHeaderActions);
            card.CloseComponent();
            card.OpenComponent<MudCardContent>(26);
            card.AddAttribute(27, "ChildContent", (RenderFragment)RenderContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudDialog>(79);
        builder.AddComponentParameter(80, "Options", new DialogOptions { MaxWidth = MaxWidth.Small, FullWidth = true });
        builder.AddComponentParameter(81, "Visible", _dialogVisible);
        // Writing the value back keeps _dialogVisible in step when the dialog closes itself rather
        // than through the Cancel button.
        builder.AddComponentParameter(82, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _dialogVisible = value));
        builder.AddAttribute(83, "TitleContent", (RenderFragment)RenderDialogTitle);
        builder.AddAttribute(90, "DialogContent", (RenderFragment)RenderDialogContent);
        builder.AddAttribute(151, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderHeaderTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(5);
        builder.AddComponentParameter(6, "Typo", Typo.h6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(8, L["Allergies"].Value);
            // The count chip appears only when there is at least one allergy.
            if (_allergies.Count > 0)
            {
                title.OpenComponent<MudChip<string>>(9);
                title.AddComponentParameter(10, "Size", (Size?)Size.Small);
                // Error colour if any allergy passes IsSerious, otherwise Warning. Example: one
                // Severe allergy that is not Active plus one Mild active allergy gives Warning
                // with a count of 2.
                title.AddComponentParameter(11, "Color", (Color?)(_allergies.Any(IsSerious) ? Color.Error : Color.Warning));
                title.AddComponentParameter(12, "Class", "ms-1");
                title.AddAttribute(13, "ChildContent", (RenderFragment)(chip => chip.AddContent(14, _allergies.Count)));
                title.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderHeaderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(16);
        builder.AddComponentParameter(17, "Variant", Variant.Text);
        builder.AddComponentParameter(18, "Color", Color.Primary);
        builder.AddComponentParameter(19, "Size", Size.Small);
        builder.AddComponentParameter(20, "StartIcon", Icons.Material.Filled.Add);
        // Blocks adding records after a failed load until a later LoadAsync succeeds.
        builder.AddComponentParameter(21, "Disabled", _error != null);
        builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, L["Add"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Checks run in order: loading, then error, then empty, then rows. Each earlier state returns
    /// early and hides the later ones.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(28);
            builder.AddComponentParameter(29, "Color", Color.Primary);
            builder.AddComponentParameter(30, "Indeterminate", true);
            builder.CloseComponent();
            return;
        }

        if (_error != null)
        {
            builder.OpenComponent<MudAlert>(31);
            builder.AddComponentParameter(32, "Severity", Severity.Info);
            builder.AddComponentParameter(33, "Dense", true);
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, _error)));
            builder.CloseComponent();
            return;
        }

        if (_allergies.Count == 0)
        {
            builder.OpenComponent<MudText>(36);
            builder.AddComponentParameter(37, "Typo", Typo.body2);
            builder.AddComponentParameter(38, "Color", Color.Secondary);
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(text => text.AddContent(40, L["NoKnownAllergies"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudStack>(41);
        builder.AddComponentParameter(42, "Spacing", 2);
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(stack =>
        {
            // Every row reuses the same sequence numbers inside this loop. No key is set, so the
            // diff matches rows by position.
            foreach (var allergy in _allergies)
            {
                RenderAllergyRow(stack, allergy);
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// One flex row: name and reaction on the left, then a severity pill, an optional status pill,
    /// and the edit and delete buttons.
    /// </summary>
    private void RenderAllergyRow(RenderTreeBuilder builder, PatientAllergyDto allergy)
    {
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "d-flex align-center gap-2");

        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "flex-grow-1");
        // min-width:0 lets this flex child shrink, so a long allergen name does not push the pills
        // and buttons out of the row.
        builder.AddAttribute(48, "style", "min-width:0;");
        builder.OpenComponent<MudText>(49);
        builder.AddComponentParameter(50, "Typo", Typo.body1);
        builder.AddComponentParameter(51, "Style", "font-weight:600;");
        builder.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, allergy.AllergenName)));
        builder.CloseComponent();
        // The reaction caption is left out when it is null or whitespace.
        if (!string.IsNullOrWhiteSpace(allergy.Reaction))
        {
            builder.OpenComponent<MudText>(54);
            builder.AddComponentParameter(55, "Typo", Typo.caption);
            builder.AddComponentParameter(56, "Color", Color.Secondary);
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(text => text.AddContent(58, allergy.Reaction)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenComponent<StatusPill>(60);
        builder.AddComponentParameter(61, "Tone", SeverityTone(allergy.Severity));
        // The label is localized using the severity name as the resource key.
        builder.AddComponentParameter(62, "Label", L[allergy.SeverityName].Value);
        builder.CloseComponent();

        // Active allergies get no status pill. Any other status adds a muted pill with its
        // localized name.
        if (allergy.Status != ValmeRex.Data.Models.AllergyStatus.Active)
        {
            builder.OpenComponent<StatusPill>(63);
            builder.AddComponentParameter(64, "Tone", StatusTone.Muted);
            builder.AddComponentParameter(65, "Label", L[allergy.StatusName].Value);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudIconButton>(66);
        builder.AddComponentParameter(67, "Icon", Icons.Material.Filled.Edit);
        builder.AddComponentParameter(68, "Size", Size.Small);
        // The lambda captures this row's allergy, so each button edits its own record.
        builder.AddComponentParameter(69, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(allergy)));
        builder.AddAttribute(70, "aria-label", L["Edit"].Value);
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(72);
        builder.AddComponentParameter(73, "Icon", Icons.Material.Filled.Delete);
        builder.AddComponentParameter(74, "Size", Size.Small);
        builder.AddComponentParameter(75, "Color", Color.Error);
        // The name is passed along only for the confirmation prompt. The delete itself uses the
        // id.
        builder.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(allergy.Id, allergy.AllergenName)));
        builder.AddAttribute(77, "aria-label", L["Delete"].Value);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderDialogTitle(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(84);
        builder.AddComponentParameter(85, "Typo", Typo.h6);
        builder.AddAttribute(86, "ChildContent", (RenderFragment)(text =>
        {
            // The title says Edit when _form has an Id (from OpenEdit) and AddNew otherwise (from
            // OpenNew).
            text.AddContent(87, (_form.Id.HasValue ? L["Edit"] : L["AddNew"]).Value);
            text.AddContent(88, " ");
            text.AddContent(89, L["Allergy"].Value);
        }));
        builder.CloseComponent();
    }

    private void RenderDialogContent(RenderTreeBuilder builder)
    {
        // The sequences 91, 113 and 125 open separate regions in RenderEnumSelect, so the selects'
        // inner numbers do not clash with the text fields here.
        RenderEnumSelect<AllergyType>(builder, 91, "Type", _form.Type, value => _form.Type = value);

        builder.OpenComponent<MudTextField<string>>(103);
        builder.AddComponentParameter(104, "Variant", Variant.Outlined);
        // Immediate updates _form.AllergenName on each keystroke, so the Save button's Disabled
        // state follows the typing.
        builder.AddComponentParameter(105, "Immediate", true);
        builder.AddComponentParameter(106, "Label", L["AllergenName"].Value);
        builder.AddComponentParameter(107, "Margin", Margin.Dense);
        builder.AddComponentParameter(108, "Required", true);
        builder.AddComponentParameter(109, "RequiredError", L["Required"].Value);
        builder.AddComponentParameter(110, "Value", _form.AllergenName);
        builder.AddComponentParameter(111, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _form.AllergenName = value));
        builder.CloseComponent();

        RenderEnumSelect<AllergySeverity>(builder, 113, "Severity", _form.Severity, value => _form.Severity = value);
        RenderEnumSelect<ValmeRex.Data.Models.AllergyStatus>(builder, 125, "Status", _form.Status, value => _form.Status = value);

        builder.OpenComponent<MudTextField<string>>(137);
        builder.AddComponentParameter(138, "Variant", Variant.Outlined);
        builder.AddComponentParameter(139, "Label", L["Reaction"].Value);
        builder.AddComponentParameter(140, "Margin", Margin.Dense);
        builder.AddComponentParameter(141, "Value", _form.Reaction);
        builder.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _form.Reaction = value));
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(144);
        builder.AddComponentParameter(145, "Variant", Variant.Outlined);
        builder.AddComponentParameter(146, "Label", L["Notes"].Value);
        builder.AddComponentParameter(147, "Margin", Margin.Dense);
        builder.AddComponentParameter(148, "Lines", 2);
        builder.AddComponentParameter(149, "Value", _form.Notes);
        builder.AddComponentParameter(150, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _form.Notes = value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps one MudSelect in a region so that its local sequence numbers 0 to 10 can repeat on
    /// every call without colliding with the caller's frames.
    /// </summary>
    private void RenderEnumSelect<TEnum>(RenderTreeBuilder builder, int sequence, string labelKey, TEnum value, Action<TEnum> setValue)
        where TEnum : struct, Enum
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<TEnum>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", L[labelKey].Value);
        builder.AddComponentParameter(3, "Margin", Margin.Dense);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<TEnum>(this, setValue));
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(items =>
        {
            // One option for each value Enum.GetValues returns, in that order. Each option's text
            // is localized by its member name.
            foreach (var option in Enum.GetValues<TEnum>())
            {
                items.OpenComponent<MudSelectItem<TEnum>>(7);
                items.AddComponentParameter(8, "Value", option);
                items.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, L[option.ToString()].Value)));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(152);
        builder.AddComponentParameter(153, "Variant", Variant.Text);
        // Cancel only hides the dialog. _form stays as it is until the next OpenNew or OpenEdit
        // replaces it.
        builder.AddComponentParameter(154, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _dialogVisible = false));
        builder.AddAttribute(155, "ChildContent", (RenderFragment)(text => text.AddContent(156, L["Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(158);
        builder.AddComponentParameter(159, "Variant", Variant.Filled);
        builder.AddComponentParameter(160, "Color", Color.Primary);
        // Save stays disabled while the allergen name is blank, which is the only check made
        // before the service call.
        builder.AddComponentParameter(161, "Disabled", string.IsNullOrWhiteSpace(_form.AllergenName));
        builder.AddComponentParameter(162, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddAttribute(163, "ChildContent", (RenderFragment)(text => text.AddContent(164, L["Save"].Value)));
        builder.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Parameter updates that leave PatientId unchanged, such as a new Class, skip the reload.
        if (PatientId == _loadedFor) return;
        _loadedFor = PatientId;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // The spinner appears when the first await yields and the component re-renders.
        _loading = true;
        try
        {
            var result = await Gate.RunAsync(() => AllergyService.GetByPatientAsync(PatientId));
            // If the result is invalid, the error message is kept and the list is cleared. If it
            // is valid, a null Response is treated as an empty list.
            _error = result.Valid ? null : result.GetErrorMessage();
            _allergies = result.Valid ? (result.Response?.ToList() ?? new List<PatientAllergyDto>()) : new List<PatientAllergyDto>();
        }
        catch (Exception ex)
        {
            // A thrown exception becomes the displayed message with an empty list, so the card
            // shows an alert instead of failing.
            _error = ex.Message;
            _allergies = new();
        }
        finally
        {
            // Cleared in finally so the spinner stops on every path, including exceptions.
            _loading = false;
        }
    }

    private void OpenNew()
    {
        // Only PatientId is set. Id stays unset, which marks the form as a new record for the
        // title and for CreateOrUpdateAsync.
        _form = new PatientAllergyCreateUpdateDto { PatientId = PatientId };
        _dialogVisible = true;
    }

    private void OpenEdit(PatientAllergyDto allergy)
    {
        // Copies the fields into a new DTO so that typing in the dialog does not change the
        // displayed row before a save and reload.
        _form = new PatientAllergyCreateUpdateDto
        {
            Id = allergy.Id,
            PatientId = allergy.PatientId,
            Type = allergy.Type,
            AllergenName = allergy.AllergenName,
            Severity = allergy.Severity,
            Status = allergy.Status,
            Reaction = allergy.Reaction,
            Notes = allergy.Notes
        };
        _dialogVisible = true;
    }

    private async Task SaveAsync()
    {
        var result = await Gate.RunAsync(() => AllergyService.CreateOrUpdateAsync(_form));
        if (!result.Valid)
        {
            // On failure the dialog stays open with the form unchanged, so the user can correct it
            // and retry.
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }
        Snackbar.Add(L["SavedSuccessfully"], Severity.Success);
        // The order matters: hide the dialog, reload, then notify the parent, so the parent acts
        // on data that is already saved and shown here.
        _dialogVisible = false;
        await LoadAsync();
        await Changed.InvokeAsync();
    }

    private async Task DeleteAsync(Guid id, string name)
    {
        // Nothing is deleted unless the user confirms the prompt, which shows the allergen name.
        var confirmed = await DialogConfirmations
            .ConfirmDeleteAsync(DialogService, L, name);

        if (!confirmed) return;

        var result = await Gate.RunAsync(() => AllergyService.DeleteAsync(id));
        if (!result.Valid)
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            return;
        }
        Snackbar.Add(L["DeletedSuccessfully"], Severity.Success);
        await LoadAsync();
        await Changed.InvokeAsync();
    }

    /// <summary>
    /// Both conditions must hold. A Severe or LifeThreatening allergy whose status is not Active
    /// does not count as serious.
    /// </summary>
    private static bool IsSerious(PatientAllergyDto allergy) =>
        allergy.Status == ValmeRex.Data.Models.AllergyStatus.Active &&
        allergy.Severity is AllergySeverity.Severe or AllergySeverity.LifeThreatening;

    /// <summary>
    /// Mild maps to Warning, Severe and LifeThreatening map to Danger, and any other value falls
    /// back to Info.
    /// </summary>
    private static StatusTone SeverityTone(AllergySeverity severity) => severity switch
    {
        AllergySeverity.Mild => StatusTone.Warning,
        AllergySeverity.Severe or AllergySeverity.LifeThreatening => StatusTone.Danger,
        _ => StatusTone.Info
    };
}
