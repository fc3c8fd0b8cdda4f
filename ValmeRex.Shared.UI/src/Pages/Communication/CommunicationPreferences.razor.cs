/*
 * A Blazor page, built by hand with RenderTreeBuilder, looks up one patient's communication
 * preferences by ID, shows them in an editable form, and saves them through the injected service.
 * The search field writes raw text into _filterPatientId, and clicking its adornment runs Load.
 * Load parses that text as a Guid, fetches the preferences and sets _editing. The form renders
 * only while _editing is non-null, and its inputs write straight into that same DTO through setter
 * lambdas. Save sends the DTO as it stands, and Cancel clears the reference so the form
 * disappears.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Components.Primitives;


namespace ValmeRex.Shared.UI.Pages.Communication;

/// <summary>
/// Requires an authenticated user before the page at /communication-preferences renders.
/// </summary>
[Authorize]
[Authorize]
[Route("/communication-preferences")]
public class CommunicationPreferences : ComponentBase
{
    /// <summary>
    /// Inline SVG path markup handed to the patient ID field as its adornment icon.
    /// </summary>
    private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IPatientCommunicationPreferenceService Service { get; set; } = null!;

    
    /// <summary>
    /// The DTO the form edits in place; null hides the form. Cancel only drops this reference and
    /// does not undo edits already written into the object.
    /// </summary>
    private PatientCommunicationPreferenceDto? _editing;
    /// <summary>
    /// Raw text of the search field; it is parsed only when Load runs, so it may hold anything in
    /// between.
    /// </summary>
    private string? _filterPatientId;
    /// <summary>
    /// True while Load awaits the service; while set, a progress bar renders above the search grid.
    /// </summary>
    private bool _isLoading;

    /// <summary>
    /// Renders the header, then a card whose content is delegated to RenderCardContent. The card's
    /// fragment calls that method on every render, so it reads the current field values each time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageHeader>(0);
        builder.AddComponentParameter(1, "Title", (string)L["CommunicationPreferences"]);
        builder.CloseComponent();

        builder.OpenComponent<MudCard>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<MudCardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)RenderCardContent);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers here are fixed literals (0–3 progress bar, 4–6 search grid, 7–13 form).
    /// This lets the conditional blocks appear and vanish while the grid keeps the same positions
    /// for Blazor's diffing.
    /// </summary>
    private void RenderCardContent(RenderTreeBuilder builder)
    {
        if (_isLoading)
        {
            builder.OpenComponent<MudProgressLinear>(0);
            builder.AddComponentParameter(1, "Indeterminate", true);
            builder.AddComponentParameter(2, "Color", Color.Primary);
            builder.AddComponentParameter(3, "Class", "mb-2");
            builder.CloseComponent();
        }

        builder.OpenComponent<MudGrid>(4);
        builder.AddComponentParameter(5, "Class", "mb-4");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
        {
            // One item: full width on xs, and 6 of 12 columns from sm up.
            AddItem(grid, 0, 6, field =>
            {
                field.OpenComponent<MudTextField<string>>(0);
                field.AddComponentParameter(1, "Variant", Variant.Outlined);
                field.AddComponentParameter(2, "Label", (string)L["PatientId"]);
                field.AddComponentParameter(3, "Adornment", Adornment.End);
                field.AddComponentParameter(4, "AdornmentIcon", SearchIcon);
                // Searching happens only through the adornment click; typing only updates
                // _filterPatientId.
                field.AddComponentParameter(5, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
                field.AddComponentParameter(6, "Value", _filterPatientId);
                // With this page as receiver, the page re-renders after each value change.
                field.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _filterPatientId = value));
                field.CloseComponent();
            });
        }));
        builder.CloseComponent();

        // The lambdas below capture this local. The setters from one render keep targeting the
        // object they were rendered with, even if _editing is replaced later.
        var editing = _editing;
        if (editing is not null)
        {
            builder.OpenComponent<RevealOnChange>(7);
            builder.AddComponentParameter(8, "Key", editing);
            builder.AddComponentParameter(9, "WhenShown", true);
            builder.CloseComponent();

            builder.OpenComponent<MudPaper>(10);
            builder.AddComponentParameter(11, "Class", "pa-4 mb-4");
            builder.AddComponentParameter(12, "Elevation", 2);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudGrid>(0);
                paper.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
                {
                    // Layout: channel and language take half a row each, the five checkboxes at
                    // sm=4 fill three per row, quiet hours take half each, and notes and buttons
                    // pass null so they stay full width.
                    AddItem(grid, 0, 6, TextField(L["PreferredChannel"], editing.PreferredChannel, value => editing.PreferredChannel = value));
                    AddItem(grid, 1, 6, TextField(L["Language"], editing.PreferredLanguage, value => editing.PreferredLanguage = value));
                    AddItem(grid, 2, 4, CheckBox(L["AppointmentReminders"], editing.AllowAppointmentReminders, value => editing.AllowAppointmentReminders = value));
                    AddItem(grid, 3, 4, CheckBox(L["LabResults"], editing.AllowLabResultNotifications, value => editing.AllowLabResultNotifications = value));
                    AddItem(grid, 4, 4, CheckBox(L["HealthTips"], editing.AllowHealthTips, value => editing.AllowHealthTips = value));
                    AddItem(grid, 5, 4, CheckBox(L["BillingNotifications"], editing.AllowBillingNotifications, value => editing.AllowBillingNotifications = value));
                    AddItem(grid, 6, 4, CheckBox(L["SurveyInvitations"], editing.AllowSurveyInvitations, value => editing.AllowSurveyInvitations = value));
                    // Quiet hours are free text written to the DTO as typed, with no format check
                    // on this page.
                    AddItem(grid, 7, 6, TextField(L["QuietHoursStart"], editing.QuietHoursStart, value => editing.QuietHoursStart = value));
                    AddItem(grid, 8, 6, TextField(L["QuietHoursEnd"], editing.QuietHoursEnd, value => editing.QuietHoursEnd = value));
                    // Passing 2 makes the notes field two lines high.
                    AddItem(grid, 9, null, TextField(L["Notes"], editing.Notes, value => editing.Notes = value, 2));
                    AddItem(grid, 10, null, buttons =>
                    {
                        buttons.OpenComponent<MudButton>(0);
                        buttons.AddComponentParameter(1, "Variant", Variant.Filled);
                        buttons.AddComponentParameter(2, "Color", Color.Primary);
                        // Both buttons use this page as receiver, so the page re-renders once Save
                        // or Cancel completes.
                        buttons.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                        buttons.AddComponentParameter(4, "Class", "me-2");
                        buttons.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Save"])));
                        buttons.CloseComponent();

                        buttons.OpenComponent<MudButton>(6);
                        buttons.AddComponentParameter(7, "Variant", Variant.Text);
                        buttons.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                        buttons.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(0, (string)L["Cancel"])));
                        buttons.CloseComponent();
                    });
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Wraps content in a MudItem that is 12 columns on xs, and sm columns only when sm is given.
    /// Each call opens its own region, so the inner sequence numbers 0–3 can repeat across items;
    /// the caller's sequence must be unique among siblings. Example: AddItem(grid, 2, 4, f) gives
    /// region 2 with xs=12 and sm=4.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, int? sm, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        if (sm.HasValue)
        {
            builder.AddComponentParameter(2, "sm", sm.Value);
        }
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Label and value are captured when the fragment is created, and each render creates new
    /// fragments with current values. With lines left at 0, no Lines parameter is sent and
    /// MudTextField's own default applies.
    /// </summary>
    private RenderFragment TextField(string label, string? value, Action<string> setter, int lines = 0) => builder =>
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Outlined);
        builder.AddComponentParameter(2, "Label", label);
        if (lines > 0)
        {
            builder.AddComponentParameter(3, "Lines", lines);
        }
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    };

    /// <summary>
    /// Same pattern as TextField for a bool: the checkbox shows the captured value, and ticking it
    /// calls setter on the DTO.
    /// </summary>
    private RenderFragment CheckBox(string label, bool value, Action<bool> setter) => builder =>
    {
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create(this, setter));
        builder.CloseComponent();
    };

    protected override async Task OnInitializedAsync()
    {
        
    }

    /// <summary>
    /// Text that is null, empty or not a Guid only warns and returns, leaving any open form
    /// unchanged.
    /// </summary>
    private async Task Load()
    {
        if (!Guid.TryParse(_filterPatientId, out var patientId))
        {
            Snackbar.Add(L["InvalidPatientId"], Severity.Warning);
            return;
        }

        _isLoading = true;
        // Forces a render before the await so the progress bar shows during the call. The event
        // callback's completion re-renders afterwards, and that render hides the bar.
        StateHasChanged();

        var result = await Service.GetPatientPreferencesAsync(patientId, CancellationToken.None);
        // A patient with no saved preferences comes back as not found; that one opens the defaults.
        if (!result.Valid && !result.Errors.Contains("PatientCommunicationPreference not found."))
        {
            // Any other failure closes the form and shows the service's message.
            _editing = null;
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
        else if (result.Response is not null)
        {
            // Found: the form edits the returned DTO directly.
            _editing = result.Response;
        }
        else
        {
            // Reached on a not-found error, or on a valid result with a null response. Only
            // PatientId is set, and every other field keeps the DTO's defaults.
            _editing = new PatientCommunicationPreferenceDto { PatientId = patientId };
        }

        _isLoading = false;
    }

    private void Cancel()
    {
        _editing = null;
    }

    /// <summary>
    /// Sends the current DTO without reloading it, and leaves the form open after either outcome,
    /// so the only feedback is the snackbar.
    /// </summary>
    private async Task Save()
    {
        if (_editing is null) return;

        // The saved PatientId is always the ID from Load, whatever the search field holds now.
        var result = await Service.SavePreferencesAsync(_editing, CancellationToken.None);
        // On success the same object stays in the form, so further edits can be saved again.
        if (result.Valid)
        {
            Snackbar.Add(L["Saved"], Severity.Success);
        }
        else
        {
            Snackbar.Add(result.GetErrorMessage(), Severity.Error);
        }
    }
}
