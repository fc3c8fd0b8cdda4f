/*
 * Lets a clinic administrator connect a WhatsApp number through Facebook Embedded Signup, either
 * as a new number protected by a two-step PIN or, when the coexistence query flag is set, as an
 * existing business app number. Initialisation checks administrator rights and then loads the
 * signup configuration; the hand-built render tree shows the matching instructions, any error and
 * a start button gated by CanStart. StartAsync loads whatsapp.js and hands it the configuration
 * plus a .NET reference, and the script later calls OnSignupFinished, which sends the code, ids
 * and PIN to the signup service. _busy is set when the flow starts and is cleared by the callback
 * or a script failure; the module and reference are cached across clicks and released in
 * DisposeAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using ValmeRex.Shared.UI.Components.Primitives;
using ValmeRex.Shared.UI;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.Shared.UI.Pages.WhatsApp;

/// <summary>
/// Facebook Embedded Signup for the clinic WhatsApp channels: the signup is started in whatsapp.js
/// and the returned authorisation code is completed against the WhatsApp business account and phone number.
/// </summary>
[Authorize]
[Route("/whatsapp/connect")]
public class WhatsAppConnectPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// SVG path markup, passed unchanged as the Icon of the coexistence list items and as the
    /// StartIcon of the Facebook button.
    /// </summary>
    private const string DownloadIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 1.01L7 1c-1.1 0-2 .9-2 2v18c0 1.1.9 2 2 2h10c1.1 0 2-.9 2-2V3c0-1.1-.9-1.99-2-1.99zM17 19H7V5h10v14zm-1-6h-3V8h-2v5H8l4 4 4-4z\"/>";
    private const string HistoryIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.87 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.42C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>";
    private const string PhoneIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H8C6.34 1 5 2.34 5 4v16c0 1.66 1.34 3 3 3h8c1.66 0 3-1.34 3-3V4c0-1.66-1.34-3-3-3zm-2 20h-4v-1h4v1zm3.25-3H6.75V4h10.5v14z\"/>";
    private const string BlockIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zM4 12c0-4.42 3.58-8 8-8 1.85 0 3.55.63 4.9 1.69L5.69 16.9C4.63 15.55 4 13.85 4 12zm8 8c-1.85 0-3.55-.63-4.9-1.69L18.31 7.1C19.37 8.45 20 10.15 20 12c0 4.42-3.58 8-8 8z\"/>";
    private const string FacebookIcon = "<path d=\"M5 3h14a2 2 0 0 1 2 2v14a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2m13 2h-2.5A3.5 3.5 0 0 0 12 8.5V11h-2v3h2v7h3v-7h3v-3h-3V9a1 1 0 0 1 1-1h2V5z\"/>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private AppSessionState Session { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IWhatsAppSignupService Signup { get; set; } = default!;

    /// <summary>True when an existing WhatsApp Business App number is connected instead of a new number.</summary>
    [SupplyParameterFromQuery(Name = "coexistence")]
    public bool Coexistence { get; set; }

    /// <summary>
    /// Starts true so the first render, which can happen before OnInitializedAsync finishes its
    /// awaits, does not flash the administrator warning.
    /// </summary>
    private bool _isAdministrator = true;
    private WhatsAppEmbeddedSignupConfigDto? _config;
    private string? _error;
    private bool _busy;

    /// <summary>
    /// The configuration must be loaded and no signup may be running; for a new number the PIN must
    /// also be exactly six ASCII digits, so "12345", "12a456" or a null PIN keeps the button
    /// disabled, while coexistence skips the PIN check.
    /// </summary>
    private bool CanStart =>
        _config != null && !_busy && (Coexistence || (_pin?.Length == 6 && _pin.All(char.IsAsciiDigit)));

    /// <summary>
    /// Sequence numbers are fixed per source position and must stay unique and unchanged, because
    /// the renderer diffs frames by them; AddListItem takes three numbers per call, which is why
    /// the list steps by four.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["WhatsAppConnectTitle"].Value);
            title.AddContent(3, " - ValmeRex");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenComponent<MudContainer>(5);
        builder.AddComponentParameter(6, "MaxWidth", MaxWidth.Small);
        builder.AddComponentParameter(7, "Class", "mt-4");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<PageHeader>(9);
            container.AddComponentParameter(10, "Title", L["WhatsAppConnectTitle"].Value);
            container.AddComponentParameter(11, "Subtitle",
                Coexistence ? L["WhatsAppConnectBusinessApp"].Value : L["WhatsAppConnectNewNumber"].Value);
            container.CloseComponent();

            // The early return exits only this child fragment, so non-administrators see the
            // header and the warning but no signup section.
            if (!_isAdministrator)
            {
                container.OpenComponent<MudAlert>(12);
                container.AddComponentParameter(13, "Severity", Severity.Warning);
                container.AddAttribute(14, "ChildContent", (RenderFragment)(alert =>
                    alert.AddContent(15, L["ClinicAdministratorRequired"].Value)));
                container.CloseComponent();
                return;
            }

            container.OpenComponent<Section>(16);
            container.AddComponentParameter(17, "Bordered", true);
            container.AddAttribute(18, "ChildContent", (RenderFragment)(section =>
            {
                if (Coexistence)
                {
                    section.OpenComponent<MudText>(19);
                    section.AddComponentParameter(20, "Typo", Typo.body2);
                    section.AddComponentParameter(21, "Class", "mb-2");
                    section.AddAttribute(22, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(23, L["WhatsAppCoexistenceSteps"].Value)));
                    section.CloseComponent();
                    section.AddMarkupContent(24, "\r\n                ");
                    section.OpenComponent<MudList<string>>(25);
                    section.AddComponentParameter(26, "Dense", true);
                    section.AddComponentParameter(27, "ReadOnly", true);
                    section.AddAttribute(28, "ChildContent", (RenderFragment)(list =>
                    {
                        AddListItem(list, 29, DownloadIcon, L["WhatsAppCoexistenceRequirementVersion"].Value);
                        list.AddMarkupContent(32, "\r\n                    ");
                        AddListItem(list, 33, HistoryIcon, L["WhatsAppCoexistenceRequirementHistory"].Value);
                        list.AddMarkupContent(36, "\r\n                    ");
                        AddListItem(list, 37, PhoneIcon, L["WhatsAppCoexistenceRequirementOpenApp"].Value);
                        list.AddMarkupContent(40, "\r\n                    ");
                        AddListItem(list, 41, BlockIcon, L["WhatsAppCoexistenceRequirementFeatures"].Value);
                    }));
                    section.CloseComponent();
                }
                else
                {
                    section.OpenComponent<MudText>(44);
                    section.AddComponentParameter(45, "Typo", Typo.body2);
                    section.AddComponentParameter(46, "Class", "mb-2");
                    section.AddAttribute(47, "ChildContent", (RenderFragment)(text =>
                        text.AddContent(48, L["WhatsAppNewNumberSteps"].Value)));
                    section.CloseComponent();
                    section.AddMarkupContent(49, "\r\n                ");
                    section.OpenComponent<MudTextField<string>>(50);
                    section.AddComponentParameter(51, "Label", L["WhatsAppTwoStepPin"].Value);
                    section.AddComponentParameter(52, "HelperText", L["WhatsAppTwoStepPinHint"].Value);
                    section.AddComponentParameter(53, "InputType", InputType.Password);
                    section.AddComponentParameter(54, "MaxLength", 6);
                    section.AddComponentParameter(55, "Variant", Variant.Outlined);
                    section.AddComponentParameter(56, "Margin", Margin.Dense);
                    section.AddComponentParameter(57, "Class", "mb-2");
                    // Value and ValueChanged form a two-way binding; the callback is created with
                    // this as receiver, so each edit re-renders the page and CanStart is evaluated
                    // again.
                    section.AddComponentParameter(58, "Value", _pin);
                    section.AddComponentParameter(59, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => { _pin = value; }));
                    section.CloseComponent();
                }

                section.OpenComponent<MudAlert>(60);
                section.AddComponentParameter(61, "Severity", Severity.Info);
                section.AddComponentParameter(62, "Dense", true);
                section.AddComponentParameter(63, "Class", "my-3");
                section.AddAttribute(64, "ChildContent", (RenderFragment)(alert =>
                    alert.AddContent(65, L["WhatsAppMetaBillingHint"].Value)));
                section.CloseComponent();

                if (_error != null)
                {
                    section.OpenComponent<MudAlert>(66);
                    section.AddComponentParameter(67, "Severity", Severity.Error);
                    section.AddComponentParameter(68, "Class", "mb-3");
                    section.AddAttribute(69, "ChildContent", (RenderFragment)(alert =>
                        alert.AddContent(70, _error)));
                    section.CloseComponent();
                }

                section.OpenComponent<MudStack>(71);
                section.AddComponentParameter(72, "Row", true);
                section.AddComponentParameter(73, "Spacing", 2);
                section.AddAttribute(74, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<MudButton>(75);
                    stack.AddComponentParameter(76, "Variant", Variant.Filled);
                    stack.AddComponentParameter(77, "Color", Color.Primary);
                    stack.AddComponentParameter(78, "StartIcon", FacebookIcon);
                    // Re-evaluated on every render, so the button re-enables once _busy is cleared
                    // or a valid PIN is typed.
                    stack.AddComponentParameter(79, "Disabled", !CanStart);
                    stack.AddComponentParameter(80, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, StartAsync));
                    stack.AddAttribute(81, "ChildContent", (RenderFragment)(button =>
                    {
                        if (_busy)
                        {
                            button.OpenComponent<MudProgressCircular>(82);
                            button.AddComponentParameter(83, "Size", Size.Small);
                            button.AddComponentParameter(84, "Indeterminate", true);
                            button.AddComponentParameter(85, "Class", "me-2");
                            button.CloseComponent();
                        }
                        button.AddContent(86, L["WhatsAppContinueWithFacebook"].Value);
                    }));
                    stack.CloseComponent();
                    stack.AddMarkupContent(87, "\r\n                ");
                    stack.OpenComponent<MudButton>(88);
                    stack.AddComponentParameter(89, "Variant", Variant.Text);
                    stack.AddComponentParameter(90, "Href", "whatsapp");
                    stack.AddAttribute(91, "ChildContent", (RenderFragment)(button =>
                        button.AddContent(92, L["Cancel"].Value)));
                    stack.CloseComponent();
                }));
                section.CloseComponent();
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence, sequence + 1 and sequence + 2, so a caller passing 29 must resume at 32.
    /// </summary>
    private static void AddListItem(RenderTreeBuilder list, int sequence, string icon, string text)
    {
        list.OpenComponent<MudListItem<string>>(sequence);
        list.AddComponentParameter(sequence + 1, "Icon", icon);
        list.AddComponentParameter(sequence + 2, "Text", text);
        list.CloseComponent();
    }

    /// <summary>
    /// Without a current user, Guid.Empty is checked. A non-administrator returns before the
    /// configuration is requested, so _config stays null and CanStart stays false.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _isAdministrator = await Services.GetRequiredService<IAuthService>()
            .IsClinicAdministratorAsync(Session.CurrentUser?.Id ?? Guid.Empty);
        if (!_isAdministrator) return;

        var result = await Signup.GetEmbeddedSignupConfigAsync();
        // On failure the server message is localised and shown in the error alert, and the start
        // button stays disabled because _config remains null.
        if (result.Valid)
            _config = result.Response;
        else
            _error = L.ServerMessage(result.GetErrorMessage());
    }

    /// <summary>
    /// Clearing _error hides the previous failure while a new attempt runs. A normal return leaves
    /// _busy true, because the signup continues in the browser until the script calls
    /// OnSignupFinished.
    /// </summary>
    private async Task StartAsync()
    {
        _busy = true;
        _error = null;
        try
        {
            // The import runs only on the first click; later attempts reuse the cached module.
            _module ??= await JS.InvokeAsync<IJSObjectReference>(
                "import", "./_content/ValmeRex.Shared.UI/js/whatsapp.js");
            // Created once and reused, so the script always calls back into this instance;
            // DisposeAsync releases it.
            _self ??= DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync("startEmbeddedSignup", _config, Coexistence, _self);
        }
        catch (JSException)
        {
            _busy = false;
            _error = L["WhatsAppFacebookUnavailable"];
        }
    }

    private string? _pin;
    private IJSObjectReference? _module;
    private DotNetObjectReference<WhatsAppConnectPage>? _self;

    /// <summary>Called from whatsapp.js with the result of the embedded signup flow.</summary>
    [JSInvokable]
    public async Task OnSignupFinished(string code, string businessAccountId, string phoneNumberId, string signupEvent)
    {
        try
        {
            // An empty code or a CANCEL or ERROR event ends the attempt with the cancelled
            // message, and the service is not called.
            if (string.IsNullOrEmpty(code) || signupEvent is "CANCEL" or "ERROR")
            {
                _error = L["WhatsAppSignupCancelled"];
                return;
            }

            // A null business account id is sent as an empty string. Coexistence is assumed when
            // the query flag is set or the event reports business app onboarding, so a flow
            // started as a new number can still complete as coexistence.
            var result = await Signup.CompleteEmbeddedSignupAsync(new WhatsAppEmbeddedSignupDto
            {
                Code = code,
                BusinessAccountId = businessAccountId ?? string.Empty,
                PhoneNumberId = phoneNumberId,
                IsCoexistence = Coexistence || signupEvent == "FINISH_WHATSAPP_BUSINESS_APP_ONBOARDING",
                Pin = _pin
            }, Session.CurrentUser?.Id);

            if (result.Valid)
            {
                Snackbar.Add(L["WhatsAppConnected"], Severity.Success);
                // On success the page leaves for the WhatsApp overview, so the re-render in
                // finally has no visible effect there.
                Navigation.NavigateTo("whatsapp");
            }
            else
            {
                _error = L.ServerMessage(result.GetErrorMessage());
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Releases the callback reference and the imported module; a disconnect during module disposal
    /// is ignored, since the browser side may already be gone when the page is torn down.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _self?.Dispose();
        if (_module != null)
        {
            try { await _module.DisposeAsync(); }
            catch (JSDisconnectedException) { }
        }
    }
}
