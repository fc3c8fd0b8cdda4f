using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace ValmeRex.Shared.UI.Components.Primitives;

/// <summary>
/// Scrolls into view whenever <see cref="Key"/> changes - or on first render when <see cref="WhenShown"/> is true.
/// </summary>
/// <remarks>
/// The component renders an <c>aria-hidden</c> anchor element and, after rendering, asks a small
/// JavaScript module to reveal it, so its scrollable ancestors bring it into view.
/// </remarks>
public class RevealOnChange : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The static web asset path this library's script is served under.
    /// </summary>
    private const string ModulePath = "./_content/ValmeRex.Shared.UI/js/revealOnChange.js";

    private ElementReference _anchor;
    private IJSObjectReference? _module;
    private object? _shownKey;
    private bool _rendered;
    private bool _pending;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Any value can serve as the key. It is compared by reference first, then with Equals, so
    /// equal boxed values do not count as a change.
    /// </summary>
    [Parameter] public object? Key { get; set; }

    /// <summary>
    /// When true at initialization, the anchor is revealed after the first render. Later changes
    /// are ignored; only changes of <see cref="Key"/> reveal again.
    /// </summary>
    [Parameter] public bool WhenShown { get; set; }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reveal-on-change");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddElementReferenceCapture(3, element => _anchor = element);
        builder.CloseElement();
    }

    /// <inheritdoc/>
    protected override void OnInitialized() => _pending = WhenShown;

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Before the first render, key changes are ignored. Only WhenShown decides whether the
        // first render reveals.
        if (_rendered && Key != _shownKey && !Equals(Key, _shownKey))
        {
            _pending = true;
        }

        // Always recorded, so only the next differing key triggers a reveal.
        _shownKey = Key;
    }

    /// <inheritdoc/>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Set on every render, including those with nothing pending, so later key changes are
        // noticed.
        _rendered = true;

        if (!_pending)
        {
            return;
        }

        // Cleared before the interop calls, so a render while they are awaited does not reveal
        // twice.
        _pending = false;

        try
        {
            // The module is imported on first use and reused afterwards.
            _module ??= await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
            await _module.InvokeVoidAsync("reveal", _anchor);
        }
        // The circuit ended between scheduling and rendering - nothing left to reveal.
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // Nothing was imported if no reveal ever ran.
        if (_module is null)
        {
            return;
        }

        try
        {
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
    }
}
