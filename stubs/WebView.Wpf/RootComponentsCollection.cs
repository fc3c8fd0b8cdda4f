// Compile-only stand-in for Microsoft.AspNetCore.Components.WebView.Wpf.RootComponentsCollection (the
// package is not served here).
using System.Collections.ObjectModel;

namespace Microsoft.AspNetCore.Components.WebView.Wpf;

/// <summary>The root components of a <see cref="BlazorWebView"/>.</summary>
public class RootComponentsCollection : ObservableCollection<RootComponent>
{
}
