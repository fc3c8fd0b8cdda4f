/*
 * Renders a WhatsApp launch control for a patient and opens a chat link on click. A click asks the
 * chat-link service for a URL, falls back to building one from PhoneNumber and the clinic country
 * code, and shows the service's error if both fail. The URL goes to a shell-registered launcher
 * when one exists, otherwise to a lazily imported JS module. If that module reports the popup
 * blocked, the URL is kept and the component re-renders as a plain link.
 */
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components.WhatsApp;

/// <summary>
/// Opens a WhatsApp conversation with a patient.
///
/// Render one of two ways:
/// <code>
/// &lt;WhatsAppChatButton PatientId="…" /&gt;
/// &lt;WhatsAppChatButton PatientId="…" Text="@L["MessagePatient"]" /&gt;
/// </code>
/// </summary>
public class WhatsAppChatButton : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// SVG path markup used as the icon in every render branch.
    /// </summary>
    private const string WhatsAppIcon = "<path d=\"M16.75 13.96c.25.13.41.2.46.3.06.11.04.61-.21 1.18-.2.56-1.24 1.1-1.7 1.12-.46.02-.47.36-2.96-.73-2.49-1.09-3.99-3.75-4.11-3.92-.12-.17-.96-1.38-.92-2.61.05-1.22.69-1.8.95-2.04.24-.26.51-.29.68-.26h.47c.15 0 .36-.06.55.45l.69 1.87c.06.13.1.28.01.44l-.27.41-.39.42c-.12.12-.26.25-.12.5.12.26.62 1.09 1.32 1.78.91.88 1.71 1.17 1.95 1.3.24.14.39.12.54-.04l.81-.94c.19-.25.35-.19.58-.11l1.67.88M12 2a10 10 0 0 1 10 10 10 10 0 0 1-10 10c-1.97 0-3.8-.57-5.35-1.55L2 22l1.55-4.65A9.969 9.969 0 0 1 2 12 10 10 0 0 1 12 2m0 2a8 8 0 0 0-8 8c0 1.72.54 3.31 1.46 4.61L4.5 19.5l2.89-.96A7.95 7.95 0 0 0 12 20a8 8 0 0 0 8-8 8 8 0 0 0-8-8z\"/>";

    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private AppSessionState Session { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private IWhatsAppChatLinkService ChatLinks { get; set; } = null!;

    /// <summary>
    /// Imported on the first JS-based open, reused by later clicks, released in DisposeAsync.
    /// </summary>
    private IJSObjectReference? _module;

    /// <summary>
    /// Once set, BuildRenderTree shows only the link branch; nothing here resets it.
    /// </summary>
    private string? _blockedUrl;
    /// <summary>
    /// Passed as Disabled to both clickable branches so a second click can't start another request
    /// mid-flight.
    /// </summary>
    private bool _busy;

    [Parameter, EditorRequired]
    public Guid PatientId { get; set; }

    [Parameter]
    public Guid? BookingId { get; set; }

    /// <summary>E.164 or local-format number to chat with.</summary>
    [Parameter]
    public string? PhoneNumber { get; set; }

    [Parameter]
    public string Category { get; set; } = "Custom";

    /// <summary>
    /// Non-blank Text selects the labeled button, and the same value is passed to ChatLink when
    /// building the fallback link.
    /// </summary>
    [Parameter]
    public string? Text { get; set; }

    [Parameter]
    public Size Size { get; set; }

    /// <summary>
    /// Each branch has its own fixed sequence numbers (0–6, 7–14, 15–21) so Blazor's diff never
    /// matches frames across branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This branch has no OnClick: the browser follows Href into a new tab from a direct user
        // click.
        if (_blockedUrl is not null)
        {
            // Popup was blocked: render a plain link the user can follow.
            builder.OpenComponent<MudIconButton>(0);
            builder.AddComponentParameter(1, "Icon", WhatsAppIcon);
            builder.AddComponentParameter(2, "Size", Size);
            builder.AddComponentParameter(3, "Href", _blockedUrl);
            builder.AddComponentParameter(4, "Target", "_blank");
            builder.AddComponentParameter(5, "title", L["OpenWhatsApp"]);
            builder.AddComponentParameter(6, "aria-label", L["OpenWhatsApp"]);
            builder.CloseComponent();
            return;
        }

        if (!string.IsNullOrWhiteSpace(Text))
        {
            builder.OpenComponent<MudButton>(7);
            builder.AddComponentParameter(8, "Variant", Variant.Outlined);
            builder.AddComponentParameter(9, "Size", Size);
            builder.AddComponentParameter(10, "StartIcon", WhatsAppIcon);
            builder.AddComponentParameter(11, "Disabled", _busy);
            builder.AddComponentParameter(12, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
            builder.AddComponentParameter(13, "ChildContent",
                (RenderFragment)(content => content.AddContent(14, Text)));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudIconButton>(15);
        builder.AddComponentParameter(16, "Icon", WhatsAppIcon);
        builder.AddComponentParameter(17, "Size", Size);
        builder.AddComponentParameter(18, "Disabled", _busy);
        builder.AddComponentParameter(19, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
        builder.AddComponentParameter(20, "title", L["OpenWhatsAppChat"]);
        builder.AddComponentParameter(21, "aria-label", L["OpenWhatsAppChat"]);
        builder.CloseComponent();
    }

    private async Task OpenAsync()
    {
        // EventCallback re-renders after the first await and on completion, so this shows the
        // disabled state without StateHasChanged.
        _busy = true;
        try
        {
            var created = await ChatLinks.CreateChatLinkAsync(new WhatsAppChatLinkRequestDto
            {
                PatientId = PatientId,
                BookingId = BookingId,
                Category = Category,
            }, Session.CurrentUser?.Id);

            // An invalid result and a missing Response both count as no URL and lead to the
            // phone-number fallback.
            var url = created.Valid ? created.Response?.Url : null;

            if (url is null)
            {
                var international = WhatsAppPhoneNumbers.ToInternational(
                    PhoneNumber, Session.ClinicProfile?.CountryCode);

                if (international is null)
                {
                    // Reached only when neither the service nor the phone number produced a link.
                    Snackbar.Add(created.GetErrorMessage(), Severity.Warning);
                    return;
                }

                url = WhatsAppPhoneNumbers.ChatLink(international, Text);
            }

            await OpenUrlAsync(url);
        }
        finally
        {
            // Runs even if the service, Uri construction or JS call throws, so the button is
            // re-enabled.
            _busy = false;
        }
    }

    private async Task OpenUrlAsync(string url)
    {
        // Let the shell own popup behavior when it provides a launcher.
        if (Services.GetService<IExternalUriLauncher>() is { } launcher)
        {
            // new Uri throws on a malformed string; the exception propagates after finally clears
            // _busy.
            await launcher.OpenAsync(new Uri(url));
            return;
        }

        _module ??= await JS.InvokeAsync<IJSObjectReference>(
            "import", "./_content/ValmeRex.Shared.UI/js/whatsapp.js");

        // A false result counts as a blocked popup; the render after the handler then switches to
        // the link.
        if (!await _module.InvokeAsync<bool>("openLink", url))
        {
            _blockedUrl = url; // Blocked popup — fall back to a real <a>.
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is null)
        {
            return;
        }

        try
        {
            // A disconnected circuit leaves no JS side to release, so that exception is swallowed.
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }
}
