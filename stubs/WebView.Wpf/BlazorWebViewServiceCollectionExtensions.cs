// Compile-only stand-in for Microsoft.Extensions.DependencyInjection.BlazorWebViewServiceCollectionExtensions
// of the WPF package (not served here). The registrations come from the served
// Microsoft.AspNetCore.Components.WebView package.
using Microsoft.AspNetCore.Components.WebView.Wpf;

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>Adds the services a WPF <see cref="BlazorWebView"/> needs.</summary>
    public static IWpfBlazorWebViewBuilder AddWpfBlazorWebView(this IServiceCollection services)
    {
        services.AddBlazorWebView();
        return new WpfBlazorWebViewBuilder(services);
    }

    private sealed class WpfBlazorWebViewBuilder(IServiceCollection services) : IWpfBlazorWebViewBuilder
    {
        public IServiceCollection Services { get; } = services;
    }
}
