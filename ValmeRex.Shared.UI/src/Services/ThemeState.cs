/*
 * Holds the app-wide dark-mode flag and mirrors it into the browser through the BlazorDarkMode JS
 * functions. InitializeAsync reads the stored choice once, falling back to MudThemeProvider's
 * system preference when nothing is stored or the JS call fails; later calls only reapply the
 * document theme. SetDarkModeAsync and ToggleAsync update memory first, persist and apply on a
 * best-effort basis, then raise Changed.
 */
using Microsoft.JSInterop;
using MudBlazor;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Shared light/dark theme state.
/// </summary>
public sealed class ThemeState
{
    public const string StorageKey = "BlazorDarkMode";

    public bool IsDarkMode { get; private set; }
    public bool IsInitialized { get; private set; }

    public event Action? Changed;

    public async Task InitializeAsync(
        IJSRuntime js,
        MudThemeProvider? mudThemeProvider = null)
    {
        // After the first call the stored value is not read again; the document theme is only
        // reapplied.
        if (IsInitialized)
        {
            await ApplyDocumentThemeAsync(js);
            return;
        }

        var isDarkMode = false;

        try
        {
            var persisted = await js.InvokeAsync<string?>("BlazorDarkMode.get");
            if (persisted is not null)
            {
                // Any stored value other than "true" (ignoring case) means light mode.
                isDarkMode = string.Equals(
                    persisted,
                    "true",
                    StringComparison.OrdinalIgnoreCase);
            }
            else if (mudThemeProvider is not null)
            {
                isDarkMode = await mudThemeProvider.GetSystemDarkModeAsync();
            }
        }
        catch (JSException)
        {
            // When JS interop fails, the system preference is used if a provider was given;
            // otherwise light mode stays.
            if (mudThemeProvider is not null)
                isDarkMode = await mudThemeProvider.GetSystemDarkModeAsync();
        }
        catch (InvalidOperationException)
        {
            if (mudThemeProvider is not null)
                isDarkMode = await mudThemeProvider.GetSystemDarkModeAsync();
        }

        IsDarkMode = isDarkMode;
        IsInitialized = true;
        await ApplyDocumentThemeAsync(js);
    }

    public async Task SetDarkModeAsync(bool isDarkMode, IJSRuntime js)
    {
        // The first call counts as a change even when the value is the same, so subscribers are
        // notified once the state becomes initialized.
        var changed = !IsInitialized || IsDarkMode != isDarkMode;

        IsDarkMode = isDarkMode;
        IsInitialized = true;

        try
        {
            // If storing throws, applying is skipped too, but the new in-memory value remains.
            await js.InvokeVoidAsync("BlazorDarkMode.set", isDarkMode ? "true" : "false");
            await ApplyDocumentThemeAsync(js);
        }
        catch (JSException)
        {
            // The in-memory theme still applies when storage/document access is unavailable.
        }
        catch (InvalidOperationException)
        {
            // The in-memory theme still applies when storage/document access is unavailable.
        }

        // Raised after the JS work, whether or not it succeeded.
        if (changed)
            Changed?.Invoke();
    }

    public Task ToggleAsync(IJSRuntime js) => SetDarkModeAsync(
        !IsDarkMode,
        js);

    public async Task ApplyDocumentThemeAsync(IJSRuntime js)
    {
        try
        {
            await js.InvokeVoidAsync(
                "BlazorDarkMode.apply",
                IsDarkMode ? "dark" : "light");
        }
        catch (JSException)
        {
            // Static rendering does not have a live theme element yet.
        }
        catch (InvalidOperationException)
        {
            // Static rendering does not have a live theme element yet.
        }
    }
}
