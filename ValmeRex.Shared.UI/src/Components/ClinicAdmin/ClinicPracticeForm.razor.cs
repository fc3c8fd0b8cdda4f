/*
 * Renders and saves a clinic's practice profile as a MudBlazor form built by hand in
 * BuildRenderTree, with three cards (clinic type, billing and coding, booking settings) and a save
 * row. On initialization it waits for the session. LoadSetupAsync then fetches clinic types,
 * examination templates and the current profile, through one online call in hybrid mode or through
 * the local profile service. It copies the profile into private fields, or applies type defaults
 * when there is none, and loads the active services catalog. Each input writes back into those
 * fields through its ValueChanged callback. SaveProfile packs the fields into one create/update
 * DTO, sends it down the same hybrid or local path, and on success updates the session profile and
 * raises Saved.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Session;

namespace ValmeRex.Shared.UI.Components.ClinicAdmin;

/// <summary>
/// Component state lives in private fields rather than a bound model: the render methods read them,
/// the callbacks write them, and Blazor re-renders after each EventCallback created with this as
/// receiver completes.
/// </summary>
public class ClinicPracticeForm : ComponentBase
{
    /// <summary>
    /// SVG markup strings passed as the Icon or StartIcon parameter of MudIcon and MudButton: one
    /// per card, plus the apply-defaults and save buttons.
    /// </summary>
    private const string ClinicTypeIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-1.99.9-1.99 2L3 19c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-1 11h-4v4h-4v-4H6v-4h4V6h4v4h4v4z\"/>";
    private const string ApplyDefaultsIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M12,5V2L8,6l4,4V7c3.31,0,6,2.69,6,6c0,2.97-2.17,5.43-5,5.91v2.02c3.95-0.49,7-3.85,7-7.93C20,8.58,16.42,5,12,5z\"/><path d=\"M6,13c0-1.65,0.67-3.15,1.76-4.24L6.34,7.34C4.9,8.79,4,10.79,4,13c0,4.08,3.05,7.44,7,7.93v-2.02 C8.17,18.43,6,15.97,6,13z\"/></g></g>";
    private const string BillingIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 17H6v-2h12v2zm0-4H6v-2h12v2zm0-4H6V7h12v2zM3 22l1.5-1.5L6 22l1.5-1.5L9 22l1.5-1.5L12 22l1.5-1.5L15 22l1.5-1.5L18 22l1.5-1.5L21 22V2l-1.5 1.5L18 2l-1.5 1.5L15 2l-1.5 1.5L12 2l-1.5 1.5L9 2 7.5 3.5 6 2 4.5 3.5 3 2v20z\"/>";
    private const string BookingIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M19,4h-1V2h-2v2H8V2H6v2H5C3.89,4,3.01,4.9,3.01,6L3,20c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V6C21,4.9,20.1,4,19,4z M19,20 H5V10h14V20z M9,14H7v-2h2V14z M13,14h-2v-2h2V14z M17,14h-2v-2h2V14z M9,18H7v-2h2V18z M13,18h-2v-2h2V18z M17,18h-2v-2h2V18z\"/></g>";
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    /// <summary>
    /// CSS class given to the popover of every select through AddSelectLayout, so all dropdown
    /// menus of this form can be styled together.
    /// </summary>
    private const string SelectPopoverClass = "clinic-profile-select-popover";

    /// <summary>
    /// Starts true so the first render shows only the progress bar until LoadSetupAsync finishes;
    /// LoadSetupAsync sets it back to true when a retry starts.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Makes SaveProfile ignore a second concurrent save, and disables the save button while set.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Message of the exception that ended the last load; while non-null, the form is replaced by
    /// an alert with a retry button.
    /// </summary>
    private string? _loadError;
    /// <summary>
    /// Null until a profile is loaded or saved. It is sent as the DTO Id, and replaced by the Id
    /// the save returns so a later save sends it again.
    /// </summary>
    private Guid? _profileId;
    private ClinicType _clinicType;
    private BillingModel _billingModel;
    private CodingSystem _codingSystem;
    private string? _currencyCode;
    private string? _countryCode;
    private string? _timeZoneId;
    /// <summary>
    /// These initial values apply only when there is no profile and no matching clinic type;
    /// LoadProfile or ApplyDefaults overwrite them otherwise.
    /// </summary>
    private int _slotDuration = 15;
    private bool _allowWalkIns = true;
    private bool _requiresGuardian;
    /// <summary>
    /// Selected examination template, where null is the 'apply defaults for type' item; cleared
    /// whenever the clinic type changes or defaults are applied.
    /// </summary>
    private Guid? _templateId;
    /// <summary>
    /// Not editable on this form; carried from the loaded profile into the save DTO unchanged so
    /// saving keeps it.
    /// </summary>
    private string? _bookingConfigJson;
    // The clinic-wide default consultation service, picked from the catalog.
    private Guid? _consultationServiceId;
    /// <summary>
    /// Active services sorted by name. Null when the catalog call failed or was not valid, which
    /// hides the consultation picker and changes what SaveProfile sends for the consultation
    /// service.
    /// </summary>
    private List<MedicalServiceDto>? _services;

    /// <summary>
    /// Templates of all clinic types; the template select filters them by the currently selected
    /// type.
    /// </summary>
    private List<ExaminationTemplateDto> _templates = new();
    /// <summary>
    /// Clinic types with their default billing model and coding system; feeds the clinic type
    /// select and ApplyDefaults.
    /// </summary>
    private List<ClinicTypeInfoDto> _clinicTypes = new();

    [Inject] private CultureState CultureState { get; set; } = default!;
    [Inject] private CurrencyFormatter Money { get; set; } = default!;
    [Inject] private AppSessionState Session { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private HostMode HostMode { get; set; } = default!;
    /// <summary>
    /// Held as the provider so the profile, onboarding, services and auth services are resolved at
    /// the point a code path uses them, not injected up front.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;

    /// <summary>Onboarding mode labels the save button as opening the clinic.</summary>
    [Parameter] public bool Onboarding { get; set; }
    /// <summary>
    /// Raised with the saved profile after a successful save, once the session profile has been
    /// updated.
    /// </summary>
    [Parameter] public EventCallback<ClinicProfileDto> Saved { get; set; }

    /// <summary>
    /// Resolved from the provider on each access; ProfileService is used only on the non-hybrid
    /// path and OnlineOnboarding only on the hybrid path.
    /// </summary>
    private ValmeRexProfileService ProfileService => Services.GetRequiredService<ValmeRexProfileService>();
    private IClientOnboarding OnlineOnboarding => Services.GetRequiredService<IClientOnboarding>();

    /// <summary>
    /// Chooses one of three screens from state: a progress bar while loading, an error with retry
    /// after a failed load, otherwise the grid of cards. Sequence numbers are literal and distinct
    /// within each builder so the renderer can match frames across renders.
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

        // Checked after _loading, so an error appears only once loading has finished.
        if (_loadError is not null)
        {
            builder.OpenComponent<MudAlert>(3);
            builder.AddComponentParameter(4, "Severity", Severity.Error);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(alert => alert.AddContent(6, _loadError)));
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(7);
            // Retry reruns the whole load, which resets _loading and _loadError, so the progress
            // bar shows again first.
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadSetupAsync));
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(button => button.AddContent(10, L["Retry"].Value)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudGrid>(11);
        // Each card and the actions row get their own outer sequence, 13 to 16, and open a region
        // inside, so their inner numbering can restart at 0 without clashing.
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(grid =>
        {
            BuildCardItem(grid, 13, L["ClinicType"].Value, ClinicTypeIcon, BuildClinicTypeFields);
            BuildCardItem(grid, 14, L["BillingAndCoding"].Value, BillingIcon, BuildBillingFields);
            BuildCardItem(grid, 15, L["BookingSettings"].Value, BookingIcon, BuildBookingFields);
            BuildActions(grid, 16);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps one field group in a responsive grid item: 12 of 12 columns on extra small screens, 6
    /// from md and 4 from lg, so the three cards share one row on large screens.
    /// </summary>
    private static void BuildCardItem(RenderTreeBuilder builder, int sequence, string title, string icon, RenderFragment fields)
    {
        // The region scopes sequence numbers, letting this shared helper start at 0 each time it
        // is called with a different outer sequence.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "md", 6);
        builder.AddComponentParameter(3, "lg", 4);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudCard>(5);
            item.AddComponentParameter(6, "Class", "mud-height-full");
            item.AddComponentParameter(7, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardHeader>(8);
                card.AddComponentParameter(9, "CardHeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(10);
                    header.AddComponentParameter(11, "Typo", Typo.h6);
                    header.AddComponentParameter(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, title)));
                    header.CloseComponent();
                }));
                card.AddComponentParameter(14, "CardHeaderActions", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<MudIcon>(15);
                    actions.AddComponentParameter(16, "Icon", icon);
                    actions.AddComponentParameter(17, "Color", Color.Default);
                    actions.CloseComponent();
                }));
                card.CloseComponent();
                card.OpenComponent<MudCardContent>(18);
                card.AddComponentParameter(19, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<MudStack>(20);
                    content.AddComponentParameter(21, "Spacing", 3);
                    // The caller's fields fragment runs inside a spaced stack, so each field
                    // method only emits its inputs.
                    content.AddComponentParameter(22, "ChildContent", fields);
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>The outlined look and popover placement every select on the form shares.</summary>
    private static void AddSelectLayout(RenderTreeBuilder builder, int sequence)
    {
        // Uses four consecutive sequence numbers starting at sequence, so callers skip four
        // afterwards; for example, AddSelectLayout(fields, 3) takes 3 to 6 and the next parameter
        // uses 7.
        builder.AddComponentParameter(sequence, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 1, "AnchorOrigin", Origin.BottomCenter);
        builder.AddComponentParameter(sequence + 2, "TransformOrigin", Origin.TopCenter);
        builder.AddComponentParameter(sequence + 3, "PopoverClass", SelectPopoverClass);
    }

    /// <summary>
    /// Uses fixed sequence numbers 0 to 2 for every item, so items emitted in a loop share them and
    /// are matched by their position in the list.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, T value, RenderFragment content)
    {
        builder.OpenComponent<MudSelectItem<T>>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Text overload: wraps the string in a fragment so both overloads produce the same item
    /// markup.
    /// </summary>
    private static void AddSelectItem<T>(RenderTreeBuilder builder, T value, string text) =>
        AddSelectItem(builder, value, (RenderFragment)(item => item.AddContent(0, text)));

    private void BuildClinicTypeFields(RenderTreeBuilder fields)
    {
        // Offers only the types returned by the load, while ToStringFunc can show any value by
        // using the enum name as the resource key.
        fields.OpenComponent<MudSelect<ClinicType>>(0);
        fields.AddComponentParameter(1, "Label", L["ClinicType"].Value);
        fields.AddComponentParameter(2, "ToStringFunc", new Func<ClinicType, string>(value => L[value.ToString()].Value));
        AddSelectLayout(fields, 3);
        fields.AddComponentParameter(7, "Value", _clinicType);
        // Stores the new type first and then clears the template, since the template list below is
        // filtered by type and the old choice may no longer be listed.
        fields.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<ClinicType>(this, value =>
        {
            _clinicType = value;
            OnClinicTypeChanged();
        }));
        fields.AddComponentParameter(9, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var ct in _clinicTypes)
            {
                AddSelectItem(items, ct.ClinicType, L[ct.ClinicType.ToString()].Value);
            }
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudSelect<Guid?>>(10);
        fields.AddComponentParameter(11, "Label", L["TemplatesTab"].Value);
        fields.AddComponentParameter(12, "Clearable", true);
        AddSelectLayout(fields, 13);
        fields.AddComponentParameter(17, "Value", _templateId);
        fields.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _templateId = value));
        fields.AddComponentParameter(19, "ChildContent", (RenderFragment)(items =>
        {
            // A null item leads the list so the admin can pick no template; Clearable also returns
            // the value to null.
            AddSelectItem<Guid?>(items, null, L["ApplyDefaultsForType"].Value);
            // Only templates of the currently selected clinic type are offered. The filter runs on
            // each render, so it follows type changes.
            foreach (var template in _templates.Where(t => t.ClinicType == _clinicType))
            {
                AddSelectItem<Guid?>(items, template.Id, template.Name);
            }
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudButton>(20);
        fields.AddComponentParameter(21, "Variant", Variant.Text);
        fields.AddComponentParameter(22, "StartIcon", ApplyDefaultsIcon);
        fields.AddComponentParameter(23, "Color", Color.Secondary);
        // ApplyDefaults resets billing, coding, guardian, slot duration and template from the
        // selected type; currency, country, timezone and consultation service stay as they are.
        fields.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyDefaults));
        fields.AddComponentParameter(25, "Size", Size.Small);
        fields.AddComponentParameter(26, "Class", "align-self-start");
        fields.AddComponentParameter(27, "ChildContent", (RenderFragment)(button => button.AddContent(28, L["ApplyDefaultsForType"].Value)));
        fields.CloseComponent();
    }

    private void BuildBillingFields(RenderTreeBuilder fields)
    {
        fields.OpenComponent<MudSelect<BillingModel>>(0);
        fields.AddComponentParameter(1, "Label", L["BillingModel"].Value);
        fields.AddComponentParameter(2, "ToStringFunc", new Func<BillingModel, string>(value => L[value.ToString()].Value));
        AddSelectLayout(fields, 3);
        fields.AddComponentParameter(7, "Value", _billingModel);
        fields.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<BillingModel>(this, value => _billingModel = value));
        fields.AddComponentParameter(9, "ChildContent", (RenderFragment)(items =>
        {
            // Billing models and coding systems come from the enums themselves, not from the
            // loaded setup, so every enum value is offered.
            foreach (var bm in Enum.GetValues<BillingModel>())
            {
                AddSelectItem(items, bm, L[bm.ToString()].Value);
            }
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudSelect<CodingSystem>>(10);
        fields.AddComponentParameter(11, "Label", L["CodingSystem"].Value);
        fields.AddComponentParameter(12, "ToStringFunc", new Func<CodingSystem, string>(value => L[value.ToString()].Value));
        AddSelectLayout(fields, 13);
        fields.AddComponentParameter(17, "Value", _codingSystem);
        fields.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<CodingSystem>(this, value => _codingSystem = value));
        fields.AddComponentParameter(19, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var cs in Enum.GetValues<CodingSystem>())
            {
                AddSelectItem(items, cs, L[cs.ToString()].Value);
            }
        }));
        fields.CloseComponent();

        // The consultation picker is rendered only when the services catalog loaded validly;
        // otherwise it is left out of the tree entirely.
        if (_services is not null)
        {
            fields.OpenComponent<MudSelect<Guid?>>(20);
            fields.AddComponentParameter(21, "Label", L["ConsultationService"].Value);
            fields.AddComponentParameter(22, "HelperText", L["ConsultationServiceHint"].Value);
            // Labels show name and formatted price looked up in _services; an id not in the list
            // renders as empty text.
            fields.AddComponentParameter(23, "ToStringFunc", new Func<Guid?, string>(ServiceLabel));
            fields.AddComponentParameter(24, "Clearable", true);
            AddSelectLayout(fields, 25);
            fields.AddComponentParameter(29, "Value", _consultationServiceId);
            fields.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _consultationServiceId = value));
            fields.AddComponentParameter(31, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var service in _services)
                {
                    AddSelectItem<Guid?>(items, service.Id, ServiceLabel(service.Id));
                }
            }));
            fields.CloseComponent();
        }

        // Currency, country and timezone are clearable strings; a cleared value stays null and is
        // sent as null.
        fields.OpenComponent<MudSelect<string>>(32);
        fields.AddComponentParameter(33, "Label", L["Currency"].Value);
        fields.AddComponentParameter(34, "HelperText", L["ClinicCurrencyHint"].Value);
        // Null or empty codes display as empty text rather than being passed to DisplayName.
        fields.AddComponentParameter(35, "ToStringFunc", new Func<string, string>(currency =>
            string.IsNullOrEmpty(currency) ? string.Empty : Money.DisplayName(currency)));
        fields.AddComponentParameter(36, "Clearable", true);
        AddSelectLayout(fields, 37);
        fields.AddComponentParameter(41, "Value", _currencyCode);
        fields.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _currencyCode = value));
        fields.AddComponentParameter(43, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var currency in CurrencyOptions)
            {
                AddSelectItem(items, currency, Money.DisplayName(currency));
            }
        }));
        fields.CloseComponent();

        fields.OpenComponent<MudSelect<string>>(44);
        fields.AddComponentParameter(45, "Value", _countryCode);
        // Country changes go through OnCountryChanged instead of a plain assignment, because the
        // timezone may follow the country.
        fields.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this, OnCountryChanged));
        fields.AddComponentParameter(47, "Label", L["Country"].Value);
        fields.AddComponentParameter(48, "HelperText", L["ClinicCountryHint"].Value);
        fields.AddComponentParameter(49, "ToStringFunc", new Func<string, string>(country =>
            string.IsNullOrEmpty(country) ? string.Empty : CountryName(country)));
        fields.AddComponentParameter(50, "Clearable", true);
        AddSelectLayout(fields, 51);
        fields.AddComponentParameter(55, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var country in ClinicCountries.Common)
            {
                AddSelectItem(items, country, CountryName(country));
            }
        }));
        fields.CloseComponent();

        // Unlike the other selects, this one has no ToStringFunc, so the selected timezone shows
        // as its raw id.
        fields.OpenComponent<MudSelect<string>>(56);
        fields.AddComponentParameter(57, "Label", L["TimeZone"].Value);
        fields.AddComponentParameter(58, "HelperText", L["ClinicTimeZoneHint"].Value);
        fields.AddComponentParameter(59, "Clearable", true);
        AddSelectLayout(fields, 60);
        fields.AddComponentParameter(64, "Value", _timeZoneId);
        fields.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _timeZoneId = value));
        fields.AddComponentParameter(66, "ChildContent", (RenderFragment)(items =>
        {
            foreach (var zone in TimeZoneOptions)
            {
                AddSelectItem(items, zone, (RenderFragment)(item =>
                {
                    item.OpenElement(0, "span");
                    // Forces left-to-right layout for the zone id, even when the page direction is
                    // right-to-left.
                    item.AddAttribute(1, "dir", "ltr");
                    item.AddContent(2, zone);
                    item.CloseElement();
                }));
            }
        }));
        fields.CloseComponent();
    }

    private void BuildBookingFields(RenderTreeBuilder fields)
    {
        // The numeric field itself bounds the slot duration to 5 to 120 minutes.
        fields.OpenComponent<MudNumericField<int>>(0);
        fields.AddComponentParameter(1, "Label", L["DefaultAppointmentDuration"].Value);
        fields.AddComponentParameter(2, "Min", 5);
        fields.AddComponentParameter(3, "Max", 120);
        fields.AddComponentParameter(4, "Variant", Variant.Outlined);
        fields.AddComponentParameter(5, "Adornment", Adornment.End);
        fields.AddComponentParameter(6, "AdornmentText", L["Minutes"].Value);
        fields.AddComponentParameter(7, "Value", _slotDuration);
        fields.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _slotDuration = value));
        fields.CloseComponent();

        fields.OpenComponent<MudSwitch<bool>>(9);
        fields.AddComponentParameter(10, "Label", L["AllowWalkIns"].Value);
        fields.AddComponentParameter(11, "Color", Color.Primary);
        fields.AddComponentParameter(12, "Value", _allowWalkIns);
        fields.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _allowWalkIns = value));
        fields.CloseComponent();

        fields.OpenComponent<MudSwitch<bool>>(14);
        fields.AddComponentParameter(15, "Label", L["RequiresGuardian"].Value);
        fields.AddComponentParameter(16, "Color", Color.Primary);
        fields.AddComponentParameter(17, "Value", _requiresGuardian);
        fields.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _requiresGuardian = value));
        fields.CloseComponent();
    }

    /// <summary>
    /// Full-width save row with the button pushed to the end.
    /// </summary>
    private void BuildActions(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudItem>(0);
        builder.AddComponentParameter(1, "xs", 12);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudStack>(3);
            item.AddComponentParameter(4, "Row", true);
            item.AddComponentParameter(5, "Justify", Justify.FlexEnd);
            item.AddComponentParameter(6, "Spacing", 2);
            item.AddComponentParameter(7, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudButton>(8);
                stack.AddComponentParameter(9, "Variant", Variant.Filled);
                stack.AddComponentParameter(10, "Color", Color.Primary);
                stack.AddComponentParameter(11, "StartIcon", SaveIcon);
                stack.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveProfile));
                // Disabled while saving, with a spinner shown in the button; together with the
                // check at the top of SaveProfile, this blocks a double submission.
                stack.AddComponentParameter(13, "Disabled", _saving);
                stack.AddComponentParameter(14, "ChildContent", (RenderFragment)(button =>
                {
                    if (_saving)
                    {
                        button.OpenComponent<MudProgressCircular>(15);
                        button.AddComponentParameter(16, "Size", Size.Small);
                        button.AddComponentParameter(17, "Indeterminate", true);
                        button.AddComponentParameter(18, "Class", "me-2");
                        button.CloseComponent();
                    }
                    // Onboarding only switches the label key; the save logic is the same in both
                    // modes.
                    button.AddContent(19, L[Onboarding ? "SaveAndOpenClinic" : "SaveChanges"].Value);
                }));
                stack.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        // The session is awaited first because the hybrid load reads Session.SelectedTenant.
        await Session.EnsureInitializedAsync();
        await LoadSetupAsync();
    }

    /// <summary>
    /// Any exception from either path lands in _loadError, and the finally clears _loading so the
    /// retry alert appears instead of an endless progress bar. Failures of the catalog call inside
    /// LoadServicesAsync are caught there and never reach this handler.
    /// </summary>
    private async Task LoadSetupAsync()
    {
        _loading = true;
        _loadError = null;
        try
        {
            ClinicProfileDto? profile;
            // Both branches fill the same three things: clinic types, templates and the profile.
            if (HostMode.IsHybrid)
            {
                // The cloud is the source of truth for the catalogs and the workspace
                // setup, so go online for all of it in one round-trip.
                var setup = await OnlineOnboarding.GetClinicSetupAsync(Session.SelectedTenant.Id);
                _clinicTypes = setup.ClinicTypes;
                _templates = setup.Templates;
                profile = setup.Profile;
            }
            else
            {
                // The server hosts the business DB: local.
                _clinicTypes = (await ProfileService.GetClinicTypesAsync()).ToList();
                _templates = (await ProfileService.GetExaminationTemplatesAsync()).ToList();
                profile = await ProfileService.GetCurrentProfileAsync();
            }
            // The profile is applied before the services load so LoadServicesAsync can check the
            // stored consultation service against the fresh catalog.
            LoadProfile(profile);
            await LoadServicesAsync();
        }
        catch (Exception ex)
        {
            _loadError = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// A null profile means none exists yet. ApplyDefaults then seeds values from whatever
    /// _clinicType already holds, which on first load is the enum's default value.
    /// </summary>
    private void LoadProfile(ClinicProfileDto? profile)
    {
        if (profile is not null)
        {
            _profileId = profile.Id;
            _clinicType = profile.ClinicType;
            _billingModel = profile.BillingModel;
            _codingSystem = profile.CodingSystem;
            _currencyCode = profile.CurrencyCode;
            _countryCode = profile.CountryCode;
            _timeZoneId = profile.TimeZoneId;
            _slotDuration = profile.DefaultSlotDurationMinutes;
            _allowWalkIns = profile.AllowWalkIns;
            _requiresGuardian = profile.RequiresGuardian;
            _templateId = profile.ExaminationTemplateId;
            _bookingConfigJson = profile.BookingConfigJson;
            _consultationServiceId = profile.ConsultationServiceId;
            return;
        }
        ApplyDefaults();
    }

    /// <summary>Loads the clinic's active medical services for the consultation
    /// service picker; a failure simply hides the picker.</summary>
    private async Task LoadServicesAsync()
    {
        // Reset first so a failed reload hides the picker instead of showing a stale list.
        _services = null;
        try
        {
            var catalog = await Services.GetRequiredService<IMedicalServicesService>().GetActiveServicesAsync();
            if (catalog.Valid)
            {
                // A valid result with a null list becomes an empty list, which still shows the
                // picker but with no choices.
                _services = catalog.Response?.OrderBy(s => s.Name).ToList() ?? new();
            }
        }
        catch (Exception)
        {
            // Offline / unreachable: keep the picker hidden.
        }

        // A previously-chosen service that has since gone inactive (or left the
        // active list) must not be submitted, or the server rejects the whole save
        // ("Consultation service not found") — clear it so the admin can choose again.
        if (_services is not null
            && _consultationServiceId is { } chosen
            && _services.All(s => s.Id != chosen))
        {
            _consultationServiceId = null;
        }
    }

    private string ServiceLabel(Guid? id)
    {
        var service = _services?.FirstOrDefault(s => s.Id == id);
        return service is null ? string.Empty : $"{service.Name} · {Money.Format(service.Price)}";
    }

    private void ApplyDefaults()
    {
        // Looks the type up in the loaded list; if it is missing, for example when no types
        // loaded, nothing changes.
        var type = _clinicTypes.FirstOrDefault(t => t.ClinicType == _clinicType);
        if (type is null)
        {
            return;
        }
        _billingModel = type.DefaultBillingModel;
        _codingSystem = type.DefaultCodingSystem;
        // Guardian and slot duration come from the type itself, not from the type info. For
        // example, Dental gives 30 minutes, Pediatric turns the guardian switch on, and every
        // other type gets 15 minutes with the switch off.
        _requiresGuardian = _clinicType == ClinicType.Pediatric;
        _slotDuration = _clinicType == ClinicType.Dental ? 30 : 15;
        // Back to null, the 'apply defaults' item of the template select.
        _templateId = null;
    }

    /// <summary>The common currency codes, with a previously saved one that falls
    /// outside the list kept visible so reopening the page never hides the current value.</summary>
    private IEnumerable<string> CurrencyOptions =>
        _currencyCode is null || ClinicCurrencies.Common.Contains(_currencyCode)
            ? ClinicCurrencies.Common
            : ClinicCurrencies.Common.Prepend(_currencyCode);

    /// <summary>Templates belong to a clinic type, so switching types drops the selected template.</summary>
    private void OnClinicTypeChanged() => _templateId = null;

    /// <summary>The timezone picker offers the common ones, with a saved value that falls
    /// outside the list kept visible so reopening the page never hides the current value.</summary>
    private IEnumerable<string> TimeZoneOptions =>
        _timeZoneId is null || ClinicCountries.CommonTimeZones.Contains(_timeZoneId)
            ? ClinicCountries.CommonTimeZones
            : ClinicCountries.CommonTimeZones.Prepend(_timeZoneId);

    /// <summary>The country's name in the active UI language.</summary>
    private string CountryName(string? countryCode) =>
        ClinicCountries.DisplayName(countryCode, CultureState.GetCurrentCulture());

    /// <summary>Picking a country redirects the timezone to that country's default, but
    /// only while the timezone is empty or still holds the previous country's default —
    /// a timezone the admin chose deliberately is never overwritten.</summary>
    private void OnCountryChanged(string? countryCode)
    {
        // Example: country A's default zone is Z and the timezone is still Z, so switching to
        // country B sets B's default zone. A zone the admin picked stays. The test must see the
        // old _countryCode, so the assignment comes after it.
        if (string.IsNullOrEmpty(_timeZoneId) || _timeZoneId == ClinicCountries.DefaultTimeZone(_countryCode))
        {
            _timeZoneId = ClinicCountries.DefaultTimeZone(countryCode);
        }
        _countryCode = countryCode;
    }

    private async Task SaveProfile()
    {
        // Returns early on a second click that arrives before the first save finishes.
        if (_saving)
        {
            return;
        }
        _saving = true;
        try
        {
            // Only clinic administrators may edit the profile; check it client-side
            // for a clear message.
            if (!HostMode.IsHybrid
                && !await Services.GetRequiredService<IAuthService>()
                    .IsClinicAdministratorAsync(Session.CurrentUser?.Id ?? Guid.Empty))
            {
                // Returning here still runs the finally, so _saving is reset. In hybrid mode this
                // check is skipped and the online save is called directly.
                Snackbar.Add(L["ClinicAdministratorRequired"], Severity.Error);
                return;
            }
            // The DTO carries every field, including the untouched booking JSON.
            // ConsultationServiceId is null when the catalog did not load; when it did load and
            // nothing is chosen, it is the empty Guid, so the two cases differ in the DTO.
            var dto = new ClinicProfileCreateUpdateDto
            {
                Id = _profileId,
                ClinicType = _clinicType,
                ExaminationTemplateId = _templateId,
                BookingConfigJson = _bookingConfigJson,
                BillingModel = _billingModel,
                CodingSystem = _codingSystem,
                CurrencyCode = _currencyCode,
                CountryCode = _countryCode,
                TimeZoneId = _timeZoneId,
                DefaultSlotDurationMinutes = _slotDuration,
                AllowWalkIns = _allowWalkIns,
                RequiresGuardian = _requiresGuardian,
                // Only resubmit when the services catalog loaded (otherwise we can't
                // validate the choice).
                ConsultationServiceId = _services is null ? null : _consultationServiceId ?? Guid.Empty
            };

            OperationResult<ClinicProfileDto> result;
            if (HostMode.IsHybrid)
            {
                // One call persists the setup and echoes the saved profile.
                var saved = await OnlineOnboarding.SaveClinicSetupAsync(Session.SelectedTenant.Id, dto);
                // The online call returns the profile directly, so it is wrapped as a successful
                // result; any exception it throws is reported by the catch below.
                result = OperationResult<ClinicProfileDto>.Success(saved);
            }
            else
            {
                result = await ProfileService.SaveProfileAsync(dto);
            }

            // Success needs both a valid result and a profile; a valid result without one falls to
            // the error branch.
            if (result.Valid && result.Response is not null)
            {
                // Keeps the returned id so the next save sends it.
                _profileId = result.Response.Id;
                // Refreshes the session profile.
                Session.SetClinicProfile(result.Response);
                Snackbar.Add(L["ClinicProfileSaved"], Severity.Success);
                // Saved is awaited inside the try, so an exception from a handler is shown as an
                // error snackbar even though the save itself returned a profile.
                await Saved.InvokeAsync(result.Response);
            }
            else
            {
                Snackbar.Add(result.GetErrorMessage(), Severity.Error);
            }
        }
        catch (Exception ex)
        {
            Snackbar.Add(ex.Message, Severity.Error);
        }
        finally
        {
            // Runs on every exit path, including the administrator check's early return, which
            // re-enables the save button.
            _saving = false;
        }
    }
}
