using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Wraps the backNavigation.js module, which records visited locations so back and return moves
/// follow real browser history.
/// </summary>
public sealed class BackNavigation : IAsyncDisposable
{
    private readonly NavigationManager navigation;
    private readonly IJSRuntime js;

    private Task<IJSObjectReference>? _module;
    private Func<LocationChangingContext, Task<bool>>? _overlayCloser;
    private LocationChangingContext? _decidedContext;
    private Task<bool> _decision = Task.FromResult(false);

    public BackNavigation(NavigationManager navigation, IJSRuntime js)
    {
        this.navigation = navigation;
        this.js = js;
        navigation.LocationChanged += HandleLocationChanged;
    }

    /// <summary>
    /// Goes back in browser history when the script can. When it reports no
    /// history, replaces the current entry with <paramref name="fallbackUrl" />
    /// instead.
    /// </summary>
    public async Task GoBackAsync(string fallbackUrl)
    {
        try
        {
            // The script returns true when it handled the move itself.
            if (await (await GetModuleAsync()).InvokeAsync<bool>("goBack"))
            {
                return;
            }
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone, so no navigation is attempted.
            return;
        }

        // Replace keeps the fallback from adding a history entry, so Back does not lead to this
        // screen again.
        navigation.NavigateTo(fallbackUrl, forceLoad: false, replace: true);
    }

    /// <summary>
    /// Returns to a screen this one was opened from, through the script when it
    /// can; otherwise replaces the current entry with <paramref name="url" />.
    /// </summary>
    public async Task ReturnToAsync(string url)
    {
        try
        {
            // The URL is made absolute before it is passed to the script.
            if (await (await GetModuleAsync()).InvokeAsync<bool>("returnTo", navigation.ToAbsoluteUri(url).ToString()))
            {
                return;
            }
        }
        catch (JSDisconnectedException)
        {
            return;
        }

        navigation.NavigateTo(url, forceLoad: false, replace: true);
    }

    /// <summary>
    /// Takes the history move the script recorded for <paramref name="targetLocation" />.
    /// </summary>
    public async Task<HistoryMove> TakeHistoryMoveAsync(string targetLocation)
    {
        try
        {
            return await (await GetModuleAsync()).InvokeAsync<HistoryMove>("takeHistoryMove", targetLocation);
        }
        catch (JSDisconnectedException)
        {
            // When disconnected, this reports no move and a count of zero.
            return new HistoryMove(false, 0);
        }
    }

    /// <summary>
    /// Registers the closer that decides whether a location change closes an overlay.
    /// </summary>
    public void SetOverlayCloser(Func<LocationChangingContext, Task<bool>>? closer) => _overlayCloser = closer;

    /// <summary>
    /// True when this location change is consumed by closing an overlay.
    /// The closer runs once per event, and concurrent calls share its answer.
    /// </summary>
    public Task<bool> ClosesOverlayAsync(LocationChangingContext context)
    {
        // Calls for the same event reuse the cached task. A new event runs the closer again, and
        // with no closer the answer is false.
        if (!ReferenceEquals(context, _decidedContext))
        {
            _decidedContext = context;
            _decision = _overlayCloser?.Invoke(context) ?? Task.FromResult(false);
        }

        return _decision;
    }

    /// <summary>
    /// Records the current location with the script module.
    /// </summary>
    public Task InitializeAsync() => RememberAsync();

    private void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Locations are remembered only after the module is imported, so changes before
        // InitializeAsync do not start the import.
        if (_module is not null)
        {
            // Not awaited, so the event handler returns synchronously.
            RememberAsync();
        }
    }

    private async Task RememberAsync()
    {
        try
        {
            await (await GetModuleAsync()).InvokeVoidAsync("remember");
        }
        catch (JSDisconnectedException)
        {
        }
    }

    private Task<IJSObjectReference> GetModuleAsync()
        => _module ??= js.InvokeAsync<IJSObjectReference>("import", "./_content/ValmeRex.Shared.UI/js/backNavigation.js").AsTask();

    public async ValueTask DisposeAsync()
    {
        navigation.LocationChanged -= HandleLocationChanged;

        // Only a finished import has a module to dispose; a pending or faulted task is not
        // awaited.
        if (_module is { IsCompletedSuccessfully: true })
        {
            try
            {
                await _module.Result.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
    }
}
