/*
 * Hand-built Blazor settings panel that loads the current clinic and its clinic.* user settings,
 * then lets the user edit them or delete the clinic. OnInitializedAsync prepares the session and
 * calls LoadAsync, which fills the editable fields; BuildRenderTree then renders one of three
 * states: a progress bar, an error with Retry, or the two settings sections. Text fields write
 * straight into the private fields, and the Save and Delete buttons run SaveAsync and DeleteAsync.
 * Save sends name and description to the management service and address and phone to the settings
 * service. Delete clears the session's tenant and navigates away, and _busy disables both buttons
 * while either call runs.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.ClinicAdmin;

/// <summary>
/// The clinic admin's "Clinic details" settings panel: edits the tenant's name /
/// description / address / phone (address and phone persist as <c>clinic.*</c> user settings) and
/// deletes the clinic once the user types the clinic key to confirm.
/// </summary>
public class ClinicDetailsPanel : ComponentBase
{
    /// <summary>
    /// Supplies the acting user's id and the selected tenant; OnInitializedAsync awaits its
    /// initialization before anything reads CurrentUser.
    /// </summary>
    [Inject] private ValmeRex.Shared.UI.Services.AppSessionState Session { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private ValmeRex.Services.Interfaces.IUserSettingsService SettingsService { get; set; } = default!;
    [Inject] private ValmeRex.Services.Interfaces.ValmeRexManagementService ManagementService { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync completes, shows
    /// the progress bar rather than the error state.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Stays null when loading fails, which makes BuildRenderTree show the error alert instead of
    /// the form.
    /// </summary>
    private TenantDto? _clinic;
    private string? _loadError;

    /// <summary>
    /// Editable copies bound to the text fields; ShowClinic resets name and description from server
    /// data, and LoadAsync sets address and phone from settings.
    /// </summary>
    private string? _name;
    private string? _description;
    private string? _address;
    private string? _phone;
    /// <summary>
    /// Text typed into the delete confirmation field, compared against the clinic key by
    /// ConfirmationMatches.
    /// </summary>
    private string? _confirmation;
    /// <summary>
    /// Set for the duration of a save or delete so both action buttons render disabled until the
    /// call finishes.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// Falls back to Guid.Empty when no user is signed in, and that value is what the management
    /// service then receives.
    /// </summary>
    private Guid ActorUserId => Session.CurrentUser?.Id ?? Guid.Empty;
    /// <summary>
    /// Trims the typed text and ignores case: with key "north", the input " NORTH " matches, while
    /// "nort" does not.
    /// </summary>
    private bool ConfirmationMatches => _clinic is not null &&
        string.Equals(_confirmation?.Trim(), _clinic.Key, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Each AddX call carries a fixed sequence number that Blazor's diffing uses to match output
    /// between renders, so new calls need fresh numbers rather than shifting existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(0);
            builder.AddComponentParameter(1, "Indeterminate", true);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.CloseComponent();
            return;
        }

        // Reached after loading finishes without a clinic; the alert shows the stored error and
        // the button reloads.
        if (_clinic is null)
        {
            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Error);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(alert =>
            {
                // The raw error text, whether a service message or an exception message, goes
                // through ServerMessages.Translate with the localizer before display.
                alert.AddContent(6, ServerMessages.Translate(L, _loadError));
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(7);
            // Binding the callback to this re-renders the component around the await, so Retry
            // shows the progress bar and then the outcome.
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(10, L["Retry"].Value);
            }));
            builder.CloseComponent();
            return;
        }

        // Local copy for the lambdas below, which read the clinic key while building child
        // content.
        var clinic = _clinic;

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "settings-page");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "settings-grid");

        // Clinic details section.
        builder.OpenComponent<Primitives.Section>(15);
        builder.AddComponentParameter(16, "Title", L["ClinicDetails"].Value);
        builder.AddComponentParameter(17, "Description", L["ClinicDetailsHint"].Value);
        builder.AddComponentParameter(18, "Bordered", true);
        // The Actions slot holds only a small decorative icon for the section header.
        builder.AddComponentParameter(19, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(20, "span");
            actions.AddAttribute(21, "class", "settings-icon");
            actions.OpenComponent<MudIcon>(22);
            actions.AddComponentParameter(23, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M17,11V3H7v4H3v14h8v-4h2v4h8V11H17z M7,19H5v-2h2V19z M7,15H5v-2h2V15z M7,11H5V9h2V11z M11,15H9v-2h2V15z M11,11H9V9h2 V11z M11,7H9V5h2V7z M15,15h-2v-2h2V15z M15,11h-2V9h2V11z M15,7h-2V5h2V7z M19,19h-2v-2h2V19z M19,15h-2v-2h2V15z\"/></g>");
            actions.AddComponentParameter(24, "Size", Size.Small);
            actions.CloseComponent();
            actions.CloseElement();
        }));
        builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(26, "div");
            content.AddAttribute(27, "class", "settings-fields");

            content.OpenComponent<MudTextField<string>>(28);
            content.AddComponentParameter(29, "Required", true);
            content.AddComponentParameter(30, "Label", L["TenantName"].Value);
            // Immediate pushes every keystroke into _name, so the Save button's Disabled check
            // stays current while typing.
            content.AddComponentParameter(31, "Immediate", true);
            content.AddComponentParameter(32, "MaxLength", 200);
            content.AddComponentParameter(33, "Variant", Variant.Outlined);
            content.AddComponentParameter(34, "Margin", Margin.Dense);
            content.AddComponentParameter(35, "Value", _name);
            content.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _name = value));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(37);
            // Shown read-only with no ValueChanged, so the key cannot be changed from this panel.
            content.AddComponentParameter(38, "Value", clinic.Key);
            content.AddComponentParameter(39, "Label", L["TenantKey"].Value);
            content.AddComponentParameter(40, "HelperText", L["ClinicKeyFixedHint"].Value);
            content.AddComponentParameter(41, "ReadOnly", true);
            content.AddComponentParameter(42, "Class", "clinic-key-field");
            content.AddComponentParameter(43, "Variant", Variant.Outlined);
            content.AddComponentParameter(44, "Margin", Margin.Dense);
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(45);
            content.AddComponentParameter(46, "Label", L["Description"].Value);
            content.AddComponentParameter(47, "Lines", 3);
            content.AddComponentParameter(48, "MaxLength", 500);
            content.AddComponentParameter(49, "Variant", Variant.Outlined);
            content.AddComponentParameter(50, "Margin", Margin.Dense);
            content.AddComponentParameter(51, "Value", _description);
            content.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _description = value));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(53);
            // Address and phone are not part of the tenant update; SaveAsync stores them
            // separately as clinic.address and clinic.phone settings.
            content.AddComponentParameter(54, "Label", L["ClinicAddress"].Value);
            content.AddComponentParameter(55, "HelperText", L["ClinicAddressPhoneHint"].Value);
            content.AddComponentParameter(56, "Lines", 2);
            content.AddComponentParameter(57, "Variant", Variant.Outlined);
            content.AddComponentParameter(58, "Margin", Margin.Dense);
            content.AddComponentParameter(59, "Value", _address);
            content.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _address = value));
            content.CloseComponent();

            content.OpenComponent<MudTextField<string>>(61);
            content.AddComponentParameter(62, "InputType", InputType.Telephone);
            content.AddComponentParameter(63, "Label", L["PhoneNumber"].Value);
            content.AddComponentParameter(64, "Variant", Variant.Outlined);
            content.AddComponentParameter(65, "Margin", Margin.Dense);
            content.AddComponentParameter(66, "Value", _phone);
            content.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _phone = value));
            content.CloseComponent();

            content.CloseElement();

            content.OpenElement(68, "div");
            content.AddAttribute(69, "class", "settings-actions");
            content.OpenComponent<MudButton>(70);
            content.AddComponentParameter(71, "Variant", Variant.Filled);
            content.AddComponentParameter(72, "Color", Color.Primary);
            content.AddComponentParameter(73, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\"/>");
            // Save stays disabled while a call runs or when the name is empty or only whitespace.
            content.AddComponentParameter(74, "Disabled", _busy || string.IsNullOrWhiteSpace(_name));
            content.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            content.AddComponentParameter(76, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(77, L["SaveChanges"].Value);
            }));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();

        // Delete clinic section.
        builder.OpenComponent<Primitives.Section>(78);
        builder.AddComponentParameter(79, "Title", L["DeleteClinic"].Value);
        builder.AddComponentParameter(80, "Description", L["DeleteClinicHint"].Value);
        builder.AddComponentParameter(81, "Bordered", true);
        builder.AddComponentParameter(82, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(83, "span");
            actions.AddAttribute(84, "class", "settings-icon settings-icon--danger");
            actions.OpenComponent<MudIcon>(85);
            actions.AddComponentParameter(86, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>");
            actions.AddComponentParameter(87, "Size", Size.Small);
            actions.CloseComponent();
            actions.CloseElement();
        }));
        builder.AddComponentParameter(88, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(89, "div");
            content.AddAttribute(90, "class", "settings-fields");

            content.OpenElement(91, "ul");
            content.AddAttribute(92, "class", "clinic-delete__consequences");
            content.OpenElement(93, "li");
            content.AddContent(94, L["DeleteClinicAccessEnds"].Value);
            content.CloseElement();
            content.OpenElement(95, "li");
            content.AddContent(96, L["DeleteClinicSubscriptionEnds"].Value);
            content.CloseElement();
            content.OpenElement(97, "li");
            content.AddContent(98, L["DeleteClinicRecordsKept"].Value);
            content.CloseElement();
            content.CloseElement();

            content.OpenComponent<MudTextField<string>>(99);
            // The localized label is formatted with the clinic key as its argument so the user
            // sees exactly what to type.
            content.AddComponentParameter(100, "Label", L["TypeClinicKeyToConfirm", clinic.Key].Value);
            // Immediate makes ConfirmationMatches re-evaluate on each keystroke, enabling the
            // delete button as soon as the text matches.
            content.AddComponentParameter(101, "Immediate", true);
            content.AddComponentParameter(102, "Variant", Variant.Outlined);
            content.AddComponentParameter(103, "Margin", Margin.Dense);
            content.AddComponentParameter(104, "Value", _confirmation);
            content.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _confirmation = value));
            content.CloseComponent();

            content.CloseElement();

            content.OpenElement(106, "div");
            content.AddAttribute(107, "class", "settings-actions");
            content.OpenComponent<MudButton>(108);
            content.AddComponentParameter(109, "Variant", Variant.Filled);
            content.AddComponentParameter(110, "Color", Color.Error);
            content.AddComponentParameter(111, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zm2.46-7.12l1.41-1.41L12 12.59l2.12-2.12 1.41 1.41L13.41 14l2.12 2.12-1.41 1.41L12 15.41l-2.12 2.12-1.41-1.41L10.59 14l-2.13-2.12zM15.5 4l-1-1h-5l-1 1H5v2h14V4z\"/>");
            // Delete is enabled only when the typed key matches and no other call is running.
            content.AddComponentParameter(112, "Disabled", _busy || !ConfirmationMatches);
            content.AddComponentParameter(113, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
            content.AddComponentParameter(114, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(115, L["DeleteClinic"].Value);
            }));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The session must be ready first because ActorUserId, passed to the management service in
    /// LoadAsync, reads its current user.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await Session.EnsureInitializedAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Fetches the clinic, then the clinic.* settings; a failed clinic result records an error but
    /// still loads the settings, while any exception stops the sequence and its message becomes the
    /// error.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _loadError = null;
        try
        {
            var clinicResult = await ManagementService.GetCurrentClinicAsync(ActorUserId);
            // Only a valid result with a response fills the form; otherwise _clinic keeps its
            // previous value and the error is stored for display.
            if (clinicResult.Valid && clinicResult.Response is not null)
                ShowClinic(clinicResult.Response);
            else
                _loadError = clinicResult.GetErrorMessage();

            // Both values are read from one prefix query; a key missing from the result leaves its
            // field null.
            var settings = await SettingsService.GetSettingsByPrefixAsync("clinic.");
            _address = settings.GetValueOrDefault("clinic.address");
            _phone = settings.GetValueOrDefault("clinic.phone");
        }
        catch (Exception ex)
        {
            _loadError = ex.Message;
        }
        finally
        {
            // Cleared in every case, so the next render shows either the form or the error state.
            _loading = false;
        }
    }

    /// <summary>
    /// Overwrites any unsaved name and description edits with the given server values; called after
    /// a load and after a successful save.
    /// </summary>
    private void ShowClinic(TenantDto clinic)
    {
        _clinic = clinic;
        _name = clinic.Name;
        _description = clinic.Description;
    }

    /// <summary>
    /// Runs the tenant update before the settings write; if the update fails it returns early
    /// without touching settings, and if the settings write throws, the tenant change already made
    /// stays and only the error snackbar appears.
    /// </summary>
    private async Task SaveAsync()
    {
        _busy = true;
        try
        {
            // A null name is sent as an empty string, though the Save button is already disabled
            // for blank names.
            var result = await ManagementService.UpdateCurrentClinicAsync(new TenantUpdateDto
            {
                Name = _name ?? string.Empty,
                Description = _description,
            }, ActorUserId);
            // A valid result without a response is handled like a failure, so ShowClinic never
            // receives null.
            if (!result.Valid || result.Response is null)
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            // Trimming turns a whitespace-only address or phone into an empty string, while a
            // never-set null value is sent as null.
            await SettingsService.SetSettingsAsync(new Dictionary<string, string?>
            {
                ["clinic.address"] = _address?.Trim(),
                ["clinic.phone"] = _phone?.Trim(),
            });

            // The form reloads from the server's response, so the displayed name and description
            // are what was stored.
            ShowClinic(result.Response);

            // Keep the shell's tenant switcher labels current.
            var selected = Session.SelectedTenant;
            // Only when the session's selected tenant is this clinic are its name and description
            // copied over and handed back through SelectTenant.
            if (selected is not null && selected.Id == result.Response.Id)
            {
                selected.Name = result.Response.Name;
                selected.Description = result.Response.Description;
                Session.SelectTenant(selected);
            }

            // Shown only after both the tenant update and the settings write have succeeded.
            Snackbar.Add(L["ClinicDetailsSaved"], Severity.Success);
        }
        catch (Exception ex)
        {
            // Any exception from either call surfaces as its raw message; _busy is still reset in
            // finally.
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Repeats the button's enable condition before calling the service, so the method does nothing
    /// unless a clinic is loaded and the typed key matches.
    /// </summary>
    private async Task DeleteAsync()
    {
        if (_clinic is null || !ConfirmationMatches) return;
        _busy = true;
        try
        {
            // Sends the trimmed typed text rather than clinic.Key, so it may differ in case from
            // the stored key since the local match ignores case.
            var result = await ManagementService.DeleteCurrentClinicAsync(_confirmation!.Trim(), ActorUserId);
            if (!result.Valid)
            {
                // On failure the user stays on the panel with the session untouched and can try
                // again.
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
                return;
            }

            // The clinic's name is read here, before the session's tenant data is cleared on the
            // following line.
            Snackbar.Add(L["ClinicDeleted", _clinic.Name], Severity.Success);

            // The selected tenant is gone — shed it and go back to tenant selection.
            Session.ApplyHostSession(Session.CurrentUser, null, null);
            // Navigation happens only after a successful delete; the finally block still clears
            // _busy afterward.
            NavigationManager.NavigateTo("/tenant-selection");
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            _busy = false;
        }
    }
}
