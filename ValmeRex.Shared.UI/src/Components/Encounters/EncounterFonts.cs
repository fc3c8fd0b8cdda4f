/*
 * Holds the font stacks offered for the encounter view and resolves a key to its CSS font-family
 * list.
 */
namespace ValmeRex.Shared.UI.Components.Encounters;

/// <summary>Font stacks offered for the encounter view, looked up by key.</summary>
public static class EncounterFonts
{
    /// <summary>
    /// Equal to the last choice's key, so it resolves through StackFor.
    /// </summary>
    public const string System = "system-ui";

    /// <summary>
    /// Keys compare case-sensitively; an unknown key yields the default tuple, so the returned
    /// stack is null.
    /// </summary>
    public static string StackFor(string key) =>
        Choices.FirstOrDefault(c => string.Equals(c.Key, key, StringComparison.Ordinal)).Stack;

    public static readonly IReadOnlyList<(string Key, string Stack)> Choices =
    [
        ("Inter", "\"Inter\", \"Cairo\", -apple-system, BlinkMacSystemFont, \"Segoe UI\", sans-serif"),
        ("Geist", "\"Geist\", \"Cairo\", -apple-system, BlinkMacSystemFont, \"Segoe UI\", sans-serif"),
        ("Cairo", "\"Cairo\", -apple-system, BlinkMacSystemFont, \"Segoe UI\", sans-serif"),
        ("Tajawal", "\"Tajawal\", \"Cairo\", -apple-system, BlinkMacSystemFont, \"Segoe UI\", sans-serif"),
        ("system-ui", "system-ui, -apple-system, BlinkMacSystemFont, \"Segoe UI\", sans-serif"),
    ];
}
