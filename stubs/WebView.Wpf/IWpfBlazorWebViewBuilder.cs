// Compile-only stand-in for Microsoft.AspNetCore.Components.WebView.Wpf.IWpfBlazorWebViewBuilder (the
// package is not served here).
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Components.WebView.Wpf;

/// <summary>Returned by AddWpfBlazorWebView for further configuration.</summary>
public interface IWpfBlazorWebViewBuilder
{
    IServiceCollection Services { get; }
}
