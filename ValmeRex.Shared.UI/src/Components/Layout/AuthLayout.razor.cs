/*
 * Wraps sign-in pages in MudBlazor's theme and RTL providers, plus popover, dialog and snackbar
 * providers and a DocumentLanguage component. The page Body is placed inside a div whose class
 * follows dark mode. The dark-mode flag starts false and is loaded from ThemeState after the first
 * render, once the theme provider reference exists. It is then refreshed whenever ThemeState
 * raises Changed. The handler is subscribed in OnInitialized and removed in Dispose.
 */
using ValmeRex.Shared.UI.Services;
using ValmeRex.Shared.UI.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace ValmeRex.Shared.UI.Components.Layout;

/// <summary>
/// Layout for the sign-in screens. Carries none of the app shell but still owns
/// the theme provider, the popover/dialog/snackbar providers and the document
/// language, so RTL/LTR switching works before sign-in.
/// </summary>
public class AuthLayout : LayoutComponentBase, IDisposable
{
    [Inject]
    private ThemeState ThemeState { get; set; } = null!;

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private CultureState CultureState { get; set; } = null!;

    private bool _isDarkMode;
    private MudBlazor.MudThemeProvider? _mudThemeProvider;
    /// <summary>
    /// Recomputed on every render from the current culture, so a culture change takes effect the
    /// next time the layout re-renders.
    /// </summary>
    private bool _isRtl => CultureState.GetCurrentCulture().TextInfo.IsRightToLeft;

    private string AuthShellClass => _isDarkMode
        ? "auth-shell auth-shell--dark"
        : "auth-shell auth-shell--light";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudThemeProvider>(0);
        __builder.AddComponentParameter(1, "Theme", CalnotoTheme.Default);
        __builder.AddComponentParameter(2, "IsDarkMode", _isDarkMode);
        __builder.AddComponentParameter(3, "IsDarkModeChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _isDarkMode = value; }));
        // The captured reference is only set after this render, which is why ThemeState
        // initialization waits for OnAfterRenderAsync.
        __builder.AddComponentReferenceCapture(4, value => _mudThemeProvider = (MudBlazor.MudThemeProvider)value);
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, "\r\n");
        __builder.OpenComponent<MudBlazor.MudRTLProvider>(6);
        __builder.AddComponentParameter(7, "RightToLeft", _isRtl);
        __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<MudBlazor.MudPopoverProvider>(9);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(10, "\r\n    ");
            __builder2.OpenComponent<MudBlazor.MudDialogProvider>(11);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(12, "\r\n    ");
            __builder2.OpenComponent<MudBlazor.MudSnackbarProvider>(13);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(14, "\r\n    ");
            __builder2.OpenComponent<DocumentLanguage>(15);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(16, "\r\n    ");
            __builder2.OpenElement(17, "div");
            __builder2.AddAttribute(18, "class", AuthShellClass);
            __builder2.AddContent(19, Body);
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        ThemeState.Changed += HandleThemeChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Runs once. The first render uses the light shell class until this completes and
            // StateHasChanged redraws.
            await ThemeState.InitializeAsync(JS, _mudThemeProvider);
            _isDarkMode = ThemeState.IsDarkMode;
            StateHasChanged();
        }
    }

    private void HandleThemeChanged()
    {
        _isDarkMode = ThemeState.IsDarkMode;
        // InvokeAsync dispatches the re-render to the renderer's synchronization context, so the
        // handler works wherever Changed is raised. The returned task is not awaited.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Removes the handler added in OnInitialized, so later Changed events no longer reach this
        // disposed component.
        ThemeState.Changed -= HandleThemeChanged;
    }
}
