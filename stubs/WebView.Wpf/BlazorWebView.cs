// Compile-only stand-in for Microsoft.AspNetCore.Components.WebView.Wpf.BlazorWebView (the package is
// not served here). It carries the members ValmeRex.WpfHybrid uses; it hosts no web view and renders
// nothing. Replace it with the real package to run the desktop client.
using System.Windows.Controls;
using Microsoft.Web.WebView2.Wpf;

namespace Microsoft.AspNetCore.Components.WebView.Wpf;

/// <summary>A WPF control that hosts Blazor components in a WebView2 (stand-in, see the file header).</summary>
public class BlazorWebView : Control, IAsyncDisposable
{
    /// <summary>The WebView2 control the components render into.</summary>
    public WebView2 WebView { get; } = new();

    /// <summary>Path of the HTML page that hosts the components, relative to the application.</summary>
    public string? HostPage { get; set; }

    /// <summary>The components added to the host page, each under its CSS selector.</summary>
    public RootComponentsCollection RootComponents { get; } = new();

    /// <summary>The service provider the components resolve their services from.</summary>
    public IServiceProvider Services { get; set; } = default!;

    /// <summary>Raised once the WebView2 and its CoreWebView2 are ready.</summary>
    public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

    /// <summary>Raises <see cref="BlazorWebViewInitialized"/>.</summary>
    protected virtual void OnBlazorWebViewInitialized(BlazorWebViewInitializedEventArgs args)
        => BlazorWebViewInitialized?.Invoke(this, args);

    public virtual ValueTask DisposeAsync()
    {
        WebView.Dispose();
        GC.SuppressFinalize(this);
        return ValueTask.CompletedTask;
    }
}
