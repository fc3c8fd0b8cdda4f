using Microsoft.AspNetCore.Components.WebView.Wpf;
using ValmeRex.Shared.UI.Services;

namespace ValmeRex.WpfHybrid.Services;

/// <summary>
/// Resets the page zoom through the window's WebView2, which the page itself cannot do.
/// </summary>
public sealed class WpfZoomHostController : IZoomHostController
{
    private readonly BlazorWebView _blazorWebView;

    public WpfZoomHostController(BlazorWebView blazorWebView)
    {
        _blazorWebView = blazorWebView;
    }

    public bool SupportsNativeReset => true;

    /// <summary>
    /// The WebView2 belongs to the UI thread, so the zoom is set through its dispatcher.
    /// </summary>
    public Task ResetZoomAsync() =>
        _blazorWebView.Dispatcher.InvokeAsync(() => _blazorWebView.WebView.ZoomFactor = 1.0).Task;
}
