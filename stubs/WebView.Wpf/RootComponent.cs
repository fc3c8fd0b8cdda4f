// Compile-only stand-in for Microsoft.AspNetCore.Components.WebView.Wpf.RootComponent (the package is
// not served here).
namespace Microsoft.AspNetCore.Components.WebView.Wpf;

/// <summary>A component placed on the host page at <see cref="Selector"/>.</summary>
public class RootComponent
{
    /// <summary>CSS selector of the element the component renders into.</summary>
    public string Selector { get; set; } = default!;

    /// <summary>The component type.</summary>
    public Type ComponentType { get; set; } = default!;

    /// <summary>Parameters passed to the component, if any.</summary>
    public IDictionary<string, object?>? Parameters { get; set; }
}
