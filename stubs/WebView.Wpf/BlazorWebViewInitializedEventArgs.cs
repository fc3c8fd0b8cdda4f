// Compile-only stand-in for Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs
// of the WPF package (not served here).
using Microsoft.Web.WebView2.Wpf;

namespace Microsoft.AspNetCore.Components.WebView;

/// <summary>Passed to BlazorWebViewInitialized once the web view is ready.</summary>
public class BlazorWebViewInitializedEventArgs : EventArgs
{
    /// <summary>The WebView2 control that hosts the components.</summary>
    public WebView2 WebView { get; internal set; } = default!;
}
