/*
 * Shows an info hint and a full-width button that hands account setup to an online module. SignIn
 * picks both the button label and the flag passed to LaunchAccountAsync. _opening disables the
 * button while the launch is awaited, and any failure is reported as an error snackbar carrying
 * the exception text.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValmeRex.Sync.Client.Abstractions;
using MudBlazor;

namespace ValmeRex.Shared.UI.Components;

public class WebOnboardingPrompt : ComponentBase
{
    private bool _opening;

    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private IStringLocalizer<AppStrings> L { get; set; } = default!;
    /// <summary>
    /// The launcher is resolved only when the button is clicked. If no IOnlineModuleLauncher is
    /// registered, GetRequiredService throws inside the try and the user sees a snackbar.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;

    [Parameter] public bool SignIn { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", Severity.Info);
        builder.AddComponentParameter(2, "Class", "mb-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(alert => alert.AddContent(4, L["WebOnboardingHint"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(5);
        builder.AddComponentParameter(6, "Variant", Variant.Filled);
        builder.AddComponentParameter(7, "Color", Color.Primary);
        builder.AddComponentParameter(8, "FullWidth", true);
        builder.AddComponentParameter(9, "Disabled", _opening);
        builder.AddComponentParameter(10, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(button =>
            button.AddContent(12, L[SignIn ? "ContinueSetupOnline" : "CreateAccountOnline"].Value)));
        builder.CloseComponent();
    }

    private async Task OpenAsync()
    {
        // The finally block below resets this even when the launch throws, so the button always
        // re-enables.
        _opening = true;
        try { await Services.GetRequiredService<IOnlineModuleLauncher>().LaunchAccountAsync(SignIn); }
        catch (Exception ex) { Snackbar.Add(ex.Message, Severity.Error); }
        finally { _opening = false; }
    }
}
